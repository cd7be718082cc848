using System.Linq;
using CyviRa.Settings;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The match actions (jobs 23-26): kill, sabotage, invisibility and hiding, played online as the room's host
/// (the only way the local player can be the impostor) against the room's bots; hiding also in single-player.
/// </summary>
public class ActionsTests : GameTest
{
    private NetworkedPlayer _player;

    /// <summary>
    /// Main menu → online → create a room → lobby: the host sets the room (roles, bots, 1 s kill and sabotage
    /// cooldowns) and starts the match; returns once the local player stands in the play scene.
    /// </summary>
    private void StartOnlineMatch(bool impostor, byte crewmateBots = 0, byte abilityCooldown = 1)
    {
        EnterLobby();
        Engine.Step(2);

        RoomSettings room = NetworkManager.Instance.RoomSettings;
        room.TotalImpostors.Set((byte)(impostor ? 1 : 0));
        room.ImpostorBots.Set(0);
        room.CrewmateBots.Set(crewmateBots);
        room.ImpostorKillCooldown.Set(1);
        room.SabotageCooldown.Set(1);
        room.CrewmatesAbilityCooldown.Set(abilityCooldown);
        Click("StartMatch");
        Assert.True(Engine.RunUntil(() => LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer && NetworkManager.Instance.LocalPlayer, 10f));
        Engine.Step(2);
        _player = NetworkManager.Instance.LocalPlayer;
        Assert.Equal(impostor ? NetworkedPlayer.playerType.Imposter : NetworkedPlayer.playerType.Crewmate, _player.Type);
    }

    private static T Hud<T>(string field) => (T)Object.FindObjectOfType<MultiplayerUI>().Get(field);

    // Puts the player 1.5 units behind the target, facing the same way.
    private void StandBehind(Transform target)
    {
        _player.Locomotion.SetPositionAndRotation(target.position - target.forward * 1.5f, target.rotation);
    }

    [Fact] // Job 23
    public void ImpostorKillsCrewmateWithSpace()
    {
        StartOnlineMatch(impostor: true, crewmateBots: 1, abilityCooldown: 60);
        NetworkedPlayer crewmate = NetworkManager.Instance.GetCrewmates(true).Single();
        CanvasGroup killButton = Object.FindObjectOfType<KillButon>().GetComponent<CanvasGroup>();
        Image killBar = Hud<Image>("_killBar");
        Assert.True(Hud<GameObject>("_killBarContainer").activeSelf);
        Assert.False(Hud<GameObject>("_invisibilityBarContainer").activeSelf);

        Engine.RunSeconds(1f);
        StandBehind(crewmate.transform);
        Engine.RunSeconds(0.6f);
        Assert.Equal(1f, killBar.fillAmount);
        Assert.Equal(1f, killButton.alpha);

        Input.PressKey(KeyCode.Space);
        Assert.True(Engine.RunUntil(() => crewmate.Dead, 0.5f));
        Assert.True(Hud<GameObject>("_onPlayerKilledUI").activeSelf);
        Assert.True(_player.AttackCooldown.Running);
        Engine.Step();
        Assert.True(killBar.fillAmount < 0.1f);

        // Once the kill animation ends the last crewmate is gone: the impostors win.
        Assert.True(Engine.RunUntil(() => LevelManager.Instance.GameOver, 6f));
        Assert.Equal(NetworkedPlayer.playerType.Imposter, LevelManager.Instance.Winners);
        Assert.False(crewmate.gameObject.activeSelf);
    }

    [Fact] // Job 23: error paths
    public void KillFailsOnCooldownWithoutTargetAndIntoAHidingSpot()
    {
        StartOnlineMatch(impostor: true, crewmateBots: 1, abilityCooldown: 60);
        NetworkedPlayer crewmate = NetworkManager.Instance.GetCrewmates(true).Single();

        // Cooldown still running: nothing happens.
        StandBehind(crewmate.transform);
        Engine.Step();
        Input.PressKey(KeyCode.Space);
        Engine.Step(3);
        Assert.False(crewmate.Dead);

        // Nobody in reach: nothing happens, the cooldown stays over.
        Assert.True(Engine.RunUntil(() => !_player.AttackCooldown.Running, 1.5f));
        _player.Locomotion.SetPosition(new Vector3(20f, 0f, 20f));
        Engine.Step();
        Input.PressKey(KeyCode.Space);
        Engine.Step(3);
        Assert.False(_player.AttackCooldown.Running);

        // The crewmate (its AI pressing hide) hides in a spot; a strike at the spot fails and costs the cooldown.
        HidingPlace spot = Object.FindObjectsOfType<HidingPlace>().Single(s => s.Id == 0);
        crewmate.Locomotion.SetPosition(spot.transform.position + Vector3.down);
        Engine.Step(2);
        crewmate.PressHideInput(null);
        Assert.True(Engine.RunUntil(() => crewmate.Hiden && crewmate.transform.position.y < -5f, 1f));
        _player.Locomotion.SetPositionAndRotation(spot.transform.position + new Vector3(0f, -1f, 2.5f), Quaternion.Euler(0f, 180f, 0f));
        Engine.Step();
        Input.PressKey(KeyCode.Space);
        Engine.Step(3);
        Assert.False(crewmate.Dead);
        Assert.True(_player.AttackCooldown.Running);
    }

    [Fact] // Job 24
    public void ImpostorSabotagesTaskFromMinimap()
    {
        StartOnlineMatch(impostor: true);
        Engine.Step();
        Assert.DoesNotContain(TaskList.Instance.TaskPool, t => t.GetComponentInChildren<bl_MiniMapItem>()); // no crew task icons
        GameObject icon = Object.FindObjectOfType<Advance_bl_MiniMapItem>().iconItem;
        BaseTask challenge = TaskList.Instance.ChallengeTasks[0];
        Image bar = (Image)Object.FindObjectOfType<SabotageTaskCooldownUI>().Get("_fillBar");

        // The sabotage cooldown runs from the start of the match.
        Engine.Click(icon);
        Engine.Step();
        Assert.False(TasksManager.Instance.TasksLocked);

        Assert.True(Engine.RunUntil(() => bar.fillAmount >= 1f, 1.5f));
        Engine.Click(icon);
        Engine.Step();
        Assert.True(TasksManager.Instance.TasksLocked);
        Assert.Equal(new Color(0.5f, 0f, 0f, 1f), RenderSettings.fogColor);
        Assert.True(challenge.Active && challenge.enabled);
        Assert.True(Hud<GameObject>("_sabotageUI").activeSelf);
        Assert.True(TasksManager.Instance.SabotageCooldown.Running);
        Assert.True(bar.fillAmount < 0.1f);

        // Only one sabotage at a time: a second one, once the cooldown is over, is refused.
        Assert.True(Engine.RunUntil(() => !TasksManager.Instance.SabotageCooldown.Running, 1.5f));
        Engine.Click(icon);
        Engine.Step();
        Assert.False(TasksManager.Instance.SabotageCooldown.Running);
    }

    [Fact] // Job 25
    public void CrewmateTurnsInvisibleThenCoolsDown()
    {
        StartOnlineMatch(impostor: false);
        Renderer body = _player.Avatar.GetComponentInChildren<Renderer>();
        Material material = body.sharedMaterial;
        MainSettings settings = EasySettingsProvider<MainSettings>.Instance;

        Input.PressKey(KeyCode.Space);
        Engine.Step(2);
        Assert.False(_player.IsInvisible);

        Assert.True(Engine.RunUntil(() => !_player.InvisibleCooldown.Running, 1.5f));
        Input.PressKey(KeyCode.Space);
        Engine.Step(2);
        Assert.True(_player.IsInvisible);
        Assert.Same(settings.InvisibilityMaterial, body.sharedMaterial);
        Assert.Equal(settings.InvisibilityLayer, body.gameObject.layer);
        Assert.True(Hud<Image>("_invisibilityBar").fillAmount > 0.9f);

        Assert.True(Engine.RunUntil(() => !_player.IsInvisible, 11f));
        Assert.Same(material, body.sharedMaterial);
        Assert.True(_player.InvisibleCooldown.Running);
    }

    [Theory] // Job 26, online (the host gives the spot) and in single-player (F starts the hide itself)
    [InlineData(true)]
    [InlineData(false)]
    public void CrewmateHidesInSpotAndLeaves(bool online)
    {
        if (online) StartOnlineMatch(impostor: false);
        else
        {
            LevelManager.SelectedLevel = 1;
            SceneManager.LoadScene(Scenes.Game);
            Assert.True(Engine.RunUntil(() => _player = NetworkManager.Instance.LocalPlayer, 2f));
        }
        GameObject occluder = GameObject.Find("HidingSpot0").transform.Find("Occluder").gameObject;
        GameObject prompt = Object.FindObjectsOfType<TMPro.TextMeshProUGUI>(true).Single(t => t.name == "HidePrompt").gameObject;
        Assert.False(prompt.activeSelf);

        // Walk into the spot ahead, then F: the player drops into it (online once the host gives the spot).
        Input.SetKey(KeyCode.W, true);
        Assert.True(Engine.RunUntil(() => prompt.activeSelf, 3f));
        Input.SetKey(KeyCode.W, false);
        Vector3 outside = _player.transform.position;
        Input.PressKey(KeyCode.F);
        Assert.True(Engine.RunUntil(() => _player.transform.position.y < -5f, 1f));
        Assert.False(_player.Locomotion.UseGravity);
        if (online) Assert.True(_player.Hiden && NetworkManager.Instance.RoomSettings.HidingSpotStates.Get()[0] == _player.Id);
        Assert.Equal(!online, occluder.activeSelf); // shown only offline
        Assert.False(prompt.activeSelf);

        // F again: back where it stood, the spot free again.
        Input.PressKey(KeyCode.F);
        Assert.True(Engine.RunUntil(() => _player.transform.position.y > -1f, 1f));
        Assert.False(_player.Hiden);
        Assert.True(_player.Locomotion.UseGravity);
        if (online) Assert.Equal(0, NetworkManager.Instance.RoomSettings.HidingSpotStates.Get()[0]);
        Assert.False(occluder.activeSelf);
        Assert.True((_player.transform.position - outside).magnitude < 0.5f);
        Assert.True(prompt.activeSelf);
    }
}
