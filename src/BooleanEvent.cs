/*
 * Holds one bool and raises a bool UnityEvent with it whenever it is set through Switch; Start
 * raises the default value once.
 */
using UnityEngine;

public class BooleanEvent : MonoBehaviour
{
    [SerializeField]
    bool _defaultValue;
    [SerializeField]
    CustomUnityEvents.boolEvent _switchEvent;

    bool _state;

    void Start()
    {
        Switch(_defaultValue);
    }

    public void ResetStatus()
    {
        Switch(_defaultValue);
    }

    public void Switch()
    {
        Switch(!_state);
    }

    public void SwitchValue(float value)
    {
        // Only exactly 0 or 1 changes the state and any other value is ignored, whereas
        // SwitchValueFull maps everything except 1 to false.
        if (value == 0)
            Switch(false);
        else if (value == 1)
            Switch(true);
    }

    public void SwitchValueFull(float value)
    {
        Switch(value == 1);
    }

    public void Switch(bool state)
    {
        _state = state;
        TriggerCurrent();
    }

    /// <summary>
    /// Updates the state without raising the event; a later TriggerCurrent sends it.
    /// </summary>
    public void SwitchNoEvent(bool state)
    {
        _state = state;
    }

    public void TriggerCurrent()
    {
        _switchEvent.Invoke(_state);
    }
}
