/*
 * Invokes the serialized events in order, the first after _startDelay seconds and each later one
 * _globalDelay after the previous, counting frame time in a coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class SequencedEvent : MonoBehaviour
{
    [SerializeField] private float _startDelay = 1;
    [SerializeField] private float _globalDelay = 0.5f;
    [SerializeField] private UnityEvent[] _events;
    private float _timer;
    private int _index;
    public void Trigger() => StartCoroutine(SequenceRoutine());
    private IEnumerator SequenceRoutine()
    {
        _timer = _startDelay;
        _index = 0;
        while (_index < _events.Length)
        {
            _timer -= Time.deltaTime;
            if (_timer <= 0)
            {
                // At most one event fires per frame, and surplus time is kept.
                _timer += _globalDelay;
                _events[_index].Invoke();
                _index++;
            }
            yield return null;
        }
    }
}
