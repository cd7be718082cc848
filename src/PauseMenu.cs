/*
 * Bridges the level's pause state to the UI: it relays LevelManager pause changes into serialized
 * events and exposes Pause, MainMenu and Restart for buttons to call.
 */
using UnityEngine;
using UnityEngine.Events;

public class PauseMenu : MonoBehaviour
{
    [SerializeField] private boolEvent _onPause;
    [SerializeField] private UnityEvent _onPaused;
    [SerializeField] private UnityEvent _onUnpaused;
    [Space, Header("Options"), SerializeField] private GameObject[] _campaingOnlyButtons;

    private void Start()
    {
        // Puts listeners into the unpaused state before any pause change arrives.
        _onPause.Invoke(false);
        LevelManager.Instance.OnPause += OnPaused;
        if(_campaingOnlyButtons != null)
        {
            for (int i = 0; i < _campaingOnlyButtons.Length; i++)
            {
                // These buttons stay visible only in singleplayer.
                _campaingOnlyButtons[i].SetActive(LevelManager.Instance.GameMode == LevelManager.gameMode.Singleplayer);
            }
        }
    }

    private void OnPaused(bool paused)
    {
        // The bool event gets every change, and then exactly one of the two plain events fires.
        _onPause.Invoke(paused);
        if(paused) _onPaused.Invoke();
        else _onUnpaused.Invoke();
    }

    public void Pause(bool pause)
    {
        LevelManager.Instance.Pause(pause);
    }

    public void MainMenu()
    {
        LevelManager.Instance.MainMenu();
    }

    public void Restart()
    {
        LevelManager.Instance.RestartGame();
    }

    [System.Serializable] public class boolEvent : UnityEvent<bool> {}
}
