// Host example, AI and world area: the bot prefab's AI settings and behaviours, the debug window prefab and the
// play scene's world objects (doors, force field, fog, camera renderer, blob shadows).
using CyviRa.Tools;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;

public static partial class Scenes
{
    // The bot behaviours are assets (data files in Resources: RoamAround, ChaseCrewmate, FleeImpostor, GoInvisible,
    // linked to each other by their transitions).
    static partial void PrefabsBot(GameObject bot)
    {
        AiController controller = bot.GetComponent<AiController>() ?? bot.AddComponent<AiController>();
        controller.Set("_visionLayer", (LayerMask)1).Set("_defaultBehavior", Resources.Load<AiBehaviorBase>("RoamAround"));
    }

    // The debug window: a toggler button, the window with its close button and three tabs (network stats with a
    // reset button, network simulator sliders, bot mode dropdown), and shortcut keys F2 (window), F3 (stats),
    // F4 (simulator).
    static partial void PrefabsDebug()
    {
        Engine.CreatePrefab("DebugWindow", go =>
        {
            go.AddComponent<Canvas>();
            DebugWindow debugWindow = go.AddComponent<DebugWindow>();
            RectTransform window = Rect("Window", go.transform);
            UnityEventTools.AddBoolPersistentListener(Button("Toggler", go.transform).onClick, debugWindow.ShowDebugWindow, true);
            UnityEventTools.AddBoolPersistentListener(Button("Close", window).onClick, debugWindow.ShowDebugWindow, false);

            RectTransform stats = Tab("NetworkStats", window), simulator = Tab("NetworkSimulator", window), bots = Tab("BotMode", window);
            UnityEventTools.AddPersistentListener(Button("ResetStats", stats).onClick, debugWindow.ResetTrafficStats);

            debugWindow.Set("_windowContainer", window)
                .Set("_windowToggler", go.transform.Find("Toggler").gameObject)
                .Set("_networkStatsCointainer", stats)
                .Set("_totalMessageCount", Label("TotalMessages", stats))
                .Set("_elapsedTime", Label("ElapsedTime", stats))
                .Set("_average", Label("Average", stats))
                .Set("_incomingStats", Label("Incoming", stats))
                .Set("_outgoingStats", Label("Outgoing", stats))
                .Set("_healthStats", Label("Health", stats))
                .Set("_networkSimulatorContainer", simulator)
                .Set("_simulatorLag", Slider("Lag", simulator, 0f, 500f))
                .Set("_simulatorJitter", Slider("Jitter", simulator, 0f, 100f))
                .Set("_simulatorLossPercentage", Slider("Loss", simulator, 0f, 50f))
                .Set("_botModeContainer", bots)
                .Set("_botModeType", Add<TMP_Dropdown>("BotType", bots))
                // The bot types a player can pick: those that start without an opponent.
                .Set("_botBehaviors", new[] { Resources.Load<AiBehaviorBase>("RoamAround"), Resources.Load<AiBehaviorBase>("GoInvisible") })
                .Set("_shortcuts", new[]
                {
                    Shortcut(KeyCode.F2, e => UnityEventTools.AddBoolPersistentListener(e, debugWindow.ShowDebugWindow, true)),
                    Shortcut(KeyCode.F3, e => UnityEventTools.AddBoolPersistentListener(e, stats.gameObject.SetActive, true)),
                    Shortcut(KeyCode.F4, e => UnityEventTools.AddBoolPersistentListener(e, simulator.gameObject.SetActive, true))
                });
        });
    }

    private static RectTransform Rect(string name, Transform parent) => Obj(name, parent).AddComponent<RectTransform>();

    // A tab of the window: its button shows the tab's container (kept hidden by the window until then).
    private static RectTransform Tab(string name, Transform window)
    {
        RectTransform container = Rect(name, window);
        UnityEventTools.AddBoolPersistentListener(Button(name + "Tab", window).onClick, container.gameObject.SetActive, true);
        return container;
    }

    private static DebugWindow.ShortcutData Shortcut(KeyCode key, System.Action<UnityEvent> wire)
    {
        var events = new UnityEvent();
        wire(events);
        return new DebugWindow.ShortcutData().Set("_key", key).Set("_events", events);
    }

    // The world north of the spawn areas: a hinged door and a sliding door opened by a sensor while someone stands
    // there, an air vent (force field) blowing a crate that casts a blob shadow, the fog (dark red while the tasks are
    // sabotaged) and the minimap camera drawn at a low rate by CameraRenderer (LevelManager stops it while a task is
    // open).
    static partial void PlayWorld(Play play)
    {
        if (play.IsLobby) return;

        Transform world = Obj("World", play.Level).transform;
        DoorWithSensor(Add<Door>("Door", world), new Vector3(-5f, 0f, 20f)).Set("_openSpeed", 180f);
        DoorWithSensor(Add<SlidingDoor>("SlidingDoor", world), new Vector3(5f, 0f, 20f)).Set("_openPosition", new Vector3(0f, 2.5f, 0f));

        var vent = Add<ForceField>("AirVent", world);
        vent.transform.position = new Vector3(0f, 0.5f, 25f);
        vent.Set("_force", 20f);
        var blow = vent.gameObject.AddComponent<SphereCollider>();
        blow.isTrigger = true;
        blow.radius = 3f;
        var crate = Add<Rigidbody>("Crate", world);
        crate.transform.position = new Vector3(1f, 0.5f, 25f);
        crate.useGravity = false;
        crate.drag = 1f;
        crate.gameObject.AddComponent<BoxCollider>();
        crate.gameObject.layer = 8; // props: not ground for the shadow
        Obj("Shadow", crate.transform).AddComponent<BlobShadow>();

        var fog = Add<FogSetter>("Fog", world);
        fog.Set("_fogModes", new[]
        {
            new FogSetter.FogSettings().Set("_mode", FogMode.Linear).Set("_color", new Color(0.1f, 0.1f, 0.2f, 1f)).Set("_start", 20f).Set("_end", 60f),
            new FogSetter.FogSettings().Set("_mode", FogMode.Linear).Set("_color", new Color(0.5f, 0f, 0f, 1f)).Set("_start", 5f).Set("_end", 25f)
        });
        fog.SetFog(0);
        TasksManager tasks = Object.FindObjectOfType<TasksManager>(true);
        if (tasks)
        {
            tasks.OnTasksLockedSpecific.AddListener(task => fog.SetFog(1));
            tasks.OnTasksUnlocked.AddListener(() => fog.SetFog(0));
        }

        var minimapCamera = Add<Camera>("MinimapCamera", world);
        minimapCamera.transform.SetPositionAndRotation(new Vector3(0f, 50f, 0f), Quaternion.Euler(90f, 0f, 0f));
        minimapCamera.orthographic = true;
        minimapCamera.orthographicSize = 30f;
        minimapCamera.targetTexture = new RenderTexture(256, 256, 16);
        play.LevelManager.Set("_cameraRenderer", minimapCamera.gameObject.AddComponent<CameraRenderer>());
    }

    // The door's leaf turns or slides on its pivot; a sensor in the doorway opens it on the first one in and closes
    // it when the last one leaves.
    private static T DoorWithSensor<T>(T door, Vector3 position) where T : BaseDoor
    {
        door.transform.position = position;
        Transform pivot = Obj("Pivot", door.transform).transform;
        Obj("Leaf", pivot).AddComponent<MeshRenderer>().transform.localPosition = new Vector3(1f, 1f, 0f);
        door.Set("_pivot", pivot);
        door.gameObject.AddComponent<AudioSource>();

        var sensor = Add<ContactEvent>("Sensor", door.transform);
        var zone = sensor.gameObject.AddComponent<BoxCollider>();
        zone.isTrigger = true;
        zone.center = new Vector3(1f, 1.1f, 0f);
        zone.size = new Vector3(3f, 1.8f, 4f);
        sensor.Set("_accumulative", true).Set("_autoSnap", false);
        ((CustomUnityEvents.gameObjectEvent)sensor.Get("_onContact")).AddListener(o => door.Open(true));
        ((CustomUnityEvents.gameObjectEvent)sensor.Get("_onExitContact")).AddListener(o => door.Open(false));
        return door;
    }
}
