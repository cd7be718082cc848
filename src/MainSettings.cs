/*
 * Central settings asset for the game. It holds the player, impostor and bot prefabs, the
 * invisibility and preview ghost materials, the network send and serialization rates with their
 * lobby and match multipliers, the player limit, the sabotage cooldown, the rematch timing and
 * reward values, the scene names, the player colors and the debug window options. Every value is
 * set in the inspector and read through a matching read-only property. RuntimeInit registers the
 * asset as the provider's shared instance.
 */
using UnityEngine;
using CyviRa.Settings;

[EasySettingsAttribute("Among/MainSettings", "MainSettings", "Main Settings", new string[] { "Main, Settings" })]
public class MainSettings : EasySettingsProvider<MainSettings>
{
    // What is done when the rematch time limit runs out: leave or join.
    public enum joinGameOption
    {
        Leave,
        Join
    }



    // Each property returns the serialized field directly, so PlayerColors hands out the asset's
    // own array rather than a copy.
    public Color[] PlayerColors => _playerColors;
    public string MainMenuScene => _mainMenuScene;
    public string PlayScene => _playScene;
    public double GameVersion => _gameVersion;
    public int GeneralNetworkSendRate => _generalNetworkSendRate;
    // A byte, so the limit can never exceed 255 players.
    public byte MultiplayerMaxPlayers => _multiplayerMaxPlayers;
    public GameObject PlayerPrefab => _playerPrefab;
    public GameObject ImpostorPlayerPrefab => _impostorPlayerPrefab;
    public Material InvisibilityMaterial => _invisibilityMaterial;
    public int InvisibilityLayer => _invisibilityLayer;
    public GameObject MultiplayerUI => _multiplayerUI;
    public float SabotageTaskCooldown => _sabotageTaskCooldown;
    public bool ShowDebugWindow => _showDebugWindow;
    public GameObject DebugWindowPrefab => _debugWindowPrefab;
    public bl_MiniMapItem PlayerMinimapIcon => _playerMinimapIcon;
    public float TeammateIconSizeMultiplier => _teammateIconSizeMultiplier;
    public Material PreviewGhostMaterial => _previewGhostMaterial;
    public GameObject BotPlayerPrefab => _botPlayerPrefab;
    public string LobbyScene => _lobbyScene;
    public string ConnectionLostScene => _connectionLostScene;
    public float LobbySendRateMultiplier => _lobbySendRateMultiplier;
    public float MatchSendRateMultiplier => _matchSendRateMultiplier;
    public double RematchTimeLimit => _rematchTimeLimit;
    public joinGameOption ActionAfterTimeLimit => _actionAfterTimeLimit;
    public int GoldRewardPerMultiplayerScore => _goldRewardPerMultiplayerScore;
    public int GameplayNetworkSendRate => _gameplayNetworkSendRate;
    public int NetworkSerializationRate => _networkSerializationRate;
    public int MaxMultiplayerReward => _maxMultiplayerReward;


    [Header("General")]
    [SerializeField] private GameObject _playerPrefab;
    [SerializeField] private GameObject _impostorPlayerPrefab;
    [SerializeField] private GameObject _botPlayerPrefab;
    [SerializeField] private Material _invisibilityMaterial;
    [SerializeField] private Material _previewGhostMaterial;
    // A layer index, not a mask; Unity layers run from 0 to 31.
    [SerializeField] private int _invisibilityLayer = 4;
    [SerializeField] private float _teammateIconSizeMultiplier = .75f;

    [Space]
    [Header("Multiplayer")]
    [SerializeField] private double _gameVersion = 1;
    // Defaults to 30 against 5 for gameplay, so by default room operations send six times as often
    // as play.
    [SerializeField, Tooltip("For connecting and room related operations")] private int _generalNetworkSendRate = 30;
    [SerializeField, Tooltip("For playing the game")] private int _gameplayNetworkSendRate = 5;
    [SerializeField] private int _networkSerializationRate = 5;
    [SerializeField] private byte _multiplayerMaxPlayers = 3;
    [SerializeField] private float _sabotageTaskCooldown = 60;
    // The multipliers default to 0.5 for the lobby and 1 for a match.
    [SerializeField] private float _lobbySendRateMultiplier = 0.5f;
    [SerializeField] private float _matchSendRateMultiplier = 1;
    // Paired with _actionAfterTimeLimit, which by default joins once these 10 seconds pass.
    [SerializeField, Tooltip("Time before performing automatic option")] private double _rematchTimeLimit = 10; //time in seconds
    [SerializeField] private joinGameOption _actionAfterTimeLimit = joinGameOption.Join;
    [SerializeField, Tooltip("Gold rececived depending on score at the end of a multiplayer match")] private int _goldRewardPerMultiplayerScore = 100;
    [SerializeField] private int _maxMultiplayerReward = 500;

    [Space]
    [Header("UI")]
    [SerializeField] private GameObject _multiplayerUI;
    [SerializeField] private bl_MiniMapItem _playerMinimapIcon;

    [Header("Scenes")]
    [SerializeField] private string _mainMenuScene;
    [SerializeField] private string _playScene;
    [SerializeField] private string _lobbyScene;
    [SerializeField] private string _connectionLostScene;

    [Space]
    [Header("Customization")]
    [SerializeField] private Color[] _playerColors;

    [Space]
    [Header("Debug")]
    [SerializeField] private bool _showDebugWindow;
    [SerializeField] private GameObject _debugWindowPrefab;


    public override void RuntimeInit()
    {
        _instance = this;
    }
}
