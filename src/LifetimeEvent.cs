using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Animates a float value based on the curve.
/// </summary>
public class LifetimeEvent : MonoBehaviour
{
    [SerializeField] private float _speed = 1;
    [SerializeField] private bool _autoStart;
    [SerializeField] private AnimationCurve _lifetimeCurve;
    [SerializeField] private float _valueMultiplier = 1;
    [SerializeField] private CustomUnityEvents.floatEvent _event;
    [SerializeField] private UnityEvent _onFinish;

    private float _value;
    private bool _running;

    private void OnEnable()
    {
        if (_autoStart)
            Restart();
    }

    /// <summary>
    /// Animates value from zero to one.
    /// </summary>
    public void Restart()
    {
        // Resetting the value before Stop and Run makes the animation always start again from
        // zero.
        _value = 0;

        Stop();
        Run();
    }

    /// <summary>
    /// Animates value from zero to one.
    /// </summary>
    public void Run ()
    {
        // This guard stops a second coroutine from running alongside the first.
        if (_running)
            return;

        _running = true;

        StartCoroutine(RunningRoutine());
    }

    /// <summary>
    /// Stops animation.
    /// </summary>
    public void Stop ()
    {
        _running = false;

        // Stops every coroutine on this component, not only the running routine.
        StopAllCoroutines();
    }

    /// <summary>
    /// Resets the animation.
    /// </summary>
    public void Clear ()
    {
        _value = 0;

        // Fires the curve's value at zero, so listeners also see the reset.
        _event.Invoke(_lifetimeCurve.Evaluate(_value) * _valueMultiplier);
    }

    /// <summary>
    /// Updates animation value.
    /// </summary>
    private IEnumerator RunningRoutine()
    {
        while (_value < 1)
        {
            _value += Time.deltaTime * _speed;
            // Clamped to 1 so the last frame sends the curve's end value, then the loop exits.
            _value = Mathf.Clamp(_value, 0, 1);

            _event.Invoke(_lifetimeCurve.Evaluate(_value) * _valueMultiplier);

            yield return null;
        }

        // _running stays true after the animation finishes, so Run does nothing until Stop or
        // Restart is called.
        _onFinish.Invoke();
    }
}
