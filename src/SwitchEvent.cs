/*
 * Forwards a boolean to one of two serialized events: true invokes the on event, false the off
 * event.
 */
using UnityEngine;
using UnityEngine.Events;

public class SwitchEvent : MonoBehaviour
{
    [SerializeField] private UnityEvent _switchOn;
    [SerializeField] private UnityEvent _switchOff;
    public void Switch(bool on)
    {
        if (on) _switchOn.Invoke();
        else _switchOff.Invoke();
    }
}
