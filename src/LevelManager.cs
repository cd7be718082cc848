using System;
using System.Collections;
using CyviRa.ExperienceSystem;
using CyviRa.Settings;
using ExitGames.Client.Photon;
using Opsive.UltimateCharacterController.Character;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene singleton of the lobby and play scenes: starts the match (local player and bots), ends it
/// with the winners, pays experience and rewards, pauses and leaves the scene.
/// </summary>
public class LevelManager : MonoBehaviour
{
    public enum gameMode { Singleplayer, Multiplayer, Lobby }

    /// <summary>
    /// One exp bar range crossed by AddExperience; reward is set only when the range ends in a
    /// level-up.
    /// </summary>
    public class LevelUpInfo
    {
        public int newLevel;
        public bool leveledUp;
        public int previousLevelExp;
        public int nextLevelExp;
        public RewardInfo reward;
    }

    public delegate void d_expGained(int oldExp, int newExp, params LevelUpInfo[] levelUps);
    public delegate void d_levelUps(params LevelUpInfo[] levelUps);

    private static LevelManager _instance;
    public static LevelManager Instance => _instance;

    // Set by MainMenu.Play before the play scene loads.
    public static int SelectedLevel;

    // Lobby is kept as set; any other value is decided at Awake (online room = Multiplayer).
    [SerializeField] private gameMode _gameMode = gameMode.Singleplayer;

    [Header("Spawn")]
    [SerializeField] private Transform[] _crewmateSpawnPoints;
    [SerializeField] private Transform[] _impostorSpawnPoints;
    [SerializeField] private float _minLevelHeight = -20f;
    [SerializeField] private AiSpawner _aiSpawner;

    [Header("Match")]
    [SerializeField, Tooltip("Seconds, when the room has no custom time limit")] private float _timeLimit = 600f;

    [Header("Scene")]
    [SerializeField] private EndGame _endGame;
    [SerializeField] private GameObject _multiplayerEndPanel;
    [SerializeField] private CameraRenderer _cameraRenderer;
    [SerializeField] private bl_MiniMapItem _playerMinimapIcon;

    public event Action<GameObject> OnPlayerSpawned;
    public event Action<bool> OnPause;
    public event Action<double> OnCountdownStarted;
    public event Action<bool> OnMatchConfirmed;
    public event d_expGained OnExpGained;
    public event d_levelUps OnDoubleRewards;

    private UltimateCharacterLocomotion _player;
    private byte _localPlayerId;
    private bool _gameOver, _gamePaused, _matchStarted, _winnersSent;
    private NetworkedPlayer.playerType _winners;
    private readonly int[] _nextSpawnPoint = new int[2];
    private int _levelReward;
    private LevelUpInfo[] _lastLevelUps;

    public gameMode GameMode => _gameMode;
    public bool GameOver => _gameOver;
    public bool GamePaused => _gamePaused;
    // 0 in single-player, where TasksManager uses 0 for the local player.
    public byte LocalPlayerId => _localPlayerId;
    public UltimateCharacterLocomotion Player => _player;
    public EndGame EndGame => _endGame;
    public CameraRenderer CameraRenderer => _cameraRenderer;
    public float MinLevelHeight => _minLevelHeight;
    public bl_MiniMapItem PlayerMinimapIcon => _playerMinimapIcon;
    public AiSpawner AiSpawner => _aiSpawner;
    public NetworkedPlayer.playerType Winners => _winners;
    public int CurrentLevel => EasySettingsProvider<LevelsSettings>.Instance.LoadPlayerLevel();

    private void Awake()
    {
        _instance = this;
        // MainMenu.Play destroys the network manager, so a single-player scene makes its own (a
        // scene copy would disconnect a network match when it destroys itself as a duplicate).
        if (!NetworkManager.Instance)
        {
            new GameObject("NetworkManager").AddComponent<NetworkManager>();
        }
        if (_gameMode != gameMode.Lobby)
        {
            _gameMode = PhotonNetwork.InRoom && !PhotonNetwork.OfflineMode ? gameMode.Multiplayer : gameMode.Singleplayer;
        }
        PhotonNetwork.IsMessageQueueRunning = true;
    }

    private void Start()
    {
        // The HUD and, when enabled, the debug window come from the settings' prefabs.
        MainSettings settings = EasySettingsProvider<MainSettings>.Instance;
        if (_gameMode != gameMode.Lobby && settings.MultiplayerUI) Instantiate(settings.MultiplayerUI);
        if (settings.ShowDebugWindow && settings.DebugWindowPrefab) Instantiate(settings.DebugWindowPrefab);

        NetworkManager.Instance.OnEndGameEvent += OnEndGame;
        NetworkManager.Instance.OnHostFireRematch += OnHostFireRematch;
        NetworkManager.Instance.OnNetworkDisconnected += OnNetworkDisconnected;
        if (TaskList.Instance)
        {
            // Raised only outside multiplayer; there the master sends the winners itself.
            TaskList.Instance.OnFinishedTasks.AddListener(() => SendWinnersEvent(NetworkedPlayer.playerType.Crewmate));
        }

        if (_gameMode != gameMode.Singleplayer || PhotonNetwork.InRoom)
        {
            StartCoroutine(SpawnRoutine());
        }
        else
        {
            // Single-player: an offline room, the match starts once it is joined.
            NetworkManager.Instance.OnRoomJoined += OnRoomJoined;
            if (PhotonNetwork.OfflineMode)
            {
                CreateOfflineRoom();
            }
            else
            {
                NetworkManager.Instance.OnGoOnline += CreateOfflineRoom;
                PhotonNetwork.OfflineMode = true;
            }
        }
    }

    private void OnDestroy()
    {
        if (!NetworkManager.Instance) return;

        NetworkManager.Instance.OnEndGameEvent -= OnEndGame;
        NetworkManager.Instance.OnHostFireRematch -= OnHostFireRematch;
        NetworkManager.Instance.OnNetworkDisconnected -= OnNetworkDisconnected;
        NetworkManager.Instance.OnRoomJoined -= OnRoomJoined;
        NetworkManager.Instance.OnGoOnline -= CreateOfflineRoom;
    }

    private void Update()
    {
        // Only the master ends a match on time, and only a multiplayer one (the single-player HUD shows no clock).
        if (_matchStarted && !_gameOver && _gameMode == gameMode.Multiplayer && PhotonNetwork.IsMasterClient && TimeLeft() <= 0)
        {
            SendWinnersEvent(NetworkedPlayer.playerType.Imposter);
        }
    }

    private void CreateOfflineRoom()
    {
        NetworkManager.Instance.OnGoOnline -= CreateOfflineRoom;
        NetworkManager.Instance.CreateRoom("Singleplayer");
    }

    private void OnRoomJoined()
    {
        NetworkManager.Instance.OnRoomJoined -= OnRoomJoined;
        StartCoroutine(SpawnRoutine());
    }

    /// <summary>
    /// Waits a frame so every scene listener has started, then spawns the local player and, on the
    /// master, the bots: the level's impostors in single-player, the room's bots in multiplayer.
    /// </summary>
    private IEnumerator SpawnRoutine()
    {
        yield return null;

        if (_gameMode != gameMode.Lobby && PhotonNetwork.IsMasterClient)
        {
            NetworkManager.Instance.RoomSettings.MatchStartTime.Set(PhotonNetwork.Time);
            NetworkManager.Instance.RoomSettings.SaveSettings();
            _matchStarted = true;
        }

        NetworkManager.Instance.SpawnPlayer((byte)PhotonNetwork.LocalPlayer.ActorNumber, OnLocalPlayerSpawned);

        if (!PhotonNetwork.IsMasterClient) yield break;

        if (_gameMode == gameMode.Singleplayer)
        {
            LevelsSettings.LevelData level = EasySettingsProvider<LevelsSettings>.Instance.GenerateLevelData(SelectedLevel);
            SpawnBots(NetworkedPlayer.playerType.Imposter, level.enemies);
            // The level's stats: a speed on top of the bots' own, and the range and wait they roam with.
            foreach (NetworkedPlayer bot in NetworkManager.Instance.GetImpostors())
            {
                bot.Locomotion.MotorAcceleration += new Vector3(level.speed, 0f, level.speed);
                AiControllerData data = bot.GetComponent<AiController>().Data;
                data.RoamRange = level.roamRange;
                data.RoamWait = level.roamWait;
            }
        }
        else if (_gameMode == gameMode.Multiplayer && NetworkManager.Instance.RoomSettings.CustomSettings.Get())
        {
            SpawnBots(NetworkedPlayer.playerType.Imposter, NetworkManager.Instance.RoomSettings.ImpostorBots.Get());
            SpawnBots(NetworkedPlayer.playerType.Crewmate, NetworkManager.Instance.RoomSettings.CrewmateBots.Get());
        }
    }

    private void SpawnBots(NetworkedPlayer.playerType role, int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            NetworkManager.Instance.SpawnBot(role);
        }
    }

    private void OnLocalPlayerSpawned(GameObject player)
    {
        _player = player.GetComponent<UltimateCharacterLocomotion>();
        if (_gameMode != gameMode.Singleplayer)
        {
            _localPlayerId = player.GetComponent<NetworkedPlayer>().Id;
        }
        if (_gameMode != gameMode.Lobby)
        {
            _endGame.ShowCursor(false);
            MusicManager.Instance.MusicMode(MusicManager.musicMode.Idle);
        }

        OnPlayerSpawned?.Invoke(player);
    }

    #region Spawn points
    private Transform[] SpawnPoints(NetworkedPlayer.playerType role)
    {
        return role == NetworkedPlayer.playerType.Imposter ? _impostorSpawnPoints : _crewmateSpawnPoints;
    }

    /// <summary>
    /// Hands out the role's spawn points in turn (master only).
    /// </summary>
    public byte GetNextSpawnPoint(NetworkedPlayer.playerType role)
    {
        return (byte)(_nextSpawnPoint[(int)role]++ % SpawnPoints(role).Length);
    }

    public Transform GetSpawnPoint(byte point, NetworkedPlayer.playerType role)
    {
        Transform[] points = SpawnPoints(role);
        return points[point % points.Length];
    }
    #endregion

    #region Lobby
    /// <summary>
    /// Master: tells the others to start the countdown and starts its own.
    /// </summary>
    public void StartMatch()
    {
        NetworkManager.Instance.StartMatch();
        StartCountdown(PhotonNetwork.Time);
    }

    public void StartCountdown(double timestamp)
    {
        OnCountdownStarted?.Invoke(timestamp);
    }

    /// <summary>
    /// The countdown ended (true: the play scene loads) or the host cancelled it (false).
    /// </summary>
    public void ConfirmMatchStart(bool confirm)
    {
        OnMatchConfirmed?.Invoke(confirm);
        if (confirm)
        {
            NetworkManager.Instance.LockRoom();
            LoadPlayScene();
        }
    }
    #endregion

    #region Match
    public double TimeLeft()
    {
        RoomSettings settings = NetworkManager.Instance.RoomSettings;
        double limit = settings.CustomSettings.Get() ? settings.TimeLimit.Get() * 60d : _timeLimit;
        return settings.MatchStartTime.Get() + limit - PhotonNetwork.Time;
    }

    /// <summary>
    /// Every client ends the match when the event comes back (OnEndGame); sent once per match.
    /// </summary>
    public void SendWinnersEvent(NetworkedPlayer.playerType winners)
    {
        if (_winnersSent || _gameOver) return;
        _winnersSent = true;

        PhotonNetwork.RaiseEvent((byte)NetworkManager.NetworkEvents.BroadcastEndGame, (byte)winners, new RaiseEventOptions
        {
            Receivers = ReceiverGroup.All
        }, SendOptions.SendReliable);
        PhotonNetwork.SendAllOutgoingCommands();
    }

    /// <summary>
    /// Called after every kill: impostors win once no crewmate is alive (decided by the master).
    /// </summary>
    public void TrySetGame()
    {
        if (_gameOver || _gameMode == gameMode.Lobby || !PhotonNetwork.IsMasterClient) return;

        if (NetworkManager.Instance.TotalCrewmates() == 0)
        {
            SendWinnersEvent(NetworkedPlayer.playerType.Imposter);
        }
    }

    private void OnEndGame(NetworkedPlayer.playerType winners)
    {
        if (_gameOver) return;
        _gameOver = true;
        _winners = winners;
        InputManager.Instance?.EnableInput(false);

        if (_gameMode == gameMode.Multiplayer)
        {
            // The panel pays its own gold and experience.
            _multiplayerEndPanel.SetActive(true);
            return;
        }

        bool won = NetworkManager.Instance.LocalPlayer.Type == winners;
        if (won)
        {
            _levelReward = EasySettingsProvider<LevelsSettings>.Instance.GetLevelReward(SelectedLevel);
            EasySettingsProvider<ShopSettings>.Instance.AddPlayerMoney(_levelReward);
            _endGame.OnWin();
        }
        else
        {
            _endGame.OnLose();
        }
        AddExperience(won ? EasySettingsProvider<LevelsSettings>.Instance.WinningExp : EasySettingsProvider<LevelsSettings>.Instance.LosingExp);
    }

    public void DelayEvent(Action action, float delay)
    {
        StartCoroutine(Delay());
        IEnumerator Delay()
        {
            yield return new WaitForSeconds(delay);
            action();
        }
    }

    public void Pause(bool pause)
    {
        _gamePaused = pause;
        // A network match keeps running while its menu is open.
        if (_gameMode == gameMode.Singleplayer) Time.timeScale = pause ? 0f : 1f;
        InputManager.Instance?.EnableInput(!pause);
        if (_endGame) _endGame.ShowCursor(pause);
        OnPause?.Invoke(pause);
    }
    #endregion

    #region Rewards
    /// <summary>
    /// Adds and saves the experience and the reached level, pays every level-up reward and raises
    /// OnExpGained with one entry per exp range crossed (the last one is the current level).
    /// </summary>
    public void AddExperience(int exp)
    {
        ExpSystem expSystem = EasySettingsProvider<LevelsSettings>.Instance.ExpSystem;
        int oldExp = EasySettingsProvider<ShopSettings>.Instance.PlayerExpPath.Value;
        int newExp = oldExp + exp;
        int newLevel = 0, remainder = 0;
        int levelsGained = expSystem.GainExperience(oldExp, exp, ref newLevel, ref remainder);

        LevelUpInfo[] levelUps = new LevelUpInfo[levelsGained + 1];
        for (int i = 0; i < levelUps.Length; i++)
        {
            int level = newLevel - levelsGained + i;
            LevelUpInfo info = new LevelUpInfo
            {
                leveledUp = i < levelsGained,
                newLevel = i < levelsGained ? level + 1 : level,
                previousLevelExp = expSystem.GetExperienceForLevel(level),
                nextLevelExp = expSystem.GetExperienceForLevel(level + 1)
            };
            if (info.leveledUp)
            {
                info.reward = expSystem.GetReward(info.newLevel);
                PayReward(info.reward);
            }
            levelUps[i] = info;
        }

        EasySettingsProvider<ShopSettings>.Instance.SavePlayerExp(newExp);
        EasySettingsProvider<LevelsSettings>.Instance.SavePlayerLevel(newLevel);
        _lastLevelUps = levelsGained > 0 ? levelUps : null;

        OnExpGained?.Invoke(oldExp, newExp, levelUps);
    }

    /// <summary>
    /// A special reward is a hat of that price when one exists, any other reward is money.
    /// </summary>
    private void PayReward(RewardInfo reward)
    {
        ShopSettings shop = EasySettingsProvider<ShopSettings>.Instance;
        if (reward.special && shop.GetRandomHatByPrice(reward.value, out int hat))
        {
            shop.UnlockHat(hat);
        }
        else
        {
            shop.AddPlayerMoney(reward.value);
        }
    }

    /// <summary>
    /// Pays the last level-up rewards once more (once).
    /// </summary>
    public void DoubleLevelUpRewards()
    {
        if (_lastLevelUps == null) return;

        LevelUpInfo[] levelUps = _lastLevelUps;
        _lastLevelUps = null;
        for (int i = 0; i < levelUps.Length; i++)
        {
            if (levelUps[i].reward != null) PayReward(levelUps[i].reward);
        }
        OnDoubleRewards?.Invoke(levelUps);
    }

    /// <summary>
    /// After a rewarded ad: pays the single-player level reward again (once). The multiplayer end
    /// reward is doubled by MultiplayerEndPanel itself.
    /// </summary>
    public void DoubleReward()
    {
        if (_gameMode != gameMode.Singleplayer || _levelReward <= 0) return;

        EasySettingsProvider<ShopSettings>.Instance.AddPlayerMoney(_levelReward);
        _levelReward = 0;
    }
    #endregion

    #region Leave
    private void OnHostFireRematch(double timestamp)
    {
        AcceptRematch();
    }

    public void AcceptRematch()
    {
        LoadPlayScene();
    }

    public void RestartGame()
    {
        LoadPlayScene();
    }

    public void MainMenu()
    {
        EndMatch();
        if (_gameMode != gameMode.Singleplayer && PhotonNetwork.InRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
        MusicManager.Instance.MusicMode(MusicManager.musicMode.Menu);
        SceneManager.LoadScene(EasySettingsProvider<MainSettings>.Instance.MainMenuScene);
    }

    /// <summary>
    /// A dropped connection shows the connection-lost scene; a disconnect the game asked for itself
    /// (leaving, going offline) does not count.
    /// </summary>
    private void OnNetworkDisconnected(DisconnectCause cause)
    {
        if (cause == DisconnectCause.DisconnectByClientLogic) return;
        SceneManager.LoadScene(EasySettingsProvider<MainSettings>.Instance.ConnectionLostScene);
    }

    private void LoadPlayScene()
    {
        EndMatch();
        PhotonNetwork.LoadLevel(EasySettingsProvider<MainSettings>.Instance.PlayScene);
    }

    /// <summary>
    /// Before leaving the scene: game over (players skip their own cleanup), time runs again and
    /// the network manager forgets this match's players.
    /// </summary>
    private void EndMatch()
    {
        _gameOver = true;
        Time.timeScale = 1f;
        if (PhotonNetwork.InRoom) NetworkManager.Instance.ResetState();
    }
    #endregion
}
