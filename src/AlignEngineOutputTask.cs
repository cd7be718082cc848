/*
 * Maps a 0..1 input onto the engine graphic's z rotation and reports on every call whether the
 * result lies within the threshold of zero; completion requires that same check to pass.
 */
using CustomUnityEvents;
using UnityEngine;

public class AlignEngineOutputTask : BaseTask
{
[SerializeField] float _startAngle=60;
[SerializeField] float _endAngle = -60;
[SerializeField] float _rightAngleThreshold = 5;

    [Space]
    [Header("Align Settings")]
    [SerializeField] Transform _engineRect;
    [SerializeField] boolEvent _onRightAngle;

    public void Rotate(float value)
    {
        Vector3 eulerAngles = _engineRect.localEulerAngles;
        // Lerp clamps value to 0..1, so with the defaults 0 gives 60, 1 gives -60 and 0.5 gives 0.
        eulerAngles.z = Mathf.Lerp(_startAngle, _endAngle, value); 
        _engineRect.localEulerAngles = eulerAngles;

        // Unity reads the angle back in 0..360, so -3 returns as 357; DeltaAngle turns that into
        // -3, which passes a threshold of 5.
        if(Mathf.Abs(Mathf.DeltaAngle(_engineRect.localEulerAngles.z, 0f)) <= _rightAngleThreshold)
        {
            _onRightAngle.Invoke(true);
        }
        else
        {
            _onRightAngle.Invoke(false);
        }
    }

    protected override bool TryComplete()
    {
        if(Mathf.Abs(Mathf.DeltaAngle(_engineRect.localEulerAngles.z, 0f)) <= _rightAngleThreshold)
        {
            Complete();
            CommandOpen(false, true);
            return true;
        }

        return false;
        
    }
}
