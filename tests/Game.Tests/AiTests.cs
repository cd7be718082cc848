using System.Linq;
using CyviRa.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Job 31: the bots' AI (roam, chase and kill, flee, go invisible) and a bot driving the player.</summary>
public class AiTests : GameTest
{
    private static NetworkedPlayer Player => NetworkManager.Instance.LocalPlayer;

    private static string Behaviour(AiController ai) => ((AiBehaviorBase)ai.Get("_currentBehavior")).name;

    private static void StartMatch()
    {
        LevelManager.SelectedLevel = 1;
        SceneManager.LoadScene(Scenes.Game);
        Assert.True(Engine.RunUntil(() => Player && Object.FindObjectsOfType<AiController>().Length > 0, 2f));
        Engine.Step();
    }

    [Fact] // Job 31
    public void ImpostorBotRoamsSeesChasesAndKillsThePlayer()
    {
        StartMatch();
        AiController[] bots = Object.FindObjectsOfType<AiController>();
        Vector3[] spawns = bots.Select(b => b.transform.position).ToArray();
        Assert.All(bots, b => Assert.Equal(NetworkedPlayer.playerType.Imposter, b.Role));
        Assert.All(bots, b => Assert.Equal("RoamAround", Behaviour(b)));

        Assert.True(Engine.RunUntil(() => bots.Any(b => Behaviour(b) == "ChaseCrewmate"), 10f));
        AiController hunter = bots.First(b => Behaviour(b) == "ChaseCrewmate");
        Assert.Same(Player, hunter.Data.Opponent);
        Assert.True(bots.Select((b, i) => b.transform.position != spawns[i]).All(moved => moved));

        Assert.True(Engine.RunUntil(() => Player.Dead, 20f));
        Assert.True(Vector3.Distance(hunter.transform.position, Player.transform.position) <= Player.AttackRange);
        Assert.True(Engine.RunUntil(() => Behaviour(hunter) == "RoamAround", 1f));
        Assert.True(Engine.RunUntil(() => LevelManager.Instance.GameOver, 10f));
        Assert.Equal(NetworkedPlayer.playerType.Imposter, LevelManager.Instance.Winners);
    }

    [Fact] // Job 31: with the player hidden, the bots roam on the floor (a point off it has no path) for 2 minutes
    public void BotsRoamOnTheFloorThroughATwoMinuteMatch()
    {
        StartMatch();
        Player.SetPosition(GameObject.Find("HidingSpot0").transform.position + Vector3.down);
        Engine.Step(2);
        Input.PressKey(KeyCode.F);
        for (int second = 0; second < 120; second++)
        {
            Engine.RunSeconds(1f);
            Assert.All(Object.FindObjectsOfType<AiController>(), b => Assert.True(b.transform.position.y > -0.5f));
        }
        Assert.False(Player.Dead || LevelManager.Instance.GameOver);
    }

    [Fact] // Job 31: a bot drives the player (debug window); a crewmate bot flees and turns invisible
    public void CrewmateBotDrivingThePlayerFleesAndGoesInvisible()
    {
        EasySettingsProvider<MainSettings>.Instance.Set("_showDebugWindow", true);
        StartMatch();
        Player.SetPositionRotation(Vector3.zero, 0f);
        Object.FindObjectOfType<TMP_Dropdown>(true).value = 1;
        AiController ai = Player.GetComponent<AiController>();
        Assert.Equal("RoamAround", Behaviour(ai));

        // An impostor stands ahead on the way, looking away (the other one far aside): the player's bot sees it
        // and flees.
        AiController[] impostors = Object.FindObjectsOfType<AiController>().Where(b => b != ai).ToArray();
        Vector3 way = (ai.Data.Target - Player.transform.position).normalized, aside = Vector3.Cross(way, Vector3.up);
        impostors[0].NetworkedPlayer.SetPositionRotation(way * 12f, Quaternion.LookRotation(way).eulerAngles.y);
        impostors[1].NetworkedPlayer.SetPositionRotation(aside * 28f, Quaternion.LookRotation(aside).eulerAngles.y);
        Assert.True(Engine.RunUntil(() => Behaviour(ai) == "FleeImpostor", 2f));
        Assert.Same(impostors[0].NetworkedPlayer, ai.Data.Opponent);
        Vector3 from = Player.transform.position;
        Engine.RunSeconds(1f);
        Assert.True(Vector3.Dot(Player.transform.position - from, from - impostors[0].transform.position) > 0f);

        // Once the ability is ready (after 30 s), it turns invisible and roams again, unseen by the impostors.
        Player.InvisibleCooldown.Clear();
        Assert.True(Engine.RunUntil(() => Player.IsInvisible, 3f));
        Assert.True(Engine.RunUntil(() => Behaviour(ai) == "RoamAround", 1f));
        Engine.RunSeconds(6f);
        Assert.All(Object.FindObjectsOfType<AiController>(), b => Assert.Equal("RoamAround", Behaviour(b)));
        Assert.False(Player.Dead);
    }

    [Fact] // Job 31: the "GoInvisible" bot type
    public void GoInvisibleBotTurnsThePlayerInvisibleOnlyWhenTheAbilityIsReady()
    {
        EasySettingsProvider<MainSettings>.Instance.Set("_showDebugWindow", true);
        StartMatch();
        TMP_Dropdown botType = Object.FindObjectOfType<TMP_Dropdown>(true);

        // Still cooling down (30 s from the start): it roams instead.
        botType.value = 2;
        Engine.Step();
        Assert.False(Player.IsInvisible);
        Assert.Equal("RoamAround", Behaviour(Player.GetComponent<AiController>()));

        botType.value = 0;
        Engine.Step();
        Assert.Null(Player.GetComponent<AiController>());
        Assert.False(Player.AiControlled);

        Player.InvisibleCooldown.Clear();
        botType.value = 2;
        Engine.Step();
        Assert.True(Player.IsInvisible);
        Assert.Equal("RoamAround", Behaviour(Player.GetComponent<AiController>()));
    }
}
