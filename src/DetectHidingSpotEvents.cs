/*
 * Relays events from every HidingPlace in the scene to scene-level UnityEvents and, in
 * multiplayer, decides who occupies each spot. Start gathers the spots, sorts them by Id and maps
 * each Id to an array index. The master client then publishes a byte array in the room settings
 * with one entry per spot: 0 means free, and any other value is the occupant's player id. Hide and
 * exit requests go by RPC to the master client, which edits that array, updates the player's
 * hidden stat and broadcasts the result to every client.
 */
using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;


public class DetectHidingSpotEvents : MonoBehaviour, IPunObservable
{
    [SerializeField] private string _hideMessage = "Press F to hide";



    /// <summary>
    /// Holds the last instance to run Awake, and the static Instance property returns it, so a
    /// second component replaces the first.
    /// </summary>
    private static DetectHidingSpotEvents _instance;
    public UnityEvent OnPlayerActivatedHidingSpot;
    public UnityEvent OnPlayerDeactivatedHidingSpot;
    public UnityEvent OnPlayerEnteredHidingSpotZone;
    public UnityEvent OnPlayerExitedHidingSpotZone;

    bool _inTrigger;
    /// <summary>
    /// Filled in Start and sorted by Id; positions in this array are the indexes used in the shared
    /// state array.
    /// </summary>
    public HidingPlace[] _hidingSpots;



    private PhotonView _view;

    public static DetectHidingSpotEvents Instance { get { return _instance; } }
    /// <summary>
    /// Awake runs before any Start in the scene, so other components can reach Instance and the
    /// PhotonView from their own Start.
    /// </summary>
    private void Awake()
    {
        _instance = this;
        _view = GetComponent<PhotonView>();
    }




    void Start()
    {
        _hidingSpots = Object.FindObjectsOfType<HidingPlace>();
        
        //important to keep the order
        var spots = new System.Collections.Generic.List<HidingPlace>(_hidingSpots);
        // FindObjectsOfType gives no fixed order, so sorting by Id makes every client give the
        // same index to the same spot; spots found as 2, 0, 1 end up at indexes 0, 1, 2.
        spots.Sort(SpotsSorter);
        _hidingSpots = spots.ToArray();
        
        for (int i = 0; i < _hidingSpots.Length; i++)
        {
            // Dictionary.Add throws on a repeated Id, so two HidingPlace objects sharing an Id
            // stop Start here.
            _hidingSpotIndexes.Add(_hidingSpots[i].Id, i);
            _hidingSpots[i].OnActivatedHidingSpot += OnActivatedHidingSpot;
            _hidingSpots[i].OnDeactivatedHidingSpot += OnDeactivatedHidingSpot;
            _hidingSpots[i].OnEnteredTrigger += OnEnteredTrigger;
            _hidingSpots[i].OnExitedTrigger += OnExitedTrigger;
        }

        // Only multiplayer uses the shared array; in other modes HidingSpotAvailable answers true
        // without reading it.
        if(LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            NetworkManager.Instance.OnPlayerLeaves += OnPlayerLeaves;

            // Only the master client creates the array, which starts all zeros so every spot is
            // free, and saves it so the other clients receive it.
            if (PhotonNetwork.IsMasterClient)
            {
                //one byte per player id
                NetworkManager.Instance.RoomSettings.HidingSpotStates.Set(new byte[_hidingSpots.Length]);
                NetworkManager.Instance.RoomSettings.SaveSettings();

                //spot ids (hiding places) must start at 0 and have no empty spaces between them
            }
        }
    }

    private void OnPlayerLeaves(Photon.Realtime.Player player)
    {
        // Only the master client writes the shared array, so other clients skip this cleanup.
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        Debug.Log("Player: " + player.ActorNumber + " leave. Refreshing hiding spots");
        //master client will select which spots are freed
        var states = NetworkManager.Instance.RoomSettings.HidingSpotStates.Get();
        // Every entry holding the leaver's actor number is reset to 0, which frees all the spots
        // that player held.
        for (byte i = 0; i < states.Length; i++)
        {
            if(states[i] == player.ActorNumber)
            {
                states[i] = 0;
            }
        }
        // The edited array is written back and saved so the freed spots reach all clients.
        NetworkManager.Instance.RoomSettings.HidingSpotStates.Set(states);
        NetworkManager.Instance.RoomSettings.SaveSettings();
    }

    private int SpotsSorter(HidingPlace a, HidingPlace b)
    {
        // Orders spots by ascending Id for the sort in Start.
        return a.Id.CompareTo(b.Id);
    }

    void OnDestroy()
    {
        _inTrigger = false;
        // Handlers are removed from every HidingPlace still present, and from NetworkManager if it
        // exists, so no event calls into this destroyed component.
        var spots = FindObjectsOfType<HidingPlace>();
        for (int i = 0; i < spots.Length; i++)
        {
            spots[i].OnActivatedHidingSpot -= OnActivatedHidingSpot;
            spots[i].OnDeactivatedHidingSpot -= OnDeactivatedHidingSpot;
            spots[i].OnEnteredTrigger -= OnEnteredTrigger;
            spots[i].OnExitedTrigger -= OnExitedTrigger;
        }

        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.OnPlayerLeaves -= OnPlayerLeaves;
        }
    }

    /// <summary>
    /// The four handlers below pass any registered spot's event on to the matching UnityEvent
    /// without saying which spot raised it.
    /// </summary>
    private void OnEnteredTrigger()
    {
        _inTrigger = true;
        OnPlayerEnteredHidingSpotZone?.Invoke();
    }

    private void OnExitedTrigger()
    {
        _inTrigger = false;
        OnPlayerExitedHidingSpotZone?.Invoke();

    }

    private void OnActivatedHidingSpot()
    {
        OnPlayerActivatedHidingSpot?.Invoke();
    }

    private void OnDeactivatedHidingSpot()
    {
        OnPlayerDeactivatedHidingSpot?.Invoke();
    }

    //id of the hiding spot object
    //which is valid by the time start spawns
    //because the .Find
    private System.Collections.Generic.Dictionary<uint, int> _hidingSpotIndexes = new System.Collections.Generic.Dictionary<uint, int>();
    /// <summary>
    /// In multiplayer this looks up the spot's index and reads its byte from the shared array,
    /// where 0 means free; the dictionary indexer throws KeyNotFoundException for a spot not
    /// registered in Start. Outside multiplayer every spot counts as free.
    /// </summary>
    public bool HidingSpotAvailable(HidingPlace spot)
    {
        if(LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            int index = _hidingSpotIndexes[spot.Id];

            byte spotState = NetworkManager.Instance.RoomSettings.HidingSpotStates.Get()[index];

            return spotState == 0;
        }
       
        return true;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
      
    }

    
    /// <summary>
    /// Pending hide requests keyed by player id; an entry blocks further requests from that player
    /// until ConfirmHideOnSpotClientAll removes it on this client.
    /// </summary>
    private System.Collections.Generic.Dictionary<byte, System.Action<bool, double>> _spotRequests = new System.Collections.Generic.Dictionary<byte, System.Action<bool, double>>();

    public void RequestHideInSpot(HidingPlace spot, NetworkedPlayer player, System.Action<bool, double> callback)
    {
        //If the previous request is still pending, ignore the new one.
        if (_spotRequests.ContainsKey(player.Id) == true)
        {
            return;
        }
        _spotRequests.Add(player.Id, callback);
        // The RPC goes only to the master client, and SendAllOutgoingCommands sends it right away
        // instead of at the next regular send.
        _view.RPC("RequestHideSpotServer", RpcTarget.MasterClient, spot.Id, player.Id);
        PhotonNetwork.SendAllOutgoingCommands();
    }

    /// <summary>
    /// Unlike RequestHideInSpot, this keeps no pending entry, so repeated exits are all sent.
    /// </summary>
    public void RequestExitSpot(HidingPlace spot, NetworkedPlayer player)
    {
        //We have to took this place back so it can be used by other players.
        _view.RPC("RequestExitSpotServer", RpcTarget.MasterClient, spot.Id, player.Id);
        PhotonNetwork.SendAllOutgoingCommands();
    }

    [PunRPC]
    private void RequestHideSpotServer(uint spotId, byte playerId, PhotonMessageInfo info)
    {
        // Only the master client decides, so every occupancy change comes from one place.
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        // A dead player's request is dropped and no confirmation is sent.
        if(NetworkManager.Instance.GetPlayerById(playerId).Dead == true)
        {
            //we probably reporte but the player died in the action.
            return;
        }
        var available = false;
        // If the spot is free, the requester's id goes into its entry and the settings are saved;
        // otherwise available stays false and the array is left as it was.
        if (HidingSpotAvailable(_hidingSpots[_hidingSpotIndexes[spotId]]))
        {
            available = true;
            byte[] states = NetworkManager.Instance.RoomSettings.HidingSpotStates.Get();
            states[_hidingSpotIndexes[spotId]] = playerId;

            NetworkManager.Instance.RoomSettings.SaveSettings();
        }

        //get targeted player and broad cast the new state to
        NetworkManager.Instance.PlayersCollection[playerId].Stats.SetHiden(available);
        // The player's hidden stat follows the outcome, and Update then publishes it.
        NetworkManager.Instance.PlayersCollection[playerId].Stats.Update();
        
        // The reply goes to all clients with the request's original send time, so each client can
        // measure the delay.
        _view.RPC("ConfirmHideOnSpotClientAll", RpcTarget.All, available, playerId, spotId, info.SentServerTime);
        PhotonNetwork.SendAllOutgoingCommands();
    }

    [PunRPC]
    private void ConfirmHideOnSpotClientAll(bool available, byte hidingPlayer, uint spotId, double originalTimeStamp, PhotonMessageInfo info)
    {
        // Removing the entry lets this player request again; this runs on every client, and Remove
        // on a missing key does nothing.
        _spotRequests.Remove(hidingPlayer);
        // The elapsed time is the current server time minus the send time; for example, 100.35
        // minus 100.20 gives 0.15 seconds.
        NetworkManager.Instance.GetPlayerById(hidingPlayer).OnHidingSpotConfirmedAll(available, PhotonNetwork.Time - originalTimeStamp, _hidingSpots[_hidingSpotIndexes[spotId]]);
    }

    [PunRPC]
    private void RequestExitSpotServer(uint spotId, byte playerId, PhotonMessageInfo info)
    {
        // Clears the hidden stat and the spot's entry, saves, then tells every client that the
        // player has left the spot.
        NetworkManager.Instance.PlayersCollection[playerId].Stats.SetHiden(false);
        NetworkManager.Instance.PlayersCollection[playerId].Stats.Update();

        byte[] states = NetworkManager.Instance.RoomSettings.HidingSpotStates.Get();
        // The entry is reset to 0 no matter who held it.
        states[_hidingSpotIndexes[spotId]] = 0;
        NetworkManager.Instance.RoomSettings.SaveSettings();
        _view.RPC("BroadcastExitSpotAll", RpcTarget.All, playerId); ;
        PhotonNetwork.SendAllOutgoingCommands();
    }

    [PunRPC]
    private void BroadcastExitSpotAll(byte playerId)
    {
        NetworkManager.Instance.GetPlayerById(playerId).ExitHideSpotAll();
    }
}
