// Host example: builds what the game's Unity scenes and prefabs would hold (the engine stand-in has no scene
// files), so the game's own scripts run on it. Each area of the game adds its objects in its own file
// (Scenes.<Area>.cs) through the partial methods below.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    public const string MainMenu = "MainMenu", Game = "Game", Lobby = "Lobby";

    private static bool _registered;

    /// <summary>Registers the prefabs and the scenes once per process.</summary>
    public static void Register()
    {
        if (_registered) return;
        _registered = true;

        BuildPrefabs();
        PrefabsDebug();
        RegisterApp();
        Engine.RegisterScene(MainMenu, BuildMainMenu);
        Engine.RegisterScene(Game, () => BuildPlay(new Play { IsLobby = false }));
        Engine.RegisterScene(Lobby, () => BuildPlay(new Play { IsLobby = true }));
    }

    /// <summary>What the menu scene holds, for the area builders.</summary>
    public class Menu
    {
        public Transform Canvas;
        public MainMenu MainMenu;
        public GameObject Title, Store, Pause, Multiplayer;
    }

    /// <summary>What the play (or lobby) scene holds, for the area builders.</summary>
    public class Play
    {
        public bool IsLobby;
        public Transform Canvas, Level;
        public LevelManager LevelManager;
    }

    private static void BuildMainMenu()
    {
        var menu = new Menu();
        MenuCore(menu);
        MenuApp(menu);
        MenuSettings(menu);
        MenuShop(menu);
        MenuMultiplayer(menu);
    }

    private static void BuildPlay(Play play)
    {
        PlayCore(play);
        PlayTasks(play);
        PlayRewards(play);
        PlayActions(play);
        PlayWorld(play);
        PlayEnd(play);
        PlayLobby(play);
    }

    static partial void BuildPrefabs();
    static partial void PrefabsBot(GameObject bot);
    static partial void PrefabsDebug();
    static partial void RegisterApp();
    static partial void MenuCore(Menu menu);
    static partial void MenuApp(Menu menu);
    static partial void MenuSettings(Menu menu);
    static partial void MenuShop(Menu menu);
    static partial void MenuMultiplayer(Menu menu);
    static partial void PlayCore(Play play);
    static partial void PlayTasks(Play play);
    static partial void PlayRewards(Play play);
    static partial void PlayActions(Play play);
    static partial void PlayWorld(Play play);
    static partial void PlayEnd(Play play);
    static partial void PlayLobby(Play play);

    #region Builders
    public static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    public static TextMeshProUGUI Label(string name, Transform parent, string text = "")
    {
        var label = Add<TextMeshProUGUI>(name, parent);
        label.text = text;
        return label;
    }

    public static Button Button(string name, Transform parent, UnityAction onClick = null)
    {
        var button = Add<Button>(name, parent);
        button.targetGraphic = button.gameObject.AddComponent<Image>();
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    public static Slider Slider(string name, Transform parent, float min = 0f, float max = 1f, float value = 0f)
    {
        var slider = Add<Slider>(name, parent);
        slider.minValue = min;
        slider.maxValue = max;
        slider.SetValueWithoutNotify(value);
        return slider;
    }
    #endregion
}
