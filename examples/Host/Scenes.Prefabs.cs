// Host: the prefabs the settings name (players, bot, HUD, minimap icon) and the avatars the players wear.
using CyviRa.Settings;
using Opsive.Shared.Input.ControlFreak;
using Opsive.UltimateCharacterController.Character;
using Opsive.UltimateCharacterController.Character.Abilities;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void BuildPrefabs()
    {
        CharacterAvatar crewmate = Avatar("CrewmateAvatar", false);
        CharacterAvatar impostor = Avatar("ImpostorAvatar", true);
        CharacterAvatar ghost = Avatar("GhostAvatar", false);
        Character("Player", NetworkedPlayer.playerType.Crewmate, crewmate, ghost);
        Character("Impostor", NetworkedPlayer.playerType.Imposter, impostor, ghost);
        Engine.CreatePrefab("Bot", bot =>
        {
            bot.AddComponent<AiController>();
            PrefabsBot(bot);
        });
        Engine.CreatePrefab("PlayerMinimapIcon", icon =>
        {
            GameObject item = Obj("Icon", icon.transform);
            var image = item.AddComponent<Image>();
            // The player's colour goes to the icon's Image (its color setter, as the editor wires a property).
            UnityEventTools.AddPersistentListener((PlayerSkinEvent.ColorEvent)item.AddComponent<PlayerSkinEvent>().Get("_onColor"),
                (UnityAction<Color>)System.Delegate.CreateDelegate(typeof(UnityAction<Color>), image, "set_color"));
            icon.AddComponent<bl_MiniMapItem>().iconItem = item;
        });
        Engine.CreatePrefab("MultiplayerUI", Hud);
    }

    // A body (coloured, can turn invisible), its hats, an animator and a shadow; the impostor's holds its victims
    // at a "VictimPivot".
    private static CharacterAvatar Avatar(string name, bool victimPivot)
    {
        return Engine.CreatePrefab(name, go =>
        {
            var body = Add<MeshRenderer>("Body", go.transform);
            body.sharedMaterial = new Material { name = "Body" };
            body.gameObject.AddComponent<Animator>();
            GameObject shadow = Obj("Shadow", go.transform);
            GameObject hats = Obj("Hats", go.transform);
            var hatList = new GameObject[EasySettingsProvider<ShopSettings>.Instance.Hats.Length];
            for (int i = 0; i < hatList.Length; i++) hatList[i] = Obj("Hat" + (i + 1), hats.transform, false);
            if (victimPivot) Obj("VictimPivot", go.transform).transform.localPosition = new Vector3(0f, 1f, 1f);

            go.AddComponent<CharacterAvatar>()
                .Set("_invisibilityAbilityRenderers", new Renderer[] { body })
                .Set("_shadow", shadow);
            go.AddComponent<PlayerSkinner>()
                .Set("_renderers", new Renderer[] { body })
                .Set("_hats", hatList);
        }).GetComponent<CharacterAvatar>();
    }

    // The character: network body (NetworkedPlayer brings its locomotion, health and view), controls, a
    // capsule on a child, the hide (Teleport) and Interact abilities and the invisibility effect.
    private static void Character(string name, NetworkedPlayer.playerType type, CharacterAvatar avatar, CharacterAvatar ghost)
    {
        Engine.CreatePrefab(name, go =>
        {
            var player = go.AddComponent<NetworkedPlayer>();
            go.AddComponent<ControlFreakInput>();
            go.AddComponent<UltimateCharacterLocomotionHandler>();
            go.AddComponent<AudioListener>();
            go.AddComponent<Rigidbody>().isKinematic = true;
            if (type == NetworkedPlayer.playerType.Imposter) go.AddComponent<ImpostorAI>();

            var capsule = Add<CapsuleCollider>("Collider", go.transform);
            capsule.center = new Vector3(0f, 1f, 0f);
            capsule.height = 2f;
            capsule.radius = 0.5f;
            // Offline the hiding spots react to this tag (only crewmates hide).
            if (type == NetworkedPlayer.playerType.Crewmate) capsule.tag = "PlayerTrigger";

            var locomotion = go.GetComponent<UltimateCharacterLocomotion>();
            locomotion.AddAbility(new Teleport());
            locomotion.AddAbility(new Interact());

            player.Set("_type", type)
                .Set("_playerAvatar", avatar)
                .Set("_ghostAvatar", ghost)
                .Set("_invisibleActivationEffect", Add<ParticleSystem>("InvisibleEffect", go.transform))
                .Set("_invisibleActivationSFX", Add<AudioSource>("InvisibleSFX", go.transform));
        });
    }

    // The match HUD (MultiplayerUI): time, crew and task counters, event pop-ups and the two ability bars.
    private static void Hud(GameObject go)
    {
        go.AddComponent<Canvas>();
        var ui = go.AddComponent<MultiplayerUI>();
        GameObject scoring = Obj("Scoring", go.transform);
        GameObject invisibility = Obj("InvisibilityBar", go.transform, false);
        GameObject kill = Obj("KillBar", go.transform, false);
        ui.Set("_timeLimitText", Label("TimeLeft", go.transform))
            .Set("_onPlayerKilledUI", Obj("PlayerKilled", go.transform, false))
            .Set("_taskCompletedUI", Obj("TaskCompleted", go.transform, false))
            .Set("_sabotageUI", Obj("Sabotage", go.transform, false))
            .Set("_scoringContainer", scoring)
            .Set("_aliveCrewmates", Label("CrewmatesAlive", scoring.transform))
            .Set("_tasksLeft", Label("TasksLeft", scoring.transform))
            .Set("_invisibilityBarContainer", invisibility)
            .Set("_invisibilityBar", Add<Image>("Fill", invisibility.transform))
            .Set("_invisibleCooldownColor", new Gradient())
            .Set("_invisibleDurationColor", new Gradient())
            .Set("_killBarContainer", kill)
            .Set("_killBar", Add<Image>("Fill", kill.transform))
            .Set("_killCooldownColor", new Gradient());
    }
}
