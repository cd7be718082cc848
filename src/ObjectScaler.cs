using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scales gameobject based on provided value.
/// </summary>
public class ObjectScaler : MonoBehaviour
{
    [SerializeField]
    private bool _autoStart;
    [SerializeField]
    private Transform _pivot;

    /// <summary>
    /// Direction of the scaling.
    /// </summary>
    [SerializeField]
    private Vector3 _direction = Vector3.up;
    [SerializeField]
    private bool _useBaseScale = true;
    /// <summary>
    /// Able to calculate easing curves for custom ease.
    /// </summary>
    [SerializeField]
    private bool _useCustomEasing;
    /// <summary>
    /// Curve used for calculating custom ease.
    /// </summary>
    [SerializeField]
    private AnimationCurve _customEasingCurve;
    /// <summary>
    /// Maximum value of the scaling.
    /// </summary>
    [SerializeField]
    private float _maxValue = 1;
    /// <summary>
    /// Animation scaling speed.
    /// </summary>
    [SerializeField]
    private float _speed = 1;
    [SerializeField]
    private CustomUnityEvents.floatEvent _onScale;

    /// <summary>
    /// Normalized value of scaling (clamped 0-1).
    /// </summary>
    private float _value;

    private Vector3 _baseScale;

    private void Awake()
    {
        // The starting scale is captured once here, so Scale adds its offset to this value.
        _baseScale = transform.localScale;
    }

    private void OnEnable()
    {
        if (_autoStart)
        {
            // Auto start re-captures the current scale, so any change made since Awake becomes the
            // new base.
            _baseScale = transform.localScale;
            AnimateScale(transform);
        }
    }

    /// <summary>
    /// Scales gameobject based on normalized value.
    /// </summary>
    public void Scale (float value)
    {
        // Does nothing when no pivot is assigned.
        if (_pivot)
            Scale(value, _pivot);
    }

    /// <summary>
    /// Scales gameobject based on normalized value.
    /// </summary>
    public void Scale(float value, Transform pivot)
    {
        // _value is kept in 0..1 even when the pivot is missing, and the event always fires.
        _value = Mathf.Clamp(value, 0, 1);

        if (pivot)
            pivot.transform.localScale = (_useBaseScale ? _baseScale : Vector3.zero) + _direction * (_useCustomEasing ? _customEasingCurve.Evaluate(_value) : _value);

        _onScale.Invoke(_value);
    }

    /// <summary>
    /// Scales gameobject based on provided value and speed.
    /// </summary>
    public void AddScale (float value)
    {
        // AddScale adds value times _speed per second, starting from the last stored _value.
        Scale(_value + value * Time.deltaTime * _speed);
    }

    /// <summary>
    /// Animates scaling.
    /// </summary>
    public void AnimateScale (Transform target)
    {
        StartCoroutine(AnimateScaleRoutine(target));
    }

    /// <summary>
    /// Animates scaling.
    /// </summary>
    private IEnumerator AnimateScaleRoutine(Transform target)
    {
        float time = 0;

        // The last step may overshoot 1, but Scale clamps it.
        while (time < 1)
        {
            time += Time.deltaTime * _speed;

            // The target passed in is scaled, while Scale(float) uses _pivot; both share _value
            // and _baseScale.
            Scale(time, target);

            // A _speed of zero or less never reaches 1, so this loop runs forever.
            yield return null;
        }
    }

    /// <summary>
    /// Resets target scale to zero.
    /// </summary>
    public void ZeroObjectScale (Transform target)
    {
        // Writes directly and does not update _value or fire _onScale.
        target.localScale = Vector3.zero;
    }
}
