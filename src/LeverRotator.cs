using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Provides lever rotation function and events.
/// </summary>
public class LeverRotator : MonoBehaviour
{
    [SerializeField] private Vector3 _direction = Vector3.right;
    [SerializeField] private float _speed = 1;
    [SerializeField] private Transform _pivot;
    [SerializeField] private float _maxAngle = 90;
    [SerializeField] private float _minAngle;
    [SerializeField] private CustomUnityEvents.floatEvent _onRotate;

    private float _value;

    /// <summary>
    /// Rotates lever based on its value.
    /// </summary>
    public void Rotate(bool reverse)
    {
        // A bool maps to full speed forward (+1) or backward (-1).
        Rotate(reverse ? -1 : 1);
    }

    /// <summary>
    /// Rotates lever based on its value.
    /// </summary>
    public void Rotate(float speed)
    {
        Rotate(speed, false);
    }

    /// <summary>
    /// Rotates lever based on its value.
    /// </summary>
    private void Rotate(float speed, bool coroutined)
    {
        // Speed is scaled by frame time, so the value changes by _speed per second when called
        // every frame.
        InternalSetValue(_value + speed * _speed * Time.deltaTime, coroutined);
    }

    /// <summary>
    /// Sets the value of lever.
    /// </summary>
    public void SetValue(float value)
    {
        InternalSetValue(value, false);
    }

    /// <summary>
    /// Sets the value of lever.
    /// </summary>
    private void InternalSetValue(float value, bool coroutined)
    {
        // Direct calls cancel any running animation; coroutine steps pass true so they do not stop
        // themselves.
        if (!coroutined)
            StopAllCoroutines();

        _value = value;
        // _value is kept within 0..1 and maps linearly from _minAngle to _maxAngle; for example
        // 0.5 with 0..90 gives 45 degrees.
        _value = Mathf.Clamp(_value, 0, 1);

        float angle = Mathf.Lerp(_minAngle, _maxAngle, _value);

        // Assigns the whole euler vector, replacing rotation on the other axes with direction
        // times angle.
        _pivot.localEulerAngles = _direction * angle;

        _onRotate.Invoke(_value);
    }

    /// <summary>
    /// Animates lever reset.
    /// </summary>
    public void Restart(float speed = 1)
    {
        StopAllCoroutines();
        StartCoroutine(RestartRoutine(speed));
    }

    /// <summary>
    /// Animates lever rotation to maximum angle.
    /// Call <see cref="Restart(float)"/> to rotate back.
    /// </summary>
    public void AutoRotate(float speed)
    {
        StopAllCoroutines();
        StartCoroutine(AutoRotateRoutine(speed));
    }

    private IEnumerator RestartRoutine (float speed)
    {
        // Stops once the clamp reaches exactly 0; a zero speed would never get there and would
        // loop forever.
        while (_value > 0)
        {
            Rotate(speed * -1, true);

            yield return null;
        }
    }

    private IEnumerator AutoRotateRoutine(float speed)
    {
        while (_value < 1)
        {
            // Stops once the clamp reaches exactly 1; a zero or negative speed would loop forever.
            Rotate(speed * 1, true);

            yield return null;
        }
    }
}
