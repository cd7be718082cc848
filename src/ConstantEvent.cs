/*
 * Raises _event from FixedUpdate on each physics step where the timer's Tick returns true; the
 * timer is reset at Start.
 */
using UnityEngine;

public class ConstantEvent : MonoBehaviour {
    [SerializeField]
    private CyviRa.Utilities.Timer _eventRate = new CyviRa.Utilities.Timer(1);
    [SerializeField]
    private UnityEngine.Events.UnityEvent _event;

    void Start() {
        _eventRate.Reset();
    }

    void FixedUpdate () {
        if (!_eventRate.Tick(true)) {
            return;
        }

        _event.Invoke();
    }
}
