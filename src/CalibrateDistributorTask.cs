/*
 * Spinner alignment task: each spinner in turn must be stopped within the threshold of zero
 * degrees. Opening sets every spinner to a random angle and runs only the first. A successful
 * TryCalibrate stops the current spinner and starts the next, a miss sends the player back to the
 * first spinner, and aligning the last spinner completes and closes the task. While the task is
 * open, each frame shows per spinner whether it is currently aligned.
 */
using UnityEngine;

public class CalibrateDistributorTask : BaseTask {
    /// <summary>
    /// Angle threshold to mark the task as complete
    /// </summary>
    [SerializeField]
    private float _calibrationThreshold = 5;
    [SerializeField]
    private SpinningUI[] _spinners = null;
    [SerializeField]
    private GameObject[] _alignIndicators;
    private int _currentSpinner = 0;

    [Space]
    [Header("Audio")]
    [SerializeField]
    private AudioSource _correctAudio;
    [SerializeField]
    private AudioSource _wrongAudio;

    protected override void InternalOpen() {
        for (int i = 0; i < _spinners.Length; i++) {
            _spinners[i].Run(false);
            _spinners[i].SetValue(Random.Range(0, 360));
        }

        _currentSpinner = 0;
        _spinners[0].Run(true);
    }

    public void TryCalibrate(float value) {
        // check if the spinner meets the criteria to complete
        if (Mathf.Abs(Mathf.DeltaAngle(value, 0)) <= _calibrationThreshold) {
            _spinners[_currentSpinner].Run(false);

            _currentSpinner++;
            if(_currentSpinner >= _spinners.Length) {
                Complete();
                CommandOpen(false, true);
            } else {
                _spinners[_currentSpinner].Run(true);
                if(_correctAudio) {
                    _correctAudio.Play();
                }
            }
        } else {
            for (int i = 0; i < _spinners.Length; i++) {
                _spinners[_currentSpinner].Run(false);
            }
            _currentSpinner = 0;
            _spinners[0].Run(true);

            if (_wrongAudio) {
                _wrongAudio.Play();
            }
        }
    }

    protected override void OpenedRoutine() {
        for (int i = 0; i < _spinners.Length; i++) {
            // Needs at least as many align indicators as spinners, matched by index.
            _alignIndicators[i].SetActive(Mathf.Abs(Mathf.DeltaAngle(_spinners[i].Value, 0)) <= _calibrationThreshold);
        }
    }
}
