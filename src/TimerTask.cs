/*
 * Task driven by a timer: StartTimer restarts it, fires the start event through DelayTask and can
 * close the task through CommandOpen. Update ticks the timer each frame while it runs and fires
 * the end event when Tick returns true.
 */
using UnityEngine;

public class TimerTask : BaseTask
{
    [Space, Header("Timer Settings")]
    [SerializeField]private CyviRa.Utilities.Timer _timer = new CyviRa.Utilities.Timer(10.0f);

    [SerializeField] private bool _closeOnStartTimer = false;
    
    [SerializeField]private UnityEngine.Events.UnityEvent _onTimerStart;
    [SerializeField]private UnityEngine.Events.UnityEvent _onTimerEnds;

    protected override void InternalOpen()
    {
                
    }

    private void Update()
    {
        if(!_timer.Running)
            return;
        
        if(_timer.Tick())
            _onTimerEnds.Invoke();
    }

    public void StartTimer()
    {
        _timer.Reset();
        DelayTask(_onTimerStart);

        // After this close, Update keeps ticking the running timer.
        if (_closeOnStartTimer)
        {
            CommandOpen(false, false);
        }
    }

    public void StopTimer()
    {
        _timer.Clear();
    }
}
