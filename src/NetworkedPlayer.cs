/*
 * Runs one networked player character, crewmate or imposter, both on the client that owns it and
 * as a remote copy on every other client. OnPhotonInstantiate reads the spawn data, calls Init to
 * create a separate avatar object, and registers the player in a shared lookup and with the update
 * manager. ManagedUpdate then runs input, hiding, invisibility and kill logic, and
 * ManagedFixedUpdate runs the network writer. The owner samples states per receiver, turns them
 * into movement deltas and sends them at a rate that depends on distance. Remote copies rebuild
 * states from those deltas in NetworkPlayerUpdateRead and interpolate toward them in
 * AvatarRoutine, while reliable position broadcasts snap them into place and RPCs drive
 * invisibility and ghost state.
 */
using AmongUs.Utilities;
using CyviRa.Settings;
using CyviRa.Tools;
using CyviRa.Utilities;
using ExitGames.Client.Photon;
using Opsive.Shared.Game;
using Opsive.Shared.Input.ControlFreak;
using Opsive.UltimateCharacterController.Camera;
using Opsive.UltimateCharacterController.Character;
using Opsive.UltimateCharacterController.Character.Abilities;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using UnityEngine;
using Opsive.UltimateCharacterController.Traits;
using static UnityEngine.EventSystems.EventTrigger;
using ControlFreak2;

/// <summary>
/// Init and OnPhotonInstantiate fetch these three components with GetComponent and use them without
/// null checks, so the attribute keeps them present on the object.
/// </summary>
[RequireComponent(typeof(UltimateCharacterLocomotion), typeof(CharacterHealth), typeof(PhotonView))]
public class NetworkedPlayer : MonoBehaviour, IPunObservable, IPunInstantiateMagicCallback, IUpdateable
{
    /// <summary>
    /// Signature of OnDeath, which PerformDeath invokes and OnDestroy invokes again unless the game
    /// is over.
    /// </summary>
    public delegate void d_player(NetworkedPlayer player);

    /// <summary>
    /// The type chooses which routine ManagedUpdate runs and which room speed setting is used to
    /// index PlayerSpeeds.
    /// </summary>
    public enum playerType : byte
    {
        Crewmate,
        Imposter
    }

    /// <summary>
    /// Bookkeeping the owner keeps for one receiver; _syncTargets holds one per entry of
    /// NetworkManager's PlayerList, at the same index.
    /// </summary>
    [Serializable]
    public class TargetSyncData
    {
        /// <summary>
        /// Countdown that starts at 0 and gets 1 added each time it runs out; when it reaches zero
        /// or below, the current state may be appended to StatesQueue, so the first fixed step
        /// always enqueues.
        /// </summary>
        public float QueueRate;
        /// <summary>
        /// Forces the first state into StatesQueue even if nothing moved, so a new receiver always
        /// gets a starting point.
        /// </summary>
        public bool New = true;
        /// <summary>
        /// Countdown toward the next send to this receiver; it gets 1 added rather than reset, so
        /// leftover time carries into the next period.
        /// </summary>
        public float Timer = 1f;
        /// <summary>
        /// Scratch list rebuilt from StatesQueue at each send and cleared after serialization.
        /// </summary>
        public List<MovementDelta> DeltasQueue = new List<MovementDelta>();
        /// <summary>
        /// States gathered since the last send; element 0 is the base that the first delta and the
        /// initial network state come from.
        /// </summary>
        public List<NetworkedPlayerState> StatesQueue = new List<NetworkedPlayerState>();
    }

    //Settings
    [SerializeField] private playerType _type;
    /// <summary>
    /// Instantiated in Init as the visible body; InstantiateAvatar uses it while the player is
    /// alive.
    /// </summary>
    [SerializeField] private CharacterAvatar _playerAvatar;
    /// <summary>
    /// Replaces the body in GhostState, and is what InstantiateAvatar returns once the player is
    /// dead.
    /// </summary>
    [SerializeField] private CharacterAvatar _ghostAvatar;
    /// <summary>
    /// Height added above the root whenever the avatar is placed, for both the parented local
    /// avatar and the unparented remote ones.
    /// </summary>
    [SerializeField] private float _avatarVerticalOffset;
    [SerializeField] private ParticleSystem _invisibleActivationEffect;
    [SerializeField] private AudioSource _invisibleActivationSFX;

    /// <summary>
    /// Scales the room's network lerp speed in GetNetworkLerpMultiplier and the speed at which a
    /// dead body follows its root in AvatarRoutine.
    /// </summary>
    [SerializeField] private float _avatarLerpSpeedMultiplier = 1f;
    [SerializeField] private float _maxAbsoluteLerpSpeed = 5f;
    /// <summary>
    /// Degrees per second that a remote avatar turns toward its root's rotation.
    /// </summary>
    [SerializeField] private float _avatarRotationSpeed = 180f;
    [Header("Animations"), Space]
    [SerializeField] private float _walkAnimationSpeedThreshold = 0.0005f;
    /// <summary>
    /// First hiding stage: started when a hide request is answered and ticked in HideRoutine until
    /// it settles the hidden state.
    /// </summary>
    [SerializeField] private Timer _hideDelay = new Timer(1f);
    /// <summary>
    /// Second hiding stage, started once hiding is accepted; when it ends, avatar visibility is
    /// refreshed.
    /// </summary>
    [SerializeField] private Timer _hideDissapearDelay = new Timer(1f);
    /// <summary>
    /// Extra lerp factor used only for the local player and for a dead body following its root.
    /// </summary>
    [SerializeField] private float _localLerpMultiplier = 5f;
    private float _animatorSpeed;

    [Header("Crewmate Settings"), Space]
    [SerializeField] private KeyCode _hideButton = KeyCode.F;
    [SerializeField] private KeyCode _invisibleButton = KeyCode.Space;
    [SerializeField] private Timer _invisibleCooldown = new Timer(30f);
    [SerializeField] private Timer _invisibleDuration = new Timer(10f);

    [Header("Imposter Settings"), Space]
    [SerializeField] private Timer _attackCooldown = new Timer(3f);
    [SerializeField] private KeyCode _killButton = KeyCode.Space;
    [SerializeField] private float _attackRange = 4f;
    /// <summary>
    /// Layer 0 only, which is Unity's Default layer.
    /// </summary>
    [SerializeField] private LayerMask _attackLayer = (1 << 0);
    /// <summary>
    /// Local offset turned into world space with TransformPoint, giving the centre of the attack
    /// overlap sphere.
    /// </summary>
    [SerializeField] private Vector3 _attackOffset = Vector3.up;
    /// <summary>
    /// Seconds the kill coroutine waits before turning the victim into a ghost and giving control
    /// back.
    /// </summary>
    [SerializeField] private float _killDuration = 5f;

    private float _networkLerpTime;
    /// <summary>
    /// When the avatar is at least this far from the root, it jumps there instead of easing.
    /// </summary>
    [SerializeField] private float _snapDistance = 5f;
    /// <summary>
    /// Delay between SwapGhostAvatar and ReviveGhost.
    /// </summary>
    [SerializeField] private float _ghostControlsCooldown= 5f;
    private List<NetworkedPlayer> _updateableTargets = new List<NetworkedPlayer>();
    public List<TargetSyncData> _syncTargets = new List<TargetSyncData>();
    /// <summary>
    /// Seconds of send period per unit of distance; the period is clamped between _maxSendRate and
    /// _minSendRate.
    /// </summary>
    [Header("Network"), SerializeField] public float _sendRateByDistance = 0.1f;
    [SerializeField] private float _minSendRate = 2f;
    [SerializeField] private float _maxSendRate = 0.1f;
    /// <summary>
    /// Seconds of enqueue period per unit of distance, clamped between _maxQueueRate and
    /// _minQueueRate, so nearer receivers get denser samples.
    /// </summary>
    [SerializeField] private float _syncQueueRateByDistance = 0.1f;
    [SerializeField] private float _minQueueRate = 0.5f;
    [SerializeField] private float _maxQueueRate = 0.05f;

    //Inputs
    private CharacterAvatar _avatar;

    //Components
    private PlayerSkinner _skinner;
    private ControlFreakInput _controls;
    private UltimateCharacterLocomotion _locomotion;
    private UltimateCharacterLocomotionHandler _locomotionHandler;
    private CameraController _cameraController;
    private Teleport _hideAbility;

    //World
    private static Collider[] _overlapHits = new Collider[60];
    /// <summary>
    /// Static and shared by all players. Both the root and the capsule collider's GameObject map to
    /// the same player, so a physics hit on the collider finds its owner. Init adds both keys and
    /// OnDisable removes them.
    /// </summary>
    private static Dictionary<GameObject, NetworkedPlayer> _worldPlayers = new Dictionary<GameObject, NetworkedPlayer>();
    /// <summary>
    /// _thisPosition is the root position that the sync code reads and writes; the avatar positions
    /// hold the smoothed body position that lags behind it.
    /// </summary>
    private Vector3 _avatarPosition, _oldAvatarPosition, _thisPosition;
    /// <summary>
    /// Starts true so that, in HideRoutine, a hide delay ending without a confirmed spot counts as
    /// not hidden.
    /// </summary>
    private bool _hideSpotRejected = true;

    //Controls
    private ImpostorAI _aiControls;

    //Other Components         
    private CapsuleCollider _collider;

    //Player Status
    private bool _dead, _ghost, _hiden, _killing;
    public d_player OnDeath;
    public playerType Type => _type;
    public PhotonView PhotonView => _view;
    public bool Dead => _dead;
    public bool Ghost => _ghost;
    public Timer InvisibleCooldown => _invisibleCooldown;
    public Timer InvisibleDuration => _invisibleDuration;
    /// <summary>
    /// Invisibility lasts exactly as long as the duration timer runs, and that timer is started by
    /// ResponseInvisibleAbilityClient.
    /// </summary>
    public bool IsInvisible => _invisibleDuration.Running;
    public CharacterAvatar Avatar => _avatar;
    public Timer AttackCooldown => _attackCooldown;

    /// <summary>
    /// The local human player uses the level's own icon; everyone else, bots included, uses the
    /// icon made in AssignIconRoutine, which stays null until that routine runs.
    /// </summary>
    public bl_MiniMapItem MinimapIcon
    {
        get
        {
            if (_view.IsMine && !_spawnedBot)
            {
                return LevelManager.Instance.PlayerMinimapIcon;
            }

            return _minimapIcon;
        }
    }

    /// <summary>
    /// Compares view IDs with the NetworkManager's local player and is false while none exists. An
    /// owned bot has IsMine true but is not the local player, which is why the code checks both
    /// properties.
    /// </summary>
    public bool IsLocalPlayer
    {
        get
        {
            if (!NetworkManager.Instance.LocalPlayer) return false;

            return NetworkManager.Instance.LocalPlayer.PhotonView.ViewID == _view.ViewID;
        }
    }

    public bool RequestingHide => _requestingHide;
    public bool HideSpotRejected => _hideSpotRejected;

    public HidingPlace HidingSpotTrigger => _hidingSpotTrigger;
    public float AvatarVerticalOffset => _avatarVerticalOffset;
    public bool AiControlled => _aiControlled;
    public static Dictionary<GameObject, NetworkedPlayer> WorldPlayers => _worldPlayers;
    public float AttackRange => _attackRange;

    //Hide Status
    public bool Hiden => _hiden;

    //Network
    private byte _id;
    private PhotonView _view;
    private int _color, _hat;
    private bool _spawnedBot = false;
    private NetworkedPlayerStats _stats;
    /// <summary>
    /// On the owner these are the current and previous sampled states; on remote copies they are
    /// the two ends of the current interpolation step.
    /// </summary>
    private NetworkedPlayerState _state, _prevState; //Client (Owner) State and Last State
    /// <summary>
    /// Deltas from the last state event; _syncQueueIndex walks them in NetworkPlayerUpdateRead.
    /// </summary>
    public List<MovementDelta> _syncStatesQueue = new List<MovementDelta>();
    private double _stateLastUpdate;
    private float _lerpTime;
    private bool _networkArrivedPos;
    /// <summary>
    /// Set to -1 on each reception, so the next read starts at delta 0 and interpolates from the
    /// initial network state.
    /// </summary>
    private int _syncQueueIndex;
    /// <summary>
    /// The initial state is the first state queued for this receiver; the final state is the
    /// sender's state at send time and is used once the deltas run out.
    /// </summary>
    private NetworkedPlayerState _initialNetworkState, _finalNetworkState;
    private double _networkTime;
    private int _syncUpdatesReceived;

    public byte Id => _id;
    public NetworkedPlayerStats Stats => _stats;
    public UltimateCharacterLocomotion Locomotion => _locomotion;
    /// <summary>
    /// Seconds between the sender raising the last state event and its arrival, added to the clock
    /// in AvatarRoutine.
    /// </summary>
    private double _lag = 0;

    // Customization
    private bl_MiniMapItem _minimapIcon;

    //Stored Input
    private bool _hideInput, _invisibleInput, _killInput;
    /// <summary>
    /// Set by SetAiControlled; when true, ManagedUpdate skips keyboard polling, and the inputs come
    /// from PressHideInput and the other Press methods.
    /// </summary>
    private bool _aiControlled;
    private Action<AiController, bool> _hideInputCallback;
    private AiController _aiRequester;

    private void Awake()
    {
    }

    /// <summary>
    /// The update manager may be missing and is null-checked; NetworkManager.Instance is
    /// dereferenced and so has to exist when the object is enabled.
    /// </summary>
    private void OnEnable()
    {
        (UpdateManager.Instance)?.AddUpdateable(this);

        NetworkManager.Instance.OnReceiveEvent += OnReceiveEvent;
    }

    /// <summary>
    /// Dictionary.Remove returns false for a key that is absent, so removing an entry twice does no
    /// harm. The collider key depends on _collider, which Init sets.
    /// </summary>
    private void OnDisable()
    {
        (UpdateManager.Instance)?.RemoveUpdateable(this);

        _worldPlayers.Remove(gameObject);
        _worldPlayers.Remove(_collider.gameObject);

        NetworkManager.Instance.OnReceiveEvent -= OnReceiveEvent;
    }

    /// <summary>
    /// Called from OnPhotonInstantiate after the instantiation data is read, so _spawnedBot is
    /// already known for the camera lookup and the bot clean-up below.
    /// </summary>
    private void Init()
    {
        _avatar = Instantiate(_playerAvatar, transform.position, transform.rotation);
        _skinner = _avatar.GetComponentInChildren<PlayerSkinner>();
        _view = GetComponent<PhotonView>();
        _controls = GetComponent<ControlFreakInput>();
        _locomotion = GetComponent<UltimateCharacterLocomotion>();
        _locomotionHandler = GetComponent<UltimateCharacterLocomotionHandler>();
        _collider = GetComponentInChildren<CapsuleCollider>();
        NetworkManager.Instance.OnHostMigration += OnHostMigration;

        // Bots get no camera controller; it stays null, and RemoveComponent below ignores null.
        if (!_spawnedBot) _cameraController = FindObjectOfType<CameraController>();

        //Attach type dependent components
        if (_type == playerType.Imposter)
        {
            _aiControls = GetComponent<ImpostorAI>();
            // Searches the whole avatar hierarchy depth first for the pivot that the AI uses when
            // freezing victims.
            _aiControls.SetVictimPivot(FindChildByRecursion(_avatar.transform, "VictimPivot")); //Find child to use
        }
        else if (_type == playerType.Crewmate)
        {
            _invisibleCooldown.Reset();
        }

        //Components Init
        if (_view.IsMine)
        {
            _hideAbility = _locomotion.GetAbility<Teleport>();
            _interactAbility = _locomotion.GetAbility<Interact>();
        }
        else
        {
            // Remote copies keep the hide and interact abilities but disable them, so only the
            // owner can start them; OnHostMigration enables them again.
            _hideAbility = _locomotion.GetAbility<Teleport>();
            if (_hideAbility != null) _hideAbility.Enabled = false;
            _interactAbility = _locomotion.GetAbility<Interact>();
            if (_interactAbility != null) _interactAbility.Enabled = false;
        }

        //Finish Instantiation
        StartCoroutine(delayInit());

        //Add to world players
        _worldPlayers.Add(gameObject, this);
        // The second key lets overlap hits on the child collider resolve to this player.
        _worldPlayers.Add(_collider.gameObject, this);

        LoadCustomSettings(); //Attribute custom settings

        //Bot Adjustments
        if (_spawnedBot)
        {
            AudioReverbFilter rv = GetComponent<AudioReverbFilter>();
            if (rv) Destroy(rv);
            RemoveComponent(GetComponent<AudioListener>());
            RemoveComponent(_controls);
            RemoveComponent(_cameraController);
            RemoveComponent(_locomotionHandler);
            _avatar.GetComponentInChildren<PlayerSkinner>().AddCameraEvents = false; //Bots don't need camera events
        }

        if (TasksManager.Instance)
        {
            TasksManager.Instance.OnOpenTaskConfirmationReceive += OnTaskConfirmationReceived;
        }
    }

    /// <summary>
    /// When a task confirmation names this player's id, the position is rebroadcast; remote copies
    /// return early inside BroadCastPosition.
    /// </summary>
    private void OnTaskConfirmationReceived(uint taskId, byte player)
    {
        if (player == _id)
        {
            BroadCastPosition();
        }
    }

    /// <summary>
    /// Unity's bool conversion treats null and destroyed components alike as false, so either one
    /// is skipped.
    /// </summary>
    private void RemoveComponent(Component component)
    {
        if (!component) return;

        Destroy(component);
    }

    /// <summary>
    /// Get custom player speed if enabled
    /// </summary>
    private void LoadCustomSettings()
    {
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer && NetworkManager.Instance.RoomSettings.CustomSettings.Get())
        {
            if (_view.IsMine)
            {
                // The room's speed choice for this type is cast to an index into PlayerSpeeds; the
                // chosen PhysicalSpeed drives acceleration on X and Z, with Y left at zero.
                float playerSpeed = EasySettingsProvider<CustomRoomSettings>.Instance.PlayerSpeeds[(int)(_type == playerType.Imposter ? NetworkManager.Instance.RoomSettings.ImpostorSpeed.Get() : NetworkManager.Instance.RoomSettings.CrewmateSpeed.Get())].PhysicalSpeed;
                _locomotion.MotorAcceleration = new Vector3(playerSpeed, 0f, playerSpeed);
            }

            if (_type == playerType.Crewmate)
            {
                _invisibleCooldown.SetTime(NetworkManager.Instance.RoomSettings.CrewmatesAbilityCooldown.Get(), true);
            }
            else if (_type == playerType.Imposter)
            {
                _attackCooldown.SetTime(NetworkManager.Instance.RoomSettings.ImpostorKillCooldown.Get(), true);
            }
        }
    }

    /// <summary>
    /// Reads the room speed choice for this type without checking the custom-settings flag, and
    /// returns that entry's NetworkLerpSpeed times _avatarLerpSpeedMultiplier; AvatarRoutine uses
    /// the result as units per second.
    /// </summary>
    private float GetNetworkLerpMultiplier()
    {
        LevelManager.gameMode gameMode = LevelManager.Instance.GameMode;
        float networkLerpMultiplier = EasySettingsProvider<CustomRoomSettings>.Instance.PlayerSpeeds[(int)(_type == playerType.Imposter ? NetworkManager.Instance.RoomSettings.ImpostorSpeed.Get() : NetworkManager.Instance.RoomSettings.CrewmateSpeed.Get())].NetworkLerpSpeed * _avatarLerpSpeedMultiplier;

        return networkLerpMultiplier;
    }

    /// <summary>
    /// Repeats the speed step of LoadCustomSettings under the same conditions; it is called after a
    /// kill and on ghost revival, once locomotion is enabled again.
    /// </summary>
    public void RestoreSpeed()
    {
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer && NetworkManager.Instance.RoomSettings.CustomSettings.Get() && _view.IsMine)
        {
            float playerSpeed = EasySettingsProvider<CustomRoomSettings>.Instance.PlayerSpeeds[(int)(_type == playerType.Imposter ? NetworkManager.Instance.RoomSettings.ImpostorSpeed.Get() : NetworkManager.Instance.RoomSettings.CrewmateSpeed.Get())].PhysicalSpeed;
            _locomotion.MotorAcceleration = new Vector3(playerSpeed, 0f, playerSpeed);
        }
    }

    IEnumerator delayInit()
    {
        yield return null;

        _stats = new NetworkedPlayerStats(_id, _spawnedBot);
        // For example, bot 3 of type crewmate becomes "P3 (Crewmate) | BOT", and the owning human
        // imposter with id 1 becomes "P1 (Imposter)_MINE_".
        name = "P" + _id + " (" + _type.ToString() + ")" + (_spawnedBot ? " | BOT" : "") + ((_view.IsMine && !_spawnedBot) ? "_MINE_" : "");
        if (_avatar) _avatar.name = name + " Avatar";

        // Only the local player's avatar is parented to the root, so it moves with it directly;
        // other avatars stay unparented and AvatarRoutine moves them.
        if (IsLocalPlayer)
        {
            _avatar.transform.SetParent(transform);
            _avatar.transform.SetPositionAndRotation(transform.position + Vector3.up * _avatarVerticalOffset, transform.rotation);
        }
    }

    /// <summary>
    /// Depth-first search that checks a node's direct children with Transform.Find before going
    /// deeper, returns the first match, and returns null for a null parent or no match.
    /// </summary>
    Transform FindChildByRecursion(Transform aParent, string aName)
    {
        if (aParent == null) return null;
        var result = aParent.Find(aName);
        if (result != null) return result;
        foreach (Transform child in aParent)
        {
            result = FindChildByRecursion(child, aName);
            if (result != null) return result;
        }
        return null;
    }

    /// <summary>
    /// Event handlers are removed first in every case. During game over the death callback, manager
    /// removal and avatar destruction are skipped.
    /// </summary>
    private void OnDestroy()
    {
        NetworkManager.Instance.OnHostMigration -= OnHostMigration;
        if (TasksManager.Instance) TasksManager.Instance.OnOpenTaskConfirmationReceive -= OnTaskConfirmationReceived;

        if (LevelManager.Instance.GameOver) return;

        OnDeath?.Invoke(this);
        NetworkManager.Instance?.RemovePlayer(this);

        if (_avatar) Destroy(_avatar.gameObject);
    }

    /// <summary>
    /// Builds a fresh, unparented avatar of the current alive or dead kind, skinned with this
    /// player's color and hat; the caller owns the returned instance.
    /// </summary>
    public CharacterAvatar InstantiateAvatar()
    {
        CharacterAvatar instance = Instantiate(_dead ? _ghostAvatar : _playerAvatar);
        instance.GetComponentInChildren<PlayerSkinner>().Customize(_color, _hat);
        return instance;
    }

    public void SetId(byte id)
    {
        _id = id;
    }

    public void SetAiControlled(bool ai)
    {
        _aiControlled = ai;
    }

    public void Disable()
    {
        enabled = false;
        if (_locomotion)
        {
            _locomotion.enabled = false;
        }
    }

    /// <summary>
    /// Goes through the locomotion component while it is enabled so that its internal state moves
    /// too, and sets the transform directly otherwise. Only yaw is applied, and _thisPosition is
    /// updated so the next broadcast uses the new spot.
    /// </summary>
    public void SetPositionRotation(Vector3 position, float rotation)
    {
        if (_locomotion.enabled)
        {
            _locomotion.SetPositionAndRotation(position, Quaternion.Euler(0f, rotation, 0f));
        }
        else
        {
            transform.SetPositionAndRotation(position, Quaternion.Euler(0f, rotation, 0f));
        }
        _thisPosition = position;
    }

    public void SetPosition(Vector3 position)
    {
        if (_locomotion.enabled)
        {
            _locomotion.SetPosition(position);
        }
        else
        {
            transform.position = position;
        }
        _thisPosition = position;
    }

    /// <summary>
    /// Ignored while a hide request is pending, so the spot that was sent with the request stays
    /// the one the answer refers to.
    /// </summary>
    public void SetHideSpotTrigger(HidingPlace spot)
    {
        if (_requestingHide)
        {
            return;
        }

        _hidingSpotTrigger = spot;
    }

    //Called when dead
    public void SwapGhostAvatar()
    {
        // The destroyed avatar is replaced later by GhostState; the revival is scheduled only when
        // a ghost prefab is set.
        if (_avatar) Destroy(_avatar.gameObject);

        if (_ghostAvatar)
        {
            LevelManager.Instance.DelayEvent(() => ReviveGhost(), _ghostControlsCooldown);
        }
    }

    /// <summary>
    /// Imposters are never revived as ghosts. The object is reactivated because PerformKill
    /// deactivated it, and only the owner sends the ghost RPC and the position.
    /// </summary>
    private void ReviveGhost()
    {
        if (_type == playerType.Imposter) return;

        gameObject.SetActive(true);

        if (_view.IsMine)
        {
            //Restore Controls
            if (!LevelManager.Instance.GameOver && !_spawnedBot)
            {
                _controls.enabled = true;
                _locomotion.enabled = true;
                _locomotion.SetState("DeathStart", false);
                RestoreSpeed();
            }

            // AllBuffered keeps the RPC in the room buffer, so clients that join later also run
            // GhostState for this player.
            _view.RPC("GhostState", RpcTarget.AllBuffered);
            BroadCastPosition();
            PhotonNetwork.SendAllOutgoingCommands();
        }
    }

    /// <summary>
    /// Called on the imposter when it kills the target. Plays the kill animation, then turns the target into a ghost
    /// and gives control back to the imposter once the kill is finished.
    /// </summary>
    /// <param name="target"></param>
    public void PerformKill(NetworkedPlayer target)
    {
        _killing = true;
        // The second argument is true when the victim is not owned on this client.
        _aiControls.FreezeTarget(target.gameObject, !target._view.IsMine);

        // The kill animation advances with physics steps for its duration and is set back to
        // Normal when the coroutine ends.
        _avatar.Animator.updateMode = AnimatorUpdateMode.AnimatePhysics;
        _avatar.Animator.Play("Kill");
        _locomotion.enabled = false;
        if (IsLocalPlayer) _cameraController.enabled = false;
        // The locomotion handler exists only on the owning human, because remote copies and bots
        // lose it, so only that copy enters the DeathStart state.
        if (_locomotionHandler) _locomotion.SetState("DeathStart", true);

        StartCoroutine(LoadKill());
        // Local coroutine that captures target; it reveals and swallows the victim's avatar, waits
        // _killDuration, then ends the kill.
        IEnumerator LoadKill()
        {
            //Kill Effect
            target.Avatar?.gameObject.SetActive(true);
            target.Avatar?.Swallow();
            yield return new WaitForSeconds(_killDuration);

            _avatar.Animator.updateMode = AnimatorUpdateMode.Normal;
            _avatar.Animator.CrossFade("Idle", 0.1f);

            // The victim is hidden here and brought back as a ghost by ReviveGhost after
            // _ghostControlsCooldown.
            target.gameObject.SetActive(false);

            target.SwapGhostAvatar();
            _aiControls.ResetKillState();
            _killing = false;

            //Game Over Check
            LevelManager.Instance.TrySetGame();

            //Imposter control resume
            if (!LevelManager.Instance.GameOver && _view.IsMine)
            {
                _locomotion.enabled = true;
                _locomotion.SetState("DeathStart", false);
                if (IsLocalPlayer) _cameraController.enabled = true;

                RestoreSpeed();
            }
        }
    }

    //Called on AI target and updated for players
    public void PerformDeath(NetworkedPlayer killer)
    {
        _collider.enabled = false;
        _dead = true;
        RefreshMinimapIcon();

        _avatar?.gameObject.SetActive(true);

        OnDeath?.Invoke(this);

        if (_interactAbility != null) _interactAbility.Enabled = false;

        if (IsLocalPlayer) TasksManager.Instance.LocalForceClose();
    }

    /// <summary>
    /// Sets the hide input for the AI path. The callback is stored until OnHidingSpotConfirmedAll
    /// invokes it once and clears it, and the flag is cleared at the end of the owner's next
    /// ManagedUpdate.
    /// </summary>
    public void PressHideInput(AiController ai, Action<AiController, bool> callback = null)
    {
        _hideInput = true;
        _hideInputCallback = callback;
        _aiRequester = ai;
    }
    public void PressInvisibleInput()
    {
        _invisibleInput = true;
    }
    public void PressKillInput()
    {
        _killInput = true;
    }

    /// <summary>
    /// Instantiation data layout: [0] color as a byte, [1] hat as a byte, [2] bot flag as a bool;
    /// each cast throws if the sender used another type.
    /// </summary>
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        _color = (byte)info.photonView.InstantiationData[0];
        _hat = (byte)info.photonView.InstantiationData[1];
        _spawnedBot = (bool)info.photonView.InstantiationData[2];

        Init();

        _skinner.Customize(_color, _hat);
        // Unparents the avatar that Init created at the root's pose; delayInit parents it back
        // only for the local player.
        _avatar.transform.parent = null;

        StartCoroutine(delayInstantiate(_color, _hat));
        // The owner sends its position a frame after spawn, so the others' copies start there.
        StartCoroutine(DelayBroadcastPosition());

        // Locomotion runs only on the owner; remote copies are placed by interpolation in
        // AvatarRoutine.
        _locomotion.enabled = info.photonView.IsMine;

        if (!info.photonView.IsMine)
        {
            Destroy(_locomotionHandler);
            Destroy(_controls);
        }

        // Only the owning human keeps its audio listener and camera events.
        if (!info.photonView.IsMine || _spawnedBot) //spectators must not hear sound
        {
            Destroy(GetComponent<AudioListener>());
        }
        else
        {
            _avatar.GetComponentInChildren<PlayerSkinner>()?.RegisterCameraEvents();
        }

        //Load In Manager
        NetworkManager.Instance.AddNewPlayer(this, _spawnedBot);

        // On clients other than the master client, a bot copy gets an AiController whose settings
        // are copied from the bot prefab's controller.
        if (!PhotonNetwork.IsMasterClient && _spawnedBot) gameObject.AddComponent<AiController>().CopySettings(EasySettingsProvider<MainSettings>.Instance.BotPlayerPrefab.GetComponent<AiController>());
    }

    /// <summary>
    /// Outside the lobby, every copy except the owning human's waits for the local player to exist.
    /// It gives the player a minimap icon only when it shares the local player's type, then
    /// refreshes visibility a frame later.
    /// </summary>
    IEnumerator delayInstantiate(int color, int hat)
    {
        yield return null;

        if (LevelManager.Instance.GameMode != LevelManager.gameMode.Lobby)
        {
            if (_view.IsMine && !_spawnedBot) yield break;

            //Wait for the local player
            while (!NetworkManager.Instance.LocalPlayer)
            {
                yield return null;
            }

            if (NetworkManager.Instance.LocalPlayer.Type == _type)
            {
                AssignIcon();
            }

            yield return null;

            RefreshHidenState(_stats.GetHiden());
        }
    }

    private void AssignIcon()
    {
        if (!MiniMapManager.Instance) return;

        StartCoroutine(AssignIconRoutine());
    }

    /// <summary>
    /// Replaces any existing icon along with its icon item, then waits a frame before scaling and
    /// coloring the item. The scale is multiplied on a new instance each time, so it does not
    /// compound.
    /// </summary>
    System.Collections.IEnumerator AssignIconRoutine()
    {
        if (_minimapIcon)
        {
            Destroy(_minimapIcon.iconItem.gameObject);
            Destroy(_minimapIcon.gameObject);
        }

        _minimapIcon = Instantiate(EasySettingsProvider<MainSettings>.Instance.PlayerMinimapIcon, transform);
        yield return null;
        _minimapIcon.iconItem.transform.localScale *= EasySettingsProvider<MainSettings>.Instance.TeammateIconSizeMultiplier;
        _minimapIcon.iconItem.GetComponent<PlayerSkinEvent>()?.SetColor(_color);

        RefreshMinimapIcon();
    }

    /// <summary>
    /// Rules: a dead player's avatar is shown only while the local player is dead too, and hidden
    /// when no local player exists. A living player who is hidden or invisible is hidden only from
    /// a local imposter, and is shown in every other case.
    /// </summary>
    public void RefreshAvatarVisibility()
    {
        if (!_avatar) return;

        if (_dead)
        {
            _avatar.gameObject.SetActive(NetworkManager.Instance.LocalPlayer && NetworkManager.Instance.LocalPlayer.Dead);
            return;
        }
        else
        {
            if (IsInvisible || Hiden)
            {
                if (NetworkManager.Instance.LocalPlayer && NetworkManager.Instance.LocalPlayer.Type == playerType.Imposter)
                {
                    _avatar.gameObject.SetActive(false);
                    return;
                }
            }

            _avatar.gameObject.SetActive(true);
        }
    }

    public void RefreshMinimapIcon()
    {
        // Dereferences the local player, so it must exist before this runs; it never changes the
        // local player's own icon.
        if (_id == NetworkManager.Instance.LocalPlayer.Id) return;

        if (_dead)
        {
            if (NetworkManager.Instance.LocalPlayer.Dead)
            {
                _minimapIcon?.ShowItem();
                return;
            }
            else
            {
                _minimapIcon?.HideItem();
                return;
            }
        }

        if (_type == NetworkManager.Instance.LocalPlayer.Type)
        {
            _minimapIcon?.ShowItem();
        }
        else
        {
            _minimapIcon?.HideItem();
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {

    }

    /// <summary>
    /// Every player instance receives every event, so each one accepts only events whose first item
    /// is its id and whose sender controls its view.
    /// </summary>
    public void OnReceiveEvent(EventData photonEvent)
    {
        object[] data = null;
        switch (photonEvent.Code)
        {
            // Layout: [0] id, [1] serialized deltas, [2] first queued state, [3] sender's state at
            // send time, [4] sender's network time at send.
            case (byte)NetworkManager.NetworkEvents.NetworkPlayerState: //New client and relative network state receive
                data = (object[])photonEvent.CustomData;

                //Check Target
                if ((byte)data[0] != _id) break;
                if (photonEvent.Sender != _view.ControllerActorNr) break;

                //Cache new client data
                MovementDelta[] deltasReceived = MovementDelta.ArrayFromBytes((byte[])data[1]);
                _initialNetworkState.FromBytes((byte[])data[2]);
                _finalNetworkState.FromBytes((byte[])data[3]);
                // The send time replaces the initial state's stamp, so _lag below is the transit
                // time of the event.
                _initialNetworkState.TimeStamp = (double)data[4];
                _lag = PhotonNetwork.Time - _initialNetworkState.TimeStamp;

                //Clear queue to receive new data
                _syncStatesQueue.Clear();
                _syncStatesQueue.AddRange(deltasReceived);
                _syncUpdatesReceived = deltasReceived.Length;
                _syncQueueIndex = -1;

                Vector3 position = _initialNetworkState.Position;
                // Deltas are relative, so the debug path is built by adding each one to the
                // running position, starting from the initial state.
                for (int i = 0; i < _syncStatesQueue.Count; i++)
                {
                    Vector3 next = position + _syncStatesQueue[i].GetPosition();

                    Debug.DrawLine(position, next, UnityEngine.Color.green, 1f);
                    Debug.DrawRay(position, Vector3.up, UnityEngine.Color.green, 1f);

                    position = next;
                }

                //Start Moving
                NetworkPlayerUpdateRead();
                break;
            // Layout: [0] id, [1] position, [2] yaw; the time sent at [3] is not read here.
            case (byte)NetworkManager.NetworkEvents.BroadcastPlayerPosition: //Snap to received location = Emergency override
                data = (object[])photonEvent.CustomData;

                //Check Target
                if ((byte)data[0] != _id) break;
                if (photonEvent.Sender != _view.ControllerActorNr) break;

                BroadcastPositionRecived((Vector3)data[1], (float)data[2]);
                break;
        }
    }

    /// <summary>
    /// Yields the given number of frames, one by default, before broadcasting.
    /// </summary>
    IEnumerator DelayBroadcastPosition(int delayFrames = 1)
    {
        while (delayFrames > 0)
        {
            delayFrames--;
            yield return null;
        }

        BroadCastPosition();
    }

    /// <summary>
    /// Broadcasts the cached root position with the current yaw; copies that are not owned do
    /// nothing.
    /// </summary>
    private void BroadCastPosition()
    {
        if (!_view.IsMine) return;

        BroadCastPosition(_thisPosition, transform.eulerAngles.y);
    }
    public void BroadCastPosition(Vector3 pos, float rot)
    {
        if (!_view.IsMine) return; //Security

        _state.Position = pos;
        _state.Rotation = rot;
        _state.Velocity = _locomotion.Velocity;
        _state.TimeStamp = PhotonNetwork.Time;

        // Pending states are dropped for every receiver, so the next delta batch does not describe
        // movement from before the snap.
        _prevState = _state;
        for (int i = 0; i < _syncTargets.Count; i++)
        {
            _syncTargets[i].StatesQueue.Clear();
        }

        // Sent reliably to the other clients and flushed at once, whereas delta batches go
        // unreliably to one actor each.
        PhotonNetwork.RaiseEvent((byte)NetworkManager.NetworkEvents.BroadcastPlayerPosition, new object[] { _id, pos, rot, PhotonNetwork.Time }, new RaiseEventOptions { Receivers = ReceiverGroup.Others }, SendOptions.SendReliable);
        PhotonNetwork.SendAllOutgoingCommands();
    }

    /// <summary>
    /// On host migration every copy enables its hide and interact abilities again, including remote
    /// copies where Init had disabled them.
    /// </summary>
    private void OnHostMigration()
    {
        if (_hideAbility != null) { _hideAbility.Enabled = true; }
        if (_interactAbility != null) { _interactAbility.Enabled = true; }
    }

    /// <summary>
    /// Sets the queues and sends next state.<br/>
    /// The queue dequeue is determined by the distance between this client and the target ones.
    /// The queue enqueue rate is determined by the distance between this client and the other ones, and if there's been movement inequalities (DeltaChange).
    /// </summary>
    private void NetworkPlayerUpdateWriteRoutine()
    {
        if (!_view.IsMine) return;

        //Sync Target Count Check
        if (_syncTargets.Count != NetworkManager.Instance.PlayerList.Length)
        {
            _syncTargets.Clear();
            while (_syncTargets.Count < NetworkManager.Instance.PlayerList.Length)
            {
                _syncTargets.Add(new TargetSyncData { New = true, Timer = 1 });
            }
        }

        //Update Transform State
        _prevState = _state;

        _state.Position = _thisPosition;
        _state.Rotation = transform.eulerAngles.y;
        _state.Velocity = _locomotion.Velocity;
        _state.TimeStamp = PhotonNetwork.Time;

        bool sendData = false;

        //Send State to Everyone
        for (int i = 0; i < NetworkManager.Instance.PlayerList.Length; i++)
        {
            if (PhotonNetwork.LocalPlayer.ActorNumber == NetworkManager.Instance.PlayerList[i].ActorNumber) continue;

            NetworkedPlayer targetPlayer = NetworkManager.Instance.GetPlayerById(NetworkManager.Instance.PlayerList[i].ActorNumber);
            if (!targetPlayer) continue;

            // The master client's distance is quartered, so it is updated as if four times closer:
            // one 20 units away is treated as 5.
            float distance = (transform.position - targetPlayer.transform.position).magnitude * (NetworkManager.Instance.PlayerList[i].IsMasterClient ? 0.25f : 1f);

            #region Send Next State Queue
            // The send rate is clamped by distance. Its value is a period in units of a timer that
            // counts down from 1, so the "max" rate (0.1) is the lower bound and the "min" one (2)
            // the upper: the nearer the target, the shorter the period.
            float sendRate = Mathf.Clamp(distance * _sendRateByDistance, _maxSendRate, _minSendRate);
            // Example: at distance 5, sendRate is 0.5, so the timer drops by deltaTime times 2
            // times the multiplier, and with a multiplier of 1 a batch goes out every 0.5 s; at
            // distance 30, the value 3 clamps to 2 and a batch goes out every 2 s.
            float sendTime = Time.deltaTime * (1 / sendRate) * NetworkManager.Instance.GetSendRateMultiplier();

            _syncTargets[i].Timer -= sendTime;
            if (_syncTargets[i].Timer <= 0)
            {
                sendData = true;
                _syncTargets[i].Timer += 1f;

                // With nothing queued no event is sent, but continue also skips the queue-fill
                // step for this target during this fixed step.
                if (_syncTargets[i].StatesQueue.Count == 0) continue;

                // The first delta runs from element 0 to itself and so carries no movement. For
                // states A, B and C the deltas are 0, B minus A, and C minus B, each with its time
                // span.
                Vector3 lastPosition = _syncTargets[i].StatesQueue[0].Position;
                double last_timestamp = _syncTargets[i].StatesQueue[0].TimeStamp;

                _syncTargets[i].DeltasQueue.Clear();
                for (int j = 0; j < _syncTargets[i].StatesQueue.Count; j++)
                {
                    _syncTargets[i].DeltasQueue.Add(new MovementDelta(lastPosition, _syncTargets[i].StatesQueue[j].Position, _syncTargets[i].StatesQueue[j].Rotation, last_timestamp, _syncTargets[i].StatesQueue[j].TimeStamp));
                    lastPosition = _syncTargets[i].StatesQueue[j].Position;
                    last_timestamp = _syncTargets[i].StatesQueue[j].TimeStamp;
                }

                //Lines Draw
                lastPosition = _syncTargets[i].StatesQueue[0].Position;
                for (int j = 0; j < _syncTargets[i].DeltasQueue.Count; j++)
                {
                    Vector3 next = lastPosition + _syncTargets[i].DeltasQueue[j].GetPosition();

                    Debug.DrawLine(lastPosition, next, UnityEngine.Color.yellow, 1f);
                    Debug.DrawRay(next, Vector3.up, UnityEngine.Color.yellow, 1f);

                    lastPosition = next;
                }

                byte[] deltasQueueData = MovementDelta.ToBytes(_syncTargets[i].DeltasQueue.ToArray());

                //Ev = 9; Sync Player Network State
                PhotonNetwork.RaiseEvent((byte)NetworkManager.NetworkEvents.NetworkPlayerState, new object[] { _id, deltasQueueData, _syncTargets[i].StatesQueue[0].ToBytes(), _state.ToBytes(), PhotonNetwork.Time },
                    new RaiseEventOptions()
                    {
                        TargetActors = new int[] { NetworkManager.Instance.PlayerList[i].ActorNumber }
                    },
                    SendOptions.SendUnreliable);
                // Both queues are emptied after sending, so the next batch starts from the first
                // state that is enqueued afterwards.
                _syncTargets[i].DeltasQueue.Clear();
                _syncTargets[i].StatesQueue.Clear();
            }
            #endregion

            #region Fill next State Queue
            // Example: at distance 3, queueRate is 0.3 and a state is enqueued about every 0.3 s;
            // from distance 5 up it stays 0.5, and below 0.5 units it is 0.05.
            float queueRate = Mathf.Clamp(distance * _syncQueueRateByDistance, _maxQueueRate, _minQueueRate);
            float queueTime = Time.deltaTime * (1 / queueRate);
            _syncTargets[i].QueueRate -= queueTime;

            if (_syncTargets[i].QueueRate <= 0)
            {
                _syncTargets[i].QueueRate += 1f;

                // After the first enqueue, a state is added only when DeltaChange reports that it
                // differs from the previous sample.
                if (_syncTargets[i].New || _state.DeltaChange(_prevState))
                {
                    _syncTargets[i].New = false;
                    _syncTargets[i].StatesQueue.Add(_state);
                }
            }
            #endregion
        }

        // Flushed once after the loop, and only if some target's timer ran out.
        if (sendData)
        {
            PhotonNetwork.SendAllOutgoingCommands();
        }
    }

    /// <summary>
    /// Creates a new state, using the last and the new data received.
    /// </summary>
    private void NetworkPlayerUpdateRead()
    {
        // Called on reception and whenever interpolation reaches its target. The index goes from 0
        // up to Count, where Count selects the final state. For three deltas, calls give indexes
        // 0, 1 and 2, then 3 for the final state, and a fifth call does nothing until new data
        // arrives.
        if (_syncStatesQueue.Count > _syncQueueIndex)
        {
            _syncQueueIndex++; //Move to next state

            //First State, from final to initial
            if (_syncQueueIndex == 0)
            {
                _prevState = _initialNetworkState;
            }
            else //otherwise immediately set the current state and move the state queue
            {
                _prevState = _state;
            }

            //Last State = back to normality (waiting for more data)
            if (_syncQueueIndex >= _syncStatesQueue.Count)
            {
                _state = _finalNetworkState;
            }
            else //otherwise create a new state to go after this
            {
                // The next state is the previous one plus a state built from the delta's position
                // and time span, and it then takes the delta's rotation.
                _state = _prevState + new NetworkedPlayerState(_syncStatesQueue[_syncQueueIndex].GetPosition(), 0f, _syncStatesQueue[_syncQueueIndex].GetDeltaTime());
                _state.Rotation = _syncStatesQueue[_syncQueueIndex].GetRotation();
            }
            // Marks the new target as not yet reached; AvatarRoutine sets this again when it gets
            // there.
            _networkArrivedPos = false;
        }
    }

    /// <summary>
    /// Callback handed to RequestHideInSpot. It records the answer, restarts the hide delay ahead
    /// by the reported lag so HideRoutine settles in step with other clients, and rebroadcasts the
    /// position.
    /// </summary>
    private void OnHidingSpotConfirmed(bool available, double lag)
    {
        _hideSpotRejected = !available;
        _requestingHide = false;
        _hiden = available;

        if (available)
        {
            _hideDelay.Reset();
            _hideDelay.Tick((float)lag);
        }
        else
        {
            _hideDelay.Reset();
            _hideDelay.Tick((float)lag);
        }

        BroadCastPosition();
    }

    /// <summary>
    /// Runs on each copy when a hide answer arrives. It puts the player back at the spot where it
    /// asked, answers the AI requester once, and, when the spot was accepted, has the owner start
    /// the hide ability a frame later.
    /// </summary>
    public void OnHidingSpotConfirmedAll(bool available, double lag, HidingPlace spot)
    {
        _hideSpotRejected = !available;
        _requestingHide = false;
        _hiden = available;

        //Reset to original position
        _locomotion.SetPosition(_hidingRequestPosition);

        _hideInputCallback?.Invoke(_aiRequester, available);
        _hideInputCallback = null;

        if (available)
        {
            //hideAbility started actually happens here (if accepted)
            if (_view.IsMine)
            {
                _hidingSpotTrigger = spot;
                _locomotion.ManualMove = false;
                StartCoroutine(StartHideAbilityLate());
            }

            RefreshAvatarVisibility();
        }
    }

    /// <summary>
    /// Starting the ability one frame later means it runs after the position reset and the
    /// ManualMove change above.
    /// </summary>
    private IEnumerator StartHideAbilityLate()
    {
        yield return null;

        _hideAbility.StartAbility();
    }

    /// <summary>
    /// Clearing both delays stops HideRoutine, and setting _hideSpotRejected back to true returns
    /// hiding to its idle state.
    /// </summary>
    public void ExitHideSpotAll()
    {
        _hiden = false;
        _hideSpotRejected = true;
        _hideDelay.Clear();
        _hideDissapearDelay.Clear();

        RefreshAvatarVisibility();
        BroadCastPosition();
    }

    private void RefreshHidenState(bool hiden)
    {
        RefreshAvatarVisibility();
    }

    /// <summary>
    /// Called when player dies<br/>
    /// Turn player into a ghost <br/>
    /// Allow only own ghost to see all players instead of its own type
    /// </summary>
    [PunRPC]
    void GhostState()
    {
        if (NetworkManager.Instance.LocalPlayer)
        {
            // The RPC is buffered and may arrive more than once, so a player that is already a
            // ghost is not rebuilt.
            if (_ghost) return;

            _dead = _ghost = true;
            if (_avatar) Destroy(_avatar.gameObject);

            _avatar = Instantiate(_ghostAvatar, transform.position, transform.rotation);
            if (IsLocalPlayer)
            {
                _avatar.transform.SetParent(transform);
                _avatar.transform.SetPositionAndRotation(transform.position + Vector3.up * _avatarVerticalOffset, transform.rotation);
            }

            _avatar.name = name + " Avatar";
            _skinner = _avatar.GetComponentInChildren<PlayerSkinner>();
            _skinner.Customize(_color, _hat);
            if (_view.IsMine && !_spawnedBot)
            {
                _avatar.GetComponentInChildren<PlayerSkinner>()?.RegisterCameraEvents();
            }

            // When the local player is dead, every dead player refreshes its visibility and icon,
            // so ghosts can see each other.
            if (NetworkManager.Instance.LocalPlayer.Dead)
            {
                foreach (NetworkedPlayer player in NetworkManager.Instance.PlayerInstances)
                {
                    if (!player.Dead) continue;

                    _skinner.Customize(_color, _hat);
                    player.RefreshAvatarVisibility();
                    player.RefreshMinimapIcon();
                }

                // The owner's ghost disables every collider tagged Ghostly and turns its own
                // collider back on, on layer 0.
                if (_view.IsMine)
                {
                    foreach (GameObject obj in GameObject.FindGameObjectsWithTag("Ghostly"))
                    {
                        Collider collider = obj.GetComponent<Collider>();
                        if (collider)
                        {
                            collider.enabled = false;
                        }
                    }

                    _collider.enabled = true;
                    _collider.gameObject.layer = 0;
                }
            }

            RefreshAvatarVisibility();
            RefreshMinimapIcon();
        }
        else //Called on spawn, used for remote spectators joined during a game.
        {
            // Without a local player yet, the handler is deferred until a player spawns and then
            // runs again once, if this player still exists.
            Action<GameObject> onSpawned = null;
            onSpawned = (GameObject player) =>
            {
                LevelManager.Instance.OnPlayerSpawned -= onSpawned;
                if (this) GhostState();
            };
            LevelManager.Instance.OnPlayerSpawned += onSpawned;
        }
    }

    /// <summary>
    /// Runs on the master client and checks the master's copy of this player; only when it is alive
    /// and off cooldown does it start invisibility on all clients.
    /// </summary>
    [PunRPC]
    void RequestInvisibleAbilityServer(PhotonMessageInfo info)
    {
        if (!_dead && !_invisibleCooldown.Running)
        {
            _view.RPC("ResponseInvisibleAbilityClient", RpcTarget.All);
            PhotonNetwork.SendAllOutgoingCommands();
        }
        else
        {
            Debug.Log("Recieved invisible request. Error, player is dead or cooldown not ready");
        }
    }

    [PunRPC]
    void ResponseInvisibleAbilityClient(PhotonMessageInfo info)
    {
        _avatar.Invisible(true);
        _invisibleDuration.Reset();
        _invisibleDuration.Tick((float)(PhotonNetwork.Time - info.SentServerTime));

        _invisibleActivationEffect.Play();
        _invisibleActivationSFX.Play();

        RefreshAvatarVisibility();
    }

    /// <summary>
    /// Snaps the root, drops any pending deltas and makes the previous and current states equal, so
    /// interpolation holds still until new data arrives.
    /// </summary>
    private void BroadcastPositionRecived(Vector3 pos, float rot)
    {
        transform.position = _thisPosition = pos;
        transform.rotation = Quaternion.Euler(0f, rot, 0f);
        _syncStatesQueue.Clear();
        _prevState = _state = new NetworkedPlayerState(pos, rot, PhotonNetwork.Time);
        _networkArrivedPos = false;
    }

    /// <summary>
    /// Reads only keys pressed down this frame; ManagedUpdate calls it for the owning human and
    /// skips it for AI-controlled players.
    /// </summary>
    private void PreInputRoutine()
    {
        _hideInput = CF2Input.GetKeyDown(_hideButton);
        _invisibleInput = CF2Input.GetKeyDown(_invisibleButton);
        _killInput = CF2Input.GetKeyDown(_killButton);
    }

    /// <summary>
    /// Clears the inputs at the end of each owned update, so a press is seen by a single
    /// ManagedUpdate.
    /// </summary>
    private void PostInputsRoutine()
    {
        _hideInput = false;
        _invisibleInput = false;
        _killInput = false;
    }

    void AvatarRoutine()
    {
        // A dead player not yet made a ghost keeps its body following the root, so it stays with
        // the victim while the kill plays out.
        if (!_ghost && _dead && _avatar) //avatar stuck and following player after kill 
        {
            _thisPosition = transform.position;
            _avatarPosition = Vector3.Lerp(_avatarPosition, _thisPosition, _avatarLerpSpeedMultiplier * Time.deltaTime * _localLerpMultiplier);
            _avatar.transform.position = _avatarPosition + Vector3.up * _avatarVerticalOffset;
            _avatar.transform.rotation = transform.rotation;
            return;
        }

        if (!_avatar) return;

        float localLerpMultiplier;
        if (IsLocalPlayer)
        {
            localLerpMultiplier = _localLerpMultiplier;
        }
        else
        {
            localLerpMultiplier = 1f;
        }

        float avatarLerp = GetNetworkLerpMultiplier();

        // Measured before this frame's updates: if the avatar was at least _snapDistance away, it
        // jumps to the root this frame.
        bool skipFarLerp = (_avatarPosition - _thisPosition).magnitude >= _snapDistance;

        //Set avatar position => (this position -> sync position) => avatar position
        //=====
        if (_view.IsMine)
        {
            _avatarPosition = _avatar.transform.position;
        }
        else
        {
            // Network time plus lag, minus the target state's stamp. Vector3.Lerp and
            // Mathf.LerpAngle clamp t to between 0 and 1, so a negative t holds the previous
            // state, and t of 1 or more advances to the next state.
            float t = (float)(PhotonNetwork.Time + _lag - _state.TimeStamp);
            _networkLerpTime = t;
            transform.position = Vector3.Lerp(_prevState.Position, _state.Position, t);
            transform.eulerAngles = new Vector3(transform.eulerAngles.x, Mathf.LerpAngle(_prevState.Rotation, _state.Rotation, t), transform.eulerAngles.z); //Networked State

            if (t >= 1f)
            {
                _networkArrivedPos = true;
                NetworkPlayerUpdateRead();
            }
        }

        //Store position to use lerp local or network
        _thisPosition = transform.position;

        if (skipFarLerp) _avatarPosition = _thisPosition;
        else
        {
            if (_view.IsMine)
            {
                _avatarPosition = _thisPosition;
            }
            else
            {
                float netLerpMultiplier = GetNetworkLerpMultiplier();
                float adaptedLerp = Mathf.Clamp(netLerpMultiplier * (_avatarPosition - _thisPosition).magnitude, netLerpMultiplier * 0.5f, netLerpMultiplier * 1.5f);
                // Moves at the network lerp speed in units per second; getting within about 0.03
                // units, a squared distance of 0.001, also advances the sync queue.
                _avatarPosition = Vector3.MoveTowards(_avatarPosition, _thisPosition, (GetNetworkLerpMultiplier()) * Time.deltaTime);
                if ((_avatarPosition - _thisPosition).sqrMagnitude < 0.001f)
                {
                    _networkArrivedPos = true;
                    NetworkPlayerUpdateRead();
                }
            }
            // Keeping the root's height stops the avatar from drifting vertically while it eases
            // in X and Z.
            _avatarPosition.y = _thisPosition.y; // else y glitch
        }
        //=====

        //Calculate Animations
        float deltaAvatartPosition = 1f;
        if (IsLocalPlayer)
        {
            // The local player's speed is the squared velocity, while remote players use how far
            // the avatar moved since the last frame.
            _animatorSpeed = _locomotion.Velocity.sqrMagnitude;
            _oldAvatarPosition = _thisPosition;
        }
        else
        {
            deltaAvatartPosition = (_oldAvatarPosition - _avatarPosition).sqrMagnitude;
            _animatorSpeed = Mathf.Lerp(_animatorSpeed, deltaAvatartPosition / Time.deltaTime, Time.deltaTime * 100f); //Smooth Walking Alnimation
            _oldAvatarPosition = _avatarPosition;
        }

        _avatar.Animator?.SetBool("Moving", _animatorSpeed > _walkAnimationSpeedThreshold);

        //If player is not local, move avatar position via remote position calculations
        if (!IsLocalPlayer) _avatar.transform.position = _avatarPosition + Vector3.up * _avatarVerticalOffset;

        //Set avatar rotation (this -> networked rotation -> avatar rotation)
        _avatar.transform.rotation = _view.IsMine ? transform.rotation : Quaternion.RotateTowards(_avatar.transform.rotation, transform.rotation, _avatarRotationSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Keeps the player above the minimum level height at all times
    /// </summary>
    void HeightCheckRoutine()
    {
        // Only the owner corrects its height. Below the minimum it casts a ray down 10 units from
        // 2 units above the minimum and, on a hit, moves 1 unit above the hit point; with no hit
        // it leaves the player where it is.
        if (!_view.IsMine) return;

        if (transform.position.y < LevelManager.Instance.MinLevelHeight)
        {
            Vector3 posInsideLevel = transform.position;
            posInsideLevel.y = LevelManager.Instance.MinLevelHeight + 2f;

            if(Physics.Raycast(posInsideLevel, Vector3.down, out RaycastHit hit, 10f))
            {
                _locomotion.SetPosition(hit.point + Vector3.up);
            }
        }
    }

    private void HideRoutine()
    {
        // Two stages: when the hide delay ends, the player is either released after a rejection or
        // marked hidden with the disappear delay started; when that second delay ends, visibility
        // is refreshed.
        if (_hideDelay.Running)
        {
            if (_hideDelay.Tick())
            {
                if (_hideSpotRejected)
                {
                    _hiden = false;
                    _locomotion.ManualMove = false;
                }
                else
                {
                    _hiden = true;
                    _hideDissapearDelay.Reset();
                    if (_view.IsMine)
                    {
                        _locomotion.ManualMove = false;
                        _hideAbility.StartAbility();
                    }
                }
            }
        }
        else if (_hideDissapearDelay.Running)
        {
            if (_hideDissapearDelay.Tick())
            {
                if (_view.IsMine)
                {
                    _locomotion.ManualMove = false;
                }
                RefreshAvatarVisibility();
            }
        }
    }

    /// <summary>
    /// Only living crewmates run this. When the duration ends, the avatar is made visible again and
    /// the cooldown restarts; otherwise, once the cooldown's Tick returns true, the owner's input
    /// sends a request to the master client.
    /// </summary>
    private void InvisibilityRoutine()
    {
        if (_type != playerType.Crewmate) return;
        if (_dead) return;

        if (_invisibleDuration.Running)
        {
            if (_invisibleDuration.Tick())
            {
                _avatar.Invisible(false);
                _invisibleCooldown.Reset();
                RefreshAvatarVisibility();
            }
        }
        else
        {
            //Server Request Invisible
            if (_invisibleCooldown.Tick() && _view.IsMine && _invisibleInput)
            {
                _view.RPC("RequestInvisibleAbilityServer", RpcTarget.MasterClient);
                PhotonNetwork.SendAllOutgoingCommands();
            }
        }
    }
    /// <summary>
    /// Collects up to 60 hits into a static buffer shared by all players, so the results last only
    /// until the next call. Each hit resolves to a NetworkedPlayer on the hit object or its root,
    /// skipping itself, dead players and invisible ones.
    /// </summary>
    public NetworkedPlayer TestTarget(out bool hitVent)
    {
        hitVent = false;
        int hits = Physics.OverlapSphereNonAlloc(transform.TransformPoint(_attackOffset), _attackRange, _overlapHits, _attackLayer);

        NetworkedPlayer target = null;
        for (int i = 0; i < hits; i++)
        {
            if (_overlapHits[i].gameObject == gameObject) continue; //Discard itself
            if (_overlapHits[i].transform.root == transform) continue; //Discard self

            NetworkedPlayer foundTarget = _overlapHits[i].GetComponent<NetworkedPlayer>();
            if (!foundTarget) foundTarget = _overlapHits[i].transform.root.GetComponent<NetworkedPlayer>(); //Reroute to root

            //Valid targets
            if (foundTarget && (foundTarget.Dead || foundTarget.IsInvisible)) continue;

            // The first hiding place hit sets hitVent and that iteration moves on; the first
            // living crewmate found is returned, and null is returned otherwise.
            if (!hitVent && _overlapHits[i].GetComponent<HidingPlace>()) hitVent = true;
            else if (foundTarget && foundTarget.Type == playerType.Crewmate) return foundTarget;
        }

        return target;
    }

    private void ImposterRoutine()
    {

        // The cooldown ticks on every copy, so remote copies track it too; only the owner can
        // request a kill.
        _attackCooldown.Tick(); //Tick

        if (!_view.IsMine) return;

        //Imposter Kill
        if (!_attackCooldown.Running && _killInput && !_killing)
        {
            _killInput = false;

            Debug.DrawRay(transform.TransformPoint(_attackOffset), transform.forward * _attackRange, UnityEngine.Color.red, 1f);

            // The kill is decided by the NetworkManager and not here; the input is consumed first
            // so one press makes one request.
            NetworkManager.Instance.RequestPlayerKill(this);
        }
    }

    private void CrewmateRoutine()
    {
        if (!_view.IsMine) return;
        if (_dead) return;

        //Teleport
        if (!_hideDissapearDelay.Running && !_hideDelay.Running && _hideInput)
        {
            _hideInput = false;

            if (_hideAbility.IsActive)
            {
                _hideAbility.StopAbility();
                RefreshAvatarVisibility();
            }
            else if (_hidingSpotTrigger)
            {
                _hideSpotRejected = true;
                _requestingHide = true;
                _hidingRequestPosition = _locomotion.transform.position;
                DetectHidingSpotEvents.Instance.RequestHideInSpot(_hidingSpotTrigger, this, OnHidingSpotConfirmed);
            }
        }
    }

    /// <summary>
    /// Order matters: input is read first, the timers and the type routine use it, and the owner
    /// clears it at the end so a press is not used twice.
    /// </summary>
    public void ManagedUpdate()
    {
        if (!_aiControlled && _view.IsMine) PreInputRoutine();

        InvisibilityRoutine();
        HideRoutine();

        if (_type == playerType.Imposter)
        {
            ImposterRoutine();
        }
        else if (_type == playerType.Crewmate)
        {
            CrewmateRoutine();
        }

        if (_view.IsMine) PostInputsRoutine();
    }

    /// <summary>
    /// The writer runs every fixed step but returns early on copies that are not owned. The local
    /// avatar follows in the fixed step with its physics-driven root, while other avatars follow in
    /// LateUpdate.
    /// </summary>
    public void ManagedFixedUpdate()
    {
        NetworkPlayerUpdateWriteRoutine();
        HeightCheckRoutine();
        if (IsLocalPlayer) AvatarRoutine();

        _networkTime = PhotonNetwork.Time;
    }

    private void LateUpdate()
    {
        if (!IsLocalPlayer) AvatarRoutine();
    }

    private void OnDrawGizmos()
    {
    }

    /// <summary>
    /// Same rules as RefreshMinimapIcon: dead players are visible to a dead local player and living
    /// ones to the same type; the local player must exist.
    /// </summary>
    public bool CanBeSeenMinimap()
    {
        if (_dead && NetworkManager.Instance.LocalPlayer.Dead) return true;
        if (_type == NetworkManager.Instance.LocalPlayer.Type) return true;

        return false;
    }

    /// <summary>
    /// True from the moment a hide request is sent until an answer arrives; while it is set,
    /// SetHideSpotTrigger ignores new spots.
    /// </summary>
    private bool _requestingHide;
    private HidingPlace _hidingSpotTrigger;
    /// <summary>
    /// Root position saved when hiding was requested; OnHidingSpotConfirmedAll moves the player
    /// back to it.
    /// </summary>
    private Vector3 _hidingRequestPosition;
    private Interact _interactAbility;
}
