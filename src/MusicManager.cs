/*
 * Keeps one audio manager alive, applies the saved music and effects volumes to an AudioMixer and
 * swaps the background clip by mode. Volumes are stored in PlayerPrefs under the same names as the
 * mixer's exposed parameters, so one string serves both.
 */
using UnityEngine;
using UnityEngine.Audio;
using CyviRa.Settings;

public class MusicManager : MonoBehaviour
{
    public enum musicMode{ Menu=0, Idle =1, Danger=2};
    public const string MIXER_GROUP_MUSIC = "MusicVolume";
    public const string MIXER_GROUP_SFX= "SFXVolume";

    private static MusicManager instance;
    private AudioSource _audio;

    [SerializeField] private bool _persistent;
    [SerializeField] private AudioMixer audioMixer;
    public static MusicManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("Music Manager");
                instance = go.AddComponent<MusicManager>();
            }
            return instance;
        }
    }


    private void Awake()
    {
        // The first instance is kept, and any later instance destroys its own GameObject.
        if(instance == null)
        {
            instance = this;
        }else
        {
            Destroy(this.gameObject);
        }

        if(_persistent){
            DontDestroyOnLoad(this.gameObject);
        }
        _audio = GetComponent<AudioSource>();
    }

    void Start()
    {
        // A missing key defaults to 1, which is full volume.
        float volume = PlayerPrefs.GetFloat(MIXER_GROUP_MUSIC, 1);
        ToggleMusic(volume);

        float volumeSFX = PlayerPrefs.GetFloat(MIXER_GROUP_SFX, 1);
        ToggleSFX(volumeSFX);
    }

    public  void ToggleMusic(float value)
    {
        ToggleAudioMixerGroup(MIXER_GROUP_MUSIC, value);
    }

    public  void ToggleSFX(float value)
    {
        ToggleAudioMixerGroup(MIXER_GROUP_SFX, value);
    }

    private void ToggleAudioMixerGroup(string groupName, float value)
    {
        // Converts a linear value to decibels: 1 gives 0 dB and 0.5 gives about -6 dB. Log10 has
        // no finite result at 0 or below, so those values map to -80, the mixer's floor.
        audioMixer.SetFloat(groupName, value > 0 ? Mathf.Log10(value) * 20f : -80);
        PlayerPrefs.SetFloat(groupName, value);
    }

    public void MusicMode(musicMode mode)
    {
        // Playback stops before the clip is swapped, so the new mode's clip starts from its
        // beginning.
        _audio.Stop();
        _audio.clip = EasySettingsProvider<SoundSettings>.Instance.GetMusic(mode);
        _audio.Play();
    }
}
