/*
 * Drives the in-match HUD: a countdown clock, popups for kills, completed tasks and sabotage,
 * alive-crewmate and remaining-task counters, and a role-specific cooldown bar for the local
 * player. Start hooks level, network and task events. A player spawn picks which bar to show and
 * sets _ready so Update starts running, and a coroutine one frame later subscribes the counters
 * and fills them in. Update then refreshes the clock and the local player's bar each frame until
 * the game is over. OnDestroy unhooks the handlers from whichever singletons still exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyviRa.Tools;
using Opsive.UltimateCharacterController.Traits;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static NetworkManager;
using static NetworkedPlayer;

public class MultiplayerUI : MonoBehaviour
{
    [Header("Time")]
    [SerializeField] private TextMeshProUGUI _timeLimitText;
    [SerializeField] private double _timeLimitWarning = 10;
    [SerializeField] private string _timeUpText = "Time Up!!!";
    [SerializeField] private UnityEvent _onTimeLimitWarning;
    [SerializeField] private UnityEvent _onTimeOver;
    /// <summary>
    /// Latch flags so the warning and time-over events each fire at most once per instance.
    /// </summary>
    private bool _timeWarningTriggered = false;
    private bool _timeOverTriggered = false;
    [Space]
    [Header("Events")]
    [SerializeField] private GameObject _onPlayerKilledUI;
    [SerializeField] private GameObject _taskCompletedUI;
    [SerializeField] private GameObject _sabotageUI;
    [Space]
    [Header("Scoring")]
    [SerializeField] private GameObject _scoringContainer;
    [SerializeField] private TextMeshProUGUI _aliveCrewmates;
    [SerializeField] private TextMeshProUGUI _tasksLeft;
    [Space]
    [Header("Crewmate"), SerializeField] private GameObject _invisibilityBarContainer;
    [SerializeField] private Image _invisibilityBar;
    [SerializeField] private Gradient _invisibleCooldownColor;
    [SerializeField] private Gradient _invisibleDurationColor;
    [Space]
    [Header("Impostor"), SerializeField] private GameObject _killBarContainer;
    [SerializeField] private Image _killBar;
    [SerializeField] private Gradient _killCooldownColor;
    /// <summary>
    /// Stays false until a player spawn has been handled; Update does nothing before then because
    /// the bars need the local player's role.
    /// </summary>
    private bool _ready = false;
    /// <summary>
    /// Lets the first OnTaskCompleted call, which is the initial refresh from delayRefresh, update
    /// the counter without showing the task popup.
    /// </summary>
    private bool _firstEvent = false;

    private void Start()
    {
        // The scoring panel and the clock are only visible in multiplayer matches.
        _scoringContainer?.SetActive(LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer);
        _timeLimitText.gameObject.SetActive(LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer);

        LevelManager.Instance.OnPlayerSpawned += OnPlayerSpawn;
        NetworkManager.Instance.OnPlayerKilled += OnPlayerKilled;
        if(TasksManager.Instance)
        {
            TasksManager.Instance.OnTasksLockedSpecific.AddListener(OnSabotage);
        }
    }

    private void OnDestroy()
    {
        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.OnPlayerDie -= OnPlayersUpdated;
            NetworkManager.Instance.OnPlayerAdded -= OnPlayersUpdated;
            NetworkManager.Instance.OnPlayerKilled -= OnPlayerKilled;
        }
        if(TaskList.Instance)
        {
            TaskList.Instance.OnTaskComplete -= OnTaskCompleted;
        }
        if(LevelManager.Instance)
        {
            LevelManager.Instance.OnPlayerSpawned -= OnPlayerSpawn;
        }
    }

    private void OnPlayerSpawn(GameObject player)
    {
        // The local player's role, not the spawned object, decides which bar is shown: imposters
        // get the kill bar, everyone else gets the invisibility bar.
        if (NetworkManager.Instance.LocalPlayer.Type == playerType.Imposter)
        {
            _invisibilityBarContainer.SetActive(false);
            _killBarContainer.SetActive(true);
        }
        else
        {
            _invisibilityBarContainer.SetActive(true);
            _killBarContainer.SetActive(false);
        }
        StartCoroutine(delayRefresh());
        _ready = true;
    }

    private void OnPlayerKilled(NetworkedPlayer victim)
    {
        _onPlayerKilledUI?.SetActive(true);
    }

    IEnumerator delayRefresh()
    {
        // Resumes on the next frame before subscribing and doing the initial counter refresh; the
        // subscriptions are made only in multiplayer.
        yield return null;
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
             NetworkManager.Instance.OnPlayerDie += OnPlayersUpdated;
            NetworkManager.Instance.OnPlayerAdded += OnPlayersUpdated;
            TaskList.Instance.OnTaskComplete += OnTaskCompleted;
            // Seeds both counters immediately instead of waiting for the first event;
            // OnPlayersUpdated does not read its argument, so null is harmless here.
            OnPlayersUpdated(null);
            OnTaskCompleted();
        }
    }
    private void OnPlayersUpdated(NetworkedPlayer player)
    {
        if (_aliveCrewmates)
        {
            // Shows the number of crewmates returned by GetCrewmates(true).
            _aliveCrewmates.text = NetworkManager.Instance.GetCrewmates(true).Length.ToString();
        }
    }

    private void OnTaskCompleted()
    {
        if (_tasksLeft)
        {
            // Remaining tasks are the total minus the completed count, e.g. 12 tasks with 5 done
            // shows 7.
            _tasksLeft.text = (TaskList.Instance.TaskCount - TaskList.Instance.GetCompletedTasks).ToString();
        }
        if (_firstEvent)
        {
            _taskCompletedUI?.SetActive(true);
        }
        else
        {
            _firstEvent = true;
        }
    }

    private void OnSabotage(byte sabotageIndex)
    {
        _sabotageUI?.SetActive(true);
    }

    private void CrewmateRoutine()
    {
        NetworkedPlayer localPlayer = NetworkManager.Instance.LocalPlayer;
        // While invisibility is running, the bar shows elapsed duration as a fraction; otherwise
        // it shows cooldown progress as 1 - CurrentTime/Time, e.g. CurrentTime 3 of Time 12 gives
        // 0.75. The same fraction picks the gradient colour.
        Gradient gradient = localPlayer.InvisibleDuration.Running ? _invisibleDurationColor : _invisibleCooldownColor;
        float percentage = localPlayer.InvisibleDuration.Running ? localPlayer.InvisibleDuration.CurrentTime / localPlayer.InvisibleDuration.Time : 1 - localPlayer.InvisibleCooldown.CurrentTime / localPlayer.InvisibleCooldown.Time;
        _invisibilityBar.fillAmount = percentage;
        _invisibilityBar.color = gradient.Evaluate(percentage);
    }

    private void ImpostorRoutine()
    {
        NetworkedPlayer localPlayer = NetworkManager.Instance.LocalPlayer;
        Gradient gradient = _killCooldownColor;
        // Same cooldown fraction as the invisibility bar, using the attack cooldown and a single
        // gradient.
        float percentage = 1 - localPlayer.AttackCooldown.CurrentTime / localPlayer.AttackCooldown.Time;
        _killBar.fillAmount = percentage;
        _killBar.color = gradient.Evaluate(percentage);
    }

    private void TimeLimitRoutine()
    {
        if (LevelManager.Instance.GameMode != LevelManager.gameMode.Multiplayer) return;
        double timeLeft = LevelManager.Instance.TimeLeft();
        // Once time-over has fired, every later call returns at once, so the time-up text stays on
        // screen.
        if (!_timeOverTriggered)
        {
            if (timeLeft <= 0)
            {
                _timeLimitText.text = _timeUpText;
                _timeOverTriggered = true;
                _onTimeOver.Invoke();
                return;
            }
        }
        else
        {
            return;
        }
        // Formats as m:ss, e.g. 125.7 seconds gives minutes 2 and seconds floor(5.7) = 5, shown as
        // 2:05.
        int minutes = Mathf.FloorToInt((float)timeLeft / 60F);
        int seconds = Mathf.FloorToInt((float)timeLeft - minutes * 60);
        string text = string.Format("{0:0}:{1:00}", minutes, seconds);
        _timeLimitText.text = text;

        // The warning fires once, on the first frame with timeLeft at or below _timeLimitWarning
        // (10 by default).
        if (!_timeWarningTriggered && timeLeft <= _timeLimitWarning)
        {
            _timeWarningTriggered = true;
            _onTimeLimitWarning.Invoke();
        }
    }

    private void Update()
    {
        if (!_ready) return;
        // After game over, the clock and bars stop updating and keep their last values.
        if (LevelManager.Instance.GameOver) return;
        TimeLimitRoutine();
        // Roles other than Crewmate and Imposter leave both bars untouched.
        switch (NetworkManager.Instance.LocalPlayer.Type)
        {
            case playerType.Crewmate:
                CrewmateRoutine();
                break;
            case playerType.Imposter:
                ImpostorRoutine();
                break;
        }
    }
}
