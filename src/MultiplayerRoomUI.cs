/*
 * Shows one row of the public room list. Setup copies a room's name, its custom "TT", "TI" and
 * "TC" properties and its player counts into labels, and Join asks the owning MultiplayerMenu to
 * join that room by name.
 */
using TMPro;
using UnityEngine;

public class MultiplayerRoomUI : MonoBehaviour
{
    private Photon.Realtime.RoomInfo _info = null;

    [SerializeField]
    private TextMeshProUGUI _name = null;
    [SerializeField]
    private TextMeshProUGUI _tasks = null;
    [SerializeField]
    private TextMeshProUGUI _impostors = null;
    [SerializeField]
    private TextMeshProUGUI _crewmates = null;
    [SerializeField]
    private TextMeshProUGUI _currentPlayers = null;
    [SerializeField]
    private TextMeshProUGUI _maxPlayers = null;

    private MultiplayerMenu _menu = null;

    public Photon.Realtime.RoomInfo Info { get { return _info; } }

    public void Setup(MultiplayerMenu menu, Photon.Realtime.RoomInfo roomInfo)
    {
        _menu = menu;
        _info = roomInfo;

        _name.text = _info.Name;
        // Each custom property is converted with ToString, so the row expects the room to carry
        // all three keys.
        _tasks.text = _info.CustomProperties["TT"].ToString();
        _impostors.text = _info.CustomProperties["TI"].ToString();
        _crewmates.text = _info.CustomProperties["TC"].ToString();
        _currentPlayers.text = _info.PlayerCount.ToString();
        _maxPlayers.text = _info.MaxPlayers.ToString();
    }

    public void Join()
    {
        // Goes through CofirmJoinRoom, which uppercases the name before joining.
        _menu.CofirmJoinRoom(_info.Name);
    }
}
