/*
 * Checks that audio, look sensitivity, resolution and frame-rate settings changed in the main
 * menu's settings panel take effect at once and come back after the game is quit and started
 * again. OpenSettings loads the menu and clicks the pause button, which opens the settings there.
 * QuitAndRestart calls Application.Quit before Restart, so the new run reads what was written on
 * quit. Mixer and RenderWidth read private fields of MusicManager and CameraSettings by name to
 * see the values actually applied.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 4 to 6: sound, look sensitivity, resolution and fps settings, kept after the game restarts.</summary>
public class SettingsTests : GameTest
{
    private static void OpenSettings()
    {
        SceneManager.LoadScene(Scenes.MainMenu);
        Engine.Step(2);
        Engine.Click(GameObject.Find("PauseButton"));
        Engine.Step();
    }

    // The player closes the game (Unity writes the preferences on quit) and starts it again.
    private static void QuitAndRestart()
    {
        Application.Quit();
        Restart();
        OpenSettings();
    }

    private static Slider Bar(string name) => GameObject.Find(name).GetComponentInChildren<Slider>();

    private static TMP_Dropdown Dropdown(string name) => GameObject.Find(name).GetComponent<TMP_Dropdown>();

    private static float Mixer(string group)
    {
        var mixer = (AudioMixer)Object.FindObjectOfType<MusicManager>().Get("audioMixer");
        // GetFloat returns false when the mixer exposes no parameter of that name, which fails the
        // test.
        Assert.True(mixer.GetFloat(group, out float db));
        return db;
    }

    [Fact] // Job 4
    public void VolumesGoToTheMixerInDecibelsAndAreRestored_MusicFollowsTheMenuAndTheMatch()
    {
        OpenSettings();
        var audio = Object.FindObjectOfType<MusicManager>().GetComponent<AudioSource>();
        Assert.Equal("MenuMusic", audio.clip.name);
        Assert.True(audio.isPlaying);
        // Full volume is slider 1 and 0 dB on the mixer.
        Assert.Equal(0f, Mixer("MusicVolume"));
        Assert.Equal(1f, Bar("MusicVolume").value);

        Bar("MusicVolume").value = 0.5f;
        Bar("SFXVolume").value = 0.25f;
        // The slider value becomes 20·log10(value) decibels: 0.5 gives about -6.02 dB and 0.25
        // about -12.04 dB, compared to two decimals.
        Assert.Equal(-6.02f, Mixer("MusicVolume"), 2);
        Assert.Equal(-12.04f, Mixer("SFXVolume"), 2);

        QuitAndRestart();
        Assert.Equal(-6.02f, Mixer("MusicVolume"), 2);
        Assert.Equal(-12.04f, Mixer("SFXVolume"), 2);
        Assert.Equal(0.5f, Bar("MusicVolume").value);
        Assert.Equal(0.25f, Bar("SFXVolume").value);

        // A match plays the idle music, and the menu's comes back with the menu.
        Engine.Click(GameObject.Find("BackButton"));
        Engine.Step();
        Click("PlayButton");
        Assert.True(Engine.RunUntil(() => LevelManager.Instance && LevelManager.Instance.Player, 2f));
        audio = Object.FindObjectOfType<MusicManager>().GetComponent<AudioSource>();
        Assert.Equal("IdleMusic", audio.clip.name);
        Click("PauseButton");
        Click("MainMenuButton");
        Engine.Step();
        Assert.Equal("MenuMusic", Object.FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip.name);
        // audio still refers to the source found during the match, so the music manager's source
        // must outlive the scene change and keep playing.
        Assert.True(audio.isPlaying);
    }

    [Fact] // Job 5
    public void LookSensitivityIsKept()
    {
        OpenSettings();
        var settings = Object.FindObjectOfType<SettingsMenu>();
        Assert.Equal(1f, settings.LookSensitivityMultiplier);

        Bar("LookSensitivity").value = 0.8f;
        // The multiplier is twice the slider value: 0.8 gives 1.6, compared to four decimals.
        Assert.Equal(1.6f, settings.LookSensitivityMultiplier, 4);

        QuitAndRestart();
        Assert.Equal(0.8f, Bar("LookSensitivity").value);
        Assert.Equal(1.6f, Object.FindObjectOfType<SettingsMenu>().LookSensitivityMultiplier, 4);
    }

    [Fact] // Job 6
    public void ResolutionAndFpsApplyToTheCameraAfterEachLoad()
    {
        OpenSettings();
        Assert.Equal(60, Application.targetFrameRate);
        // The defaults are 60 fps and resolution option 2.
        Assert.Equal(2, Dropdown("ResolutionDropdown").value);

        Dropdown("ResolutionDropdown").value = 0;
        Dropdown("FpsDropdown").value = 0;
        // Option 0 of each dropdown gives 30 fps and a render texture 960 pixels wide.
        Assert.Equal(30, Application.targetFrameRate);
        Assert.Equal(960, RenderWidth());

        QuitAndRestart();
        Assert.Equal(30, Application.targetFrameRate);
        Assert.Equal(960, RenderWidth());
        Assert.Equal(0, Dropdown("FpsDropdown").value);
    }

    private static int RenderWidth()
    {
        var settings = Camera.main.GetComponent<CameraSettings>();
        // The width of the camera settings' private render texture is the resolution actually in
        // use.
        return ((RenderTexture)settings.Get("_renderTexture")).width;
    }
}
