/*
 * Spins _target by advancing an angle each frame while running, and raises _onStop with that angle
 * when stopped.
 */
using UnityEngine;

public class SpinningUI : MonoBehaviour
{
    [SerializeField]
    private Transform _target;
    [SerializeField]
    private float _speed = 1;
    [SerializeField]
    private Vector3 _direction = Vector3.right;
    [SerializeField]
    private float _targetOffset;
    [SerializeField]
    private CustomUnityEvents.floatEvent _onStop;
    private bool _running;
    private float _value;
    public float Value { get { return _value; } }
    public void Run(bool run)
    {
        // Repeated calls with the same state do nothing, so _onStop fires once per stop.
        if (_running == run)
        {
            return;
        }

        _running = run;

        if (!_running)
        {
            _onStop.Invoke(_value);
        }
    }

    public void SetValue(float value)
    {
        _value = value;
        var euler = _target.localEulerAngles;
        // Replaces all three local angles: direction right, offset 10 and value 20 give (30, 0,
        // 0).
        euler = ((_value + _targetOffset) * _direction);
        _target.localEulerAngles = euler;
    }

    private void Update()
    {
        if (!_running)
        {
            return;
        }
        // _speed is in degrees per second, wrapped into [0, 360): 359 plus 0.02 s at speed 90
        // gives 360.8, stored as 0.8.
        SetValue(Mathf.Repeat(_value + Time.deltaTime * _speed, 360));
    }
}
