// Plain stand-in for Photon's client and server (Photon.Realtime), which can't be had here: one local client, the server is this process.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;

namespace Photon.Realtime
{
    public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

    public enum EventCaching : byte { DoNotCache = 0, AddToRoomCache = 4, AddToRoomCacheGlobal = 5, RemoveFromRoomCache = 6 }

    public enum DisconnectCause
    {
        None, ExceptionOnConnect, Exception, ServerTimeout, ClientTimeout, DisconnectByServerLogic,
        InvalidRegion, OperationNotAllowedInCurrentState, DisconnectByClientLogic
    }

    public enum ClientState { PeerCreated, ConnectedToNameServer, ConnectedToMasterServer, JoinedLobby, Joined, Disconnected }

    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();
        public ReceiverGroup Receivers;
        public int[] TargetActors;
        public EventCaching CachingOption;
    }

    /// <summary>
    /// Empty here, while Photon's lobby carries a name and a lobby type.
    /// </summary>
    public class TypedLobby
    {
    }

    public class RoomOptions
    {
        public bool IsVisible = true;
        public bool IsOpen = true;
        public int MaxPlayers;
        public int PlayerTtl;
        public int EmptyRoomTtl;
        public bool PublishUserId;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
    }

    public class FriendInfo
    {
    }

    public class Player
    {
        public int ActorNumber { get; }
        public bool IsLocal { get; }
        public string NickName { get; set; } = "";
        public Hashtable CustomProperties { get; } = new Hashtable();
        public bool IsMasterClient => PhotonNetwork.MasterClient == this;

        internal Player(int actorNumber, bool isLocal)
        {
            ActorNumber = actorNumber;
            IsLocal = isLocal;
        }

        /// <summary>Merges the values (null removes a key).</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null)
        {
            // expectedValues is ignored, so no check-and-set takes place, and no
            // OnPlayerPropertiesUpdate callback follows, unlike Photon, which does both.
            if (propertiesToSet == null) return false;
            PhotonNetwork.Merge(CustomProperties, propertiesToSet);
            return true;
        }

        public override string ToString() => "#" + ActorNumber.ToString("00") + " '" + NickName + "'";
    }

    /// <summary>A room as listed in the lobby.</summary>
    public class RoomInfo
    {
        public bool RemovedFromList;
        public string Name { get; protected set; }
        public int PlayerCount { get; internal set; }
        public Hashtable CustomProperties { get; } = new Hashtable();
        public int MaxPlayers { get; set; }
        public bool IsOpen { get; set; } = true;
        public bool IsVisible { get; set; } = true;

        internal RoomInfo(string name) { Name = name; }

        public override string ToString() => string.Format("Room: '{0}' {1}/{2} open: {3} visible: {4}", Name, PlayerCount, MaxPlayers, IsOpen, IsVisible);
    }

    /// <summary>A room on the local server; the local client's CurrentRoom is the server's own object.</summary>
    public class Room : RoomInfo
    {
        internal readonly List<(byte code, int viewId, string method, object data)> _cache = new List<(byte, int, string, object)>();

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int MasterClientId { get; internal set; }
        public string[] PropertiesListedInLobby { get; internal set; } = new string[0];

        internal Room(string name, RoomOptions options) : base(name)
        {
            options = options ?? new RoomOptions();
            MaxPlayers = options.MaxPlayers;
            IsOpen = options.IsOpen;
            IsVisible = options.IsVisible;
            if (options.CustomRoomProperties != null) PhotonNetwork.Merge(CustomProperties, options.CustomRoomProperties);
            if (options.CustomRoomPropertiesForLobby != null) PropertiesListedInLobby = options.CustomRoomPropertiesForLobby;
        }

        public Player GetPlayer(int id) => Players.TryGetValue(id, out Player player) ? player : null;

        /// <summary>Merges the values (null removes a key); OnRoomPropertiesUpdate follows on the next frame.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null)
        {
            // expectedProperties is ignored here, while Photon applies the change only when the
            // current values match them.
            if (propertiesToSet == null) return false;
            Hashtable changed = PhotonNetwork.Merge(CustomProperties, propertiesToSet);
            PhotonNetwork.NetworkingClient.Callback<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(changed));
            return true;
        }

        /// <summary>What the lobby lists: a copy with only the properties listed in the lobby.</summary>
        internal RoomInfo Listing(bool removed)
        {
            var info = new RoomInfo(Name) { PlayerCount = PlayerCount, MaxPlayers = MaxPlayers, IsOpen = IsOpen, IsVisible = IsVisible, RemovedFromList = removed };
            foreach (string key in PropertiesListedInLobby)
                if (CustomProperties.ContainsKey(key)) info.CustomProperties[key] = CustomProperties[key];
            return info;
        }

        internal bool Listable => IsVisible && IsOpen && (MaxPlayers == 0 || PlayerCount < MaxPlayers);
    }

    /// <summary>Stand-in settings: the region list with the ping each region answers with (no addresses: the server is this machine).</summary>
    [Serializable]
    public class AppSettings
    {
        [Serializable]
        public class RegionEntry
        {
            public string Code;
            public int Ping;
        }

        public string FixedRegion = "";
        public List<RegionEntry> Regions = new List<RegionEntry>();
    }

    public class Region
    {
        public string Code { get; }
        public int Ping { get; set; } = int.MaxValue;
        public bool WasPinged { get; internal set; }
        internal readonly int _settingPing;

        internal Region(string code, int ping)
        {
            Code = code;
            _settingPing = ping;
        }

        public override string ToString() => Code + ": " + Ping + "ms";
    }

    public class RegionHandler
    {
        public List<Region> EnabledRegions { get; }

        internal RegionHandler(AppSettings settings)
        {
            EnabledRegions = settings.Regions.Select(r => new Region(r.Code, r.Ping)).ToList();
        }

        /// <summary>The region with the lowest ping (by the settings' pings until pinged).</summary>
        public Region BestRegion => EnabledRegions.OrderBy(r => r.WasPinged ? r.Ping : r._settingPing).FirstOrDefault();

        /// <summary>Every region answers with its ping from the settings; the callback is called right away.</summary>
        public bool PingMinimumOfRegions(Action<RegionHandler> onCompleteCallback, string previousSummary)
        {
            foreach (Region region in EnabledRegions)
            {
                region.Ping = region._settingPing;
                region.WasPinged = true;
            }
            onCompleteCallback?.Invoke(this);
            return true;
        }
    }

    public class LoadBalancingPeer : PhotonPeer
    {
    }

    /// <summary>A client of the local server. Its callbacks wait in a queue that Service() dispatches.</summary>
    public class LoadBalancingClient
    {
        private readonly List<object> _targets = new List<object>();
        private readonly List<Action> _queue = new List<Action>();
        private AppSettings _settings;

        public LoadBalancingPeer LoadBalancingPeer { get; } = new LoadBalancingPeer();
        public RegionHandler RegionHandler { get; private set; }
        public ClientState State { get; internal set; } = ClientState.PeerCreated;
        public string CloudRegion { get; private set; }
        public Player LocalPlayer { get; } = new Player(1, true);
        public Room CurrentRoom { get; internal set; }
        public bool InLobby => State == ClientState.JoinedLobby;
        public bool IsConnected => State != ClientState.PeerCreated && State != ClientState.Disconnected;
        internal bool _isPhotonNetworkClient;

        /// <summary>
        /// The protocol is ignored here; in Photon it picks the transport the peer uses.
        /// </summary>
        public LoadBalancingClient(ConnectionProtocol protocol = ConnectionProtocol.Udp) { }

        public void AddCallbackTarget(object target)
        {
            if (!_targets.Contains(target)) _targets.Add(target);
        }

        public void RemoveCallbackTarget(object target) => _targets.Remove(target);

        /// <summary>Connects to the master server of FixedRegion, or of the best region when none is fixed.</summary>
        public bool ConnectUsingSettings(AppSettings appSettings)
        {
            if (IsConnected)
            {
                Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected. Current state: " + State);
                return false;
            }
            _settings = appSettings ?? new AppSettings();
            RegionHandler = new RegionHandler(_settings);
            string region = string.IsNullOrEmpty(_settings.FixedRegion) ? RegionHandler.BestRegion?.Code : _settings.FixedRegion;
            return ConnectToRegionMaster(region);
        }

        /// <summary>Goes to the name server, which answers with the region list.</summary>
        public bool ConnectToNameServer()
        {
            if (CurrentRoom != null) return false;
            RegionHandler = new RegionHandler(_settings ?? PhotonNetwork.PhotonServerSettings.AppSettings);
            State = ClientState.ConnectedToNameServer;
            CloudRegion = null;
            RegionHandler handler = RegionHandler;
            Callback<IConnectionCallbacks>(t => t.OnRegionListReceived(handler));
            return true;
        }

        /// <summary>Connects (or switches) to the master server of a region; an unknown region disconnects with InvalidRegion.</summary>
        public bool ConnectToRegionMaster(string region)
        {
            if (CurrentRoom != null)
            {
                Debug.LogError("ConnectToRegionMaster() failed: leave the room first.");
                return false;
            }
            RegionHandler = RegionHandler ?? new RegionHandler(_settings ?? PhotonNetwork.PhotonServerSettings.AppSettings);
            if (region == null || !RegionHandler.EnabledRegions.Any(r => r.Code == region))
            {
                State = ClientState.Disconnected;
                CloudRegion = null;
                Callback<IConnectionCallbacks>(t => t.OnDisconnected(DisconnectCause.InvalidRegion));
                return false;
            }
            State = ClientState.ConnectedToMasterServer;
            CloudRegion = region + "/*";
            LoadBalancingPeer.RoundTripTime = RegionHandler.EnabledRegions.First(r => r.Code == region)._settingPing;
            Callback<IConnectionCallbacks>(t => t.OnConnectedToMaster());
            return true;
        }

        public void Disconnect(DisconnectCause cause = DisconnectCause.DisconnectByClientLogic)
        {
            if (!IsConnected) return;
            // The state turns Disconnected at once here, while Photon passes through a
            // Disconnecting state until the connection is closed.
            State = ClientState.Disconnected;
            CloudRegion = null;
            LoadBalancingPeer.RoundTripTime = 0;
            Callback<IConnectionCallbacks>(t => t.OnDisconnected(cause));
        }

        /// <summary>Dispatches the callbacks queued before this call.</summary>
        public void Service()
        {
            if (_queue.Count == 0) return;
            Action[] pending = _queue.ToArray();
            _queue.Clear();
            foreach (Action action in pending) action();
        }

        internal void Enqueue(Action action)
        {
            _queue.Add(action);
            if (_isPhotonNetworkClient) PhotonNetwork.EnsureHandler();
        }

        /// <summary>Queues a call to every target of type T (taken when the queue is dispatched).</summary>
        internal void Callback<T>(Action<T> call) where T : class
        {
            Enqueue(() =>
            {
                foreach (object target in _targets.ToArray())
                {
                    if (!(target is T t) || !_targets.Contains(target)) continue;
                    try { call(t); }
                    catch (Exception e) { Debug.LogError(e.ToString()); }
                }
            });
        }
    }

    public interface IConnectionCallbacks
    {
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
        void OnRegionListReceived(RegionHandler regionHandler);
    }

    public interface ILobbyCallbacks
    {
        void OnRoomListUpdate(List<RoomInfo> roomList);
    }

    public interface IMatchmakingCallbacks
    {
        void OnFriendListUpdate(List<FriendInfo> friendList);
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }
}
