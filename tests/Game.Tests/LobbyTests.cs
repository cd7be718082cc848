using System.Linq;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The lobby (room settings, match start) and the end of a multiplayer match, on the Photon stand-in.</summary>
public class LobbyTests : GameTest
{
    [Fact] // Job 18
    public void HostEditsSettings_SavedToTheRoom_WithinTheConstraints_KeptWhenTheSceneReloads()
    {
        EnterLobby();
        Click("OpenSettings");
        Find<Slider>("crewmateBots").value = 1;
        Find<Slider>("impostorBots").value = 1;
        Find<Slider>("totalCrewmates").value = 1; // 1 impostor + 1 crewmate, 1 real player: one bot seat left
        Engine.Step(2);

        var room = PhotonNetwork.CurrentRoom;
        Assert.Equal((byte)1, room.CustomProperties["TC"]);
        Assert.Equal((byte)1, room.CustomProperties["IB"]);
        Assert.Equal((byte)0, room.CustomProperties["CB"]);
        Assert.Equal(0, Find<Slider>("crewmateBots").maxValue);
        Assert.Equal(2, room.MaxPlayers);
        Assert.Equal("1", Text("totalCrewmatesValue"));
        Assert.Equal("1", Text("CurrentBots"));
        Assert.Equal("2", Text("MaxPlayers"));

        Click("Private");
        Assert.False(room.IsVisible);
        Assert.Empty(PhotonNetwork.LobbyRooms);

        // The room scene loading again keeps the host's settings.
        PhotonNetwork.LoadLevel(Scenes.Lobby);
        Engine.Step(3);
        Assert.Equal((byte)1, room.CustomProperties["TC"]);
        Assert.Equal((byte)1, room.CustomProperties["IB"]);
        Assert.Equal(1, Find<Slider>("totalCrewmates").value);
    }

    [Fact] // Job 19
    public void StartMatch_CancelStopsTheCountdown_ElseItLoadsTheMatchWithTheChosenImpostor()
    {
        EnterLobby();
        Click("StartMatch");
        Assert.Equal("5", Text("Countdown"));
        Engine.RunSeconds(1);
        Click("CancelMatch");
        Engine.Step();
        Assert.True(Shown("StartMatch"));
        Assert.False(Shown("CancelMatch") || Shown("Countdown"));
        Engine.RunSeconds(4.5f);
        Assert.True(InScene(Scenes.Lobby));

        Click("StartMatch");
        Assert.True(Engine.RunUntil(() => InScene(Scenes.Game), 6));
        Assert.False(PhotonNetwork.CurrentRoom.IsOpen);
        Assert.Equal(new byte[] { 1 }, PhotonNetwork.CurrentRoom.CustomProperties["CI"]);
        Assert.True(Engine.RunUntil(() => NetworkManager.Instance.LocalPlayer, 2));
        Assert.Equal(LevelManager.gameMode.Multiplayer, LevelManager.Instance.GameMode);
        Assert.Equal(NetworkedPlayer.playerType.Imposter, NetworkManager.Instance.LocalPlayer.Type);
    }

    [Fact] // Job 19: a guest follows the host's countdown (event 7, from the host's time) and start (event 8)
    public void Guest_FollowsTheHostsCountdownAndStart()
    {
        EnterLobby();
        PhotonNetwork.SetMasterClient(PhotonNetwork.AddRemotePlayer(2));
        Engine.Step(2);
        PhotonNetwork.DeliverEvent(7, PhotonNetwork.Time - 2.5, 2); // sent 2.5 s ago
        Engine.Step(2);
        Assert.Equal("2", Text("Countdown"));
        Engine.RunSeconds(3);
        Assert.True(InScene(Scenes.Lobby)); // only the host confirms the start

        PhotonNetwork.DeliverEvent(8, true, 2);
        Assert.True(Engine.RunUntil(() => InScene(Scenes.Game), 1));
    }

    [Fact] // Job 33
    public void EndPanel_ShowsWinnersMvpAndReward_AdDoublesIt_RematchReloadsTheMatch()
    {
        EnterLobby(("crewmateBots", 1), ("impostorKillCooldown", 5));
        Click("StartMatch");
        Assert.True(Engine.RunUntil(() => InScene(Scenes.Game) && NetworkManager.Instance.PlayerInstances.Count == 2, 8));
        NetworkedPlayer impostor = NetworkManager.Instance.LocalPlayer;
        NetworkedPlayer bot = NetworkManager.Instance.GetCrewmates(true).Single();

        // The impostor (this player) kills the only crewmate once its cooldown is over: impostors win.
        Engine.RunSeconds(5.5f);
        impostor.SetPosition(bot.transform.position + Vector3.right);
        Input.PressKey(KeyCode.Space);
        Assert.True(Engine.RunUntil(() => Shown("MultiplayerEndPanel"), 10));
        Engine.Step();
        Assert.Equal("Impostors wins", Text("Winners"));
        Assert.Equal("1", Text("MvpImpostorScore"));
        Assert.Equal("0", Text("MvpCrewmateScore"));
        Assert.Equal("+ 100", Text("Reward"));

        // A skipped ad pays nothing; a watched one pays the reward once more.
        var shop = CyviRa.Settings.EasySettingsProvider<ShopSettings>.Instance;
        int money = shop.LoadPlayerMoney();
        Click("DoubleReward");
        Assert.Equal(money, shop.LoadPlayerMoney());
        UnityEngine.Advertisements.Advertisement.NextResult = UnityEngine.Advertisements.ShowResult.Finished;
        Click("DoubleReward");
        Assert.Equal(money + 100, shop.LoadPlayerMoney());
        Assert.Equal("+ 200", Text("Reward"));
        Assert.False(Shown("DoubleReward"));

        // The host's rematch button comes after a delay and reloads the match for everyone.
        Assert.True(Engine.RunUntil(() => Shown("Rematch"), 4));
        LevelManager ended = LevelManager.Instance;
        Click("Rematch");
        Assert.True(Engine.RunUntil(() => LevelManager.Instance != ended && NetworkManager.Instance.LocalPlayer, 2));
        Assert.False(LevelManager.Instance.GameOver);
    }

    [Fact] // Job 33: a guest's panel waits for the host's rematch (event 10), counts down, then joins it
    public void Guest_WaitsForTheHostsRematch_CountsDownThenJoinsIt()
    {
        EnterLobby();
        Click("StartMatch");
        Assert.True(Engine.RunUntil(() => InScene(Scenes.Game) && NetworkManager.Instance.LocalPlayer, 8));
        PhotonNetwork.SetMasterClient(PhotonNetwork.AddRemotePlayer(2));
        Engine.Step();

        PhotonNetwork.DeliverEvent(11, (byte)NetworkedPlayer.playerType.Crewmate, 2); // the host ends the match
        Engine.Step(2);
        Assert.Equal("Crewmates wins", Text("Winners"));
        Assert.Equal("Waiting for host", Text("RematchCounter"));
        Assert.False(Shown("Rematch"));

        // Counted from the host's time: the request was sent 8 of the 10 seconds ago.
        LevelManager ended = LevelManager.Instance;
        PhotonNetwork.DeliverEvent(10, PhotonNetwork.Time - 8, 2);
        Engine.Step(2);
        Assert.Equal("1", Text("RematchCounter"));
        Assert.True(Shown("Rematch"));
        Assert.True(Engine.RunUntil(() => LevelManager.Instance != ended, 3));
        Assert.True(InScene(Scenes.Game));
    }
}
