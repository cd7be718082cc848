/*
 * Wraps Photon PUN into a single persistent manager that connects to a region, creates or joins
 * rooms, spawns human and bot characters, and relays match events to the rest of the game through
 * its public delegates. The host is the authority: clients send spawn and kill requests to it as
 * raised events, and the host answers with targeted or broadcast events that OnEvent routes to the
 * private handlers. Every spawned character must be registered through AddNewPlayer, because role
 * balancing, kill handling and the lookup helpers all read the shared _playerInstances list and
 * _playersCollection map. The region is chosen once by ping, saved in PlayerPrefs, and reused on
 * later launches.
 */
using CyviRa.Settings;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;


/// <summary>
/// Singleton that survives scene loads; region pinging and the LoadBalancingClient come from the
/// required BalancingManager on the same object.
/// </summary>
[RequireComponent(typeof(BalancingManager))]
public class NetworkManager : MonoBehaviourPunCallbacks, IPunObservable, IOnEventCallback, IInRoomCallbacks
{
    private static NetworkManager _instance;
    public static NetworkManager Instance { get => _instance; }

    [SerializeField] private string _room = "Sus";
    [SerializeField] private bool _autoMode = false;

    /// <summary>
    /// Holds the same characters as _playersCollection; AddNewPlayer and RemovePlayer change both
    /// together so counts and id lookups agree.
    /// </summary>
    private List<NetworkedPlayer> _playerInstances = new List<NetworkedPlayer>();
    /// <summary>
    /// Keyed by the id set in AddNewPlayer: the owner's actor number for humans, a counter above
    /// 100 for bots.
    /// </summary>
    private Dictionary<int, NetworkedPlayer> _playersCollection = new Dictionary<int, NetworkedPlayer>();
    private float _currentSnapshotTimer = 0;
    [SerializeField] private float _snapshotCheckRate = 0.04f;

    //PING
    private const string _preferedRegionPath = "PreferedNetworkRegion2";
    NetworkedPlayer _localCharacter;
    Vector3 _spawnPosition;
    Quaternion _spawnRotation;
    /// <summary>
    /// Kept in a field because on clients the spawn finishes later, in ResponseSpawnOnClient, after
    /// the host replies; each SpawnPlayer call replaces it.
    /// </summary>
    Action<GameObject> _playerSpawnCallback;
    /// <summary>
    /// Bots take ids from 101 upward, which keeps them apart from the actor numbers used for human
    /// players.
    /// </summary>
    byte _lastBotId = 100;

    RoomSettings _roomSettings;
    BalancingManager _balancingManager;
    public NetworkedPlayer.d_player OnPlayerDie;
    public NetworkedPlayer.d_player OnPlayerAdded;
    public d_onOnline OnGoOnline;
    public d_hostMigration OnHostMigration;
    public d_networkEventDisconnect OnNetworkDisconnected;
    public d_networkEvent OnRoomJoined;
    public d_playerEvent OnPlayerEnters;
    public d_playerEvent OnPlayerLeaves;
    public d_OnRoomProperiesUpdated OnRoomProperiesUpdated;
    public d_receiveEvent OnReceiveEvent;

    public d_timestampEvent OnHostFireRematch;
    public d_timestampEvent OnHostRequestRematch;
    public d_playerType OnEndGameEvent;

    public NetworkedPlayer.d_player OnPlayerKilled;

    public NetworkedPlayer LocalPlayer { get => _localCharacter; }
    public List<NetworkedPlayer> PlayerInstances { get => _playerInstances; }
    public RoomSettings RoomSettings { get => _roomSettings; }
    public Dictionary<int, NetworkedPlayer> PlayersCollection { get => _playersCollection; }


    public bool RegionsReady { get { return _balancingManager.RegionsReady; } }
    public LoadBalancingClient BalancingClient { get { return _balancingManager.BalancingClient; } }

    public enum NetworkEvents : byte
    {
        None = 1,
        SpawnPlayerRequest = 2,
        SpawnPlayerReponse = 3,
        KillPlayerRequest = 4,
        KillPlayerResponse = 5,
        FailedKillResponse = 6,
        StartMatch = 7,
        ConfirmMatchStart = 8,
        NetworkPlayerState = 9,
        Rematch = 10,
        BroadcastEndGame = 11,
        BroadcastPlayerPosition = 12
    }

    /// <summary>
    /// A second instance destroys itself and returns before doing anything else, so the type
    /// registration and BalancingManager lookup run only once.
    /// </summary>
    private void Awake()
    {
        if (Instance)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;

        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);
        StartCoroutine(DelayStart());


        // Photon custom types need the same type code on every peer, so these registrations must
        // run on all clients before any BotStats or uint value is sent or received.
        PhotonPeer.RegisterType(typeof(BotStats), (byte)5, new SerializeMethod(BotStats.Serialize), new DeserializeMethod(BotStats.Deserialize));
        PhotonPeer.RegisterType(typeof(uint), (byte)6, new SerializeMethod(UInt.Serialize), new DeserializeMethod(UInt.Deserialize));
        _balancingManager = GetComponent<BalancingManager>();
    }
    IEnumerator DelayStart()
    {
        yield return null;
    }
    /// <summary>
    /// Disconnects and switches PUN to offline mode, so PhotonNetwork calls made after this manager
    /// is gone do not try to reach a server.
    /// </summary>
    private void OnDestroy()
    {
        PhotonNetwork.Disconnect();
        PhotonNetwork.OfflineMode = true;
    }
    private void OnApplicationQuit()
    {
        PhotonNetwork.Disconnect();

    }
    private void PlayerDeath(NetworkedPlayer player)
    {
        OnPlayerDie?.Invoke(player);
    }

    public void SetSendRate(int sendRate, int serializationRate)
    {
        PhotonNetwork.SendRate = sendRate;
        PhotonNetwork.SerializationRate = serializationRate;
    }
    // Join region
    public List<Region> GetRegions()
    {
        return PhotonNetwork.NetworkingClient.RegionHandler.EnabledRegions;
    }

    /// <summary>
    /// Connects straight to the master server of that region and saves it as the preferred region
    /// for the next GoOnline.
    /// </summary>
    public void SelectRegion(string region)
    {
        PhotonNetwork.NetworkingClient.ConnectToRegionMaster(region);
        PlayerPrefs.SetString(_preferedRegionPath, region);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A PlayerTtl and EmptyRoomTtl of 0 mean a leaving player is removed at once and the room
    /// closes as soon as it is empty; the three lobby keys make those room properties visible when
    /// rooms are listed.
    /// </summary>
    public void CreateRoom(string name)
    {
        Debug.Log("Creating room: " + name);
        PhotonNetwork.CreateRoom(name, new RoomOptions
        {
            MaxPlayers = EasySettingsProvider<MainSettings>.Instance.MultiplayerMaxPlayers,
            PlayerTtl = 0,
            IsOpen = true,
            IsVisible = true,
            EmptyRoomTtl = 0,
            PublishUserId = true,
            CustomRoomPropertiesForLobby = new string[] { "TT", "TI", "TC" }
        }, null, null);
    }
    public void CloseRoom()
    {
        LockRoom();
    }
    /// <summary>
    /// The result comes back through Photon's OnJoinedRoom callback.
    /// </summary>
    public void JoinRoom(string name)
    {
        Debug.Log("Joining room: " + name);
        PhotonNetwork.JoinRoom(name);
    }
    public void JoinRandomRoom()
    {
        PhotonNetwork.JoinRandomRoom();
    }
    /// <summary>
    /// With a saved region the client connects there directly; FixedRegion is set only around the
    /// ConnectUsingSettings call and cleared afterwards. Without one, LoadRegion has subscribed to
    /// the ping result and Update reconnects later. _balancingManager.Connect runs on both paths.
    /// </summary>
    public void GoOnline()
    {
        string region = LoadRegion();
        if (!string.IsNullOrEmpty(region))
        {
            Debug.Log("Connecting to region: " + region);
            PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = region;
            PhotonNetwork.ConnectUsingSettings();
            PhotonNetwork.GameVersion = EasySettingsProvider<MainSettings>.Instance.GameVersion.ToString();
            PhotonNetwork.AutomaticallySyncScene = false;

            PlayerPrefs.SetString(_preferedRegionPath, region);
            PlayerPrefs.Save();

            PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = "";
        }
        else
        {
            Debug.Log("No region to connect");
        }
        _balancingManager.Connect();

    }
    public void GoOffline()
    {
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// On a first launch there is no saved key, so this subscribes to BalancingManager's ping
    /// result and returns an empty string, which tells GoOnline not to connect to a fixed region
    /// yet.
    /// </summary>
    string LoadRegion()
    {
        if (PlayerPrefs.HasKey(_preferedRegionPath))
        {
            Debug.Log("Prefered saved region: " + PlayerPrefs.GetString(_preferedRegionPath));
            return PlayerPrefs.GetString(_preferedRegionPath);
        }
        else
        {
            _balancingManager.OnRegionsPinged += OnRegionsPingedFirstTime;
            Debug.Log("No region saved yet. Calculating best...");
            return "";
        }
    }
    /// <summary>
    /// Set by the ping callback and acted on in the next Update, so the save and reconnect happen
    /// in the frame loop and not inside the ping callback.
    /// </summary>
    bool _regionsPinged = false;
    string _bestFoundRegion;
    /// <summary>
    /// Unsubscribes itself, so only the first ping result is saved.
    /// </summary>
    void OnRegionsPingedFirstTime(string region)
    {
        _bestFoundRegion = region;
        _regionsPinged = true;
        _balancingManager.OnRegionsPinged -= OnRegionsPingedFirstTime;
    }


    /// <summary>
    /// The host instantiates its own character at once; any other client asks the host, which picks
    /// role and spawn point in RequestSpawnOnServer and replies with SpawnPlayerReponse. Only the
    /// host path skips the spawn when a local character already exists.
    /// </summary>
    public void SpawnPlayer(byte playerId, Action<GameObject> callback = null)
    {
        _playerSpawnCallback = callback;

        if (PhotonNetwork.IsMasterClient)
        {
            if (_localCharacter)
            {
                return;
            }

            byte spawnPoint = LevelManager.Instance.GetNextSpawnPoint(GetNextPlayerRole(playerId));

            byte color = (byte)EasySettingsProvider<ShopSettings>.Instance.LoadPlayerColor();
            byte hat = (byte)EasySettingsProvider<ShopSettings>.Instance.LoadPlayerHat();

            Transform t = LevelManager.Instance.GetSpawnPoint(spawnPoint, GetNextPlayerRole(playerId));
            GameObject prefab = GetNextPlayerPrefab(playerId);

            // The instantiation data is colour, hat and a bot flag; human players pass false here
            // and SpawnBot passes true.
            _localCharacter = PhotonNetwork.Instantiate(prefab.name, t.position, t.rotation, 0, new object[] { color, hat, false }).GetComponent<NetworkedPlayer>();
            
            _playerSpawnCallback?.Invoke(_localCharacter.gameObject);
        }
        else
        {
            Debug.Log("Asking server to spawn P: " + PhotonNetwork.LocalPlayer.ActorNumber);
            PhotonNetwork.RaiseEvent((byte)NetworkEvents.SpawnPlayerRequest, null, new RaiseEventOptions
            {
                Receivers = ReceiverGroup.MasterClient
            }, SendOptions.SendReliable);
        }
    }

    /// <summary>
    /// Bots are created only by the host, as room objects, so in PUN they stay in the room when
    /// their creator leaves; the AI controller is added at runtime and its settings are copied from
    /// the bot prefab.
    /// </summary>
    public void SpawnBot(NetworkedPlayer.playerType role)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        byte point = LevelManager.Instance.GetNextSpawnPoint(role);
        byte color = (byte)UnityEngine.Random.Range(0, EasySettingsProvider<MainSettings>.Instance.PlayerColors.Length);
        byte hat = (byte)UnityEngine.Random.Range(0, EasySettingsProvider<ShopSettings>.Instance.Hats.Length);

        Transform spawnPoint = LevelManager.Instance.GetSpawnPoint(point, role);
        GameObject prefabOfType = role == NetworkedPlayer.playerType.Crewmate ? EasySettingsProvider<MainSettings>.Instance.PlayerPrefab : EasySettingsProvider<MainSettings>.Instance.ImpostorPlayerPrefab;
        GameObject bot = PhotonNetwork.InstantiateRoomObject(prefabOfType.name, spawnPoint.position, spawnPoint.rotation, 0, new object[] { color, hat, true });
        AiController controller = bot.AddComponent<AiController>();
        controller.CopySettings(EasySettingsProvider<MainSettings>.Instance.BotPlayerPrefab.GetComponent<AiController>(), true);
    }
    /// <summary>
    /// Must be called for every spawned character. Dictionary.Add throws on a duplicate id, so
    /// registering the same human twice fails. Example: the first bot after start or ResetState
    /// gets 101, the next 102.
    /// </summary>
    public void AddNewPlayer(NetworkedPlayer player, bool bot)
    {
        //Id must be the same as the Player photon Id on server & client
        byte id = bot ? (byte)(++_lastBotId) : (byte)(player.GetComponent<PhotonView>().OwnerActorNr);
        player.SetId(id);

        _playerInstances.Add(player);
        _playersCollection.Add(id, player);
        player.OnDeath += PlayerDeath;
        OnPlayerAdded?.Invoke(player);
        // Refreshes the cached player list so ResetState later covers everyone present now.
        _playerList = PhotonNetwork.PlayerList;
    }
    public void RemovePlayer(NetworkedPlayer player)
    {
        _playerInstances.Remove(player);
        _playersCollection.Remove(player.Id);
        if (player)
        {
            player.OnDeath -= PlayerDeath;
        }
    }
    /// <summary>
    /// Sets the bot counter back so the next bot is 101 again. Only the host resets room settings
    /// and per-player sync stats, for every player in the cached list.
    /// </summary>
    public void ResetState()
    {
        _lastBotId = 100;
        _playerInstances.Clear();
        _playersCollection.Clear();
        PhotonNetwork.OpRemoveCompleteCache();
        if (PhotonNetwork.IsMasterClient)
        {
            _roomSettings.Reset();


            for (int i = 0; i < _playerList.Length; i++)
            {
                PlayerSyncStats.Reset(_playerList[i]);
            }
        }

    }



    /// <summary>
    /// Already connected: in auto mode this goes to a random room; otherwise it only connects.
    /// OnConnectedToMaster calls this again, so in auto mode one call ends in a room.
    /// </summary>
    public void Connect()
    {
        if (PhotonNetwork.IsConnected)
        {
            if (_autoMode)
            {

                JoinRandomRoom();
            }
        }
        else
        {
            PhotonNetwork.ConnectUsingSettings();
            PhotonNetwork.GameVersion = EasySettingsProvider<MainSettings>.Instance.GameVersion.ToString();
        }
    }


    /// <summary>
    /// A snapshot of PhotonNetwork.PlayerList, refreshed on connect, join, player enter and leave,
    /// and AddNewPlayer.
    /// </summary>
    Player[] _playerList = new Player[0];
    public Player[] PlayerList { get { return _playerList; } }
    public override void OnConnectedToMaster()
    {
        _playerList = PhotonNetwork.PlayerList;
        Debug.Log("Connected to Master! " + PhotonNetwork.ServerAddress);
        Connect();
        OnGoOnline?.Invoke();
        // After a reconnect while in a room, the room settings are read again from the server.
        if (PhotonNetwork.InRoom) _roomSettings?.FetchAllProperties();
    }

    /// <summary>
    /// Every client refetches room properties, but OnHostMigration fires only on the client that
    /// became host, which then owns spawning, kills and match events.
    /// </summary>
    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        Debug.Log("Host changed! Id: " + newMasterClient.ActorNumber);
        _roomSettings.FetchAllProperties();

        if (PhotonNetwork.LocalPlayer.ActorNumber == newMasterClient.ActorNumber)
        {
            OnHostMigration?.Invoke();
        }
    }
    private int SortByPing(Ping a, Ping b)
    {
        return a.time.CompareTo(b.time);
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        Debug.LogWarningFormat("Disconnected: {0}", cause);
        OnNetworkDisconnected?.Invoke(cause);
    }

    /// <summary>
    /// Outside auto mode the failure is only logged. In auto mode a room named with a random number
    /// from 0 to 999 is created instead.
    /// </summary>
    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        if (!_autoMode)
        {
            Debug.Log("Cannot join room. Error: " + message);
            return;
        }
        Debug.Log("Cannot join room. Creating one instead. Error: " + message);
        CreateRoom(UnityEngine.Random.Range(0, 1000).ToString());
    }

    // The left room's settings go with it, so the menu edits its own pre-settings again.
    public override void OnLeftRoom()
    {
        _roomSettings = null;
    }

    /// <summary>
    /// Each joined room gets fresh RoomSettings, which OnLeftRoom drops again. In auto mode the
    /// local character is spawned at once using the actor number as player id.
    /// </summary>
    public override void OnJoinedRoom()
    {
        _playerList = PhotonNetwork.PlayerList;
        Debug.Log("Joined room");

        _roomSettings = new RoomSettings(EasySettingsProvider<MainSettings>.Instance.MultiplayerMaxPlayers, false);
        bool isMaster = PhotonNetwork.IsMasterClient;

        OnRoomJoined?.Invoke();

        if (_autoMode)
        {
            SpawnPlayer((byte)PhotonNetwork.LocalPlayer.ActorNumber);
        }
    }

    public override void OnPlayerEnteredRoom(Player other)
    {
        Debug.LogFormat("OnPlayerEnteredRoom() {0} || {1}", other.NickName, other.ActorNumber); // not seen if you're the player connecting

        OnPlayerEnters?.Invoke(other);
        bool isHost = PhotonNetwork.IsMasterClient;

        _playerList = PhotonNetwork.PlayerList;
    }

    public override void OnPlayerLeftRoom(Player other)
    {
        Debug.LogFormat("OnPlayerLeftRoom() {0}|{1}", other.NickName, other.ActorNumber); // seen when other disconnects

        if (PhotonNetwork.IsMasterClient)
        {
            Debug.LogFormat("OnPlayerLeftRoom IsMasterClient {0}", PhotonNetwork.IsMasterClient);
        }

        _playerList = PhotonNetwork.PlayerList;
        OnPlayerLeaves?.Invoke(other);
    }
    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        OnRoomProperiesUpdated?.Invoke(propertiesThatChanged);
        bool isMaster = PhotonNetwork.IsMasterClient;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {

        }
        else if (stream.IsReading)
        {

        }
    }
    /// <summary>
    /// Sends only the killer's id; the host chooses the target itself in KillPlayerRequest.
    /// SendAllOutgoingCommands pushes the event out now instead of waiting for the next send cycle.
    /// </summary>
    public void RequestPlayerKill(NetworkedPlayer killer)
    {
        Debug.Log("Requesting kill to server");
        PhotonNetwork.RaiseEvent((byte)NetworkEvents.KillPlayerRequest, killer.Id, new RaiseEventOptions
        {
            Receivers = ReceiverGroup.MasterClient
        }, SendOptions.SendReliable);
        PhotonNetwork.SendAllOutgoingCommands();
    }
    public delegate void d_OnRoomProperiesUpdated(Hashtable propertiesThatChanged);
    public delegate void d_hostMigration();
    public delegate void d_networkEvent();
    public delegate void d_networkEventDisconnect(DisconnectCause cause);
    public delegate void d_onOnline();
    public delegate void d_playerEvent(Player player);
    public delegate void d_playerType(NetworkedPlayer.playerType playerType);
    public delegate void d_receiveEvent(EventData photonEvent);
    public delegate void d_timestampEvent(double timestamp);
    /// <summary>
    /// Routes incoming events by code and casts CustomData to the shape each sender uses;
    /// OnReceiveEvent then fires for every event, including codes not handled here.
    /// </summary>
    public void OnEvent(EventData photonEvent)
    {
        object[] args = null;
        switch (photonEvent.Code)
        {
            case (int)NetworkEvents.SpawnPlayerRequest:
                // The sender's actor number is used as the player id, matching the id AddNewPlayer
                // gives human players.
                RequestSpawnOnServer((byte)photonEvent.Sender);
                break;
            case (int)NetworkEvents.SpawnPlayerReponse:
                args = (object[])photonEvent.CustomData;
                ResponseSpawnOnClient((NetworkedPlayer.playerType)args[0], (byte)args[1]);
                break;
            case (int)NetworkEvents.KillPlayerRequest:
                byte requestedKiller = (byte)photonEvent.CustomData;
                // A kill request is handled only when the sender controls the killer's PhotonView,
                // so a client can request kills only for a character it controls; this also makes
                // sure the killer is registered before KillPlayerRequest indexes the dictionary.
                if (IsControlledBy(requestedKiller, photonEvent.Sender))
                {
                    KillPlayerRequest(requestedKiller);
                }
                break;
            case (int)NetworkEvents.KillPlayerResponse:
                args = (object[])photonEvent.CustomData;
                KillPlayerResponse((byte)args[0], (byte)args[1], (double)args[2], (Vector3)args[3], (float)args[4], (Vector3)args[5]);
                break;
            case (int)NetworkEvents.FailedKillResponse:
                args = (object[])photonEvent.CustomData;
                FailedKillResponse((bool)args[0], (double)args[1]);
                break;

            case (int)NetworkEvents.StartMatch:
                LevelManager.Instance.StartCountdown((double)photonEvent.CustomData);
                break;
            case (int)NetworkEvents.ConfirmMatchStart:
                LevelManager.Instance.ConfirmMatchStart((bool)photonEvent.CustomData);
                break;

            case (int)NetworkEvents.Rematch:
                HostRequestRematch((double)photonEvent.CustomData);
                break;
            case (int)NetworkEvents.BroadcastEndGame:
                BroadCastEndGame((NetworkedPlayer.playerType)photonEvent.CustomData);
                break;
            case (int)NetworkEvents.None:

            default: break;
        }

        OnReceiveEvent?.Invoke(photonEvent);
    }
    /// <summary>
    /// The host sends its network time to the other clients and adds the event to the room cache,
    /// so players who join later still get the countdown. The host itself is not among the
    /// receivers.
    /// </summary>
    public void StartMatch()
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        PhotonNetwork.RaiseEvent((byte)NetworkEvents.StartMatch, PhotonNetwork.Time, new RaiseEventOptions
        {
            Receivers = ReceiverGroup.Others,
            CachingOption = EventCaching.AddToRoomCache
        }, SendOptions.SendReliable);
    }
    /// <summary>
    /// First removes the cached StartMatch event so later joiners no longer receive it, then sends
    /// the confirmation to everyone, host included, and flushes both at once.
    /// </summary>
    public void ConfirmStartMatch(bool confirm)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        PhotonNetwork.RaiseEvent((byte)NetworkEvents.StartMatch, null, new RaiseEventOptions { TargetActors = new int[] { }, CachingOption = EventCaching.RemoveFromRoomCache }, SendOptions.SendReliable);
        PhotonNetwork.RaiseEvent((byte)NetworkEvents.ConfirmMatchStart, confirm, new RaiseEventOptions
        {
            Receivers = ReceiverGroup.All
        }, SendOptions.SendReliable);
        PhotonNetwork.SendAllOutgoingCommands();
    }
    public void LockRoom()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            _roomSettings.LockRoom();
        }
    }

    /// <summary>
    /// The event goes to all clients, host included, so the host's OnEvent also fires
    /// OnHostRequestRematch; OnHostFireRematch fires only on the host.
    /// </summary>
    public void HostRematch()
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        PhotonNetwork.RaiseEvent((byte)NetworkEvents.Rematch, PhotonNetwork.Time, new RaiseEventOptions
        {
            Receivers = ReceiverGroup.All
        }, SendOptions.SendReliable);

        OnHostFireRematch?.Invoke(PhotonNetwork.Time);
    }
    private void HostRequestRematch(double timestamp)
    {
        OnHostRequestRematch?.Invoke(timestamp);
    }

    private void BroadCastEndGame(NetworkedPlayer.playerType winners)
    {
        OnEndGameEvent?.Invoke(winners);
    }

    /// <summary>
    /// Runs on the host only. Role and spawn point are chosen here so every client's spawn goes
    /// through the host's balancing, and the reply goes only to the asking actor.
    /// </summary>
    private void RequestSpawnOnServer(byte playerId)
    {
        NetworkedPlayer.playerType type = GetNextPlayerRole(playerId);
        byte spawnPoint = LevelManager.Instance.GetNextSpawnPoint(type);
        
        PhotonNetwork.RaiseEvent((byte)NetworkEvents.SpawnPlayerReponse, new object[] { type, spawnPoint }, new RaiseEventOptions
        {
            TargetActors = new int[] { playerId },
        }, SendOptions.SendReliable);
    }
    /// <summary>
    /// Colour and hat come from this client's saved shop choices, while role and spawn point come
    /// from the host's reply.
    /// </summary>
    private void ResponseSpawnOnClient(NetworkedPlayer.playerType role, byte point)
    {
        Debug.Log("Received spawn confirmation from server");
        byte color = (byte)EasySettingsProvider<ShopSettings>.Instance.LoadPlayerColor();
        byte hat = (byte)EasySettingsProvider<ShopSettings>.Instance.LoadPlayerHat();

        GameObject prefabOfType = role == NetworkedPlayer.playerType.Crewmate ? EasySettingsProvider<MainSettings>.Instance.PlayerPrefab : EasySettingsProvider<MainSettings>.Instance.ImpostorPlayerPrefab;
        Transform t = LevelManager.Instance.GetSpawnPoint(point, role);
        _localCharacter = PhotonNetwork.Instantiate(prefabOfType.name, t.position, t.rotation, 0, new object[] { color, hat, false }).GetComponent<NetworkedPlayer>();
        Debug.Log("Local character: "+_localCharacter, _localCharacter);
        _playerSpawnCallback?.Invoke(_localCharacter.gameObject);
    }

    /// <summary>
    /// Host-side kill check: the killer must be an impostor whose cooldown is not running;
    /// TestTarget then picks the target. A failed response is sent only when hitVent is set, and
    /// dead or impostor targets are ignored. A valid kill is stored in stats first and then
    /// broadcast.
    /// </summary>
    private void KillPlayerRequest(byte killer)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        NetworkedPlayer killerPlayer = _playersCollection[killer];

        if (killerPlayer.Type != NetworkedPlayer.playerType.Imposter)
        {
            return;
        }

        if (GetPlayerById(killer).AttackCooldown.Running)
        {
            return;
        }

        bool hitVent = false;
        NetworkedPlayer target = killerPlayer.TestTarget(out hitVent);

        if (!target)
        {
            if (hitVent)
            {
                SendFailedKillResponse(hitVent, killer);
            }
            return;
        }
        if (target.Stats.GetDead())
        {
            return;
        }
        if (target.Type == NetworkedPlayer.playerType.Imposter)
        {
            if (hitVent)
            {
                SendFailedKillResponse(hitVent, killer);
            }
            return;
        }
        if (!target && hitVent)
        {
            SendFailedKillResponse(hitVent, killer);
            return;
        }
        target.Stats.SetDead(true);

        killerPlayer.Stats.AddScore();
        target.Stats.Update();
        killerPlayer.Stats.Update();

        Debug.Log("Proceding to kill player globally: " + target.Id + " invisible: " + target.IsInvisible);

        // The broadcast carries the host's positions and killer yaw, so every client puts both
        // characters in the same place before playing the kill.
        PhotonNetwork.RaiseEvent((byte)NetworkEvents.KillPlayerResponse, new object[] {
            killer,
            target.Id,
            PhotonNetwork.Time,
            killerPlayer.transform.position,
            killerPlayer.transform.eulerAngles.y,
            target.transform.position,
        }, new RaiseEventOptions
        {
            Receivers = ReceiverGroup.All
        }, SendOptions.SendReliable);
        PhotonNetwork.SendAllOutgoingCommands();
    }
    /// <summary>
    /// Returns false for unknown ids or characters with no PhotonView.
    /// </summary>
    private bool IsControlledBy(int playerId, int actorNumber)
    {
        NetworkedPlayer player = GetPlayerById(playerId);
        if (!player)
        {
            return false;
        }
        PhotonView view = player.GetComponent<PhotonView>();
        return view && view.ControllerActorNr == actorNumber;
    }
    /// <summary>
    /// The killer's id is used as the target actor number, which matches the actor number for human
    /// players as set in AddNewPlayer.
    /// </summary>
    private void SendFailedKillResponse(bool cooldownReset, int killer)
    {
        GetPlayerById(killer).AttackCooldown.Reset();
        PhotonNetwork.RaiseEvent((byte)NetworkEvents.FailedKillResponse, new object[] { cooldownReset, PhotonNetwork.Time }, new RaiseEventOptions
        {
            TargetActors = new int[] { killer }
        }, SendOptions.SendReliable);
        PhotonNetwork.SendAllOutgoingCommands();
    }
    /// <summary>
    /// Positions are set before PerformKill and PerformDeath so the kill plays from the host's
    /// positions. The cooldown is restarted and then ticked by the difference between the host
    /// timestamp and the current PhotonNetwork.Time.
    /// </summary>
    private void KillPlayerResponse(byte killer, byte target, double timestamp, Vector3 killerPos, float killerRot, Vector3 targetPos)
    {
        Debug.Log("Received kill from server, killer: " + killer + " target:  " + target);

        NetworkedPlayer killerPlayer = _playersCollection[killer];
        NetworkedPlayer targetPlayer = _playersCollection[target];

        killerPlayer.SetPositionRotation(killerPos, killerRot);
        targetPlayer.SetPosition(targetPos);

        killerPlayer.PerformKill(targetPlayer);
        targetPlayer.PerformDeath(killerPlayer);

        killerPlayer.AttackCooldown.Reset();
        killerPlayer.AttackCooldown.Tick((float)(timestamp - PhotonNetwork.Time));

        OnPlayerKilled?.Invoke(targetPlayer);
    }
    /// <summary>
    /// Runs on the client that requested the kill and changes only its local character's cooldown:
    /// restarted and ticked by the timestamp difference, or cleared.
    /// </summary>
    private void FailedKillResponse(bool resetCooldown, double timestamp)
    {
        if (resetCooldown)
        {
            LocalPlayer.AttackCooldown.Reset();
            LocalPlayer.AttackCooldown.Tick((float)(timestamp - PhotonNetwork.Time));
        }
        else
        {
            LocalPlayer.AttackCooldown.Clear();
        }
    }
    /// <summary>
    /// Handles the first-launch region result: saves the best region, then disconnects and calls
    /// GoOnline, which now finds the saved key and connects there.
    /// </summary>
    private void Update()
    {

        if (_regionsPinged)
        {
            _regionsPinged = false;
            PlayerPrefs.SetString(_preferedRegionPath, _bestFoundRegion);
            PlayerPrefs.Save();
            GoOffline();
            GoOnline();
            Debug.Log("Found best region: " + _bestFoundRegion);
        }
    }

    private void FixedUpdate()
    {
        SnapshotsRoutine();
    }

    void SnapshotsRoutine()
    {
    }

    /// <summary>
    /// In the lobby everyone is a crewmate. With custom settings, a player is an impostor only if
    /// its id is in the chosen list. Otherwise registered characters, bots included, are counted:
    /// the first is a crewmate, the second an impostor, and after that a crewmate is given while
    /// crewmates are at most twice the impostors. Example: 2 crewmates and 1 impostor give a
    /// crewmate; 3 and 1 give an impostor.
    /// </summary>
    private NetworkedPlayer.playerType GetNextPlayerRole(byte playerId)
    {
        NetworkedPlayer.playerType role = NetworkedPlayer.playerType.Crewmate;
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Lobby)
        {
            return NetworkedPlayer.playerType.Crewmate;
        }


        if (RoomSettings.CustomSettings.Get())
        {
            byte[] impo = RoomSettings.ChosenImpostors.Get();
            for (int i = 0; i < impo.Length; i++)
            {
                if (playerId == impo[i])
                {
                    return NetworkedPlayer.playerType.Imposter;
                }
            }
            return NetworkedPlayer.playerType.Crewmate;
        }
        else
        {
            role = NetworkedPlayer.playerType.Crewmate;
            int crewmates = 0;
            int impostors = 0;
            for (int i = 0; i < _playerInstances.Count; i++)
            {
                if (_playerInstances[i].Type == NetworkedPlayer.playerType.Crewmate)
                {
                    crewmates++;
                }
                else if (_playerInstances[i].Type == NetworkedPlayer.playerType.Imposter)
                {
                    impostors++;
                }
            }

            if (crewmates == 0)
            {
                role = NetworkedPlayer.playerType.Crewmate;
            }
            else if (crewmates == 1 && impostors == 0)
            {
                role = NetworkedPlayer.playerType.Imposter;
            }
            else
            {
                if (crewmates <= impostors * 2)
                {
                    role = NetworkedPlayer.playerType.Crewmate;
                }
                else
                {
                    role = NetworkedPlayer.playerType.Imposter;
                }
            }
            return role;
        }
    }

    private GameObject GetNextPlayerPrefab(byte playerId)
    {
        return GetNextPlayerRole(playerId) == NetworkedPlayer.playerType.Crewmate ? EasySettingsProvider<MainSettings>.Instance.PlayerPrefab : EasySettingsProvider<MainSettings>.Instance.ImpostorPlayerPrefab;
    }


    #region Get Objects
    /// <summary>
    /// Counts only living crewmates, while TotalImposters counts impostors whether alive or dead.
    /// </summary>
    public int TotalCrewmates()
    {
        int crew = 0;
        for (int i = 0; i < _playerInstances.Count; i++)
        {
            if (_playerInstances[i].Type == NetworkedPlayer.playerType.Crewmate && !_playerInstances[i].Dead)
            {
                crew++;
            }
        }
        return crew;
    }
    /// <summary>
    /// With onlyAlive false, dead crewmates are included as well.
    /// </summary>
    public NetworkedPlayer[] GetCrewmates(bool onlyAlive)
    {
        List<NetworkedPlayer> crewmates = new List<NetworkedPlayer>(_playerInstances.Count);
        for (int i = 0; i < _playerInstances.Count; i++)
        {
            if (_playerInstances[i].Type == NetworkedPlayer.playerType.Crewmate)
            {
                if (!onlyAlive)
                {
                    crewmates.Add(_playerInstances[i]);
                }
                else if (onlyAlive && !_playerInstances[i].Dead)
                {
                    crewmates.Add(_playerInstances[i]);
                }
            }
        }
        return crewmates.ToArray();
    }

    public int TotalImposters()
    {
        int imp = 0;
        for (int i = 0; i < _playerInstances.Count; i++)
        {
            if (_playerInstances[i].Type == NetworkedPlayer.playerType.Imposter)
            {
                imp++;
            }
        }
        return imp;
    }
    public NetworkedPlayer[] GetImpostors()
    {
        List<NetworkedPlayer> imposters = new List<NetworkedPlayer>(_playerInstances.Count);
        for (int i = 0; i < _playerInstances.Count; i++)
        {
            if (_playerInstances[i].Type == NetworkedPlayer.playerType.Imposter)
            {
                imposters.Add(_playerInstances[i]);
            }
        }
        return imposters.ToArray();
    }
    /// <summary>
    /// Returns null for an unknown id instead of throwing, unlike the dictionary indexer used in
    /// the kill handlers.
    /// </summary>
    public NetworkedPlayer GetPlayerById(int id)
    {
        if (_playersCollection.TryGetValue(id, out var result))
        {
            return result;
        }
        return null;
    }
    #endregion

    /// <summary>
    /// Picks the match multiplier during multiplayer matches and the lobby multiplier in every
    /// other game mode.
    /// </summary>
    public float GetSendRateMultiplier()
    {
        return LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer ? EasySettingsProvider<MainSettings>.Instance.MatchSendRateMultiplier : EasySettingsProvider<MainSettings>.Instance.LobbySendRateMultiplier;
    }
}
