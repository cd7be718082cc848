// Host example: plays Unity's part for the game's scripts. It registers the game's scenes and prefabs with the
// engine stand-in, loads the first scene (the main menu, or the one named by the first argument) and runs frames,
// printing what the game logs. Example: `dotnet run --project examples/Host -- Game` plays a single-player match.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        Scenes.Register();
        string scene = args.Length > 0 ? args[0] : Scenes.MainMenu;
        float seconds = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : scene == Scenes.Game ? 900f : 3f;

        if (scene == Scenes.Game) LevelManager.SelectedLevel = 1;
        Debug.Log("Loading scene " + scene);
        SceneManager.LoadScene(scene);
        Engine.RunUntil(() => LevelManager.Instance && LevelManager.Instance.GameOver, seconds);
        Engine.RunSeconds(1f);

        if (LevelManager.Instance && LevelManager.Instance.GameOver)
        {
            Debug.Log("Match over. Winners: " + LevelManager.Instance.Winners);
        }
        Debug.Log("Host stopped after " + Time.time.ToString("0.0", CultureInfo.InvariantCulture) + "s in scene " + SceneManager.GetActiveScene().name);
        return 0;
    }
}
