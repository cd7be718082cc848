// Plain stand-in for Photon's client and server (Photon.Pun views, RPCs, callbacks), which can't be had here: one local client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public interface IPunInstantiateMagicCallback
    {
        void OnPhotonInstantiate(PhotonMessageInfo info);
    }

    public class PhotonStream
    {
        /// <summary>
        /// Holds only its direction and carries no values, unlike PUN's stream, which also carries
        /// the data written and read.
        /// </summary>
        public PhotonStream(bool write) { IsWriting = write; }
        public bool IsWriting { get; }
        public bool IsReading => !IsWriting;
    }

    public struct PhotonMessageInfo
    {
        private readonly int _timeInt;
        public readonly Player Sender;
        public readonly PhotonView photonView;

        public PhotonMessageInfo(Player player, int timestamp, PhotonView view)
        {
            Sender = player;
            _timeInt = timestamp;
            photonView = view;
        }

        /// <summary>
        /// A negative timestamp gives a negative time here, whereas PUN reads the timestamp as
        /// unsigned.
        /// </summary>
        public double SentServerTime => _timeInt / 1000.0;
        public override string ToString() => string.Format("[PhotonMessageInfo: Sender='{0}' Senttime={1}]", Sender, SentServerTime);
    }

    /// <summary>PUN's settings asset, loaded from Resources/PhotonServerSettings.</summary>
    public class ServerSettings : ScriptableObject
    {
        public AppSettings AppSettings = new AppSettings();
    }

    public class PhotonView : MonoBehaviour
    {
        private int _viewId;
        internal int _ownerActorNr;

        public object[] InstantiationData { get; set; }

        public int ViewID
        {
            get => _viewId;
            set
            {
                PhotonNetwork.UnregisterView(this);
                _viewId = value;
                PhotonNetwork.RegisterView(this);
            }
        }

        /// <summary>0 for scene and room objects, which the master client controls.</summary>
        public int OwnerActorNr => _ownerActorNr;
        public int ControllerActorNr => _ownerActorNr != 0 ? _ownerActorNr : PhotonNetwork.MasterClient?.ActorNumber ?? 0;
        public bool IsMine => ControllerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;

        private void Awake()
        {
            // A view placed in a scene gets its id here; instantiated views have theirs already.
            if (_viewId == 0) ViewID = PhotonNetwork.AllocateViewId(0);
        }

        private void OnDestroy() => PhotonNetwork.UnregisterView(this);

        /// <summary>All/MasterClient run here at once (the local client is the master), Others reach nobody,
        /// ...ViaServer run on the next frame; ...Buffered are also kept in the room's cache.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.CountOutgoing(parameters);
            if (target == RpcTarget.AllBuffered || target == RpcTarget.OthersBuffered || target == RpcTarget.AllBufferedViaServer)
                PhotonNetwork.CurrentRoom?._cache.Add((PhotonNetwork.RpcEventCode, _viewId, methodName, parameters));
            int time = PhotonNetwork.ServerTimestamp;
            switch (target)
            {
                case RpcTarget.All:
                case RpcTarget.AllBuffered:
                    ExecuteRpc(methodName, parameters, time);
                    break;
                case RpcTarget.MasterClient:
                    if (PhotonNetwork.IsMasterClient) ExecuteRpc(methodName, parameters, time);
                    break;
                case RpcTarget.AllViaServer:
                case RpcTarget.AllBufferedViaServer:
                    PhotonNetwork.NetworkingClient.Enqueue(() =>
                    {
                        PhotonNetwork.NetworkingClient.LoadBalancingPeer.Count(false, parameters);
                        if (this) ExecuteRpc(methodName, parameters, time);
                    });
                    break;
            }
        }

        /// <summary>Runs at once when the target is the local player; other players don't exist here.</summary>
        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            PhotonNetwork.CountOutgoing(parameters);
            if (targetPlayer != null && targetPlayer.IsLocal) ExecuteRpc(methodName, parameters, PhotonNetwork.ServerTimestamp);
        }

        /// <summary>Calls the [PunRPC] method of that name on each MonoBehaviour of this GameObject,
        /// with a PhotonMessageInfo appended when its last parameter takes one.</summary>
        private void ExecuteRpc(string methodName, object[] parameters, int time)
        {
            parameters = parameters ?? new object[0];
            var info = new PhotonMessageInfo(PhotonNetwork.LocalPlayer, time, this);
            bool found = false;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                MethodInfo method = FindRpc(behaviour.GetType(), methodName, parameters.Length);
                if (method == null) continue;
                found = true;
                object[] args = method.GetParameters().Length == parameters.Length ? parameters : parameters.Append(info).ToArray();
                try { method.Invoke(behaviour, args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                catch (ArgumentException)
                {
                    Debug.LogError(string.Format("PhotonView with ID {0} has no RPC method '{1}' taking ({2}).", _viewId, methodName,
                        string.Join(", ", parameters.Select(p => p?.GetType().Name ?? "null"))));
                }
            }
            if (!found)
                Debug.LogError(string.Format("PhotonView with ID {0} has no (non-static) method '{1}' marked with [PunRPC] that takes {2} argument(s).", _viewId, methodName, parameters.Length));
        }

        private static MethodInfo FindRpc(Type type, string name, int argCount)
        {
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || !m.IsDefined(typeof(PunRPC), true)) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == argCount || (ps.Length == argCount + 1 && ps[argCount].ParameterType == typeof(PhotonMessageInfo))) return m;
                }
            }
            return null;
        }
    }

    /// <summary>Registers itself as a callback target while enabled; every callback does nothing unless overridden.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviour, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, ILobbyCallbacks
    {
        public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
        public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnRegionListReceived(RegionHandler regionHandler) { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnFriendListUpdate(List<FriendInfo> friendList) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }
}
