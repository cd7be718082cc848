// Host example, multiplayer area: what the menu scene holds for playing online (the network manager, the
// multiplayer menu with its option panels, the room list, the room pre-settings and the message pop-up).
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void MenuMultiplayer(Menu menu)
    {
        // The network manager moves itself to the root and survives scene loads (its own Awake).
        Obj("NetworkManager").AddComponent<NetworkManager>();
        BuildMessages();

        GameObject panel = menu.Multiplayer ? menu.Multiplayer : Obj("MultiplayerMenu", menu.Canvas);
        var mm = panel.AddComponent<MultiplayerMenu>();
        Transform root = panel.transform;

        // Region and ping, shown over every option panel.
        mm.Set("_selectedRegion", Label("Region", root))
            .Set("_ping", Label("Ping", root))
            .Set("_regionsDropdown", Add<TMP_Dropdown>("Regions", root));

        var offline = Obj("OfflineOptions", root);
        Button("GoOnline", offline.transform, mm.GoOnline);

        var online = Obj("OnlineOptions", root);
        Button("CreateRoom", online.transform, mm.CreateRoom);
        Button("FindRoom", online.transform, mm.FindRoom);
        Button("JoinRoom", online.transform, mm.JoinRoom);
        Button("QuickJoin", online.transform, mm.JoinRandomRoom);
        Button("GoOffline", online.transform, mm.GoOffline);

        var create = Obj("CreateRoomOptions", root);
        BuildRoomSettings(create.transform);
        Button("Confirm", create.transform, mm.ConfirmCreateRoom);
        Button("Back", create.transform, () => mm.ShowOptions(MultiplayerMenu.optionsMenu.Online));

        var find = Obj("FindRoomOptions", root);
        var rooms = Obj("Rooms", find.transform);
        var row = Add<MultiplayerRoomUI>("RoomTemplate", rooms.transform);
        // A persistent listener, so each row copied from the template joins its own room.
        UnityEventTools.AddPersistentListener(Button("JoinListed", row.transform).onClick, row.Join);
        foreach (string field in new[] { "_name", "_tasks", "_impostors", "_crewmates", "_currentPlayers", "_maxPlayers" })
        {
            row.Set(field, Label(field.Substring(1), row.transform));
        }
        Button("Back", find.transform, () => mm.ShowOptions(MultiplayerMenu.optionsMenu.Online));

        var join = Obj("JoinRoomOptions", root);
        var code = Add<TMP_InputField>("RoomCode", join.transform);
        Button("Join", join.transform, mm.CofirmJoinRoom);
        Button("Back", join.transform, () => mm.ShowOptions(MultiplayerMenu.optionsMenu.Online));

        mm.Set("_onlineOptions", online).Set("_offlineOptions", offline).Set("_createRoomOptions", create)
            .Set("_findRoomOptions", find).Set("_joinRoomOptions", join)
            .Set("_roomField", code).Set("_roomUITemplate", row);
    }

    /// <summary>The pop-up for network messages: its own root canvas, kept across scenes by MessagesManager.</summary>
    private static void BuildMessages()
    {
        var messages = Add<MessagesManager>("Messages", null);
        messages.gameObject.AddComponent<Canvas>();
        var container = Obj("MessageBox", messages.transform);
        messages.Set("_messageContainer", container)
            .Set("_messageText", Label("MessageText", container.transform))
            .Set("_okButton", Button("Ok", container.transform))
            .Set("_cancelButton", Button("Cancel", container.transform));
    }

    /// <summary>
    /// The room settings editor: one slider and value label per setting, ranges as the inspector sets them.
    /// In the menu (no LevelManager) it edits RoomSettingsUI._preSettings, applied once the room is made.
    /// </summary>
    public static RoomSettingsUI BuildRoomSettings(Transform parent)
    {
        var ui = Add<RoomSettingsUI>("RoomSettings", parent);
        var tweaker = Obj("Tweaker", ui.transform);
        ui.Set("_tweakerContainer", tweaker.AddComponent<RectTransform>()).Set("_autoOpenTweaker", true);
        // name: (default, min, max)
        (string name, byte def, byte min, byte max)[] settings =
        {
            ("tasks", 4, 1, 10), ("impostors", 1, 1, 3), ("crewmates", 2, 1, 10), ("impostorSpeed", 1, 0, 2),
            ("crewmateSpeed", 1, 0, 2), ("impostorKillCooldown", 20, 5, 60), ("sabotageCooldown", 30, 10, 90),
            ("crewmateAbilityCooldown", 20, 5, 60), ("impostorBots", 0, 0, 3), ("crewmateBots", 0, 0, 9), ("timeLimit", 10, 1, 30)
        };
        foreach (var s in settings)
        {
            ui.Set("_" + s.name + "Range", new RoomSettingsUI.ByteRange().Set("_default", s.def).Set("_min", s.min).Set("_max", s.max));
        }
        string[] sliders = { "totalTasks", "totalImpostors", "totalCrewmates", "impostorsSpeed", "crewmatesSpeed",
            "impostorKillCooldown", "sabotageCooldown", "crewmatesAbilityCooldown", "impostorBots", "crewmateBots", "timeLimit" };
        foreach (string name in sliders)
        {
            ui.Set("_" + name + "Slider", Slider(name, tweaker.transform)).Set("_" + name, Label(name + "Value", tweaker.transform));
        }
        // Shown only to a master client in a room; the menu never shows it.
        ui.Set("_startMatchButton", Button("StartMatch", ui.transform));
        return ui;
    }
}
