/*
 * Swings a pivot about its local Y axis between a closed and an open angle, at _openSpeed degrees
 * per second, starting from the closed angle.
 */
using UnityEngine;

[SelectionBase]
public class Door : BaseDoor
{
    [SerializeField]
    int _closedAngle;
    [SerializeField]
    int _openAngle=160;

    protected override void Start()
    {
        base.Start();

        var euler = _pivot.localEulerAngles;
        euler.y = _closedAngle;
        _pivot.localEulerAngles = euler;
    }

    protected override bool OpeningRoutine(bool open)
    {
        var target = open ? _openAngle : _closedAngle;
        var euler = _pivot.localEulerAngles;

        euler.y = Mathf.MoveTowards(euler.y, target, _openSpeed * Time.deltaTime);
        _pivot.localEulerAngles = euler;

        // Finishes within 0.1 degrees of the target. At the default speed of 2, opening from 0 to
        // 160 takes 80 seconds.
        if (Mathf.Abs(euler.y - target)<0.1f)
            return true;

        return false;
    }
}
