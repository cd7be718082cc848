// Host example, lobby area: the lobby's room settings window with the start/cancel countdown and the player
// counts, and the end-of-match panel of a multiplayer match (winners, MVPs, reward, double reward, rematch).
using UnityEngine;

public static partial class Scenes
{
    static partial void PlayLobby(Play play)
    {
        if (!play.IsLobby) return;

        // The lobby's floor is its only ground: a player who slips through it is put back on it.
        play.LevelManager.Set("_minLevelHeight", -1f);

        // The master opens the settings window with the toggler and closes it from inside.
        RoomSettingsUI ui = BuildRoomSettings(play.Canvas);
        var tweaker = (RectTransform)ui.Get("_tweakerContainer");
        GameObject toggler = Button("OpenSettings", ui.transform, () => ui.ShowTweakingWindow(true)).gameObject;
        Button("CloseSettings", tweaker, () => ui.ShowTweakingWindow(false));

        // A click switches the room between private and public.
        var privateRoom = Button("Private", tweaker).gameObject.AddComponent<BooleanEvent>();
        privateRoom.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(privateRoom.Switch);
        ((CustomUnityEvents.boolEvent)privateRoom.Get("_switchEvent")).AddListener(ui.SetPrivate);

        ((UnityEngine.UI.Button)ui.Get("_startMatchButton")).onClick.AddListener(ui.StartMatch);
        ui.Set("_autoOpenTweaker", false)
            .Set("_windowToggler", toggler)
            .Set("_cancelMatchButton", Button("CancelMatch", ui.transform, ui.CancelMatch))
            .Set("_countdownText", Label("Countdown", ui.transform))
            .Set("_currentPlayers", Label("CurrentPlayers", ui.transform))
            .Set("_maxRealPlayers", Label("MaxRealPlayers", ui.transform))
            .Set("_roomFullLabel", Label("RoomFull", ui.transform, "Room full").gameObject)
            .Set("_currentBots", Label("CurrentBots", ui.transform))
            .Set("_totalPlayers", Label("TotalPlayers", ui.transform))
            .Set("_maxPlayers", Label("MaxPlayers", ui.transform));
    }

    static partial void PlayEnd(Play play)
    {
        if (play.IsLobby) return;

        // Shown by LevelManager when a multiplayer match ends; the avatars stand on a stage away from the level.
        GameObject root = Obj("MultiplayerEndPanel", play.Canvas, false);
        var panel = root.AddComponent<MultiplayerEndPanel>();
        Transform stage = Obj("EndStage", play.Level).transform;
        stage.position = new Vector3(0f, 0f, 100f);
        var spots = new Transform[3];
        for (int i = 0; i < spots.Length; i++)
        {
            spots[i] = Obj("Spot" + i, stage).transform;
            spots[i].localPosition = new Vector3(2f * i - 2f, 0f, 0f);
        }
        Transform mvpCrewmate = Obj("MvpCrewmate", stage).transform;
        mvpCrewmate.localPosition = new Vector3(-6f, 0f, 0f);
        Transform mvpImpostor = Obj("MvpImpostor", stage).transform;
        mvpImpostor.localPosition = new Vector3(6f, 0f, 0f);

        GameObject doubleReward = Button("DoubleReward", root.transform, panel.TriggerDoubleReward).gameObject;
        Button("Leave", root.transform, () => LevelManager.Instance.MainMenu());
        panel.Set("_winnersText", Label("Winners", root.transform))
            .Set("_playerSpots", spots)
            .Set("_rewardText", Label("Reward", root.transform))
            .Set("_mvpCrewmatePosition", mvpCrewmate)
            .Set("_mvpCrewmateScore", Label("MvpCrewmateScore", root.transform))
            .Set("_mvpImpostorPosition", mvpImpostor)
            .Set("_mvpImpostorScore", Label("MvpImpostorScore", root.transform))
            .Set("_rematchButton", Button("Rematch", root.transform, panel.Rematch).gameObject)
            .Set("_rematchCounter", Label("RematchCounter", root.transform));
        ((UnityEngine.Events.UnityEvent)panel.Get("_onDoubleReward")).AddListener(() => doubleReward.SetActive(false));
        play.LevelManager.Set("_multiplayerEndPanel", root);
    }
}
