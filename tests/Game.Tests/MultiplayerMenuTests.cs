using System;
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The multiplayer menu on the Photon stand-in: regions, rooms made, listed and joined, host migration.</summary>
public class MultiplayerMenuTests : GameTest
{
    private const string RegionKey = "PreferedNetworkRegion2";

    private static void OpenMultiplayerMenu()
    {
        SceneManager.LoadScene(Scenes.MainMenu);
        Engine.Step();
        Click("MultiplayerButton");
    }

    private static void GoOnline()
    {
        OpenMultiplayerMenu();
        Click("GoOnline");
        Assert.True(Engine.RunUntil(() => Shown("OnlineOptions"), 2));
    }

    /// <summary>A room another player hosts, holding every property its host's RoomSettings publishes.</summary>
    private static void HostedRoom(string name, int players, byte tasks = 1)
    {
        var properties = (Hashtable)new RoomSettings(3, true).Get("_roomProperties");
        properties[RoomSettings.TOTAL_TASK_KEY] = tasks;
        PhotonNetwork.AddLobbyRoom(name, players, 3, properties);
    }

    private static bool InLobbyScene() => SceneManager.GetActiveScene().name == Scenes.Lobby;

    [Fact] // Job 14, again after a single-player match played while online
    public void GoOnline_FindsAndSavesTheBestRegion_AlsoAfterASinglePlayerMatch_GoOfflineDisconnects()
    {
        // Play disconnects (no lost connection) and the match's offline mode reaches the balancing manager too;
        // back in the menu, going online still pings the regions, and nothing throws on the way.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            GoOnline();
            Click("BackButton");
            Click("PlayButton");
            Assert.True(Engine.RunUntil(() => InScene(Scenes.Game) && LevelManager.Instance.Player, 2));
            Click("PauseButton");
            Click("MainMenuButton");
            Click("MultiplayerButton");
            Click("GoOnline");
            Assert.True(Engine.RunUntil(() => Shown("OnlineOptions"), 2));
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.DoesNotContain("Exception", log.ToString());

        Assert.Equal("eu", PlayerPrefs.GetString(RegionKey));
        Assert.Equal("eu", Text("Region"));
        Assert.Equal("40", Text("Ping"));
        Assert.True(Engine.RunUntil(() => Find<TMP_Dropdown>("Regions").options.Count == 3, 1));
        Assert.StartsWith("eu ", Find<TMP_Dropdown>("Regions").options[0].text);

        Click("GoOffline");
        Engine.Step();
        Assert.True(Shown("OfflineOptions"));
        Assert.False(Shown("OnlineOptions"));
        Assert.False(PhotonNetwork.IsConnected);
    }

    [Fact] // Job 15, and the saved region used when going online again
    public void SelectRegion_ConnectsThereShowsItsPing_AndIsUsedNextTime_UnpingedRegionsLeftOut()
    {
        GoOnline();
        var regions = Find<TMP_Dropdown>("Regions");
        Assert.True(Engine.RunUntil(() => regions.options.Count == 3, 1));

        regions.value = 1; // sorted by ping: eu, us, asia
        Engine.Step(2);
        Assert.Equal("us", Text("Region"));
        Assert.Equal("90", Text("Ping"));

        Restart();
        GoOnline();
        Assert.Equal("us", Text("Region"));
        Assert.True(Engine.RunUntil(() => Find<TMP_Dropdown>("Regions").options.Count == 3, 1));
        Assert.Equal(1, Find<TMP_Dropdown>("Regions").value);

        // A region that has not answered its ping is left out of the list; a pick goes to the region chosen.
        var eu = NetworkManager.Instance.BalancingClient.RegionHandler.EnabledRegions.First(r => r.Code == "eu");
        typeof(Photon.Realtime.Region).GetProperty("WasPinged").SetValue(eu, false);
        OpenMultiplayerMenu();
        regions = Find<TMP_Dropdown>("Regions");
        Assert.True(Engine.RunUntil(() => regions.options.Count == 2, 1));
        regions.value = 1; // us, asia
        Engine.Step(2);
        Assert.Equal("asia", PlayerPrefs.GetString(RegionKey));
    }

    [Fact] // Job 16, again after leaving a room
    public void CreateRoom_WithPreSettings_PublishesTheRoomAndLoadsTheLobby_AlsoAfterLeavingOne()
    {
        foreach (byte tasks in new byte[] { 7, 5 })
        {
            GoOnline();
            Click("CreateRoom");
            Engine.Step(2);
            Find<Slider>("totalTasks").value = tasks;
            Assert.Equal(3, RoomSettingsUI._preSettings.PreSettingsMaxPlayer); // 1 impostor + 2 crewmates

            Click("Confirm");
            Assert.True(Engine.RunUntil(InLobbyScene, 2));
            Engine.Step(3);

            string[] names = Resources.Load<TextAsset>("RoomNames").text.ToUpper().Split(',');
            var listed = PhotonNetwork.LobbyRooms.Single();
            Assert.Contains(listed.Name, names);
            Assert.Equal(tasks, listed.CustomProperties["TT"]);
            Assert.Equal(3, listed.MaxPlayers);
            Click("PauseButton");
            Click("MainMenuButton");
        }
    }
    [Fact] // Job 17: browse the list, join from a row
    public void FindRoom_ListsRooms_JoinFromTheList()
    {
        GoOnline();
        HostedRoom("NEBULA", 1, tasks: 5);

        Click("FindRoom");
        Engine.Step();
        Assert.Equal("NEBULA", Text("name"));
        Assert.Equal("5", Text("tasks"));
        Assert.Equal("1/3", Text("currentPlayers") + "/" + Text("maxPlayers"));

        Click("JoinListed");
        Assert.True(Engine.RunUntil(InLobbyScene, 2));
        Assert.Equal("NEBULA", PhotonNetwork.CurrentRoom.Name);
    }

    [Fact] // Job 17: join by code (upper-cased); an unknown code shows the server's message
    public void JoinByCode_UnknownCodeShowsMessage_CodeIsUpperCased()
    {
        GoOnline();
        HostedRoom("ORBIT", 1);
        Click("JoinRoom");

        Find<TMP_InputField>("RoomCode").text = "nowhere";
        Click("Join");
        Engine.Step();
        Assert.Equal("Game does not exist", Text("MessageText"));
        Click("Ok");
        Assert.False(Shown("MessageBox"));

        Find<TMP_InputField>("RoomCode").text = "orbit";
        Click("Join");
        Assert.True(Engine.RunUntil(InLobbyScene, 2));
        Assert.Equal("ORBIT", PhotonNetwork.CurrentRoom.Name);
    }

    [Fact] // Job 17: quick join
    public void QuickJoin_NoRoomShowsMessage_ElseJoinsAnOpenRoom()
    {
        GoOnline();
        Click("QuickJoin");
        Engine.Step();
        Assert.Equal("No match found", Text("MessageText"));

        HostedRoom("COMET", 2);
        Click("QuickJoin");
        Assert.True(Engine.RunUntil(InLobbyScene, 2));
        Assert.Equal("COMET", PhotonNetwork.CurrentRoom.Name);
    }

    [Fact] // Job 20
    public void HostMigration_NewHostTakesOverTheRoomsSettings()
    {
        GoOnline();
        HostedRoom("NEBULA", 1, tasks: 5);
        Click("QuickJoin");
        Assert.True(Engine.RunUntil(InLobbyScene, 2));
        Engine.Step(2);
        Assert.False(PhotonNetwork.IsMasterClient);
        Assert.False(Shown("StartMatch"));
        bool migrated = false;
        NetworkManager.Instance.OnHostMigration += () => migrated = true;

        PhotonNetwork.SetMasterClient(PhotonNetwork.LocalPlayer); // the host left
        Engine.Step(2);

        Assert.True(migrated);
        Assert.Equal(5, NetworkManager.Instance.RoomSettings.TotalTasks.Get());
        Assert.True(Shown("StartMatch"));
    }
}
