/*
 * Drives the crew task list and its mini-games in the game scene through simulated keys and mouse.
 * A match is started either directly on level 1 or through the lobby, and the AI controllers are
 * switched off where bots could interfere. For each task, Open walks the player into its trigger
 * and presses F, then Solve plays the mini-game with clicks and drags on the task's named
 * controls. Watch reads the reactor's lit steps for Solve. The tests check the seeded deal,
 * completion status, list colours, minimap icons, the room's opened-task record and the winning
 * side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyviRa.Settings;
using Opsive.Shared.Input.ControlFreak;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Jobs 28 to 30: the crew task list, opening a task and playing its mini-game to the crew's win.</summary>
public class TasksTests : GameTest
{
    private static TaskList List => TaskList.Instance;
    private static TasksManager Manager => TasksManager.Instance;

    private static void StartMatch(int taskCount = 0)
    {
        LevelManager.SelectedLevel = 1;
        SceneManager.LoadScene(Scenes.Game);
        // A taskCount of zero or less leaves the scene's own list size untouched.
        if (taskCount > 0) List.TaskCount = taskCount; // as the scene would hold it, before the list deals
        Assert.True(Engine.RunUntil(() => LevelManager.Instance.Player, 2f));
        Engine.Step();
    }

    /// <summary>The impostor bots stand still: on the open floor they would see and catch the player mid-way.</summary>
    private static void StopBots()
    {
        // A disabled MonoBehaviour gets no Update calls, so each bot stays wherever it spawned.
        foreach (AiController bot in UnityEngine.Object.FindObjectsOfType<AiController>()) bot.enabled = false;
    }

    /// <summary>
    /// Single fails the test if no line, or more than one line, carries the task's name.
    /// </summary>
    private static TMP_Text Line(BaseTask task) => List.Container.GetComponentsInChildren<TMP_Text>().Single(t => t.text == task.Name);

    /// <summary>
    /// Transform.Find returns null for a missing path, so a wrong control name fails at the
    /// caller's first use of the result.
    /// </summary>
    private static Transform Control(BaseTask task, string name) => task.transform.Find("Controls/" + name);

    /// <summary>Walks the player into the task's trigger and presses F; waits for the task camera.</summary>
    private static void Open(BaseTask task)
    {
        LevelManager.Instance.Player.SetPosition(task.transform.position);
        // Two frames let the trigger register the player before the key press.
        Engine.Step(2);
        Input.PressKey(KeyCode.F);
        Engine.Step();
        Assert.Same(task, Manager.CurrentTask);
        // The task name is passed as the failure message, so a timeout says which task did not
        // open.
        Assert.True(Engine.RunUntil(() => Manager.TaskCamera.gameObject.activeSelf, 1f), task.Name);
    }

    /// <summary>
    /// The point is projected through the task camera, so it only means something while a task is
    /// open and that camera is active.
    /// </summary>
    private static void MouseTo(Vector3 world) => Input.SetMousePosition(Manager.TaskCamera.WorldToScreenPoint(world));

    private static void Click(Transform control)
    {
        MouseTo(control.position);
        // Press and release fall on separate frames, so code that polls the button sees one frame
        // down, then one frame up.
        Input.SetMouseButton(0, true);
        Engine.Step();
        Input.SetMouseButton(0, false);
        Engine.Step();
    }

    private static void Drag(Transform control, Vector3 to)
    {
        MouseTo(control.position);
        Input.SetMouseButton(0, true);
        Engine.Step();
        // The pointer rests at the target for two frames before release, so the held object has
        // caught up when it is dropped.
        MouseTo(to);
        Engine.Step(2);
        Input.SetMouseButton(0, false);
        Engine.Step();
    }

    /// <summary>Plays an open task's mini-game through its controls, as a player would.</summary>
    private static void Solve(BaseTask task)
    {
        // A task whose type matches none of these cases is left as it is, so a new mini-game type
        // needs its own case here.
        switch (task)
        {
            case FixWiringTask _:
                Drag(Control(task, "Cable0"), Control(task, "Socket0").position);
                Drag(Control(task, "Cable1"), Control(task, "Socket1").position);
                break;
            case SimonSaysTask _:
                // Level 1 shows one step and level 2 shows two. Each round's full sequence is
                // clicked back in the order it was shown.
                for (int level = 1; level <= 2; level++)
                {
                    foreach (int id in Watch(task, level)) Click(Control(task, "Button" + id));
                }
                break;
            case CalibrateDistributorTask _:
                // Stop is pressed only once the Aligned indicator shows, waiting up to 5 s.
                Assert.True(Engine.RunUntil(() => Control(task, "Aligned").gameObject.activeSelf, 5f));
                Click(Control(task, "Stop"));
                break;
            case ChartCourseTask _:
                Drag(Control(task, "Ship"), Control(task, "LegA").GetComponent<UIPath>().EndPoint);
                Drag(Control(task, "Ship"), Control(task, "LegB").GetComponent<UIPath>().EndPoint);
                break;
            case AlignEngineOutputTask _:
                var rail = Control(task, "LeverRail").GetComponent<UIPath>();
                Drag(Control(task, "Lever"), (rail.StartPoint + rail.EndPoint) / 2f);
                break;
            case CleanO2Filter _:
                foreach (var leaf in Control(task, "SpawnArea").parent.GetComponentsInChildren<MouseDragable>())
                {
                    // Unity's bool check is false for a destroyed object, so a leaf already gone
                    // is skipped.
                    if (leaf) Drag(leaf.transform, Control(task, "Vent").position);
                }
                break;
            case OrderedTask _:
                // Key1 before Key0 is the order that completes this task, as the rules test below
                // shows.
                Click(Control(task, "Key1"));
                Click(Control(task, "Key0"));
                break;
            case CounterTask _:
                for (int i = 0; i < 3; i++) Click(Control(task, "Pump"));
                break;
            case TimerTask _:
                Click(Control(task, "Download"));
                break;
        }
    }

    /// <summary>Watches the reactor's steps light up until the given number have been shown.</summary>
    private static List<int> Watch(BaseTask task, int count)
    {
        var steps = new[] { Control(task, "Step0").gameObject, Control(task, "Step1").gameObject };
        var shown = new List<int>();
        // lit holds the previous frame's lit index, or -1 when none was lit, so a step is recorded
        // only on the frame it lights up. That way a step lit for several frames counts once.
        // Example: lit indices -1, 0, 0, -1, 1, -1 with count 2 record 0, then 1, and the wait
        // ends on the final -1.
        int lit = -1;
        Assert.True(Engine.RunUntil(() =>
        {
            int on = Array.FindIndex(steps, s => s.activeSelf);
            if (on >= 0 && lit < 0) shown.Add(on);
            lit = on;
            // The wait also requires no step to be lit, so clicking starts only after the sequence
            // has finished showing.
            return shown.Count == count && on < 0;
        }, 5f));
        return shown;
    }

    [Fact] // Job 28
    public void DealsTheTaskListFromTheSeed()
    {
        StartMatch();

        // Every client sorts the pool by id and draws from the same seed, so the seed alone gives the deal.
        BaseTask[] pool = List.TaskPool;
        // The pool must already be in id order, because every client's deal depends on that order.
        Assert.Equal(pool.OrderBy(t => t.Id), pool);
        Assert.DoesNotContain(List.ChallengeTasks[0], pool);
        var rng = new PredictableRandomNumberGenerator((uint)List.Get("_tasksSeed"));
        var expected = new List<BaseTask>();
        while (expected.Count < List.TaskCount)
        {
            // A repeated draw is skipped, not counted. Example: with five tasks and a count of 3,
            // draws 2, 2, 4, 0 give the list 2, 4, 0.
            BaseTask next = pool[rng.Next(0, pool.Length)];
            if (!expected.Contains(next)) expected.Add(next);
        }
        Assert.Equal(expected, List.ChosenTasks);

        // One line and one minimap icon per dealt task.
        Assert.Equal(expected.Select(t => t.Name), List.Container.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
        Assert.All(expected, t => Assert.NotNull(t.GetComponentInChildren<bl_MiniMapItem>()));
    }

    [Fact] // Job 29
    public void OpensATaskWithFUsesItsControlsAndClosesWithEsc()
    {
        StartMatch();
        var task = UnityEngine.Object.FindObjectOfType<FixWiringTask>();
        var input = LevelManager.Instance.Player.GetComponent<ControlFreakInput>();
        LevelManager.Instance.Player.SetPosition(task.transform.position);
        Engine.Step(2);
        // The prompt shows once the player stands in the task's trigger, before any key is
        // pressed.
        Assert.Equal("Press F to open", Text("InteractText"));

        Open(task);
        Assert.True(Cursor.visible);
        Assert.False(input.enabled);
        // While open, the task camera sits at the task's CameraPoint.
        Assert.Equal(Control(task, "CameraPoint").position, Manager.TaskCamera.transform.position);

        // A cable follows the mouse while held.
        Transform cable = Control(task, "Cable0");
        // A point 0.6 units up in the local space of the cable's parent, away from any socket.
        Vector3 spot = cable.parent.TransformPoint(new Vector3(0f, 0.6f, 0f));
        Drag(cable, spot);
        Assert.True((cable.position - spot).magnitude < 0.01f);
        Drag(cable, Control(task, "Socket0").position); // one of two cables plugged in

        Input.PressKey(KeyCode.Escape);
        Engine.Step();
        Assert.Null(Manager.CurrentTask);
        Assert.False(Manager.TaskCamera.gameObject.activeSelf);
        Assert.False(Cursor.visible);
        Assert.True(input.enabled);
        // A task closed half done goes back to Idle; no partial progress is recorded.
        Assert.Equal(BaseTask.completionStatus.Idle, task.CompletionStatus);

        // Closed half done, it starts over when opened again and can be finished.
        Open(task);
        Solve(task);
        Assert.Equal(BaseTask.completionStatus.Complete, task.CompletionStatus);
    }

    [Fact] // Job 30 and job 2's win path
    public void CrewmateFinishesEveryMiniGameAndWins()
    {
        StartMatch();
        int money = EasySettingsProvider<ShopSettings>.Instance.LoadPlayerMoney();
        StopBots();

        // The list is copied because finishing a task can change ChosenTasks, as the replacement
        // tests show.
        foreach (BaseTask task in List.ChosenTasks.ToArray())
        {
            Open(task);
            Solve(task);
            // Both conditions are awaited: the task must be complete and the manager must have
            // closed it.
            Assert.True(Engine.RunUntil(() => task.CompletionStatus == BaseTask.completionStatus.Complete && !Manager.CurrentTask, 3f), task.Name);
            Assert.Equal(Color.green, Line(task).color);
            Assert.False(task.GetComponentInChildren<bl_MiniMapItem>().iconItem.activeSelf);
        }

        Assert.True(Engine.RunUntil(() => LevelManager.Instance.GameOver, 1f));
        Assert.Equal(NetworkedPlayer.playerType.Crewmate, LevelManager.Instance.Winners);
        Assert.True(GameObject.Find("WinPanel"));
        Assert.True(EasySettingsProvider<ShopSettings>.Instance.LoadPlayerMoney() > money);
    }

    [Fact] // Jobs 28 and 30: a single-player list with one task more than it shows at once
    public void AFinishedTaskIsReplacedUntilTheWholeListIsDone()
    {
        StartMatch(taskCount: 10);
        StopBots();
        // Each pass takes the first idle task. A finished task's replacement joins the list, and
        // the loop ends when FirstOrDefault yields null.
        while (List.ChosenTasks.FirstOrDefault(t => t.CompletionStatus == BaseTask.completionStatus.Idle) is BaseTask task)
        {
            Open(task);
            Solve(task);
            Assert.True(Engine.RunUntil(() => !Manager.CurrentTask, 3f), task.Name);
        }
        Assert.Equal(10, List.GetCompletedTasks);
        Assert.True(Engine.RunUntil(() => LevelManager.Instance.GameOver, 1f));
    }

    [Fact] // Jobs 28 and 30: a room with more tasks than the list holds
    public void NetworkMatch_AFinishedTaskIsReplacedByAnotherAndCountsOnce()
    {
        EnterLobby(("impostorBots", 1), ("totalTasks", 10));
        UnityEngine.Random.InitState(2); // a seed whose next draw after the deal is a listed task
        Click("StartMatch");
        Assert.True(Engine.RunUntil(() => InScene(Scenes.Game) && NetworkManager.Instance.LocalPlayer, 8f));
        Engine.Step(3);
        StopBots();
        Assert.All(List.ChosenTasks, t => Assert.NotNull(t.GetComponentInChildren<bl_MiniMapItem>())); // the crewmate host's icons

        // Finishes the task the generator draws next, the one that could come back as its own replacement.
        var rng = new PredictableRandomNumberGenerator((long)List.Get("_taskRNG").Get("_seed"));
        BaseTask task = List.TaskPool[rng.Next(0, List.TaskPool.Length)];
        Assert.Contains(task, List.ChosenTasks);
        Open(task);
        Solve(task);
        Assert.True(Engine.RunUntil(() => !Manager.CurrentTask, 3f));
        Assert.Equal(1, List.GetCompletedTasks);
        // The finished task leaves the list and its replacement is a different task, so nine
        // unfinished tasks remain.
        Assert.DoesNotContain(task, List.ChosenTasks);
        Assert.Equal(9, List.ChosenTasks.Count(t => t.CompletionStatus == BaseTask.completionStatus.Idle));
    }

    [Fact] // Job 30: the rules of a mini-game
    public void AWrongMoveStartsTheMiniGameOver_AFinishedTaskDoesNotOpenAgain()
    {
        StartMatch();
        StopBots();
        var calibrate = UnityEngine.Object.FindObjectOfType<CalibrateDistributorTask>();
        Open(calibrate);
        var dial = Control(calibrate, "Dial").GetComponent<SpinningUI>();
        // The stop must come more than 90° from zero to miss. Example: a Value of 200 gives
        // DeltaAngle -160, and 160 > 90.
        Assert.True(Engine.RunUntil(() => Mathf.Abs(Mathf.DeltaAngle(dial.Value, 0f)) > 90f, 3f));
        Click(Control(calibrate, "Stop"));
        Quaternion needle = Control(calibrate, "Dial/Needle").rotation;
        Engine.Step();
        // The needle has moved one frame after the missed stop, so the dial is spinning again
        // rather than finished.
        Assert.NotEqual(needle, Control(calibrate, "Dial/Needle").rotation); // missed: spinning again
        Assert.Same(calibrate, Manager.CurrentTask);
        Input.PressKey(KeyCode.Escape);
        Engine.Step();

        // Closed after its first level, the reactor replays the same steps, one more, when opened again.
        var simon = UnityEngine.Object.FindObjectOfType<SimonSaysTask>();
        Open(simon);
        int first = Watch(simon, 1)[0];
        Click(Control(simon, "Button" + first));
        Input.PressKey(KeyCode.Escape);
        Engine.Step();
        Open(simon);
        // The replayed round starts with the same step that was shown first.
        Assert.Equal(first, Watch(simon, 2)[0]);
        Input.PressKey(KeyCode.Escape);
        Engine.Step();

        var ordered = UnityEngine.Object.FindObjectOfType<OrderedTask>();
        Open(ordered);
        Click(Control(ordered, "Key1"));
        // A single correct key lights its lamp.
        Assert.True(Control(ordered, "Lamp0").gameObject.activeSelf);
        Click(Control(ordered, "Key1"));
        // Pressing Key1 again is a wrong move: the lamp goes off and the sequence resets.
        Assert.False(Control(ordered, "Lamp0").gameObject.activeSelf);
        Click(Control(ordered, "Key1"));
        Click(Control(ordered, "Key0"));
        Assert.Equal(BaseTask.completionStatus.Complete, ordered.CompletionStatus);

        Engine.Step();
        // The player still stands at the finished task, so F must not open it again.
        Input.PressKey(KeyCode.F);
        Engine.Step(2);
        Assert.Null(Manager.CurrentTask);
    }

    [Fact] // Jobs 28 to 30 in a network match
    public void NetworkMatch_MasterDealsTheRoomsCount_OpensAndClosesTheTaskForThePlayer_CrewWins()
    {
        EnterLobby(("impostorBots", 1), ("totalTasks", 1)); // the impostor is a bot, the player a crewmate
        Click("StartMatch");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Game && NetworkManager.Instance.LocalPlayer, 8f));
        Engine.Step(3);
        StopBots();
        NetworkedPlayer local = NetworkManager.Instance.LocalPlayer;
        RoomSettings room = NetworkManager.Instance.RoomSettings;
        Assert.Equal(NetworkedPlayer.playerType.Crewmate, local.Type);
        BaseTask task = Assert.Single(List.ChosenTasks);

        Open(task);
        // While a task is open, the room maps its id to the opener's player id.
        Assert.Equal(local.Id, room.OpenedTasks.Get()[(int)task.Id]);
        Solve(task);
        Assert.True(Engine.RunUntil(() => task.CompletionStatus == BaseTask.completionStatus.Complete && !Manager.CurrentTask, 3f), task.Name);
        // The entry is removed once the task completes.
        Assert.Empty(room.OpenedTasks.Get());

        // Finishing one task adds one point to the player's score.
        Assert.Equal(1, local.Stats.GetScore());
        Assert.True(Engine.RunUntil(() => LevelManager.Instance.GameOver, 1f));
        Assert.Equal(NetworkedPlayer.playerType.Crewmate, LevelManager.Instance.Winners);
    }
}
