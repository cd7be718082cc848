/*
 * Sequence entry task: inputs must match the configured values in order. Each correct input lights
 * that item's indicator, and finishing the list completes and closes the task. A wrong input fails
 * the task, which rewinds the sequence and hides all indicators; opening performs the same rewind.
 */
using UnityEngine;
using UnityEngine.Events;

public class OrderedTask : BaseTask
{
    [System.Serializable]
    public class ItemData {
        [SerializeField]
        private int _value = 0;
        [SerializeField]
        private GameObject _indicator = null;

        public GameObject Indicator => _indicator;

        public bool CheckValue(int value) {
            return _value == value;
        }
    }

    [Space]
    [Header("Ordered Task Settings")]
    [SerializeField]
    private ItemData[] _order;
    private int _current = 0;

    [Space]
    [Header("Audio")]
    [SerializeField]
    private AudioSource _correctAudio;
    [SerializeField]
    private AudioSource _wrongAudio;

    protected override void InternalOpen() {
        base.InternalOpen();
        // This calls the override below, which only rewinds the sequence and indicators, so the
        // base version's _onReady and status reset do not run here.
        ResetProgress();
    }

    public void SendInput(int value) {
        // Input is ignored while waiting on a sub task or after completion.
        if (_completionStatus != completionStatus.Idle) return;

        if (_order[_current].CheckValue(value)) {
            _order[_current].Indicator.SetActive(true);
            _current++;

            if (_current >= _order.Length) {
                Complete();
                CommandOpen(false, true);
            }

            // The correct sound also plays on the final input, after completion has already been
            // triggered.
            _correctAudio?.Play();
        } else {
            Fail();

            _wrongAudio?.Play();

        }
    }

    public override void Fail() {
        base.Fail();
        ResetProgress();
    }

    public override void ResetProgress() {
        _current = 0;

        for (int i = 0; i < _order.Length; i++) {
            _order[i].Indicator.SetActive(false);
        }
    }
}
