using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CyviRa.Saving;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a fresh run of the game: no objects, no saved data, the host's scenes and prefabs
/// registered.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Engine.DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
        if (Directory.Exists(Engine.DataPath)) Directory.Delete(Engine.DataPath, true);
        Restart();
        UnityEngine.Random.InitState(1);
        Scenes.Register();
    }

    /// <summary>
    /// As if the game were closed and started again: the engine drops every object, the settings and the
    /// unsaved preferences; only what was saved to disk stays.
    /// </summary>
    protected static void Restart()
    {
        Engine.Reset();
        typeof(SaveManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>The scene object of that name that has a T, active ones first.</summary>
    protected static T Find<T>(string name) where T : Component
        => UnityEngine.Object.FindObjectsOfType<T>(true).Where(c => c.name == name).OrderBy(c => !c.gameObject.activeInHierarchy).First();

    /// <summary>Clicks the active object of that name (pointer down, up, click) and runs a frame.</summary>
    protected static void Click(string name)
    {
        GameObject target = GameObject.Find(name);
        Assert.NotNull(target);
        Click(target.transform);
    }

    protected static void Click(Component target)
    {
        Engine.Click(target.gameObject);
        Engine.Step();
    }

    protected static string Text(string name) => Find<TextMeshProUGUI>(name).text;

    protected static bool Shown(string name) => GameObject.Find(name) != null;

    protected static bool InScene(string scene) => SceneManager.GetActiveScene().name == scene;

    /// <summary>Through the menu: online, a room made with the given menu settings, then the lobby.</summary>
    protected static void EnterLobby(params (string slider, float value)[] settings)
    {
        SceneManager.LoadScene(Scenes.MainMenu);
        Engine.Step();
        UnityEngine.Object.FindObjectOfType<MainMenu>().OpenMenu(MainMenu.menuType.Multiplayer);
        Engine.Step();
        Click("GoOnline");
        Assert.True(Engine.RunUntil(() => Shown("OnlineOptions"), 2));
        Click("CreateRoom");
        Engine.Step(2);
        foreach (var s in settings) Find<Slider>(s.slider).value = s.value;
        Click("Confirm");
        Assert.True(Engine.RunUntil(() => InScene(Scenes.Lobby), 2));
        Assert.True(Engine.RunUntil(() => NetworkManager.Instance.LocalPlayer && Find<Button>("StartMatch").interactable, 2));
    }

    public void Dispose()
    {
        Engine.Reset();
    }
}
