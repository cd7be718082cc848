/*
 * Drives one bot through UpdateManager's fixed step, but only on the owning client while the bot
 * is alive and the game is not over. Each step first runs the current behavior and then feeds the
 * movement and rotation input that behaviors set into the character locomotion. It then checks at
 * most one other player for sight, cycling through NetworkManager's player list across ticks.
 * Behaviors work through Data, SetBehavior, the input setters, CanSeeTarget and TryRandomChance.
 * AiControllerData is the per-bot state that behaviors read and write.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Opsive.UltimateCharacterController.Character;
using CyviRa.Tools;

public class AiController : MonoBehaviour, IUpdateable
{
    [SerializeField] private AiBehaviorBase _defaultBehavior;
    /// <summary>
    /// Seconds between behavior think ticks, handed to Data.ThinkRate in Init.
    /// </summary>
    [SerializeField] private float _thinkRate = 0.1f;
    /// <summary>
    /// Multiplies the rotation input; CopySettings also scales it by the room's speed setting.
    /// </summary>
    [SerializeField] private float _rotationSpeed = 1000f;

    [Space]
    [SerializeField, Header("Awareness")] private LayerMask _visionLayer;
    /// <summary>
    /// Seconds between vision ticks; each tick looks at one player.
    /// </summary>
    [SerializeField] private double _visionRate = 0.5d;
    [SerializeField] private Vector3 _eyesOffset = new Vector3(0, 0.5f, 0.5f);
    /// <summary>
    /// Vector3.Angle is measured from forward, so 100 allows a 200° cone.
    /// </summary>
    [SerializeField] private float _visionAngle = 100f;

    private AiControllerData _data = new AiControllerData();
    private AiBehaviorBase _currentBehavior;
    private NetworkedPlayer _networkedPlayer;
    /// <summary>
    /// Lets Start skip the default behavior when one was already set.
    /// </summary>
    private bool _behaviorSet;

    //Character Ai.
    private UltimateCharacterLocomotion _locomotion;
    private Vector2 _movementInput;
    private float _rotationInput;

    /// <summary>
    /// TryRandomChance rolls at most once per this many seconds.
    /// </summary>
    private const float _randomChanceRate = 1f;
    private double _lastVision;
    private double _lastRandomChance;
    /// <summary>
    /// Round-robin index into NetworkManager.Instance.PlayerInstances.
    /// </summary>
    private int _currentTargetIndex;

    private bool _init;

    public AiControllerData Data => _data;
    public NetworkedPlayer.playerType Role => _networkedPlayer.Type;
    public NetworkedPlayer NetworkedPlayer => _networkedPlayer;

    private void Awake()
    {
        _networkedPlayer = GetComponent<NetworkedPlayer>();
        _networkedPlayer.SetAiControlled(true);

        _locomotion = GetComponent<UltimateCharacterLocomotion>();
        // Runs the one-time Init and subscribes to host migration.
        Init();

        NetworkManager.Instance.OnHostMigration += OnHostMigration;
    }

    private void Start()
    {
        // Only the owning client starts the default behavior.
        if (!_behaviorSet && _defaultBehavior && _networkedPlayer.PhotonView.IsMine)
        {
            SetBehavior(_defaultBehavior);
        }
    }

    /// <summary>
    /// Guarded so that both Awake and SetBehavior can call it and Data is built once.
    /// </summary>
    private void Init()
    {
        if (_init) return;

        _init = true;

        _data = new AiControllerData();
        _data.Init(_thinkRate);

        // Both clocks start at load time, so the first roll waits 1 s and the first scan waits
        // _visionRate.
        _lastVision = _lastRandomChance = Time.timeSinceLevelLoadAsDouble;
    }

    private void OnEnable()
    {
        // Registers with UpdateManager, which calls ManagedFixedUpdate.
        UpdateManager.Instance?.AddUpdateable(this);
    }

    private void OnDisable()
    {
        UpdateManager.Instance?.RemoveUpdateable(this);
    }

    private void OnDestroy()
    {
        // Hands control of the player back and drops the host migration handler.
        _networkedPlayer.SetAiControlled(false);

        if (NetworkManager.Instance)
            NetworkManager.Instance.OnHostMigration -= OnHostMigration;
    }

    /// <summary>
    /// Picks the impostor or crewmate speed setting from the room, uses it as an index into
    /// PlayerSpeeds and returns that entry's AiRotationMultiplier.
    /// </summary>
    private float LoadRotationSpeed() => CyviRa.Settings.EasySettingsProvider<CustomRoomSettings>.Instance.PlayerSpeeds[(int)(_networkedPlayer.Type == NetworkedPlayer.playerType.Imposter ? NetworkManager.Instance.RoomSettings.ImpostorSpeed.Get() : NetworkManager.Instance.RoomSettings.CrewmateSpeed.Get())].AiRotationMultiplier;

    private void OnHostMigration()
    {
        _locomotion.enabled = true;
    }

    /// <summary>
    /// The old behavior exits before the new one is assigned and started. A behavior that switches
    /// again inside OnStart, as GoInvisibleBehavior does, therefore leaves its own choice in place.
    /// </summary>
    public void SetBehavior(AiBehaviorBase behavior)
    {
        Init();

        _behaviorSet = behavior;

        _currentBehavior?.OnExit(this);
        _currentBehavior = behavior;
        _currentBehavior?.OnStart(this);
    }

    /// <summary>
    /// Copies tuning from another controller. Rotation speed is scaled by the room multiplier, e.g.
    /// 1000 × 1.5 = 1500. With withBehavior, the behavior is assigned without OnExit or OnStart.
    /// </summary>
    public void CopySettings(AiController from, bool withBehavior = false)
    {
        _thinkRate = from._thinkRate;
        _rotationSpeed = from._rotationSpeed * LoadRotationSpeed();
        _visionLayer = from._visionLayer;
        _visionRate = from._visionRate;
        _eyesOffset = from._eyesOffset;
        _visionAngle = from._visionAngle;

        if (withBehavior)
        {
            _currentBehavior = _defaultBehavior = from._defaultBehavior;
        }
    }

    public void SetMovementInput(Vector2 input)
    {
        // Keeps direction and caps length, e.g. (1,1) becomes about (0.707,0.707).
        _movementInput = Vector2.ClampMagnitude(input, 1);
    }

    public void SetRotationInput(float input)
    {
        _rotationInput = Mathf.Clamp(input, -1f, 1f);
    }

    /// <summary>
    /// Within 1 s of the last roll this returns false, even for chances of 1. Otherwise it rolls in
    /// 0 to 0.99.
    /// </summary>
    public bool TryRandomChance(float chances)
    {
        if (Time.timeSinceLevelLoadAsDouble - _lastRandomChance < _randomChanceRate) return false;

        _lastRandomChance = Time.timeSinceLevelLoadAsDouble;

        return Random.Range(0f, _randomChanceRate - 0.01f) < chances;
    }

    private void LocomotionRoutine()
    {
        if (!_locomotion.enabled) return;

        // Rotation input in −1 to 1 is scaled by _rotationSpeed.
        _locomotion.Move(_movementInput.x, _movementInput.y, _rotationInput * _rotationSpeed);
    }

    /// <summary>
    /// A player who is skipped as self, same type, dead or invisible only advances the index. The
    /// recursive call returns at once, because _lastVision was just set, so the next player is
    /// looked at on a later tick.
    /// </summary>
    private void VisionRoutine()
    {
        if (Time.timeSinceLevelLoadAsDouble - _lastVision > _visionRate)
        {
            _lastVision = Time.timeSinceLevelLoadAsDouble;

            if (!_currentBehavior.ValidateVision(this)) return;

            // Wraps the index if the player list shrank since the last tick.
            if (_currentTargetIndex >= NetworkManager.Instance.PlayerInstances.Count)
                _currentTargetIndex = 0;

            if (NetworkManager.Instance.PlayerInstances[_currentTargetIndex].PhotonView.ViewID == _networkedPlayer.PhotonView.ViewID
                || NetworkManager.Instance.PlayerInstances[_currentTargetIndex].Type == _networkedPlayer.Type 
                || NetworkManager.Instance.PlayerInstances[_currentTargetIndex].Dead
                || NetworkManager.Instance.PlayerInstances[_currentTargetIndex].IsInvisible)
            {
                _currentTargetIndex++;

                // Reset the loop
                if (_currentTargetIndex >= NetworkManager.Instance.PlayerInstances.Count)
                {
                    _currentTargetIndex = 0; return;
                }

                VisionRoutine();

                return;
            }

            Debug.DrawLine(transform.TransformPoint(_eyesOffset), NetworkManager.Instance.PlayerInstances[_currentTargetIndex].transform.position, Color.red, 0.5f);

            if (CheckVisionAngle(NetworkManager.Instance.PlayerInstances[_currentTargetIndex].transform))
            {
                // Sight requires the first collider hit on the vision layer to belong to the same
                // player by view ID; anything nearer blocks it, and no hit means no sighting.
                if (Physics.Linecast(transform.TransformPoint(_eyesOffset), NetworkManager.Instance.PlayerInstances[_currentTargetIndex].transform.position, out RaycastHit hit, _visionLayer, QueryTriggerInteraction.Ignore))
                {
                    if (NetworkedPlayer.WorldPlayers.TryGetValue(hit.collider.gameObject, out NetworkedPlayer otherPlayer))
                    {
                        if (NetworkManager.Instance.PlayerInstances[_currentTargetIndex].PhotonView.ViewID == otherPlayer.PhotonView.ViewID)
                        {
                            //Found other player
                            _currentBehavior.SeeOpponentBehavior(this, otherPlayer);
                        }
                    }
                }
            }

            // Advances to the next player whether or not this one was seen.
            _currentTargetIndex++;
        }
    }

    private bool CheckVisionAngle(Transform target)
    {
        // Measured from the body position, not the eyes.
        return Vector3.Angle(target.position - transform.position, transform.forward) <= _visionAngle; 
    }

    /// <summary>
    /// Unthrottled check that behaviors use on demand, without the type filter of the scan.
    /// </summary>
    public bool CanSeeTarget(NetworkedPlayer target)
    {
        if (target.IsInvisible || target.Dead) return false;

        if (!CheckVisionAngle(target.transform)) return false;

        Debug.DrawLine(transform.TransformPoint(_eyesOffset), target.transform.position, Color.yellow, 0.5f);

        if (Physics.Linecast(transform.TransformPoint(_eyesOffset), target.transform.position, out RaycastHit hit, _visionLayer, QueryTriggerInteraction.Ignore))
        {
            if (NetworkedPlayer.WorldPlayers.TryGetValue(hit.collider.gameObject, out NetworkedPlayer otherPlayer) && otherPlayer.PhotonView.ViewID == target.PhotonView.ViewID)
            {
                return true;
            }
        }

        return false;
    }

    public void ManagedFixedUpdate()
    {
        if (!_networkedPlayer.PhotonView.IsMine) return;

        if (LevelManager.Instance.GameOver) return;

        if (_networkedPlayer.Dead) return;

        // The behavior runs first, so inputs it sets are applied in the same step.
        _currentBehavior.OnUpdate(this);

        LocomotionRoutine();
        VisionRoutine();
    }

    public void ManagedUpdate()
    {
    }

    private void OnDrawGizmosSelected()
    {
        _currentBehavior.OnGizmos(this);
    }
}

/// <summary>
/// Per-bot scratch state whose fields each behavior uses in its own way. For example,
/// ChaseCrewmateBehavior uses Timer for path updates, TimerC as its forget timer and Evaluation as
/// a lost-target flag.
/// </summary>
[System.Serializable]
public class AiControllerData
{
    public Vector3 Target;
    public GameObject TargetObject;
    public Vector3 PointA;
    public Vector3[] Points;
    public NavMeshPath Path;
    /// <summary>
    /// −1 after Init and 0 after each CalculatePath.
    /// </summary>
    public int Index;

    public CyviRa.Utilities.Timer ThinkRate;
    public CyviRa.Utilities.Timer Timer;
    public CyviRa.Utilities.Timer StuckTimer;
    public CyviRa.Utilities.Timer TimerC;

    public NetworkedPlayer Opponent;
    public NetworkedPlayer PreviousOpponent;
    public bool Evaluation;
    public bool EvaluationB;

    public BaseTask Task;

    public double TimeStamp;

    public List<Vector3> PathPoints = new List<Vector3>();

    // A single-player bot's roam range and wait from its level (LevelManager); 0 keeps the behavior's own.
    public float RoamRange, RoamWait;

    public void Init(float thinkRate)
    {
        Target = Vector3.zero;
        Points = new Vector3[0];
        // CalculatePath writes into this path, so it must exist first.
        Path = new NavMeshPath();
        Index = -1;

        ThinkRate = new CyviRa.Utilities.Timer(thinkRate);
        ThinkRate.ResetRandom();

        Timer = new CyviRa.Utilities.Timer(1);
        Timer.Reset();

        StuckTimer = new CyviRa.Utilities.Timer(1);
        StuckTimer.Reset();

        TimerC = new CyviRa.Utilities.Timer(1f);
        TimerC.Reset();

        Evaluation = false;
        EvaluationB = false;

        TimeStamp = 0;
    }
}
