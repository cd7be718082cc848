/*
 * Plays clips chosen by index through the attached AudioSource, dropping any request that comes
 * within the cooldown of the last successful play.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioPlayer : MonoBehaviour
{
    private AudioSource _audio;
    [SerializeField] private AudioClip[] _clips;

    [SerializeField] private float _cooldown = 0.5f;
    private float _lastPlayed;

    private void Awake()
    {
        _audio = GetComponent<AudioSource>();
    }

    public void SetPitch(float pitch)
    {
        _audio.pitch = pitch;
    }

    public void PlayAudio(int id)
    {
        // _lastPlayed starts at zero, so with the default 0.5 cooldown, calls in the first half
        // second after level load are dropped as well.
        if (Time.timeSinceLevelLoad - _lastPlayed < _cooldown)
            return;
            
        _audio.clip = _clips[id];
        _audio.Play();
        _lastPlayed = Time.timeSinceLevelLoad;
    }
}
