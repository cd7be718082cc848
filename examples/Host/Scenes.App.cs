// Host: the app's own scenes and menu parts. The first scene shows the iOS tracking context screen (skipped off
// iOS) and sets 60 fps, then the loading scene loads the scene after it in the build order (the main menu); the
// connection-lost scene leads back to the menu. In the menu: the exit button with its confirmation window, a link
// button and the fullscreen key.
using Unity.Advertisement.IosSupport.Samples;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    public const string ContextScreen = "ContextScreen", ConnectionLost = "ConnectionLost", Loading = "Loading";

    static partial void RegisterApp()
    {
        Engine.RegisterScene(ContextScreen, () =>
        {
            Add<ContextScreenManager>("ContextScreenManager").Set("_nextScene", Loading);
            Add<SetFps60>("SetFps60");
        });
        Engine.RegisterScene(ConnectionLost, () =>
        {
            Transform canvas = Add<Canvas>("Canvas").transform;
            Label("Message", canvas, "Connection lost");
            var changeScene = Add<ChangeScene>("ChangeScene");
            Button("MainMenuButton", canvas, changeScene.MainMenu);
        });
        // Registered last here, so its build index comes right before the main menu's.
        Engine.RegisterScene(Loading, () =>
        {
            var screen = Add<LoadingScreen>("LoadingScreen");
            GameObject panel = Obj("LoadingPanel", Add<Canvas>("Canvas", screen.transform).transform);
            Label("LoadingText", panel.transform, "Loading...");
            ((UnityEvent)screen.Get("_onLoadComplete")).AddListener(() => panel.SetActive(false));
        });
    }

    static partial void MenuApp(Menu menu)
    {
        Add<AppControlsManager>("AppControlsManager");

        // Exit asks first: yes quits, no closes the window.
        var window = Add<ExitConfirmationWindow>("ExitConfirmationWindow", menu.Canvas);
        GameObject container = Obj("ExitConfirmation", window.transform);
        Label("Question", container.transform, "Quit the game?");
        Button("YesButton", container.transform, window.ConfirmExit);
        Button("NoButton", container.transform, window.CancelExit);
        window.Set("_container", container);
        Button exit = Button("ExitButton", menu.Title.transform);
        exit.onClick.AddListener(exit.gameObject.AddComponent<ExitButton>().Exit);

        // UrlButton listens to its own button.
        Button("PrivacyPolicyButton", menu.Title.transform).gameObject.AddComponent<UrlButton>().Set("_url", "https://example.com/privacy");
    }
}
