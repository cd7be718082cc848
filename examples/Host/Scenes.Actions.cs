// Host example, match actions: the hiding spots and their events, the impostor's kill button and the sabotage
// cooldown bar in the play scene, and the clickable sabotage icon the task list puts on the minimap.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    private static Advance_bl_MiniMapItem _sabotageIcon;

    static partial void PlayActions(Play play)
    {
        if (play.IsLobby) return;

        // Two spots near the crewmates' start; one hides its occupant 8 units under the floor (gravity is off
        // while hidden), out of an impostor's reach.
        HidingSpot(0, new Vector3(-20f, 1f, -4.4f), play.Level);
        HidingSpot(1, new Vector3(-10f, 1f, 10f), play.Level);

        // The spots' events drive the "Press F to hide" prompt.
        var events = Add<DetectHidingSpotEvents>("HidingSpotEvents", play.Level);
        events.gameObject.AddComponent<Photon.Pun.PhotonView>();
        GameObject prompt = Label("HidePrompt", play.Canvas, "Press F to hide").gameObject;
        prompt.SetActive(false);
        events.OnPlayerEnteredHidingSpotZone.AddListener(() => prompt.SetActive(true));
        events.OnPlayerExitedHidingSpotZone.AddListener(() => prompt.SetActive(false));
        events.OnPlayerActivatedHidingSpot.AddListener(() => prompt.SetActive(false));
        events.OnPlayerDeactivatedHidingSpot.AddListener(() => prompt.SetActive(true));
        // Offline no room gives out the spots: F starts the hide ability itself (online the game's F asks the room
        // first, which the key would skip).
        play.LevelManager.OnPlayerSpawned += player => player.GetComponent<NetworkedPlayer>().Locomotion.GetAbility<Teleport>().InputKey =
            LevelManager.Instance.GameMode == LevelManager.gameMode.Singleplayer ? KeyCode.F : KeyCode.None;

        // The impostor's kill button (lit while a kill is possible) and the sabotage cooldown bar.
        var killButton = Add<KillButon>("KillButton", play.Canvas);
        killButton.gameObject.AddComponent<CanvasGroup>();
        killButton.gameObject.AddComponent<Image>();
        var sabotage = Add<SabotageTaskCooldownUI>("SabotageCooldown", play.Canvas);
        sabotage.Set("_fillBar", Add<Image>("Fill", sabotage.transform));

        // The task list marks each challenge task with this icon for an impostor; a click sabotages it.
        if (!_sabotageIcon)
        {
            _sabotageIcon = Engine.CreatePrefab("SabotageMinimapIcon", go =>
            {
                var item = go.AddComponent<Advance_bl_MiniMapItem>();
                GameObject icon = Obj("Icon", go.transform);
                icon.AddComponent<Image>();
                item.iconItem = icon;
                item.Set("_attachable", Obj("SabotageMark", null));
            }).GetComponent<Advance_bl_MiniMapItem>();
        }
        TaskList taskList = Object.FindObjectOfType<TaskList>(true);
        if (taskList) taskList.Set("_minimapSabotageTaskItem", _sabotageIcon);
    }

    // A trigger box the player walks into, with the point it hides at and an occluder shown while hidden.
    private static void HidingSpot(uint id, Vector3 position, Transform parent)
    {
        var spot = Add<HidingPlace>("HidingSpot" + id, parent);
        spot.transform.position = position;
        var box = spot.gameObject.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(2f, 2f, 2f);
        Transform point = Obj("TeleportPoint", spot.transform).transform;
        point.localPosition = new Vector3(0f, -9f, 0f);
        spot.Occluder = Obj("Occluder", spot.transform, false);
        spot.Set("_id", id).Set("TeleportPoint", point);
    }
}
