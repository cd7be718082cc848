// Host: the menu's settings. The music manager (kept across scenes) playing the menu music, the quality
// settings manager (kept across scenes) with its resolution and frame-rate choices, the menu camera they apply
// to, and the settings panel (the menu's pause panel): music, effects and look-sensitivity bars and the
// resolution and fps dropdowns.
using CyviRa.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;

public static partial class Scenes
{
    static partial void MenuSettings(Menu menu)
    {
        var camera = Add<Camera>("Main Camera");
        camera.tag = "MainCamera";

        Music(EasySettingsProvider<SoundSettings>.Instance.MenuMusic);

        var quality = Add<GameSettingsManager>("GameSettingsManager");
        quality.ResolutionSettingsList = new[] { Resolution("Low", 0.5f), Resolution("Medium", 0.75f), Resolution("High", 1f) };
        quality.FpsSettingsList = new[] { Fps("30 FPS", 30), Fps("60 FPS", 60) };
        // The platform's defaults, until the player picks: high resolution and 60 fps on desktop.
        var defaults = quality.gameObject.AddComponent<PlatformDependentEvent>();
        ((UnityEvent)defaults.Get("_onDesktop")).AddListener(() => quality.SetDefaultResolution(2));
        ((UnityEvent)defaults.Get("_onDesktop")).AddListener(() => quality.SetDefaultFps(1));

        Transform panel = menu.Pause.transform;
        var settings = Add<SettingsMenu>("SettingsMenu", panel);
        settings.Set("MusicVolume", VolumeBar("MusicVolume", panel, settings.ToggleMusic))
            .Set("SFXVolume", VolumeBar("SFXVolume", panel, settings.ToggleSFX))
            .Set("LookSensitivity", VolumeBar("LookSensitivity", panel, settings.ToggleSensitivity))
            .Set("_resolution", Add<TMP_Dropdown>("ResolutionDropdown", panel))
            .Set("_fps", Add<TMP_Dropdown>("FpsDropdown", panel));
    }

    // The music manager (kept across scenes) with the mixer its volumes go to and its source, which plays the clip
    // given on awake. The play scene holds one too, for when it is started on its own; a second one removes itself.
    private static void Music(AudioClip clip)
    {
        var music = Add<MusicManager>("Music Manager");
        music.gameObject.AddComponent<AudioSource>().Set("_clip", clip).Set("_playOnAwake", clip != null);
        music.Set("_persistent", true).Set("audioMixer", new AudioMixer { name = "Mixer" });
    }

    private static VolumeBarControl VolumeBar(string name, Transform parent, UnityAction<float> onChange)
    {
        var bar = Add<VolumeBarControl>(name, parent);
        bar.Set("_slider", Slider("Slider", bar.transform));
        ((CustomUnityEvents.floatEvent)bar.Get("_onValueChanged")).AddListener(onChange);
        return bar;
    }

    private static GameSettingsManager.ResolutionSettings Resolution(string name, float scale)
        => new GameSettingsManager.ResolutionSettings().Set("_name", name).Set("_value", scale);

    private static GameSettingsManager.FpsSettings Fps(string name, int fps)
        => new GameSettingsManager.FpsSettings().Set("_name", name).Set("_value", fps);
}
