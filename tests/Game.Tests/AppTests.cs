/*
 * Drives the startup flow, with the scene changes, menu buttons and keys that lead away from it,
 * and checks their effects. Each test loads a scene and advances frames through Engine.Step or
 * RunUntil. It then finds objects by name, clicks them or presses keys, and asserts on the active
 * scene, the objects' active flags and Screen and Application settings. Opening a link and
 * quitting are checked only through the lines the engine writes to Console.Out.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Job 3: first scenes, change scene, quit with confirmation, a link, the fullscreen key, 60 fps.</summary>
public class AppTests : GameTest
{
    [Fact] // Job 3: the first scene sets 60 fps and goes through the loading screen to the menu
    public void FirstScenesLeadToTheMainMenu()
    {
        // One Step lets the first scene's code run; the loading scene must already be active after
        // that single frame.
        SceneManager.LoadScene(Scenes.ContextScreen);
        Engine.Step();
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(Scenes.Loading, SceneManager.GetActiveScene().name);
        // Found while the loading scene is active; the later activeInHierarchy check expects this
        // same object to survive into the menu, switched off.
        GameObject loadingText = GameObject.Find("LoadingText");

        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.MainMenu, 3f));
        Assert.NotNull(Object.FindObjectOfType<MainMenu>());
        Assert.False(loadingText.activeInHierarchy);
        Assert.True(Engine.RunUntil(() => !Object.FindObjectOfType<LoadingScreen>(), 2f));
    }

    [Fact] // Job 3: back to the menu, a link, F12, and quitting only once confirmed
    public void MenuControls()
    {
        SceneManager.LoadScene(Scenes.ConnectionLost);
        Engine.Step();
        Engine.Click(GameObject.Find("MainMenuButton"));
        Engine.Step();
        Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().name);

        // Console.Out is swapped for a StringWriter and restored in finally, so a failing
        // assertion still leaves the real console in place.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Engine.Click(GameObject.Find("PrivacyPolicyButton"));
            Input.PressKey(KeyCode.F12);
            Engine.Step();
            Assert.False(Screen.fullScreen);

            GameObject window = GameObject.Find("ExitConfirmationWindow").transform.GetChild(0).gameObject;
            Assert.False(window.activeSelf);
            Engine.Click(GameObject.Find("ExitButton"));
            Assert.True(window.activeSelf);
            Engine.Click(GameObject.Find("NoButton"));
            Assert.False(window.activeSelf);
            // Answering No must close the window without any quit line being written.
            Assert.DoesNotContain("Application.Quit", log.ToString());

            Engine.Click(GameObject.Find("ExitButton"));
            Engine.Click(GameObject.Find("YesButton"));
        }
        finally
        {
            Console.SetOut(console);
        }
        // Read after the finally block, since the link and the confirmed quit were logged while
        // output was redirected.
        Assert.Contains("Application.OpenURL: https://example.com/privacy", log.ToString());
        Assert.Contains("Application.Quit", log.ToString());
    }
}
