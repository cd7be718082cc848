// Plain stand-in for Photon's client and server (PUN's PhotonNetwork and the game server), which can't be had here.
// One local client, always the master client; the server (rooms, lobby, caches) lives in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        internal const byte RpcEventCode = 200;
        private const short GameIdAlreadyExists = 32766, GameFull = 32765, GameClosed = 32764, GameDoesNotExist = 32758, NoRandomMatchFound = 32760;

        private static LoadBalancingClient _client;
        private static PhotonHandler _handler;
        private static ServerSettings _serverSettings;
        private static bool _offline;
        private static bool _loadingLevel;
        private static readonly List<Room> _serverRooms = new List<Room>();
        private static readonly HashSet<string> _listedInLobby = new HashSet<string>();
        private static readonly Dictionary<int, PhotonView> _views = new Dictionary<int, PhotonView>();
        private static readonly List<GameObject> _networkObjects = new List<GameObject>();

        static PhotonNetwork()
        {
            Engine.OnReset += Reset;
            Reset();
        }

        private static void Reset()
        {
            _client = new LoadBalancingClient { _isPhotonNetworkClient = true };
            _handler = null;
            _serverSettings = null;
            _offline = false;
            _loadingLevel = false;
            _serverRooms.Clear();
            _listedInLobby.Clear();
            _views.Clear();
            _networkObjects.Clear();
            RaisedEvents.Clear();
            PhotonPeer.ClearTypes();
            IsMessageQueueRunning = true;
            SendRate = 30;
            SerializationRate = 10;
            AutomaticallySyncScene = false;
            GameVersion = null;
        }

        public static LoadBalancingClient NetworkingClient => _client;
        public static ServerSettings PhotonServerSettings
        {
            get
            {
                if (_serverSettings == null)
                {
                    _serverSettings = Resources.Load<ServerSettings>("PhotonServerSettings");
                    if (_serverSettings == null)
                    {
                        Debug.LogWarning("PhotonServerSettings not found in Resources: no regions.");
                        _serverSettings = ScriptableObject.CreateInstance<ServerSettings>();
                    }
                }
                return _serverSettings;
            }
        }

        public static int SendRate { get; set; }
        public static int SerializationRate { get; set; }
        public static bool AutomaticallySyncScene { get; set; }
        public static string GameVersion { get; set; }
        /// <summary>While false, queued callbacks, events and ...ViaServer RPCs wait; LoadLevel sets it back once the scene is loaded.</summary>
        public static bool IsMessageQueueRunning { get; set; }
        public static string ServerAddress => IsConnected && !_offline ? "localhost" : null;
        public static string CloudRegion => _offline ? null : _client.CloudRegion;

        /// <summary>Server time in seconds: the engine's unscaled time (millisecond steps).</summary>
        public static double Time => (uint)ServerTimestamp / 1000.0;
        internal static int ServerTimestamp => (int)(UnityEngine.Time.unscaledTime * 1000f);

        public static bool OfflineMode
        {
            get => _offline;
            set
            {
                if (value == _offline) return;
                if (value && _client.IsConnected)
                {
                    Debug.LogError("Can't start OFFLINE mode while connected!");
                    return;
                }
                _offline = value;
                _client.CurrentRoom = null;
                // Offline acts as connected to the master server.
                if (value) _client.Callback<IConnectionCallbacks>(t => t.OnConnectedToMaster());
            }
        }

        public static bool IsConnected => _offline || _client.IsConnected;
        public static bool InRoom => _client.CurrentRoom != null;
        public static bool InLobby => !_offline && _client.InLobby;
        public static Room CurrentRoom => _client.CurrentRoom;
        public static Player LocalPlayer => _client.LocalPlayer;
        public static bool IsMasterClient => _offline || (InRoom && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber);
        public static Player MasterClient => InRoom ? CurrentRoom.GetPlayer(CurrentRoom.MasterClientId) : _offline ? LocalPlayer : null;
        public static Player[] PlayerList => InRoom ? CurrentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray() : new Player[0];

        public static int GetPing() => _client.LoadBalancingPeer.RoundTripTime;
        public static void AddCallbackTarget(object target) => _client.AddCallbackTarget(target);
        public static void RemoveCallbackTarget(object target) => _client.RemoveCallbackTarget(target);
        public static void SendAllOutgoingCommands() { }

        // ---------- connection ----------

        public static bool ConnectUsingSettings()
        {
            if (_offline)
            {
                Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
                OfflineMode = false;
            }
            return _client.ConnectUsingSettings(PhotonServerSettings.AppSettings);
        }

        /// <summary>Leaves the room (without OnLeftRoom) and disconnects: OnDisconnected(DisconnectByClientLogic) next frame.</summary>
        public static void Disconnect()
        {
            if (InRoom) LeaveServerRoom();
            if (_offline)
            {
                _offline = false;
                _client.Callback<IConnectionCallbacks>(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
                return;
            }
            _client.Disconnect();
        }

        /// <summary>Stand-in only: the connection drops (e.g. a server timeout): out of the room, OnDisconnected(cause) next frame.</summary>
        public static void DropConnection(DisconnectCause cause)
        {
            if (InRoom) LeaveServerRoom();
            _client.Disconnect(cause);
        }

        // ---------- lobby and matchmaking ----------

        /// <summary>OnRoomListUpdate with every room the lobby lists (visible, open, not full).</summary>
        public static bool JoinLobby()
        {
            if (_offline || (_client.State != ClientState.ConnectedToMasterServer && _client.State != ClientState.JoinedLobby))
            {
                Debug.LogError("JoinLobby() failed: the client must be connected to the master server and not in a room.");
                return false;
            }
            _client.State = ClientState.JoinedLobby;
            _listedInLobby.Clear();
            var list = new List<RoomInfo>();
            foreach (Room room in _serverRooms.Where(r => r.Listable))
            {
                list.Add(room.Listing(false));
                _listedInLobby.Add(room.Name);
            }
            _client.Callback<ILobbyCallbacks>(t => t.OnRoomListUpdate(list));
            return true;
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
        {
            if (!CanMatchmake("CreateRoom")) return false;
            if (_offline)
            {
                EnterOfflineRoom(roomName);
                return true;
            }
            roomName = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
            if (FindServerRoom(roomName) != null)
            {
                _client.Callback<IMatchmakingCallbacks>(t => t.OnCreateRoomFailed(GameIdAlreadyExists, "A game with the specified id already exist."));
                return true;
            }
            var room = new Room(roomName, roomOptions);
            _serverRooms.Add(room);
            EnterRoom(room, true);
            return true;
        }

        /// <summary>A missing, closed or full room fails through OnJoinRoomFailed.</summary>
        public static bool JoinRoom(string roomName)
        {
            if (!CanMatchmake("JoinRoom")) return false;
            if (_offline)
            {
                EnterOfflineRoom(roomName);
                return true;
            }
            Room room = FindServerRoom(roomName);
            string error = room == null ? "Game does not exist" : !room.IsOpen ? "Game closed"
                : room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers ? "Game full" : null;
            if (error != null)
            {
                short code = room == null ? GameDoesNotExist : !room.IsOpen ? GameClosed : GameFull;
                _client.Callback<IMatchmakingCallbacks>(t => t.OnJoinRoomFailed(code, error));
                return true;
            }
            EnterRoom(room, false);
            return true;
        }

        /// <summary>Joins the first visible, open, not full room; none fails through OnJoinRandomFailed.</summary>
        public static bool JoinRandomRoom()
        {
            if (!CanMatchmake("JoinRandomRoom")) return false;
            if (_offline)
            {
                EnterOfflineRoom(null);
                return true;
            }
            Room room = _serverRooms.FirstOrDefault(r => r.Listable);
            if (room == null) _client.Callback<IMatchmakingCallbacks>(t => t.OnJoinRandomFailed(NoRandomMatchFound, "No match found"));
            else EnterRoom(room, false);
            return true;
        }

        /// <summary>OnLeftRoom then OnConnectedToMaster (back on the master server) next frame.</summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (!InRoom)
            {
                Debug.LogWarning("PhotonNetwork.LeaveRoom() failed: not in a room.");
                return false;
            }
            LeaveServerRoom();
            if (!_offline) _client.State = ClientState.ConnectedToMasterServer;
            _client.Callback<IMatchmakingCallbacks>(t => t.OnLeftRoom());
            _client.Callback<IConnectionCallbacks>(t => t.OnConnectedToMaster());
            return true;
        }

        /// <summary>Hands the master role to a player of the room: OnMasterClientSwitched next frame.</summary>
        public static bool SetMasterClient(Player masterClientPlayer)
        {
            if (!InRoom || masterClientPlayer == null || CurrentRoom.GetPlayer(masterClientPlayer.ActorNumber) == null) return false;
            CurrentRoom.MasterClientId = masterClientPlayer.ActorNumber;
            _client.Callback<IInRoomCallbacks>(t => t.OnMasterClientSwitched(masterClientPlayer));
            return true;
        }

        /// <summary>Stand-in only: adds (or replaces) a room on the server as another player would have created it.
        /// Its players (actors 2, 3...) are in the room but not simulated; the first of them is its master client.</summary>
        public static void AddLobbyRoom(string name, int playerCount, int maxPlayers, Hashtable customProperties = null, bool isOpen = true, bool isVisible = true)
        {
            _serverRooms.RemoveAll(r => r.Name == name && r != CurrentRoom);
            var room = new Room(name, new RoomOptions { MaxPlayers = maxPlayers, IsOpen = isOpen, IsVisible = isVisible, CustomRoomProperties = customProperties });
            room.PropertiesListedInLobby = room.CustomProperties.Keys.Select(k => k.ToString()).ToArray();
            for (int i = 0; i < playerCount; i++) room.Players[i + 2] = new Player(i + 2, false);
            room.PlayerCount = playerCount;
            room.MasterClientId = playerCount > 0 ? 2 : 0;
            _serverRooms.Add(room);
            if (!InLobby) return;
            if (room.Listable || _listedInLobby.Contains(name))
            {
                RoomInfo info = room.Listing(!room.Listable);
                if (room.Listable) _listedInLobby.Add(name);
                else _listedInLobby.Remove(name);
                _client.Callback<ILobbyCallbacks>(t => t.OnRoomListUpdate(new List<RoomInfo> { info }));
            }
        }

        /// <summary>Stand-in only: another player joins the current room (OnPlayerEnteredRoom on the next frame).</summary>
        public static Player AddRemotePlayer(int actorNumber)
        {
            var player = new Player(actorNumber, false);
            CurrentRoom.Players[actorNumber] = player;
            CurrentRoom.PlayerCount = CurrentRoom.Players.Count;
            _client.Callback<IInRoomCallbacks>(t => t.OnPlayerEnteredRoom(player));
            return player;
        }

        /// <summary>Stand-in only: the rooms as the lobby lists them right now (visible, open, not full; lobby properties only).</summary>
        public static List<RoomInfo> LobbyRooms => _serverRooms.Where(r => r.Listable).Select(r => r.Listing(false)).ToList();

        private static bool CanMatchmake(string operation)
        {
            if (InRoom || (!_offline && _client.State != ClientState.ConnectedToMasterServer && _client.State != ClientState.JoinedLobby))
            {
                Debug.LogError(operation + "() failed: the client must be connected to the master server and not in a room.");
                return false;
            }
            return true;
        }

        private static Room FindServerRoom(string name) => _serverRooms.FirstOrDefault(r => r.Name == name);

        private static void EnterOfflineRoom(string name)
        {
            EnterRoom(new Room(name ?? "offline room", null), true);
        }

        private static void EnterRoom(Room room, bool created)
        {
            // The local player joins the players already there; in an empty room it is the master client.
            if (room.Players.Count == 0) room.MasterClientId = LocalPlayer.ActorNumber;
            room.Players[LocalPlayer.ActorNumber] = LocalPlayer;
            room.PlayerCount = room.Players.Count;
            _client.CurrentRoom = room;
            if (!_offline) _client.State = ClientState.Joined;
            if (created) _client.Callback<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
            _client.Callback<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
        }

        /// <summary>The local player leaves: its networked objects are destroyed and an empty room is closed.</summary>
        private static void LeaveServerRoom()
        {
            Room room = CurrentRoom;
            foreach (GameObject go in _networkObjects)
                if (go) UnityEngine.Object.Destroy(go);
            _networkObjects.Clear();
            room.Players.Remove(LocalPlayer.ActorNumber);
            room.PlayerCount = room.Players.Count;
            if (room.PlayerCount == 0) _serverRooms.Remove(room);
            _client.CurrentRoom = null;
        }

        // ---------- properties ----------

        /// <summary>Merges values into a table (null removes the key) and returns what changed.</summary>
        internal static Hashtable Merge(Hashtable target, Hashtable values)
        {
            var changed = new Hashtable();
            foreach (KeyValuePair<object, object> pair in values.ToArray())
            {
                if (pair.Value == null) target.Remove(pair.Key);
                else target[pair.Key] = pair.Value;
                changed[pair.Key] = pair.Value;
            }
            return changed;
        }

        // ---------- events and RPCs ----------

        /// <summary>Delivered on the next frame to the IOnEventCallback targets when the local client is a receiver:
        /// TargetActors naming it, or Receivers All, or MasterClient (it is the master). Others reach nobody here.</summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom)
            {
                Debug.LogWarning("RaiseEvent(" + eventCode + ") failed. Your event is not being sent! Check if your are in a Room.");
                return false;
            }
            RaiseEventOptions options = raiseEventOptions ?? RaiseEventOptions.Default;
            CountOutgoing(eventContent);
            RaisedEvents.Add(new EventData { Code = eventCode, CustomData = eventContent, Sender = LocalPlayer.ActorNumber });
            switch (options.CachingOption)
            {
                case EventCaching.RemoveFromRoomCache:
                    CurrentRoom._cache.RemoveAll(e => e.code == eventCode && (eventContent == null || Equals(e.data, eventContent)));
                    return true;
                case EventCaching.AddToRoomCache:
                case EventCaching.AddToRoomCacheGlobal:
                    CurrentRoom._cache.Add((eventCode, 0, null, eventContent));
                    break;
            }
            int local = LocalPlayer.ActorNumber;
            bool toLocal = options.TargetActors != null ? options.TargetActors.Contains(local)
                : options.Receivers == ReceiverGroup.All || (options.Receivers == ReceiverGroup.MasterClient && IsMasterClient);
            if (toLocal) DeliverEvent(eventCode, eventContent, local);
            return true;
        }

        /// <summary>Stand-in only: an event reaches this client on the next frame as if the given actor had raised it
        /// (e.g. another player's movement sync).</summary>
        public static void DeliverEvent(byte eventCode, object eventContent, int senderActorNumber)
        {
            var data = new EventData { Code = eventCode, CustomData = eventContent, Sender = senderActorNumber };
            _client.Enqueue(() => _client.LoadBalancingPeer.Count(false, eventContent));
            _client.Callback<IOnEventCallback>(t => t.OnEvent(data));
        }

        /// <summary>Stand-in only: every event this client raised in a room, oldest first (what other players would get).</summary>
        public static List<EventData> RaisedEvents { get; } = new List<EventData>();

        internal static void CountOutgoing(object content) => _client.LoadBalancingPeer.Count(true, content);

        /// <summary>Removes the local player's cached events and buffered RPCs from the room.</summary>
        public static bool OpRemoveCompleteCache()
        {
            CurrentRoom?._cache.Clear();
            return InRoom;
        }

        /// <summary>Removes the room's buffered RPCs of that view (0: every view) and method (null: every method).</summary>
        public static bool RemoveBufferedRPCs(int viewId = 0, string methodName = null)
        {
            CurrentRoom?._cache.RemoveAll(e => e.code == RpcEventCode && (viewId == 0 || e.viewId == viewId) && (methodName == null || e.method == methodName));
            return InRoom;
        }

        /// <summary>Stand-in only: the methods of the RPCs the room buffers for players who join later, oldest first.</summary>
        public static List<string> BufferedRpcs => CurrentRoom?._cache.Where(e => e.code == RpcEventCode).Select(e => e.method).ToList();

        // ---------- networked objects ----------

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
            => NetworkInstantiate(prefabName, position, rotation, data, LocalPlayer.ActorNumber);

        /// <summary>Stand-in only: a networked object arrives as the given (remote) player instantiated it.</summary>
        public static GameObject InstantiateAs(int ownerActorNumber, string prefabName, Vector3 position, Quaternion rotation, object[] data = null)
            => NetworkInstantiate(prefabName, position, rotation, data, ownerActorNumber);

        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!IsMasterClient)
            {
                Debug.LogError("Failed to InstantiateRoomObject prefab: " + prefabName + ". Client is not the MasterClient.");
                return null;
            }
            return NetworkInstantiate(prefabName, position, rotation, data, 0);
        }

        /// <summary>The prefab from Resources is cloned inactive, its views get ids, owner and data, then it is
        /// activated and OnPhotonInstantiate is called on the root's components.</summary>
        private static GameObject NetworkInstantiate(string prefabName, Vector3 position, Quaternion rotation, object[] data, int owner)
        {
            if (!InRoom)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
                return null;
            }
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
                return null;
            }
            CountOutgoing(data);
            bool wasActive = prefab.activeSelf;
            prefab.SetActive(false);
            GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
            prefab.SetActive(wasActive);
            PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
            foreach (PhotonView view in views)
            {
                view._ownerActorNr = owner;
                view.InstantiationData = data;
                view.ViewID = AllocateViewId(owner);
            }
            _networkObjects.RemoveAll(o => o == null);
            _networkObjects.Add(go);
            go.SetActive(true);
            var info = new PhotonMessageInfo(CurrentRoom.GetPlayer(owner) ?? LocalPlayer, ServerTimestamp, views.FirstOrDefault());
            foreach (IPunInstantiateMagicCallback callback in go.GetComponents<IPunInstantiateMagicCallback>())
                callback.OnPhotonInstantiate(info);
            return go;
        }

        internal static int AllocateViewId(int owner)
        {
            int id = owner * 1000 + 1;
            while (_views.ContainsKey(id)) id++;
            return id;
        }

        internal static void RegisterView(PhotonView view)
        {
            if (view.ViewID != 0) _views[view.ViewID] = view;
        }

        internal static void UnregisterView(PhotonView view)
        {
            if (view.ViewID != 0 && _views.TryGetValue(view.ViewID, out PhotonView known) && ReferenceEquals(known, view)) _views.Remove(view.ViewID);
        }

        // ---------- scenes and the hidden handler ----------

        /// <summary>Pauses the message queue and loads the scene; the queue runs again once it is loaded.</summary>
        public static void LoadLevel(string levelName)
        {
            IsMessageQueueRunning = false;
            _loadingLevel = true;
            SceneManager.sceneLoaded -= OnLevelLoaded;
            SceneManager.sceneLoaded += OnLevelLoaded;
            SceneManager.LoadScene(levelName);
        }

        private static void OnLevelLoaded(Scene scene, LoadSceneMode mode)
        {
            SceneManager.sceneLoaded -= OnLevelLoaded;
            if (!_loadingLevel) return;
            _loadingLevel = false;
            IsMessageQueueRunning = true;
        }

        internal static void EnsureHandler()
        {
            if (_handler != null) return;
            var go = new GameObject("PhotonMono");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _handler = go.AddComponent<PhotonHandler>();
        }
    }

    /// <summary>Hidden DontDestroyOnLoad object that services PhotonNetwork's client every frame.</summary>
    internal class PhotonHandler : MonoBehaviour
    {
        private void Update()
        {
            if (PhotonNetwork.IsMessageQueueRunning) PhotonNetwork.NetworkingClient.Service();
        }
    }
}
