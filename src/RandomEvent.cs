/*
 * Trigger invokes one randomly chosen serialized event; Random.Range excludes the upper index.
 */
using UnityEngine;
using UnityEngine.Events;

public class RandomEvent : MonoBehaviour
{
    [SerializeField] private UnityEvent[] _events;
    public void Trigger() => _events[Random.Range(0, _events.Length)].Invoke();

}
