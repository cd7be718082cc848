/*
 * Drives the title screen: on Start it shows the version string, loads the player's saved level
 * into the level selector and opens the title menu. SwitchLevel steps the selected level within
 * the range the player has reached and refreshes the level labels, OpenMenu switches between the
 * menu panels, and Play hands the selected level to LevelManager before loading the play scene.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using CyviRa.Settings;

public class MainMenu : MonoBehaviour
{
    public enum menuType { Title, Levelup, Store, Pause, Multiplayer}

    [Header("General")]
    [SerializeField]
    private TextMeshProUGUI _gameVersion = null;
    [SerializeField]
    private string _gameVersionFormat = "Ver. {0}";

    [Header("Menus")]
    [SerializeField]
    private GameObject _titleMenu = null;
    [SerializeField]
    private GameObject _storeMenu = null;
    [SerializeField]
    private GameObject _pauseMenu = null;
    [SerializeField]
    private GameObject _multiplayerMenu = null;

    [Space]
    [Header("Level")]
    [SerializeField]
    private TextMeshProUGUI _selectedLevelText = null;
    [SerializeField]
    private TextMeshProUGUI _levelPowerText = null;

    private int _selectedLevel = 0;

    private void Start()
    {
        _gameVersion.text = string.Format(_gameVersionFormat, EasySettingsProvider<MainSettings>.Instance.GameVersion);
        // The selector opens on the saved level, which SwitchLevel also uses as its upper bound,
        // so it starts at the highest level it allows.
        _selectedLevel = EasySettingsProvider<LevelsSettings>.Instance.LoadPlayerLevel();
        RefreshLevelUI();
        OpenMenu(menuType.Title);
    }

    private void RefreshLevelUI()
    {
        if (_selectedLevelText)
        {
            _selectedLevelText.text = "Level " + _selectedLevel;
        }

        if (_levelPowerText)
        {
            _levelPowerText.text = EasySettingsProvider<LevelsSettings>.Instance.GetLevelPower(_selectedLevel).ToString();
        }
    }

    public void SwitchLevel(bool next)
    {
        _selectedLevel += next ? 1 : -1;
        // With a saved level of 5, "next" from 5 gives 6 and clamps back to 5, and "previous" from
        // 1 gives 0 and clamps to 1.
        _selectedLevel = Mathf.Clamp(_selectedLevel, 1, EasySettingsProvider<LevelsSettings>.Instance.LoadPlayerLevel());

        RefreshLevelUI();
    }

    /// <summary>
    /// Int overload for UI events; the values follow the enum order, from 0 for Title to 4 for
    /// Multiplayer.
    /// </summary>
    public void OpenMenu(int type)
    {
        OpenMenu((menuType)type);
    }

    /// <summary>
    /// At most one panel stays active; Levelup matches none of the four objects, so it hides them
    /// all.
    /// </summary>
    public void OpenMenu(menuType type)
    {
        _titleMenu.SetActive(type == menuType.Title);
        _storeMenu.SetActive(type == menuType.Store);
        _pauseMenu.SetActive(type == menuType.Pause);
        _multiplayerMenu.SetActive(type == menuType.Multiplayer);
    }

    public void Play()
    {
        // Any remaining NetworkManager object is destroyed before the play scene loads.
        if(NetworkManager.Instance)
        {
            Destroy(NetworkManager.Instance.gameObject);
        }

        // The level is stored in LevelManager's static field because this menu object is unloaded
        // when the new scene replaces the current one.
        LevelManager.SelectedLevel = _selectedLevel;
        SceneManager.LoadScene(EasySettingsProvider<MainSettings>.Instance.PlayScene);
    }
}
