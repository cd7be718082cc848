using UnityEngine;

/// <summary>
/// Triggers event with inverted value.
/// </summary>
public class InverseEvent : MonoBehaviour
{
    [SerializeField] private CustomUnityEvents.floatEvent _singleEvent;

    /// <summary>
    /// Triggers event with inverted value.
    /// </summary>
    public void Trigger(float value)
    {
        // Negates the incoming value, so 0.3 is forwarded as -0.3.
        _singleEvent.Invoke(-value);
    }
}
