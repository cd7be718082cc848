using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A list of events that can be calles by callback.
/// </summary>
public class EventsList : MonoBehaviour
{
    [SerializeField] private int _defaultEvent;
    [SerializeField] private UnityEvent[] _events;

    /// <summary>
    /// Call the default event on start.
    /// </summary>
    private void Start()
    {
        // Fires the event at index _defaultEvent once on start; an out-of-range value simply fires
        // nothing.
        CallEvent(_defaultEvent);
    }

    /// <summary>
    /// Call the given event by Id.
    /// </summary>
    public void CallEvent(int id)
    {
        // Out-of-range ids, including negatives, are ignored silently rather than throwing.
        if (id < 0 || id >= _events.Length)
            return;

        _events[id].Invoke();
    }
}
