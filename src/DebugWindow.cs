/*
 * A debug overlay for a Photon multiplayer session. It shows live traffic and connection-health
 * numbers, drives Photon's network simulator from three sliders, and can put an AI controller on
 * the local player. It also saves screenshots, with or without UI, and fires keyboard shortcut
 * events. Update runs the stats panel, the simulator switch, screenshots and shortcuts every
 * frame. Each panel's active state decides whether its feature runs, so hiding a panel also stops
 * stats collection or network simulation.
 */
using ControlFreak2;
using TMPro;
using CyviRa.Settings;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugWindow : MonoBehaviour
{
    [SerializeField] private RectTransform _windowContainer;
    [SerializeField] private GameObject _windowToggler;

    /// <summary>
    /// Pairs a key with a UnityEvent. The owning window polls each entry once per frame through
    /// TryTrigger.
    /// </summary>
    [System.Serializable]
    public class ShortcutData
    {
        [SerializeField] private KeyCode _key;
        [SerializeField] private UnityEngine.Events.UnityEvent _events;

        public void TryTrigger()
        {
            // Uses ControlFreak2 input, while screenshot keys read Unity's Input directly.
            if (CF2Input.GetKeyDown(_key))
            {
                _events.Invoke();
            }
        }
    }

    [Space]
    [Header("Network Stats")]
    [SerializeField] private RectTransform _networkStatsCointainer;
    [SerializeField] private TextMeshProUGUI _totalMessageCount;
    [SerializeField] private TextMeshProUGUI _elapsedTime;
    [SerializeField] private TextMeshProUGUI _average;
    [SerializeField] private TextMeshProUGUI _incomingStats;
    [SerializeField] private TextMeshProUGUI _outgoingStats;
    [SerializeField] private TextMeshProUGUI _healthStats;


    [Space]
    [Header("Network Simulator")]
    [SerializeField] private RectTransform _networkSimulatorContainer;
    [SerializeField] private Slider _simulatorLag;
    [SerializeField] private Slider _simulatorJitter;
    [SerializeField] private Slider _simulatorLossPercentage;


    [Space]
    [Header("Bot Mode")]
    [SerializeField] private RectTransform _botModeContainer;
    [SerializeField] private TMP_Dropdown _botModeType;
    /// <summary>
    /// Dropdown entry i+1 maps to _botBehaviors[i], because entry 0 is the "---" option that means
    /// no bot.
    /// </summary>
    [SerializeField] private AiBehaviorBase[] _botBehaviors;

    [Space]
    [Header("Screenshots")]
    [SerializeField] private KeyCode _screenshotKey = KeyCode.Tab;
    [SerializeField] private KeyCode _UIlessScreenshotKey = KeyCode.F1;
    /// <summary>
    /// Passed to ScreenCapture as its supersize factor, so a value of 2 on a 1920x1080 screen saves
    /// a 3840x2160 image.
    /// </summary>
    [SerializeField] private int _screenshotSizeMultiplier = 2;    

    [Space]
    [Header("Shortcuts")]
    [SerializeField] private ShortcutData[] _shortcuts;

    /// <summary>
    /// Cached in Start and used by the simulator setters and NetworkSimulatorGUI. The stats code
    /// reads the same peer through PhotonNetwork instead.
    /// </summary>
    private ExitGames.Client.Photon.PhotonPeer _peer;

    private bool _showingDebugWindow;
    private bool _UIDisabled;

    /// <summary>
    /// Running totals at the last per-second sample. The next sample subtracts them to get the
    /// count for the past second.
    /// </summary>
    private int _lastMessageCount;
    private int _lastOutgoingCount;

    /// <summary>
    /// Per-second rates shown in the stats text. They only change when the one-second timer fires.
    /// </summary>
    private int _currentMessageDisplayCount;
    private int _currentOutogoingDisplayCount;

    /// <summary>
    /// Counts down toward the next per-second sample.
    /// </summary>
    private float _countTimer;

    private void Start()
    {
        // Every panel starts hidden, so traffic stats and network simulation are off until their
        // panels are opened.
        ShowDebugWindow(false);
        _networkStatsCointainer.gameObject.SetActive(false);
        _networkSimulatorContainer.gameObject.SetActive(false);
        _botModeContainer.gameObject.SetActive(false);

        // The simulator setters write to this peer's settings, so it must be cached before the
        // slider listeners can fire.
        _peer = PhotonNetwork.NetworkingClient.LoadBalancingPeer;

        _simulatorLag.onValueChanged.AddListener(SetLag);
        _simulatorJitter.onValueChanged.AddListener(SetJitter);
        _simulatorLossPercentage.onValueChanged.AddListener(SetPercentageLoss);

        System.Collections.Generic.List<TMP_Dropdown.OptionData> options = new System.Collections.Generic.List<TMP_Dropdown.OptionData>();

        // The placeholder takes index 0, which SetBotType turns into -1, meaning remove the bot.
        options.Add(new TMP_Dropdown.OptionData("---"));

        for (int i = 0; i < _botBehaviors.Length; i++)
        {
            options.Add(new TMP_Dropdown.OptionData(_botBehaviors[i].name));
        }

        _botModeType.options = options;
        _botModeType.onValueChanged.AddListener(SetBotType);
    }

    public void ShowDebugWindow(bool show)
    {
        _showingDebugWindow = show;
        _windowContainer.gameObject.SetActive(show);
        _windowToggler.SetActive(!show);

        Refresh();
    }

    public void Refresh()
    {
        StartCoroutine(delayRefresh());
    }

    /// <summary>
    /// Marks one container per frame across three frames, so each rebuild runs after the previous
    /// frame's activation and layout changes have taken effect.
    /// </summary>
    IEnumerator delayRefresh()
    {
        yield return null;
        LayoutRebuilder.MarkLayoutForRebuild(_windowContainer);
        
        yield return null;
        LayoutRebuilder.MarkLayoutForRebuild(_networkStatsCointainer);

        yield return null;
        LayoutRebuilder.MarkLayoutForRebuild(_botModeContainer);
    }

    public void ResetTrafficStats()
    {
        // Clears the counters and turns collection back on. NetworkStatsGUI switches it off again
        // on the next frame if the stats panel is hidden.
        PhotonNetwork.NetworkingClient.LoadBalancingPeer.TrafficStatsReset();
        PhotonNetwork.NetworkingClient.LoadBalancingPeer.TrafficStatsEnabled = true;
    }

    public void SetLag(float amount)
    {
        // The slider value is truncated to whole milliseconds and applied to both directions
        // equally. The jitter and loss setters below work the same way.
        _peer.NetworkSimulationSettings.IncomingLag = (int)amount;
        _peer.NetworkSimulationSettings.OutgoingLag = (int)amount;
    }
    public void SetJitter(float amount)
    {
        _peer.NetworkSimulationSettings.IncomingJitter = (int)amount;
        _peer.NetworkSimulationSettings.OutgoingJitter = (int)amount;
    }
    public void SetPercentageLoss(float amount)
    {
        _peer.NetworkSimulationSettings.IncomingLossPercentage = (int)amount;
        _peer.NetworkSimulationSettings.OutgoingLossPercentage = (int)amount;
    }

    public void SetBotType(int id)
    {
        // Converts the dropdown index to a behavior index. For example, dropdown index 2 selects
        // _botBehaviors[1].
        id -= 1;
        AiController controller = NetworkManager.Instance.LocalPlayer.GetComponent<AiController>();

        if(id < 0)
        {
            if(controller)
            {
                Destroy(controller);
            }
        }
        else if(!controller)
        {
            // A controller is only added when none exists. Its settings are copied from the bot
            // prefab's controller before the chosen behavior is assigned.
            controller = NetworkManager.Instance.LocalPlayer.gameObject.AddComponent<AiController>();
            controller.CopySettings(EasySettingsProvider<MainSettings>.Instance.BotPlayerPrefab.GetComponent<AiController>(), false);

            controller.SetBehavior(_botBehaviors[id]);
        }
    }

    private void Update()
    {
        NetworkStatsGUI();
        NetworkSimulatorGUI();        

        ScreenshotRoutine();
        ShortcutsRoutine();
    }

    private void ShortcutsRoutine()
    {
        for(int i = 0; i < _shortcuts.Length; i++)
        {
            _shortcuts[i].TryTrigger();
        }
    }

    private List<Canvas> _enabledCanvases = new List<Canvas>();
    private void ScreenshotRoutine()
    {
        // If both keys are pressed in the same frame, the UI-less path wins.
        bool triggerScreenshot = Input.GetKeyDown(_screenshotKey);
        bool triggerUIlessScreenshot = Input.GetKeyDown(_UIlessScreenshotKey);

        bool triggered = triggerScreenshot || triggerUIlessScreenshot;

        // While the UI is hidden, key presses are ignored. The block below still runs, so the
        // frame after hiding goes to the capture branch.
        if (_UIDisabled){ triggerScreenshot = triggerUIlessScreenshot = false; }
        if (triggered || _UIDisabled)
        {
            // Frame N with F1: enabled canvases are disabled and remembered, and _UIDisabled is
            // set. Frame N+1: the flags are cleared, so the else branch captures, clears
            // _UIDisabled and schedules the restore.
            if (triggerUIlessScreenshot)
            {
                _UIDisabled = true;

                Canvas[] canvases = FindObjectsOfType<Canvas>();
                _enabledCanvases.Clear();
                for(int i = 0; i < canvases.Length; i++)
                {
                    if (canvases[i].enabled)
                    {
                        canvases[i].enabled = false;
                        _enabledCanvases.Add(canvases[i]);
                    }
                }
            }
            else
            {
                //Prevent image overwriting when triggered twice                
                string now = DateTime.Now.ToString();

                // Swaps out separators from the culture-formatted date that are not allowed or
                // awkward in file names. The name is unique only to the second.
                now = now.Replace("/", "-");
                now = now.Replace(" ", "_");
                now = now.Replace(":", "-");

                // Saves under the application's data folder and creates the folder if it is
                // missing.
                System.IO.Directory.CreateDirectory(Application.dataPath + "/Screenshots");

                string path = Application.dataPath + "/Screenshots/" + now + ".png";
                Debug.Log("Saving Screenshot in: " + path);
                // The capture is written at the end of the frame, which is why the canvases are
                // only restored after the coroutine's one-frame wait.
                ScreenCapture.CaptureScreenshot(path, _screenshotSizeMultiplier);

                if (_UIDisabled)
                {
                    _UIDisabled = false;
                    StartCoroutine(delayRestoreCanvases());
                }
            }
        }
    }

    IEnumerator delayRestoreCanvases()
    {
        // Waits one frame so the pending capture still sees the canvases disabled.
        yield return null;

        for(int i = 0; i < _enabledCanvases.Count; i++)
        {
            _enabledCanvases[i].enabled = true;
        }
    }

    private void NetworkStatsGUI()
    {
        // Stats collection is switched off whenever the panel is hidden. The timer is set to 1 so
        // the first per-second sample comes one second after reopening, counted from the total
        // kept while hidden. _lastOutgoingCount is not reset here.
        if (!_networkStatsCointainer.gameObject.activeInHierarchy) 
        {
            _countTimer = 1;
            _lastMessageCount = PhotonNetwork.NetworkingClient.LoadBalancingPeer.TrafficStatsGameLevel?.TotalMessageCount ?? 0;
            PhotonNetwork.NetworkingClient.LoadBalancingPeer.TrafficStatsEnabled = false;
            return; 
        }

        PhotonNetwork.NetworkingClient.LoadBalancingPeer.TrafficStatsEnabled = true;

        ExitGames.Client.Photon.TrafficStatsGameLevel gls = PhotonNetwork.NetworkingClient.LoadBalancingPeer.TrafficStatsGameLevel;
        // Integer seconds. It is clamped to 1 below so the averages never divide by zero during
        // the first second.
        long timeInSeconds = PhotonNetwork.NetworkingClient.LoadBalancingPeer.TrafficStatsElapsedMs / 1000;
        if (timeInSeconds == 0)
        {
            timeInSeconds = 1;
        }

        // The timer is decremented by elapsed frame time, and a sample is taken once it reaches
        // zero.
        _countTimer -= Time.deltaTime;

        if (_countTimer <= 0)
        {
            // The difference between the current totals and the totals at the last sample is the
            // count for the past second.
            _currentMessageDisplayCount = gls.TotalMessageCount - _lastMessageCount;
            _currentOutogoingDisplayCount = gls.TotalOutgoingByteCount - _lastOutgoingCount;

            _lastMessageCount = gls.TotalMessageCount;
            _lastOutgoingCount = gls.TotalOutgoingByteCount;

            // Adding 1 instead of resetting carries any overshoot forward. For example, -0.03
            // becomes 0.97, so samples stay about one second apart.
            _countTimer += 1;
        }

        string stats = string.Format(
            "Out {0,4} | In {1,4} | Sum {2,4} | Avr {3}/s",
            gls.TotalOutgoingMessageCount, gls.TotalIncomingMessageCount, gls.TotalMessageCount, _currentMessageDisplayCount
        );
        string timer = string.Format(
            "{0}sec",
            timeInSeconds
        );
        // Whole-session averages using integer division. For example, 120 messages in 40 seconds
        // shows 3.
        string average = string.Format(
            "Out {0,4} | In {1,4} | Sum {2,4}",
            gls.TotalOutgoingMessageCount / timeInSeconds, gls.TotalIncomingMessageCount / timeInSeconds, gls.TotalMessageCount / timeInSeconds
        );

        _totalMessageCount.text = stats;
        _elapsedTime.text = timer;
        _average.text = average;

        string tmIn = PhotonNetwork.NetworkingClient.LoadBalancingPeer.TrafficStatsIncoming.ToString();
        string tmOut = PhotonNetwork.NetworkingClient.LoadBalancingPeer.TrafficStatsOutgoing.ToString() + " (Avr: " + _currentOutogoingDisplayCount.ToString() + "/s)";

        _incomingStats.text = tmIn;
        _outgoingStats.text = tmOut;


        string health = string.Format(
                "ping: {6}[+/-{7}]ms resent:{8} \n\nmax ms between\nsend: {0,4} \ndispatch: {1,4} \n\nlongest dispatch for: \nev({3}):{2,3}ms \nop({5}):{4,3}ms"
                , gls.LongestDeltaBetweenSending
                , gls.LongestDeltaBetweenDispatching
                , gls.LongestEventCallback
                , gls.LongestEventCallbackCode
                , gls.LongestOpResponseCallback
                , gls.LongestOpResponseCallbackOpCode
                , PhotonNetwork.NetworkingClient.LoadBalancingPeer.RoundTripTime
                , PhotonNetwork.NetworkingClient.LoadBalancingPeer.RoundTripTimeVariance
                , PhotonNetwork.NetworkingClient.LoadBalancingPeer.ResentReliableCommands
        );

        _healthStats.text = health;
    }

    private void NetworkSimulatorGUI()
    {
        // Uses activeSelf, so simulation stays on while the simulator panel is active even if the
        // main window is hidden. Stats use activeInHierarchy instead.
        _peer.IsSimulationEnabled = _networkSimulatorContainer.gameObject.activeSelf;
    }
}
