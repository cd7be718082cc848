/*
 * Counts toward a target total. Callers raise or lower the count, and reaching the total completes
 * and closes the task; ResetStatus also clears the count.
 */
using UnityEngine;

public class CounterTask : BaseTask
{
    [SerializeField]
    private int _totalAmount = 5;
    private int _currentCount = 0;

    public void IncreaseCount(bool increase) {
        _currentCount += increase ? 1 : -1;

        if (_currentCount >= _totalAmount) {
            Complete();
            CommandOpen(false, true);
        } else if(_currentCount < 0) {
            _currentCount = 0;
        }
    }

    public void IncreaseCount() {
        _currentCount++;

        if (_currentCount >= _totalAmount) {
            Complete();
            CommandOpen(false, true);
        }
    }

    public override void ResetStatus() {
        base.ResetStatus();
        _currentCount = 0;
    }
}
