/*
 * Drives the game through the main menu and the play scene with the engine's stepping, clicking
 * and simulated input, then checks menu text, match setup, spawned players, the ghost, the HUD and
 * how a match ends. Most tests begin with StartMatch, which sets the static selected level before
 * loading the game scene and waits for the level's player, so later lookups through Local or
 * NetworkManager find the local player. Kill stages a death by moving the victim in front of the
 * first impostor bot and waiting until the victim is marked dead. The end-of-match checks then
 * poll LevelManager until GameOver within a time limit.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CyviRa.Settings;
using Opsive.Shared.Input.ControlFreak;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 1, 2, 21, 27 and 32: the main menu, a single-player match against bots from its start to its end,
/// spawning, the ghost, the HUD, minimap and pause menu (and job 12's colour on a teammate's minimap icon).</summary>
public class MatchFlowTests : GameTest
{
    /// <summary>
    /// Reads the network manager's local player on every access, so after a restart or scene reload
    /// it gives the new player rather than an old one.
    /// </summary>
    private static NetworkedPlayer Local => NetworkManager.Instance.LocalPlayer;

    /// <summary>
    /// Level defaults to 1 and is set before the load so the new scene starts with it. RunUntil
    /// allows 2 seconds for a player to appear, else the test fails, and the extra Step runs one
    /// more frame after the spawn.
    /// </summary>
    private static void StartMatch(int level = 1)
    {
        LevelManager.SelectedLevel = level;
        SceneManager.LoadScene(Scenes.Game);
        Assert.True(Engine.RunUntil(() => LevelManager.Instance.Player, 2f));
        Engine.Step();
    }

    /// <summary>Puts the victim in front of the first impostor bot, which presses its kill key.</summary>
    private static NetworkedPlayer Kill(NetworkedPlayer victim)
    {
        NetworkedPlayer impostor = NetworkManager.Instance.GetImpostors()[0];
        // 1.5 units along the impostor's forward vector puts the victim straight ahead of it when
        // the kill key is pressed.
        victim.SetPosition(impostor.transform.position + impostor.transform.forward * 1.5f);
        impostor.PressKillInput();
        // The victim must be dead within one second; the impostor is returned to the caller.
        Assert.True(Engine.RunUntil(() => victim.Dead, 1f));
        return impostor;
    }

    [Fact] // Job 1
    public void MainMenu_ShowsVersionAndSavedLevel_OpensOnePanel_KeepsTheLevelChoiceInRange()
    {
        // The level is saved before the menu loads so the menu shows it from the start.
        EasySettingsProvider<LevelsSettings>.Instance.SavePlayerLevel(3);
        SceneManager.LoadScene(Scenes.MainMenu);
        Engine.Step();
        Assert.Equal("Ver. 1", Find<TextMeshProUGUI>("Version").text);
        Assert.Equal("Level 3", Find<TextMeshProUGUI>("SelectedLevel").text);
        Assert.Equal("175", Find<TextMeshProUGUI>("LevelPower").text);

        // Level 3 is the highest choice here: Next leaves it as it is, and three Previous clicks
        // stop at level 1 rather than going below it, so the choice is held in range at both ends.
        Click("NextLevelButton");
        Assert.Equal("Level 3", Find<TextMeshProUGUI>("SelectedLevel").text);
        for (int i = 0; i < 3; i++) Click("PreviousLevelButton");
        Assert.Equal("Level 1", Find<TextMeshProUGUI>("SelectedLevel").text);
        Assert.Equal("125", Find<TextMeshProUGUI>("LevelPower").text);

        Click("StoreButton");
        // GameObject.Find returns only active objects, so the filter keeps just the panels on
        // screen, and only the store may be among them.
        string[] panels = { "TitleMenu", "StoreMenu", "PauseMenu", "MultiplayerMenu" };
        Assert.Equal(new[] { "StoreMenu" }, panels.Where(p => GameObject.Find(p)).ToArray());
    }

    [Fact] // Job 2
    public void Play_StartsAnOfflineMatchAgainstTheLevelsBots_ThatEndsWhenThePlayerIsKilled()
    {
        SceneManager.LoadScene(Scenes.MainMenu);
        Engine.Step();
        GameObject spawned = null;
        // The scene must switch as part of the click, since the active scene is checked without a
        // step.
        Engine.Click(Find<Button>("PlayButton").gameObject);
        Assert.Equal(Scenes.Game, SceneManager.GetActiveScene().name);
        // The handler is attached after the load and the spawn is then awaited, so the event has
        // to fire in a later frame.
        LevelManager.Instance.OnPlayerSpawned += p => spawned = p;
        Assert.True(Engine.RunUntil(() => spawned, 2f));

        Assert.Equal(1, LevelManager.SelectedLevel);
        // A single-player match still runs through Photon, in offline mode with a room joined.
        Assert.True(PhotonNetwork.OfflineMode && PhotonNetwork.InRoom);
        Assert.Equal(LevelManager.gameMode.Singleplayer, LevelManager.Instance.GameMode);
        Assert.Same(Local.gameObject, spawned);
        // Level 1's power (125) pays for one or two impostors.
        Assert.InRange(NetworkManager.Instance.TotalImposters(), 1, 2);
        // The local player is the only crewmate, so its death leaves none alive.
        Assert.Equal(1, NetworkManager.Instance.TotalCrewmates());

        Kill(Local);
        // Up to 10 seconds for the match to end; the impostors win, the lose panel shows and the
        // win panel does not.
        Assert.True(Engine.RunUntil(() => LevelManager.Instance.GameOver, 10f));
        Assert.Equal(NetworkedPlayer.playerType.Imposter, LevelManager.Instance.Winners);
        Assert.True(Find<Transform>("LosePanel").gameObject.activeSelf);
        Assert.False(Find<Transform>("WinPanel").gameObject.activeSelf);
    }

    [Fact] // Job 2: a single-player match (its HUD shows no clock) does not end on time, paused or not
    public void SinglePlayerMatch_DoesNotEndOnTime_WhilePaused()
    {
        StartMatch();
        // Set writes the private _timeLimit field; 2 seconds is shorter than the 3 paused seconds
        // run next, so a clock that counted would end the match.
        LevelManager.Instance.Set("_timeLimit", 2f);
        Click("PauseButton");
        Engine.RunSeconds(3f);
        Click("ResumeButton");
        Assert.False(LevelManager.Instance.GameOver);
    }

    [Fact] // Job 2: a high level's bots get the speed, roam range and roam wait its level data logs
    public void HighLevelBots_GetTheLevelsSpeedRoamRangeAndWait()
    {
        // The level's bot stats are read from what the load logs to the console, so standard
        // output is captured around the load and restored right after it.
        TextWriter console = System.Console.Out, log = new StringWriter();
        System.Console.SetOut(log);
        StartMatch(60);
        System.Console.SetOut(console);
        // Takes the three numbers after Speed, range and wait; if the line is missing the groups
        // are empty and float.Parse throws, failing the test.
        Match logged = Regex.Match(log.ToString(), @"Speed: (\S+), range: (\S+), wait: (\S+), Enemies");
        // Group 0 is the whole match, so Skip(1) leaves speed, range and wait in that order.
        float[] stats = logged.Groups.Values.Skip(1).Select(g => float.Parse(g.Value)).ToArray();
        Assert.All(NetworkManager.Instance.GetImpostors(), bot =>
        {
            AiController ai = bot.GetComponent<AiController>();
            Assert.Equal(4f + stats[0], bot.Locomotion.MotorAcceleration.z); // the prefab's 4 and the level's speed
            Assert.Equal(stats[1], ai.Data.RoamRange);
            // The bot's current roam target must lie within the roam range of where the bot
            // stands.
            Assert.InRange(Vector3.Distance(ai.Data.Target, bot.transform.position), 0f, stats[1]);
            Assert.Equal(stats[2], ai.Data.TimerC.Time); // the wait RoamAround started with
        });
    }

    [Fact] // Job 21
    public void Spawn_GivesThePlayerItsRoleColourAndHat_AndTheBotsTheirs()
    {
        // Colour 2 and hat 3 are saved before the load so the spawn picks them up.
        EasySettingsProvider<ShopSettings>.Instance.SavePlayerColor(2);
        EasySettingsProvider<ShopSettings>.Instance.SavePlayerHat(3);
        StartMatch();

        Assert.Equal(NetworkedPlayer.playerType.Crewmate, Local.Type);
        // The local player takes id 1, while bots take 101, 102 and so on in impostor order.
        Assert.Equal(1, Local.Id);
        Assert.True(Local.IsLocalPlayer && !Local.AiControlled);
        // The player stands on spawn point 0 for its role.
        Assert.Equal(LevelManager.Instance.GetSpawnPoint(0, Local.Type).position, Local.transform.position);
        PlayerSkinner skin = Local.Avatar.GetComponent<PlayerSkinner>();
        Assert.Equal(EasySettingsProvider<MainSettings>.Instance.PlayerColors[2], skin.GetComponentInChildren<MeshRenderer>().material.color);
        // GetComponentsInChildren skips inactive objects by default, so this checks that Hat3 is
        // the only active hat; the container named Hats is left out of the filter.
        Assert.Equal(new[] { "Hat3" }, skin.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("Hat") && t.name != "Hats").Select(t => t.name).ToArray());

        NetworkedPlayer[] bots = NetworkManager.Instance.GetImpostors();
        for (int i = 0; i < bots.Length; i++)
        {
            Assert.Equal(101 + i, bots[i].Id);
            Assert.True(bots[i].AiControlled && bots[i].GetComponent<AiController>());
            Assert.Same(bots[i], NetworkManager.Instance.GetPlayerById(bots[i].Id));
            // Bots carry no touch-control input component.
            Assert.Null(bots[i].GetComponent<ControlFreakInput>());
        }
    }

    [Fact] // Job 27
    public void KilledCrewmate_BecomesAGhostThatPlaysOn()
    {
        StartMatch();
        // A crewmate bot keeps the match going after the player dies.
        NetworkManager.Instance.SpawnBot(NetworkedPlayer.playerType.Crewmate);
        // One step lets the new bot finish spawning before the kill.
        Engine.Step();
        // The living avatar is kept to check that death replaces it: the old one reads as
        // destroyed, and a new active avatar sits under the same player transform.
        CharacterAvatar alive = Local.Avatar;
        Kill(Local);
        // Up to 12 seconds for the dead player to turn into a ghost.
        Assert.True(Engine.RunUntil(() => Local.Ghost, 12f));

        Assert.False(LevelManager.Instance.GameOver);
        Assert.True(Local.gameObject.activeInHierarchy);
        Assert.True(!alive && Local.Avatar && Local.Avatar.gameObject.activeInHierarchy);
        Assert.Same(Local.transform, Local.Avatar.transform.parent);
        Vector3 start = Local.transform.position;
        // Holding W for half a second must carry the ghost more than half a unit, so it still
        // takes the player's input.
        Input.SetKey(KeyCode.W, true);
        Engine.RunSeconds(0.5f);
        Input.SetKey(KeyCode.W, false);
        Assert.True(Vector3.Distance(start, Local.transform.position) > 0.5f);
    }

    [Fact] // Job 32
    public void Hud_ShowsTheCrewmateBar_MinimapTogglesWithE_PauseMenuPausesRestartsAndLeaves()
    {
        StartMatch();
        Assert.True(Find<Transform>("InvisibilityBar").gameObject.activeSelf);
        Assert.False(Find<Transform>("KillBar").gameObject.activeSelf);
        // The crewmate's invisibility bar fills over time: after 3 seconds its fill must exceed
        // the value read now.
        Image bar = Find<Transform>("InvisibilityBar").GetComponentInChildren<Image>();
        float fill = bar.fillAmount;
        Engine.RunSeconds(3f);
        Assert.True(bar.fillAmount > fill);

        bl_MiniMap map = Object.FindObjectOfType<bl_MiniMap>();
        // E opens the minimap full screen with its canvas; an extra frame runs before the second
        // press, which turns both off again.
        Input.PressKey(KeyCode.E);
        Engine.Step();
        Assert.True(map.isFullScreen && map.GetComponent<Canvas>().enabled);
        Engine.Step();
        Input.PressKey(KeyCode.E);
        Engine.Step();
        Assert.False(map.isFullScreen || map.GetComponent<Canvas>().enabled);

        Click("PauseButton");
        // Pausing sets the flag and stops time with a time scale of 0; resuming must undo both and
        // remove the panel.
        Assert.True(LevelManager.Instance.GamePaused && Time.timeScale == 0f);
        Assert.True(GameObject.Find("PausePanel"));
        Click("ResumeButton");
        Assert.False(LevelManager.Instance.GamePaused || Time.timeScale == 0f || GameObject.Find("PausePanel"));

        // The old instance is kept so the restart shows as a different LevelManager with a player;
        // the time scale must be back at 1 although the restart was clicked while paused.
        LevelManager first = LevelManager.Instance;
        Click("PauseButton");
        Click("RestartButton");
        Assert.True(Engine.RunUntil(() => LevelManager.Instance != first && LevelManager.Instance.Player, 2f));
        Assert.Equal(1f, Time.timeScale);
        Click("PauseButton");
        Click("MainMenuButton");
        // The main-menu button changes the scene during the click, with no step.
        Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().name);
    }

    [Fact] // Job 32, in a multiplayer match; job 12: a teammate's minimap icon in its colour; job 2: the time limit; a dropped connection
    public void Hud_ShowsTimeLeftCrewmatesAliveTasksLeftAndTeammatesIcon_TimeLimitEndsTheMatch_ALostConnectionIsShown()
    {
        EasySettingsProvider<ShopSettings>.Instance.SavePlayerColor(2);
        // Two impostors, one of them a bot, and a one-minute limit: the local player is the other
        // impostor, with the bot as its teammate.
        EnterLobby(("totalImpostors", 2), ("impostorBots", 1), ("timeLimit", 1));
        Click("StartMatch");
        // Up to 8 seconds for the game scene and a local player; three more steps let the HUD fill
        // its texts.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Game && NetworkManager.Instance.LocalPlayer, 8f));
        Engine.Step(3);
        // The clock shows minutes and two-digit seconds, such as 0:59.
        Assert.Matches(@"^\d+:\d\d$", Find<TextMeshProUGUI>("TimeLeft").text);
        Assert.Equal(NetworkManager.Instance.GetCrewmates(true).Length.ToString(), Find<TextMeshProUGUI>("CrewmatesAlive").text);
        // Tasks left is the task count minus the completed tasks.
        Assert.Equal((TaskList.Instance.TaskCount - TaskList.Instance.GetCompletedTasks).ToString(), Find<TextMeshProUGUI>("TasksLeft").text);

        NetworkedPlayer teammate = NetworkManager.Instance.GetImpostors().Single(p => p != Local);
        Color colour = teammate.Avatar.GetComponentInChildren<MeshRenderer>().material.color;
        // The teammate's colour differs from the player's saved colour 2, and its minimap icon is
        // tinted with that same body colour.
        Assert.NotEqual(EasySettingsProvider<MainSettings>.Instance.PlayerColors[2], colour);
        Assert.Equal(colour, teammate.GetComponentInChildren<bl_MiniMapItem>().iconItem.GetComponent<Image>().color);

        // The room's time limit (1 minute) ends the match: impostors win.
        Engine.RunSeconds(55f);
        // After 55 of the 60 seconds the match is still on; it must end within 6 more, which
        // brackets the limit.
        Assert.False(LevelManager.Instance.GameOver);
        Assert.True(Engine.RunUntil(() => LevelManager.Instance.GameOver, 6f));
        Assert.Equal(NetworkedPlayer.playerType.Imposter, LevelManager.Instance.Winners);

        // The connection drops: the connection-lost scene, whose button leads back to the menu.
        PhotonNetwork.DropConnection(DisconnectCause.ServerTimeout);
        // The connection-lost scene must load within one second.
        Assert.True(Engine.RunUntil(() => InScene(Scenes.ConnectionLost), 1f));
        Click("MainMenuButton");
        // The menu loads during the button's click.
        Assert.True(InScene(Scenes.MainMenu));
    }
}
