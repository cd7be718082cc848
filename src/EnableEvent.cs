/*
 * Forwards the component's enable and disable messages to two inspector-set UnityEvents.
 */
using UnityEngine;

public class EnableEvent : MonoBehaviour
{
    [SerializeField]
    private UnityEngine.Events.UnityEvent _onEnable;
    [SerializeField]
    private UnityEngine.Events.UnityEvent _onDisable;

    private void OnEnable()
    {
        _onEnable.Invoke();
    }

    private void OnDisable()
    {
        _onDisable.Invoke();
    }
}
