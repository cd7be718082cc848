using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Triggers events with user provided thresholds.
/// </summary>
public class ThresholdEvent : MonoBehaviour
{
    [SerializeField] private ThresholdData[] _thresholds;

    /// <summary>
    /// Triggers thresholds.
    /// </summary>
    public void TriggerThreshold (float value)
    {
        for (int i = 0; i < _thresholds.Length; i++)
        {
            // All thresholds are checked each call, so a single value can fire several events.
            _thresholds[i].TryTrigger(value);
        }
    }

    /// <summary>
    /// Threshold container class.
    /// </summary>
    [System.Serializable]
    public class ThresholdData
    {
        [SerializeField] private float _value = 0.5f;
        [SerializeField] private UnityEvent _event;

        public void TryTrigger (float value)
        {
            // The event fires on every call at or above the threshold, not only when it is first
            // crossed.
            if (value >= _value)
                _event.Invoke();
        }
    }
}
