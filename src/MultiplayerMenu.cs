/*
 * Runs the online lobby menu on Photon. It shows one options panel at a time, lists reachable
 * regions sorted by ping, creates, finds and joins rooms, and moves to the lobby or play scene
 * once a room is joined. Names for new rooms come from a comma-separated text asset. They are kept
 * in a list that drops the names of rooms the lobby reports and takes back the names of rooms
 * removed from the list. The public room list is drawn with pooled MultiplayerRoomUI rows keyed by
 * room name, and NetworkManager events subscribed in Start are removed in OnDestroy.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using CyviRa.Settings;
using CyviRa.Utilities;
using System.Collections.Generic;

public class MultiplayerMenu : MonoBehaviourPunCallbacks
{
    public enum optionsMenu {Online, Offline, CreateRoom, FindRoom, JoinRoom}
    [SerializeField]
    private TMP_InputField _roomField = null;

    [Space]
    [Header("Region and Ping")]
    [SerializeField]
    private Timer _pingRefreshRate = new Timer(3);
    [Space]
    [SerializeField]
    private GameObject _onlineOptions = null;
    [SerializeField]
    private GameObject _offlineOptions = null;
    [SerializeField]
    private GameObject _createRoomOptions = null;
    [SerializeField]
    private GameObject _findRoomOptions = null;
    [SerializeField]
    private GameObject _joinRoomOptions = null;
    [SerializeField]
    private TextMeshProUGUI _selectedRegion = null;
    [SerializeField]
    private TextMeshProUGUI _ping = null;
    [SerializeField]
    private TMP_Dropdown _regionsDropdown = null;

    [Space]
    [Header("Rooms List")]
    [SerializeField]
    private MultiplayerRoomUI _roomUITemplate = null;

    /// <summary>
    /// Hidden rows that are ready for reuse.
    /// </summary>
    private Queue<MultiplayerRoomUI> _availableRoomsPool = new Queue<MultiplayerRoomUI>();
    /// <summary>
    /// Rows that currently show a room, keyed by room name.
    /// </summary>
    private Dictionary<string, MultiplayerRoomUI> _useRoomPool = new Dictionary<string, MultiplayerRoomUI>();

    private bool _readyToCreateRoom = false;
    private string[] _allRoomNames = null;
    private List<string> _availableRoomNames = new List<string>();
    private List<Region> _regions = new List<Region>();

    private optionsMenu _currentMenu = optionsMenu.Offline;

    private void Start()
    {
        ShowOptions(optionsMenu.Offline);
        // Without a NetworkManager, the menu stays on the offline panel and nothing below is set
        // up.
        if (!NetworkManager.Instance) { return; }

        _allRoomNames = parseTextAsset(EasySettingsProvider<CustomRoomSettings>.Instance.RoomNames);
        _availableRoomNames = new List<string>(_allRoomNames);

        NetworkManager.Instance.OnRoomJoined += OnRoomJoined;
        NetworkManager.Instance.OnNetworkDisconnected += OnNetworkDisconnected;

        // The template row itself stays hidden; the visible rows are its clones.
        _roomUITemplate.gameObject.SetActive(false);

        if (_regionsDropdown)
        {
            _regionsDropdown.onValueChanged.AddListener(OnRegionSelected);
        }
        // The dropdown is filled only once NetworkManager reports the regions ready, while
        // RefreshRegionData uses whatever Photon reports now.
        StartCoroutine(delayStart());
        RefreshRegionData();
        NetworkManager.Instance.OnGoOnline += OnGoOnline;
        NetworkManager.Instance.SetSendRate(EasySettingsProvider<MainSettings>.Instance.GeneralNetworkSendRate, EasySettingsProvider<MainSettings>.Instance.NetworkSerializationRate);
    }

    /// <summary>
    /// Uppercases the whole text and splits it on commas without trimming, so "red, blue" gives
    /// "RED" and " BLUE".
    /// </summary>
    public static string[] parseTextAsset(TextAsset ft)
    {
        return System.Text.RegularExpressions.Regex.Split(ft.text.ToUpper(), ",");
    }

    private System.Collections.IEnumerator delayStart()
    {
        while (!NetworkManager.Instance.RegionsReady)
        {
            yield return null;
        }
        RefreshRegions();
    }

    private void OnGoOnline()
    {
        RefreshRegionData();
    }

    private void RefreshRegionData()
    {
        // CloudRegion may be null before connecting; a non-empty value loses its last two
        // characters, so "abcd" shows as "ab".
        string regionName = PhotonNetwork.CloudRegion ?? "";
        if (regionName.Length > 0)
        {
            regionName = regionName.Substring(0, regionName.Length - 2);
        }
        _selectedRegion.text = regionName;
        _ping.text = PhotonNetwork.GetPing().ToString();

        ClearPublicRooms();
    }

    private void OnDestroy()
    {
        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.OnRoomJoined -= OnRoomJoined;
            NetworkManager.Instance.OnNetworkDisconnected -= OnNetworkDisconnected;
            NetworkManager.Instance.OnGoOnline -= OnGoOnline;
        }
    }

    private void RefreshRegions()
    {
        if (!_regionsDropdown) { return; }

        // Only regions that were pinged are kept, sorted from lowest ping first.
        _regions = NetworkManager.Instance.BalancingClient.RegionHandler.EnabledRegions.FindAll(r => r.WasPinged);
        _regions.Sort(SortByPing);

        List<TMP_Dropdown.OptionData> data = new List<TMP_Dropdown.OptionData>();

        // Stays 0, the fastest region, when the current region is not in the list.
        int curReg = 0;
        string currentRegion = PhotonNetwork.CloudRegion ?? "";
        if (currentRegion.Length > 0)
        {
            currentRegion = currentRegion.Substring(0, currentRegion.Length - 2);
        }
        for (int i = 0; i < _regions.Count; i++)
        {
            // Regions not yet pinged were left out of the list above, so dropdown indexes match
            // list indexes.
            if (_regions[i].WasPinged)
            {
                // The rich text shows the region code followed by its ping in smaller orange text.
                string optionName = string.Format("{0} <size=23><color=#ffa500ff>{1}</color></size>", _regions[i].Code, _regions[i].Ping);
                data.Add(new TMP_Dropdown.OptionData(optionName));
                if (currentRegion == _regions[i].Code)
                {
                    curReg = i;
                }
            }
        }

        _regionsDropdown.options = data;
        // Setting the value without notification keeps OnRegionSelected from firing and switching
        // regions.
        _regionsDropdown.SetValueWithoutNotify(curReg);
    }

    private int SortByPing(Region a, Region b)
    {
        return a.Ping.CompareTo(b.Ping);
    }

    public void GoOnline()
    {
        NetworkManager.Instance?.GoOnline();
    }

    public void GoOffline()
    {
        ShowOptions(optionsMenu.Offline);
        if (!NetworkManager.Instance) { return; }
        NetworkManager.Instance.GoOffline();
        ClearPublicRooms();
    }

    public void PasteFromClipboard()
    {
        _roomField.text = GUIUtility.systemCopyBuffer;
    }

    /// <summary>
    /// Int overload for UI events: 0 is Online, 1 Offline, 2 CreateRoom, 3 FindRoom and 4 JoinRoom.
    /// </summary>
    public void ShowOptions(int options)
    {
        ShowOptions((optionsMenu)options);
    }

    public void ShowOptions(optionsMenu options)
    {
        _currentMenu = options;
        _createRoomOptions.SetActive(options == optionsMenu.CreateRoom);
        _onlineOptions.SetActive(options == optionsMenu.Online);
        _offlineOptions.SetActive(options == optionsMenu.Offline);

        _findRoomOptions.SetActive(options == optionsMenu.FindRoom);
        _joinRoomOptions.SetActive(options == optionsMenu.JoinRoom);
    }

    public void CreateRoom()
    {
        _readyToCreateRoom = false;
        // Joining the lobby makes Photon send OnRoomListUpdate, which keeps the list of free names
        // current before ConfirmCreateRoom picks from it.
        PhotonNetwork.JoinLobby();
        ShowOptions(optionsMenu.CreateRoom);
    }

    public void ConfirmCreateRoom()
    {
        _readyToCreateRoom = true;
        Debug.Log("Ready to create room");

        // The int overload of Random.Range excludes its maximum, so every index of the free-name
        // list can be picked.
        NetworkManager.Instance.CreateRoom(_availableRoomNames[Random.Range(0, _availableRoomNames.Count)]);
    }

    public void FindRoom()
    {
        PhotonNetwork.JoinLobby();
        ShowOptions(optionsMenu.FindRoom);
    }

    public override void OnRoomListUpdate(List<RoomInfo> updates)
    {
        for (int i = 0; i < updates.Count; i++)
        {
            // A room that leaves the list frees its name, and a listed room takes its name out of
            // the free list.
            if (updates[i].RemovedFromList)
            {
                _availableRoomNames.Add(updates[i].Name);
            }
            else
            {
                _availableRoomNames.Remove(updates[i].Name);
            }
        }
        for (int i = 0; i < updates.Count; i++)
        {
            UpdatePublicRooms(updates[i]);
        }

        // When every name is taken, a random number from 1000 to 9999 becomes the only candidate.
        if (_availableRoomNames.Count == 0)
        {
            _availableRoomNames.Add(Random.Range(1000, 10000).ToString());
        }
    }

    public void JoinRoom()
    {
        PhotonNetwork.JoinLobby();
        ShowOptions(optionsMenu.JoinRoom);
    }

    public void CofirmJoinRoom()
    {
        CofirmJoinRoom(_roomField.text);
    }

    public void CofirmJoinRoom(string name)
    {
        // Names are compared in uppercase, matching the names built from the text asset.
        name = name.ToUpper();
        Debug.Log("Trying to join room: '" + name + "'");
        NetworkManager.Instance.JoinRoom(name);
    }

    public void JoinRandomRoom()
    {
        NetworkManager.Instance.JoinRandomRoom();
    }

    public void UpdatePublicRooms(RoomInfo roomUpdate)
    {
        // A removal for a name that has no row throws KeyNotFoundException from the indexer.
        if (roomUpdate.RemovedFromList)
        {
            var used = _useRoomPool[roomUpdate.Name];
            used.gameObject.SetActive(false);
            _availableRoomsPool.Enqueue(used);
            _useRoomPool.Remove(roomUpdate.Name);
            return;
        }

        MultiplayerRoomUI slot = null;
        if (!_useRoomPool.TryGetValue(roomUpdate.Name, out slot))
        {
            if (_availableRoomsPool.Count > 0)
            {
                slot = _availableRoomsPool.Dequeue();
            }
            else
            {
                slot = Instantiate(_roomUITemplate, _roomUITemplate.transform.parent);
            }
            _useRoomPool.Add(roomUpdate.Name, slot);
            slot.transform.SetAsLastSibling();
        }

        // A known room keeps its row and gets fresh data.
        slot.gameObject.SetActive(true);
        slot.Setup(this, roomUpdate);
    }

    private void ClearPublicRooms()
    {
        // Rows go back to the pool inside the loop, and the dictionary is cleared only afterwards,
        // because removing entries while enumerating would throw.
        foreach (var s in _useRoomPool)
        {
            var used = _useRoomPool[s.Key];
            used.gameObject.SetActive(false);
            _availableRoomsPool.Enqueue(s.Value);
        }

        _useRoomPool.Clear();
    }

    public void Quit()
    {
        Application.Quit();
    }

    private void OnRoomJoined()
    {
        // Dispatching of incoming Photon messages stops before the scene change, so none are
        // handled during the load.
        PhotonNetwork.IsMessageQueueRunning = false;

        Debug.Log("Room entered, switching to play scene...");

        // Loads LobbyScene when it is set, and otherwise PlayScene directly.
        PhotonNetwork.LoadLevel(
            string.IsNullOrEmpty(EasySettingsProvider<MainSettings>.Instance.LobbyScene)
            ? EasySettingsProvider<MainSettings>.Instance.PlayScene
            : EasySettingsProvider<MainSettings>.Instance.LobbyScene
            );
    }

    private void OnNetworkDisconnected(DisconnectCause cause)
    {
        ClearPublicRooms();
        // A disconnect the client itself requested returns after clearing the rows.
        if (cause == DisconnectCause.DisconnectByClientLogic) { return; }
        // For any other cause, the cause's enum name is shown, and the client disconnects, goes
        // online again and falls back to the offline panel.
        MessagesManager.Instance.ShowMessage(cause.ToString());

        PhotonNetwork.Disconnect();
        NetworkManager.Instance.GoOnline();
        ShowOptions(optionsMenu.Offline);
    }

    private void Update()
    {
        // The ping text refreshes only when the timer ticks, not every frame.
        if (_pingRefreshRate.Tick())
        {
            _ping?.SetText(PhotonNetwork.GetPing().ToString());
        }
    }

    public override void OnFriendListUpdate(List<FriendInfo> friendList) { }

    public override void OnCreatedRoom()
    {

    }

    /// <summary>
    /// Photon's failure callbacks show the server's message in the shared pop-up.
    /// </summary>
    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        MessagesManager.Instance.ShowMessage(message);
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        MessagesManager.Instance.ShowMessage(message);
    }

    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        MessagesManager.Instance.ShowMessage(message);
    }

    public override void OnLeftRoom()
    {

    }

    public override void OnConnectedToMaster()
    {
        // Reaching the master server switches to the online panel.
        ShowOptions(optionsMenu.Online);
    }

    private void OnRegionSelected(int region)
    {
        // Reads the dropdown's value, which equals region, to index _regions, whose order matches
        // the options built in RefreshRegions.
        NetworkManager.Instance.SelectRegion(_regions[_regionsDropdown.value].Code);
    }
}
