/*
 * Drives a door between closed and open using a four-value state and one coroutine, and leaves the
 * actual motion to subclasses. Open filters out repeat requests and restarts the coroutine.
 * BaseOpeningRoutine then calls the overridable OpeningRoutine once per frame until it reports the
 * target reached, playing the open or close clip from an optional AudioSource along the way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseDoor : MonoBehaviour
{
    public enum state { Closed,Open,Closing,Opening };

    [SerializeField]
    protected float _openSpeed = 2;
    [SerializeField]
    protected Transform _pivot;

    [SerializeField]
    AudioClip _openAudio;
    [SerializeField]
    AudioClip _closeAudio;

    [SerializeField,Tooltip("Play the closing audio at the beginning or end of the animation")]
    bool _playCloseAudioLast;

    protected state _state;
    AudioSource _player;

    private void Awake()
    {
        _player = GetComponent<AudioSource>();
    }

    protected virtual void Start()
    {

    }

    protected void PlayerAudio(bool open)
    {
        if (_player)
        {
            _player.clip = open ? _openAudio : _closeAudio;
            _player.Play();
        }
    }

    public void Open(bool open)
    {

        // A request for the target already reached or in progress is ignored. A reversal
        // mid-motion passes, and StopAllCoroutines ends the earlier run, so the new one starts
        // from the current pose.
        if (open && _state == state.Opening || !open && _state == state.Closing)
            return;
        if (open && _state == state.Open || !open && _state == state.Closed)
            return;

        StopAllCoroutines();
        StartCoroutine(BaseOpeningRoutine(open));
    }

    IEnumerator BaseOpeningRoutine(bool open)
    {
        _state = open ? state.Opening :state.Closing;

        if(open || !_playCloseAudioLast)
           PlayerAudio(open);

        // The base OpeningRoutine returns true at once, so a plain BaseDoor reaches its final
        // state within this call, without yielding.
        while(!OpeningRoutine(open))
            yield return null;

        if(!open && _playCloseAudioLast)
            PlayerAudio(open);

        _state = open ? state.Open : state.Closed;
    }

    protected virtual bool OpeningRoutine(bool open)
    {
        return true;
    }

    protected virtual void OnDrawGizmosSelected()
    {

    }
}
