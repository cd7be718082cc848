// Host scene part "tasks": what the play scene holds for the crew tasks: the task manager with its task camera,
// the task list (HUD lines, minimap icons; PlayActions adds the sabotage marker) and one task of each mini-game.
// Each task stands in the level with an interact trigger; its controls stand far below the level (out of the
// world's way), in front of the task's camera point, where the task camera looks and raycasts while it is open.
using CustomUnityEvents;
using CyviRa.Utilities;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    private static GameObject _taskTextPrefab;
    private static bl_MiniMapItem _taskIconPrefab;

    static partial void PlayTasks(Play play)
    {
        if (play.IsLobby) return;
        if (!_taskTextPrefab)
        {
            _taskTextPrefab = Engine.CreatePrefab("TaskText", go => go.AddComponent<TextMeshProUGUI>());
            _taskIconPrefab = Engine.CreatePrefab("TaskMinimapIcon", go => go.AddComponent<bl_MiniMapItem>()).GetComponent<bl_MiniMapItem>();
        }

        var taskListUI = Obj("TaskListUI", play.Canvas);
        var title = Add<Text>("TaskTitle", play.Canvas);
        var taskCamera = Obj("TaskCamera", null, false).AddComponent<Camera>();
        // The prompt ("Press F to open") a task shows while the player stands at it.
        Add<InteractMessageUI>("InteractMessage", play.Canvas).Set("_messageText", Label("InteractText", play.Canvas));

        var tasks = Obj("Tasks");
        tasks.AddComponent<PhotonView>();
        var list = tasks.AddComponent<TaskList>();
        list.TaskCount = 9;
        list.TaskTextPrefab = _taskTextPrefab;
        list.Container = Obj("Lines", taskListUI.transform).transform;
        list.MiniMapIconPrefab = _taskIconPrefab;
        list.Set("_maxConcurrentTasks", 9u); // _minimapSabotageTaskItem: set by PlayActions (Scenes.Actions.cs)
        tasks.AddComponent<TasksManager>().Set("_titleText", title).Set("_taskCamera", taskCamera)
            .Set("_taskListUI", taskListUI).Set("_tasksAudio", tasks.AddComponent<AudioSource>());

        Transform level = play.Level;
        Transform ui;

        // Drag each cable onto its socket (sockets crossed).
        var wiring = NewTask<FixWiringTask>("Fix Wiring", 1, level, out ui);
        var cables = new MouseDragable[2];
        for (int i = 0; i < 2; i++)
        {
            var cable = cables[i] = TaskBox("Cable" + i, ui, new Vector3(-0.8f, 0.4f - 0.8f * i, 0f), 0.2f).AddComponent<MouseDragable>().Set("_autoResetOnRelease", false);
            var socket = TaskBox("Socket" + i, ui, new Vector3(0.8f, -0.4f + 0.8f * i, 0f), 0.2f, true).AddComponent<ContactEvent>().Set("_objectsFilter", new[] { cable.gameObject });
            Ev<gameObjectEvent>(socket, "_onContact").AddListener(go => wiring.TryConnect(cable));
            Ev<UnityEvent>(wiring, "_onOpen").AddListener(socket.Clear); // reopened: the reset cables stay unplugged
        }
        wiring.Set("_cables", cables);

        // Repeat the lit steps with the buttons below them.
        var simon = NewTask<SimonSaysTask>("Start Reactor", 2, level, out ui);
        var groups = new SimonSaysTask.IndicatorGroup[2];
        var steps = new GameObject[2];
        var buttons = new GameObject[2];
        for (int i = 0; i < 2; i++)
        {
            int id = i;
            groups[i] = new SimonSaysTask.IndicatorGroup().Set("_simonIndicator", Obj("SimonLamp" + i, ui, false)).Set("_playerIndicator", Obj("PlayerLamp" + i, ui, false));
            steps[i] = Obj("Step" + i, ui, false);
            steps[i].transform.localPosition = new Vector3(-0.5f + i, 0.5f, 0f);
            buttons[i] = TaskButton("Button" + i, ui, new Vector3(-0.5f + i, -0.5f, 0f), () => simon.SendInput(id));
        }
        simon.Set("_progressIndicators", groups).Set("_steps", steps).Set("_playerButtons", buttons).Set("_pressFeedback", Obj("PressFeedback", ui, false));

        // Stop the spinning needle while it points up.
        var calibrate = NewTask<CalibrateDistributorTask>("Calibrate Distributor", 3, level, out ui);
        var spinner = Add<SpinningUI>("Dial", ui).Set("_speed", 90f).Set("_direction", Vector3.forward);
        spinner.Set("_target", Obj("Needle", spinner.transform).transform);
        Ev<floatEvent>(spinner, "_onStop").AddListener(calibrate.TryCalibrate);
        TaskButton("Stop", ui, new Vector3(0f, -0.6f, 0f), () => spinner.Run(false));
        calibrate.Set("_spinners", new[] { spinner }).Set("_alignIndicators", new[] { Obj("Aligned", ui, false) });

        // Drag the ship along each leg of the course.
        var chart = NewTask<ChartCourseTask>("Chart Course", 4, level, out ui);
        var legA = Add<UIPath>("LegA", ui).Set("_start", new Vector3(-0.8f, -0.3f, 0f)).Set("_end", Vector3.zero).Set("_control", new Vector3(-0.4f, 0.3f, 0f));
        var legB = Add<UIPath>("LegB", ui).Set("_start", Vector3.zero).Set("_end", new Vector3(0.8f, 0.3f, 0f)).Set("_control", new Vector3(0.4f, -0.3f, 0f));
        var ship = TaskBox("Ship", ui, new Vector3(-0.8f, -0.3f, 0f), 0.2f).AddComponent<PathDragable>().Set("_path", legA);
        Ev<floatEvent>(ship, "_onRelease").AddListener(chart.EvaluatePath);
        chart.Set("_dragable", ship).Set("_paths", new[] { legA, legB });

        // Slide the lever until the engine points straight ahead, then let go.
        var align = NewTask<AlignEngineOutputTask>("Align Engine Output", 5, level, out ui);
        var engine = Obj("Engine", ui).transform;
        engine.localEulerAngles = new Vector3(0f, 0f, 60f);
        var rail = Add<UIPath>("LeverRail", ui).Set("_start", new Vector3(0.6f, -0.8f, 0f)).Set("_end", new Vector3(0.6f, 0.8f, 0f)).Set("_control", new Vector3(0.6f, 0f, 0f));
        var lever = TaskBox("Lever", ui, new Vector3(0.6f, -0.8f, 0f), 0.2f).AddComponent<PathDragable>().Set("_path", rail);
        Ev<floatEvent>(lever, "_onDrag").AddListener(align.Rotate);
        Ev<floatEvent>(lever, "_onRelease").AddListener(value => align.TryCompleteTask());
        var straight = Obj("Straight", ui, false);
        Ev<boolEvent>(align, "_onRightAngle").AddListener(straight.SetActive);
        align.Set("_engineRect", engine);

        // Drag every leaf into the vent.
        var o2 = NewTask<CleanO2Filter>("Clean O2 Filter", 6, level, out ui);
        var area = Obj("SpawnArea", ui).transform;
        area.localPosition = new Vector3(-0.5f, 0f, 0f);
        area.localScale = Vector3.one * 0.2f;
        var leaf = TaskBox("Leaf", ui, new Vector3(-0.5f, 0f, 0f), 0.15f);
        leaf.AddComponent<Rigidbody>();
        var leafDragable = leaf.AddComponent<MouseDragable>().Set("_autoResetOnRelease", false);
        leaf.SetActive(false);
        var vent = TaskBox("Vent", ui, new Vector3(0.7f, 0f, 0f), 0.3f, true).AddComponent<ContactEvent>().Set("_autoSnap", false);
        Ev<gameObjectEvent>(vent, "_onContact").AddListener(o2.CleanLitter);
        o2.Set("_spawnAmount", 2).Set("_spawnArea", area).Set("_cleanablePrefab", leafDragable);

        // Press the keys in the shown order (1 then 0).
        var ordered = NewTask<OrderedTask>("Unlock Manifolds", 7, level, out ui);
        var items = new OrderedTask.ItemData[2];
        for (int i = 0; i < 2; i++)
        {
            int key = i;
            items[i] = new OrderedTask.ItemData().Set("_value", 1 - i).Set("_indicator", Obj("Lamp" + i, ui, false));
            TaskButton("Key" + i, ui, new Vector3(-0.5f + i, -0.5f, 0f), () => ordered.SendInput(key));
        }
        ordered.Set("_order", items);

        // Pump three times.
        var fuel = NewTask<CounterTask>("Fuel Engines", 8, level, out ui).Set("_totalAmount", 3);
        TaskButton("Pump", ui, Vector3.zero, fuel.IncreaseCount);

        // Start the download and wait for it.
        var download = NewTask<TimerTask>("Download Data", 9, level, out ui).Set("_timer", new Timer(1f));
        TaskButton("Download", ui, Vector3.zero, download.StartTimer);
        Ev<UnityEvent>(download, "_onTimerEnds").AddListener(() => download.SetProgress(1f));

        // A second pump: the pool holds one task more than the list, so a finished task has a replacement.
        var garbage = NewTask<CounterTask>("Empty Garbage", 11, level, out ui).Set("_totalAmount", 3);
        TaskButton("Pump", ui, Vector3.zero, garbage.IncreaseCount);

        // The sabotage (challenge) task: off the pool; armed by a sabotage, it unlocks the tasks when done.
        var power = NewTask<CounterTask>("Restore Power", 10, level, out ui).Set("_totalAmount", 2).Set("_canBeLocked", false);
        TaskButton("Switch", ui, Vector3.zero, power.IncreaseCount);
        var powerTrigger = power.GetComponent<Collider>();
        powerTrigger.enabled = false;
        power.enabled = false;
        Ev<UnityEvent>(power, "_onReset").AddListener(() => powerTrigger.enabled = true);
        power.OnComplete.AddListener(() =>
        {
            powerTrigger.enabled = false;
            TasksManager.Instance.LockTasks(false);
        });
        list.Set("_challengeTasks", new BaseTask[] { power });
    }

    /// <summary>
    /// A task standing in the level (row z = 7, one every 2 units by id) with its interact trigger, and the
    /// root of its controls far below, with the camera point 2 units in front of them.
    /// </summary>
    private static T NewTask<T>(string name, uint id, Transform level, out Transform ui) where T : BaseTask
    {
        var go = Obj(name, level);
        go.transform.position = new Vector3(-12f + 2f * id, 0f, 7f);
        var trigger = go.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.center = Vector3.up;
        trigger.size = new Vector3(1.5f, 2f, 1.5f);
        ui = Obj("Controls", go.transform).transform;
        ui.position = new Vector3(10f * id, -500f, 0f);
        var cameraPoint = Obj("CameraPoint", ui).transform;
        cameraPoint.localPosition = new Vector3(0f, 0f, -2f);
        return go.AddComponent<T>().Set("_name", name).Set("_id", id).Set("_cameraPoint", cameraPoint);
    }

    private static GameObject TaskBox(string name, Transform parent, Vector3 localPosition, float size, bool trigger = false)
    {
        var go = Obj(name, parent);
        go.transform.localPosition = localPosition;
        var box = go.AddComponent<BoxCollider>();
        box.size = Vector3.one * size;
        box.isTrigger = trigger;
        return go;
    }

    /// <summary>A task button: a box that ClickEvent hears through the task camera.</summary>
    private static GameObject TaskButton(string name, Transform parent, Vector3 localPosition, UnityAction onClick)
    {
        var go = TaskBox(name, parent, localPosition, 0.3f);
        Ev<UnityEvent>(go.AddComponent<ClickEvent>(), "_onClick").AddListener(onClick);
        return go;
    }

    private static T Ev<T>(object target, string field) => (T)target.Get(field);
}
