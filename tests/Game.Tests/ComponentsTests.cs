/*
 * Checks each helper component by building its object in code, filling private serialized fields
 * with Set and reading event fields with Get. It then drives frames with Engine.Step, RunSeconds
 * and RunUntil. Listeners append strings to the shared _log, and most checks compare that list
 * exactly, so both order and count matter. xUnit makes a new instance for every test, so _log
 * starts empty each time. Objects usually start inactive through Inactive, so all their fields are
 * in place before one SetActive(true) wakes the components together.
 */
using System.Collections.Generic;
using System.Linq;
using CustomUnityEvents;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 36: the event and helper components, one test per purpose, on objects made as a scene holds them.</summary>
public class ComponentsTests : GameTest
{
    private readonly List<string> _log = new List<string>();

    // An inactive object: fields and events are set before its components wake, as a scene's are.
    private static GameObject Inactive(string name) => Scenes.Obj(name, null, false);

    /// <summary>
    /// The object returned by Get is cast to T, so asking for the wrong type throws an
    /// InvalidCastException.
    /// </summary>
    private static T Ev<T>(Component c, string field) => (T)c.Get(field);

    /// <summary>
    /// GetComponent is tried first, so a component the object already has, such as its Transform,
    /// is returned instead of being added again.
    /// </summary>
    private static T Put<T>(string name, float x, float y, float z) where T : Component
    {
        GameObject go = Scenes.Obj(name);
        go.transform.position = new Vector3(x, y, z);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    // Adds the component; each (event field, entry) pair logs the entry when that event fires.
    private T On<T>(GameObject go, params string[] logged) where T : Component
    {
        var c = go.AddComponent<T>();
        // Arguments come in pairs, a UnityEvent field name and then the text to log, so an odd
        // count reads past the array's end and throws. The listener is Invoke of a fresh event
        // from Logged.
        for (int i = 0; i < logged.Length; i += 2) Ev<UnityEvent>(c, logged[i]).AddListener(Logged(logged[i + 1]).Invoke);
        return c;
    }

    /// <summary>
    /// Gives a standalone event whose only listener appends entry; it is handed to components that
    /// take lists of events to fire.
    /// </summary>
    private UnityEvent Logged(string entry)
    {
        var e = new UnityEvent();
        e.AddListener(() => _log.Add(entry));
        return e;
    }

    [Fact]
    public void ValueEventsTurnValuesIntoEvents()
    {
        GameObject go = Inactive("Values");
        var boolean = go.AddComponent<BooleanEvent>();
        // The boolean's switch event calls SwitchEvent.Switch, whose on and off events log the
        // entries on and off.
        Ev<boolEvent>(boolean, "_switchEvent").AddListener(On<SwitchEvent>(go, "_switchOn", "on", "_switchOff", "off").Switch);
        // Two thresholds at 0.5 and 1; a trigger at 0.7 later passes only the first, so half is
        // logged and full is not.
        var half = new ThresholdEvent.ThresholdData().Set("_value", 0.5f).Set("_event", Logged("half"));
        var full = new ThresholdEvent.ThresholdData().Set("_value", 1f).Set("_event", Logged("full"));
        var threshold = go.AddComponent<ThresholdEvent>().Set("_thresholds", new[] { half, full });
        float inverted = 0;
        var inverse = go.AddComponent<InverseEvent>();
        Ev<floatEvent>(inverse, "_singleEvent").AddListener(v => inverted = v);
        Color colour = Color.clear;
        var gradient = go.AddComponent<GradientEvent>();
        Ev<Gradient>(gradient, "_gradient").colorKeys = new[] { new GradientColorKey(Color.black, 0f), new GradientColorKey(Color.red, 1f) };
        Ev<PlayerSkinEvent.ColorEvent>(gradient, "_event").AddListener(c => colour = c);
        // With a total of 2, the three CountUp calls below log counted once only, since the exact
        // list holds it a single time.
        var count = On<CountEvent>(go, "_onCountComplete", "counted").Set("_total", 2);
        var random = go.AddComponent<RandomEvent>().Set("_events", new[] { Logged("a"), Logged("b") });
        On<ConstantEvent>(go, "_event", "tick");
        // Activated once, after every field and listener is set, so all components wake with their
        // final setup.
        go.SetActive(true);
        Engine.Step();

        boolean.Switch();
        threshold.TriggerThreshold(0.7f);
        inverse.Trigger(0.3f);
        gradient.Trigger(1f);
        for (int i = 0; i < 3; i++) count.CountUp();
        // Exact list: off comes before the on caused by the one Switch call, and nothing fires
        // twice.
        Assert.Equal(new[] { "off", "on", "half", "counted" }, _log);
        // A trigger at 0.3 comes out as -0.3, so the value is negated, not subtracted from 1.
        Assert.Equal(-0.3f, inverted);
        // The gradient at time 1 gives the colour of its last key, red.
        Assert.Equal(Color.red, colour);

        _log.Clear();
        random.Trigger();
        // One random trigger fires exactly one of its two events.
        Assert.Single(_log, e => e == "a" || e == "b");
        // The exact check above holds no tick, so none fired during the first Step; the 2.1
        // seconds that follow must give exactly two.
        Engine.RunSeconds(2.1f);
        Assert.Equal(2, _log.Count(e => e == "tick"));
    }

    [Fact]
    public void TimedEventsFireInOrderAndOnTime()
    {
        GameObject go = Inactive("Timing");
        // _defaultEvent 1 picks the second event of the list, which is why list1 and not list0
        // appears on start.
        go.AddComponent<EventsList>().Set("_defaultEvent", 1).Set("_events", new[] { Logged("list0"), Logged("list1") });
        // The checks only bound the timing: seq0 is logged by 0.2 s and seq1 only after the later
        // 0.5 s run.
        var sequence = go.AddComponent<SequencedEvent>().Set("_startDelay", 0.1f).Set("_globalDelay", 0.2f)
            .Set("_events", new[] { Logged("seq0"), Logged("seq1") });
        var delay = On<DelayEvent>(go, "_trigger", "delayed");
        float life = 0;
        // The curve rises from 0 to 10 over 0..1; the last value the listener receives must be the
        // curve's end value, 10.
        var lifetime = On<LifetimeEvent>(go, "_onFinish", "lived").Set("_speed", 2f).Set("_lifetimeCurve", AnimationCurve.Linear(0f, 0f, 1f, 10f));
        Ev<floatEvent>(lifetime, "_event").AddListener(v => life = v);
        On<OnetimeEvent>(go, "_onFirstTime", "first");
        On<EnableEvent>(go, "_onEnable", "enabled", "_onDisable", "disabled");
        On<PlatformDependentEvent>(go, "_onDesktop", "desktop", "_onMobile", "mobile");
        go.SetActive(true);
        Engine.Step();

        sequence.Trigger();
        delay.Trigger(0.5f);
        lifetime.Restart();
        Engine.RunSeconds(0.2f);
        // Exact order of everything fired within 0.2 s of start; PlatformDependentEvent takes its
        // desktop branch in this engine.
        Assert.Equal(new[] { "enabled", "desktop", "list1", "first", "seq0" }, _log);
        Engine.RunSeconds(0.5f);
        // Sorted because delayed, lived and seq1 all fire within the same 0.5 s run, and their
        // relative order is not checked.
        Assert.Equal(new[] { "delayed", "lived", "seq1" }, _log.Skip(5).OrderBy(e => e));
        Assert.Equal(10f, life);
        // Deactivating the object must make disabled the newest entry.
        go.SetActive(false);
        Assert.Equal("disabled", _log.Last());

        GameObject again = Inactive("Again");
        // A fresh OnetimeEvent on another object fires its subsequent-times event, so the
        // first-time record outlives the single component.
        On<OnetimeEvent>(again, "_onSubsequentTimes", "again");
        again.SetActive(true);
        Engine.Step();
        Assert.Equal("again", _log.Last());
    }

    [Fact]
    public void ContactsClicksAndSubmitsReachTheirEvents()
    {
        // The game scene is loaded for its TasksManager, whose task camera the click checks below
        // go through.
        SceneManager.LoadScene(Scenes.Game);
        Engine.Step();

        GameObject zone = Inactive("Zone");
        zone.transform.position = new Vector3(0f, 50f, 0f);
        zone.AddComponent<BoxCollider>().isTrigger = true;
        GameObject touched = null;
        // Placed at height 50, away from the scene's own content, so only the ball can touch it.
        Ev<gameObjectEvent>(zone.AddComponent<ContactEvent>().Set("_accumulative", true), "_onContact").AddListener(g => touched = g);
        zone.SetActive(true);
        // A ball at x 0.3 with radius 0.2 reaches from 0.1 to 0.5 in x, overlapping the zone's
        // box.
        var ball = Put<SphereCollider>("Ball", 0.3f, 50f, 0f);
        ball.radius = 0.2f;
        // Two frames let the overlap be found and handled; the contact hands over the ball's
        // object and moves it onto the zone's position.
        Engine.Step(2);
        Assert.Same(ball.gameObject, touched);
        Assert.Equal(zone.transform.position, ball.transform.position);

        // Through the task camera: a box in front of it, and a screen showing what a second camera sees.
        Camera taskCamera = TasksManager.Instance.TaskCamera;
        taskCamera.transform.position = new Vector3(0f, 500f, 0f);
        // The click box sits 1 unit ahead of the task camera at height 500. The Screen collider is
        // 3 units ahead, and the view camera at height 600 faces the Target 5 units ahead.
        On<ClickEvent>(Put<BoxCollider>("ClickBox", 0f, 500f, 1f).gameObject, "_onClick", "click", "_onHold", "hold");
        var target = Put<BoxCollider>("Target", 0f, 600f, 5f);
        var raycaster = Scenes.Add<CameraRaycaster>("Raycaster").Set("_plane", Put<BoxCollider>("Screen", 0f, 500f, 3f))
            .Set("_camera", Put<Camera>("ViewCamera", 0f, 600f, 0f));
        GameObject hit = null;
        Ev<gameObjectEvent>(raycaster, "_onHit").AddListener(g => hit = g);
        Engine.Step();

        // Centre of the task camera's view, so the ray goes straight ahead into ClickBox. Two held
        // frames log hold twice, and the release logs click.
        Input.SetMousePosition(new Vector3(taskCamera.pixelWidth / 2f, taskCamera.pixelHeight / 2f, 0f));
        Input.SetMouseButton(0, true);
        Engine.Step(2);
        Input.SetMouseButton(0, false);
        Engine.Step();
        Assert.Equal(new[] { "hold", "hold", "click" }, _log);
        raycaster.Trigger();
        // Trigger casts from the view camera, so the first thing it hits straight ahead is Target.
        Assert.Same(target.gameObject, hit);

        var input = Scenes.Add<TMP_InputField>("CodeField");
        string submitted = null;
        Ev<SubmitableTextField.stringEvent>(input.gameObject.AddComponent<SubmitableTextField>(), "_onSubmit").AddListener(s => submitted = s);
        // Invoking the field's own onSubmit must reach SubmitableTextField, which passes the same
        // string on.
        input.onSubmit.Invoke("ABCD");
        Assert.Equal("ABCD", submitted);
    }

    [Fact]
    public void SpawnersMakeCopiesAndDestroyersRemoveThem()
    {
        // The prefab is inactive and lives 1 second, so copies that nothing activates stay hidden.
        GameObject prefab = Engine.CreatePrefab("TestCrate", p =>
        {
            p.SetActive(false);
            p.AddComponent<LifespanObject>().Set("_lifeSpan", 1f);
        });
        var go = Put<Transform>("Spawners", 0f, 0f, 5f).gameObject;
        var point = Put<Transform>("Point", 3f, 0f, 0f);

        go.AddComponent<Instantiator>().Set("_prefab", prefab).Trigger();
        go.AddComponent<ObjectSpawn>().Set("_spawnable", prefab).Spawn(point);
        go.AddComponent<Spawner>().Set("_spawneables", new[] { prefab }).Set("_spawnPoints", new[] { new Vector3(10f, 0f, 0f) }).Spawn();
        GameObject[] crates = Crates();
        // Instantiator, ObjectSpawn and Spawner each make one copy. Only the ObjectSpawn copy is
        // active at the point, and only the Spawner copy is parented under go.
        Assert.Equal(3, crates.Length);
        Assert.Contains(crates, c => c.activeSelf && c.transform.position == point.position);
        GameObject child = crates.Single(c => c.transform.parent == go.transform);
        // Spawn point (10, 0, 0) under go at (0, 0, 5) lands near (10, 0, 5); up to about one unit
        // of offset is allowed.
        Assert.InRange(Vector3.Distance(child.transform.position, new Vector3(10f, 0f, 5f)), 0f, 1.001f);

        GameObject hidden = crates.Single(c => !c.activeSelf);
        go.AddComponent<ObjectEvents>().EnableObject(hidden);
        Assert.True(hidden.activeSelf);
        go.AddComponent<ObjectDestroyer>().DestroyTarget(child);
        Assert.Equal(2, Crates().Length);
        // Lifespans are 1 s: both remaining copies exist at 0.9 s and are gone by 1.1 s, including
        // the hidden one that was only just enabled.
        Engine.RunSeconds(0.9f);
        Assert.Equal(2, Crates().Length);
        Engine.RunSeconds(0.2f);
        Assert.Empty(Crates());
    }

    /// <summary>
    /// The true argument includes inactive objects, so hidden copies are counted too.
    /// </summary>
    private static GameObject[] Crates() => Object.FindObjectsOfType<LifespanObject>(true).Select(c => c.gameObject).ToArray();

    [Fact]
    public void HierarchyHelpersShowHideResetAndReorder()
    {
        var root = new GameObject("Root");
        GameObject[] kids = Enumerable.Range(0, 4).Select(i => Scenes.Obj("Kid" + i, root.transform)).ToArray();
        for (int i = 0; i < 4; i++) kids[i].transform.localPosition = new Vector3(i, 0f, 0f);
        var sound = kids[0].AddComponent<AudioSource>();
        // Enable(false) and Enable(true) switch both the listed object and the listed component.
        var batch = root.AddComponent<BatchEnabler>().Set("_gameObjects", new[] { kids[1] }).Set("_components", new Behaviour[] { sound });
        batch.Enable(false);
        Assert.False(kids[1].activeSelf || sound.enabled);
        batch.Enable(true);
        Assert.True(kids[1].activeSelf && sound.enabled);

        Random.InitState(2); // seed 1's first draws are all zeros: no swap
        root.AddComponent<HierarchyRandomizer>().Set("_elements", kids.Select(k => k.transform).ToArray()).Randomize();
        float[] xs = kids.Select(k => k.transform.localPosition.x).ToArray();
        // The shuffled x positions are still the same four values, but no longer in their first
        // order.
        Assert.Equal(new[] { 0f, 1f, 2f, 3f }, xs.OrderBy(x => x));
        Assert.NotEqual(new[] { 0f, 1f, 2f, 3f }, xs);

        GameObject back = Scenes.Obj("Background", root.transform);
        back.AddComponent<AutoChildOrder>();
        Engine.Step();
        // Background is added last, yet after one frame it must be the first sibling.
        Assert.Equal(0, back.transform.GetSiblingIndex());

        // Back to the state first enabled.
        GameObject resettable = Inactive("Resettable");
        GameObject part = Scenes.Obj("Part", resettable.transform);
        part.transform.localPosition = Vector3.one;
        // The resetter records the state at first enable; the changes made while active are undone
        // when it is enabled again.
        resettable.AddComponent<HierarchyResetter>();
        resettable.SetActive(true);
        part.transform.localPosition = Vector3.zero;
        part.SetActive(false);
        resettable.SetActive(false);
        resettable.SetActive(true);
        Assert.Equal(Vector3.one, part.transform.localPosition);
        Assert.True(part.activeSelf);

        // Hidden, then shown again one by one.
        GameObject list = Inactive("List");
        GameObject[] items = Enumerable.Range(0, 3).Select(i => Scenes.Obj("Item" + i, list.transform)).ToArray();
        // With a rate of 0.1 s, all items start hidden, the first is shown by 0.15 s while the
        // third is not, and all are shown by 0.45 s.
        list.AddComponent<SequenceActivator>().Set("_rate", 0.1f);
        list.SetActive(true);
        Engine.Step();
        Assert.DoesNotContain(items, i => i.activeSelf);
        Engine.RunSeconds(0.15f);
        Assert.True(items[0].activeSelf && !items[2].activeSelf);
        Engine.RunSeconds(0.3f);
        Assert.All(items, i => Assert.True(i.activeSelf));
    }

    [Fact]
    public void MotionHelpersMoveScaleAndTurnTheirTargets()
    {
        SceneManager.LoadScene(Scenes.Game);
        // Waits for the player, which PlayerFollower snaps to further down.
        Assert.True(Engine.RunUntil(() => LevelManager.Instance.Player, 5f));
        var go = new GameObject("Motion");
        Transform pivot = Scenes.Obj("Pivot", go.transform).transform, handle = Scenes.Obj("Handle", go.transform).transform;
        go.AddComponent<ObjectScaler>().Set("_pivot", pivot).Scale(3f);
        Assert.Equal(new Vector3(1f, 2f, 1f), pivot.localScale);
        // AutoRotate(1) must turn the handle to the full 60 degrees about x within the 1 second
        // run.
        var lever = go.AddComponent<LeverRotator>().Set("_pivot", handle).Set("_maxAngle", 60f);
        lever.AutoRotate(1f);
        var spinner = go.AddComponent<SpinningUI>().Set("_target", go.transform).Set("_speed", 90f);
        float stopped = 0;
        Ev<floatEvent>(spinner, "_onStop").AddListener(v => stopped = v);
        spinner.Run(true);
        var panel = Scenes.Obj("Panel").AddComponent<RectTransform>();
        panel.gameObject.AddComponent<UIPosition>().Set("_speed", 100f).Set("_targetPosition", new Vector2(-50f, 0f)).Move(true);
        Engine.RunSeconds(1f);
        Assert.True(Quaternion.Angle(Quaternion.Euler(60f, 0f, 0f), handle.localRotation) < 0.01f);
        spinner.Run(false);
        // Spinning at 90 degrees a second for 1 second reports about 90 when stopped; frame steps
        // allow 88 to 92.
        Assert.InRange(stopped, 88f, 92f);
        // At speed 100 the 50 units to the target take 0.5 s, so after 1 s the panel sits exactly
        // on it.
        Assert.Equal(new Vector2(-50f, 0f), panel.anchoredPosition);

        // Sent back while still turning up, the lever turns back down alone.
        lever.SetValue(0.5f);
        lever.AutoRotate(1f);
        Engine.Step();
        lever.Restart(1f);
        Engine.RunSeconds(1f);
        Assert.Equal(Quaternion.identity, handle.localRotation);

        var target = Put<Transform>("Target", 3f, 0f, 4f);
        // Target (3, 0, 4) is 5 units from Stretched at the origin, and 5 times the 0.5 multiplier
        // gives the z scale of 2.5.
        var stretched = Scenes.Add<PivotFollow>("Stretched").Set("_target", target).Set("_scaleMultiplier", 0.5f);
        var head = Scenes.Add<LookDirection>("Head");
        Engine.Step();
        for (int i = 0; i < 3; i++)
        {
            // Three equal steps up and forward, after which the head must face along (0, 1, 1).
            head.transform.position += new Vector3(0f, 0.1f, 0.1f);
            Engine.Step();
        }
        Assert.Equal(2.5f, stretched.transform.localScale.z, 4);
        Assert.True(Vector3.Angle(target.position, stretched.transform.forward) < 0.1f);
        Assert.True(Vector3.Angle(new Vector3(0f, 1f, 1f), head.transform.forward) < 0.1f);
        head.transform.position += new Vector3(0f, 0f, 0.1f); // turning without a stop: it faces the new way
        Engine.Step();
        Assert.True(Vector3.Angle(Vector3.forward, head.transform.forward) < 0.1f);

        var follower = Scenes.Add<PlayerFollower>("Follower");
        follower.SnapToPlayer();
        Assert.Equal(LevelManager.Instance.Player.transform.position, follower.transform.position);
        Assert.Equal(new Vector3(10.25f, 0.5f, 0f), Put<UIPath>("Path", 10f, 0f, 0f).CalculatePoint(0.5f));
        // Rect(10, 10, 2, 2) spans 10 to 12 on both axes, so the random point must fall inside it.
        Vector2 p = Scenes.Add<VirtualArea>("Area").Set("_area", new Rect(10f, 10f, 2f, 2f)).GetRandomPoint();
        Assert.True(p.x >= 10f && p.x <= 12f && p.y >= 10f && p.y <= 12f);
    }

    [Fact]
    public void UiHelpersShowWhatTheyAreGiven()
    {
        var audio = Inactive("Audio").AddComponent<AudioPlayer>().Set("_clips", new[] { new AudioClip { name = "Click" }, new AudioClip { name = "Beep" } });
        audio.gameObject.SetActive(true);
        var source = audio.GetComponent<AudioSource>();
        // The first play right after activation sets no clip. After 0.5 s, PlayAudio(1) sets Beep
        // and the PlayAudio(0) that follows at once is ignored.
        audio.PlayAudio(1);
        Assert.Null(source.clip);
        Engine.RunSeconds(0.5f);
        audio.PlayAudio(1);
        audio.PlayAudio(0);
        Assert.Equal("Beep", source.clip.name);
        Assert.True(source.isPlaying);

        var buttonObject = new GameObject("MultiButton");
        Image[] images = { Scenes.Add<Image>("Icon", buttonObject.transform), Scenes.Add<Image>("Frame", buttonObject.transform) };
        buttonObject.AddComponent<MultiImageTargetGraphics>().Set("targetGraphics", images);
        var button = buttonObject.AddComponent<MultiImageButton>();
        // Disabling tints every listed image at once; with colorMultiplier 1 each renderer holds
        // disabledColor exactly.
        button.interactable = false;
        Assert.All(images, i => Assert.Equal(button.colors.disabledColor, i.canvasRenderer.GetColor()));

        var slider = Scenes.Slider("Slider", null, 0f, 10f, 3f);
        var value = Scenes.Label("Value", null);
        value.gameObject.AddComponent<SliderLabel>().Set("_slider", slider);
        var original = Scenes.Label("Original", null, "Level 4");
        var copy = Scenes.Label("Copy", null);
        Inactive("Copier").AddComponent<TextCopier>().Set("_original", original).Set("_target", copy).gameObject.SetActive(true);
        var prompt = Scenes.Label("Prompt", null);
        Inactive("Interact").AddComponent<InteractMessageUI>().Set("_messageText", prompt).gameObject.SetActive(true);
        Engine.Step();
        // The label must read 7 on the next check, with the slider's range being 0 to 10.
        slider.value = 7f;
        Assert.Equal("7", value.text);
        Assert.Equal("Level 4", copy.text);
        // The prompt appears within two frames and is cleared within the next 0.2 s.
        InteractMessageUI.Instance.ShowMessage("Press F");
        Engine.Step(2);
        Assert.Equal("Press F", prompt.text);
        Engine.RunSeconds(0.2f);
        Assert.Equal("", prompt.text);

        GameObject messages = Inactive("Messages");
        GameObject box = Scenes.Obj("Box", messages.transform);
        Button ok = Scenes.Button("Ok", box.transform), cancel = Scenes.Button("Cancel", box.transform);
        TextMeshProUGUI text = Scenes.Label("Text", box.transform);
        messages.AddComponent<MessagesManager>().Set("_messageContainer", box).Set("_messageText", text).Set("_okButton", ok).Set("_cancelButton", cancel);
        messages.SetActive(true);
        // The cancel callback shows a second message with only an ok callback, which must hide the
        // cancel button.
        MessagesManager.Instance.ShowMessage("Room is full", () => _log.Add("ok"), () => MessagesManager.Instance.ShowMessage("No connection", () => _log.Add("retry")));
        Assert.Equal("Room is full", text.text);
        Engine.Click(cancel.gameObject); // the cancel callback shows a follow-up message
        Assert.True(box.activeSelf);
        Assert.Equal("No connection", text.text);
        Assert.False(cancel.gameObject.activeSelf);
        Engine.Click(ok.gameObject);
        Assert.False(box.activeSelf);
        // Only retry is logged: the first message's ok callback never ran, since cancel was
        // chosen.
        Assert.Equal(new[] { "retry" }, _log);
    }
}
