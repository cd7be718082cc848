/*
 * Settings asset holding the audio clips for task sounds, button presses and the three music
 * modes; GetMusic maps a MusicManager mode to its clip, and RuntimeInit registers the asset as the
 * provider's shared instance.
 */
using UnityEngine;
using CyviRa.Settings;

[EasySettingsAttribute("Among/SoundSettings", "SoundSettings", "Sound Settings", new string[] { "Sound, Settings" })]
public class SoundSettings : EasySettingsProvider<SoundSettings>
{
    public AudioClip OpenTask => _openTask;
    public AudioClip CloseTask => _closeTask;
    public AudioClip CompleteTask => _completeTask;
    public AudioClip ButtonPress => _buttonPress;
    public AudioClip MenuMusic => _menuMusic;
    public AudioClip IdleMusic => _idleMusic;
    public AudioClip DangerMusic => _dangerMusic;



    [Header("Tasks")]
    [SerializeField] private AudioClip _openTask;
    [SerializeField] private AudioClip _closeTask;
    [SerializeField] private AudioClip _completeTask;
    [SerializeField] private AudioClip _buttonPress;

    [Space]
    [Header("Music")]
    [SerializeField] private AudioClip _menuMusic;
    [SerializeField] private AudioClip _idleMusic;
    [SerializeField] private AudioClip _dangerMusic;

    public override void RuntimeInit()
    {
        _instance = this;
    }


    public AudioClip GetMusic(MusicManager.musicMode mode)
    {
        switch (mode)
        {
            case MusicManager.musicMode.Menu: return _menuMusic;
            case MusicManager.musicMode.Idle: return _idleMusic;
            case MusicManager.musicMode.Danger: return _dangerMusic;
            // Any mode other than Menu, Idle or Danger falls back to the menu music, so GetMusic
            // returns no other clip for unknown values.
            default: return _menuMusic;
        }
    }
}
