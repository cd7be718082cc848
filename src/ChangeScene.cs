/*
 * Loads a scene by name, either one passed in by a caller or the main menu scene read from the
 * MainSettings instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChangeScene : MonoBehaviour
{
    public void MainMenu()
    {
        SceneManager.LoadScene(CyviRa.Settings.EasySettingsProvider<MainSettings>.Instance.MainMenuScene);
    }

    public void Change(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }
}
