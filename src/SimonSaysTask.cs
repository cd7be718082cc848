/*
 * Memory sequence task: it generates a random sequence with one step per progress indicator. At
 * level n it plays the first n+1 steps and then waits for the player to repeat them. OpenedRoutine
 * drives the playback each frame through a show timer and a hide timer, and SendInput ignores
 * presses while playback runs. Each level passed lights a Simon indicator; passing the last level
 * completes and closes the task. A wrong press fails the task and generates a fresh sequence from
 * level zero. Reopening an unfinished task replays the current level with the same sequence.
 */
using CyviRa.Utilities;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SimonSaysTask : BaseTask
{
    #region Inspector
    [System.Serializable]
    public class IndicatorGroup {
        [SerializeField]
        private GameObject _simonIndicator = null;
        [SerializeField]
        private GameObject _playerIndicator = null;

        public GameObject SimonIndicator => _simonIndicator;
        public GameObject PlayerIndicator => _playerIndicator;
    }

    [Space]
    [Header("Simon Says Settings")]
    [SerializeField]
    private IndicatorGroup[] _progressIndicators = null;
    [SerializeField]
    private GameObject[] _steps = null;
    [SerializeField]
    private GameObject[] _playerButtons = null;
    [SerializeField]
    private GameObject _pressFeedback = null;

    [Space]
    [Header("Animations")]
    [SerializeField]
    private Timer _delayOrderShow = new Timer(0.5f);
    [SerializeField]
    private Timer _delayOrderHide = new Timer(0.5f);
    [SerializeField]
    private AdvanceRange _buttonsPitch = new AdvanceRange(0.9f, 1.1f);

    [Space]
    [Header("Audio")]
    [SerializeField]
    private AudioSource _correctAudio;
    [SerializeField]
    private AudioSource _wrongAudio;
    #endregion

    /// <summary>
    /// Step indices, each valid for _steps, with one entry per progress indicator.
    /// </summary>
    private List<int> _order = new List<int>();
    /// <summary>
    /// Number of levels passed; level n needs n+1 correct presses.
    /// </summary>
    private int _currentLevel = 0;
    /// <summary>
    /// Position in the sequence, shared by playback and player input; ShowOrder rewinds it.
    /// </summary>
    private int _currentIndex = 0;
    private bool _orderGenerated = false;
    /// <summary>
    /// True during playback, and blocks SendInput.
    /// </summary>
    private bool _showingOrder = false;

    #region Sim functionality
    protected override void InternalOpen() {
        if (_orderGenerated == false) {
            GenerateOrder();
        } else {
            ShowOrder();
        }
    }

    public override void Fail() {
        base.Fail();
        _wrongAudio?.Play();
        GenerateOrder();
    }

    public void SendInput(int id) {
        if (_showingOrder) return;

        if (_open == false) return;

        if (id == _order[_currentIndex]) {
            _progressIndicators[_currentIndex].PlayerIndicator.SetActive(true);
            _pressFeedback.transform.position = _playerButtons[id].transform.position;
            _pressFeedback.SetActive(true);
            if(_correctAudio) { 
                // Pitch rises with the button index: with 4 buttons and a range of 0.9 to 1.1, id
                // 1 gives t = 0.5 and a pitch of 1.0.
                _correctAudio.pitch = Mathf.Lerp(_buttonsPitch.MinRange, _buttonsPitch.MaxRange, (float)(id + 1) / (float)_playerButtons.Length);
                _correctAudio.Play();
            }
            _currentIndex++;
            // A level is passed once the presses exceed its index; at level 2, correct presses at
            // indices 0, 1 and 2 pass it.
            if (_currentIndex > _currentLevel) {
                // hide player indicators
                for (int i = 0; i < _progressIndicators.Length; i++) {
                    _progressIndicators[i].PlayerIndicator.SetActive(false);
                }
                _progressIndicators[_currentLevel].SimonIndicator.SetActive(true);
                _currentLevel++;
                // For example, with 4 progress indicators, passing level 3 raises the level to 4
                // and completes the task.
                if (_currentLevel >= _progressIndicators.Length) {
                    // Done: a later opening after a reset plays a new sequence.
                    _orderGenerated = false;
                    Complete();
                    CommandOpen(false, true);
                } else {
                    ShowOrder();
                }
            }
        } else {
            Fail();
        }
    }

    /// <summary>
    /// Only arms playback; OpenedRoutine shows the steps. Resetting both timers restarts the delay
    /// that comes before the first step.
    /// </summary>
    void ShowOrder() {
        _showingOrder = true;
        _currentIndex = 0;
        _delayOrderShow.Reset();
        _delayOrderHide.Reset();
        // hide all steps and indicators
        for (int i = 0; i < _steps.Length; i++) {
            _steps[i].SetActive(false);
        }
        for (int i = 0; i < _progressIndicators.Length; i++) {
            _progressIndicators[i].PlayerIndicator.SetActive(false);
        }
    }

    void GenerateOrder() {
        _orderGenerated = true;
        _currentLevel = 0;
        _order.Clear();
        for (int i = 0; i < _progressIndicators.Length; i++) {
            // The integer overload excludes the upper bound, so each value is a valid index into
            // _steps.
            var rndNumber = Random.Range(0, _steps.Length);
            _order.Add(rndNumber);

            _progressIndicators[i].PlayerIndicator.SetActive(false);
            _progressIndicators[i].SimonIndicator.SetActive(false);
        }

        ShowOrder();
    }

    protected override void OpenedRoutine() {
        if (_showingOrder == false) return;

        // While the show timer is running, a true result from its Tick lights the current step,
        // plays its tone and restarts the hide timer. Otherwise, a true result from the hide
        // timer's Tick hides the step and advances the index.
        if (_delayOrderShow.Running) {
            if (_delayOrderShow.Tick()) {
                _steps[_order[_currentIndex]].SetActive(true);
                _delayOrderHide.Reset();
                if (_correctAudio) {
                    _correctAudio.pitch = Mathf.Lerp(_buttonsPitch.MinRange, _buttonsPitch.MaxRange, (float)(_order[_currentIndex] + 1) / (float)_playerButtons.Length);
                    _correctAudio.Play();
                }
            }
        } else if (_delayOrderHide.Tick()) {
            _steps[_order[_currentIndex]].SetActive(false);
            _currentIndex++;
            // Once the last step of the current level is shown, playback ends and the index
            // rewinds for player input; at level 1, for example, two steps are played.
            if (_currentIndex > _currentLevel) {
                _currentIndex = 0;
                _showingOrder = false;
            } else {
                _delayOrderShow.Reset();
            }
        }
    }
    #endregion
}
