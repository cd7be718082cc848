/*
 * Slides a pivot in its parent's local space between a closed and an open position at _openSpeed
 * units per second, starting in the closed position.
 */
using UnityEngine;

[SelectionBase]
public class SlidingDoor : BaseDoor
{
    [SerializeField]
    Vector3 _closedPosition = Vector3.zero;
    [SerializeField]
    Vector3 _openPosition = Vector3.up;

    protected override void Start()
    {
        base.Start();

        _pivot.localPosition = _closedPosition;
    }

    protected override bool OpeningRoutine(bool open)
    {
        var target = open ? _openPosition : _closedPosition;

        _pivot.localPosition = Vector3.MoveTowards(_pivot.localPosition, target, _openSpeed * Time.deltaTime);

        // Comparing the squared length against 0.01 ends the move within 0.1 units, and the pivot
        // is then set exactly on the target.
        if ((_pivot.localPosition - target).sqrMagnitude<0.01f)
        {
            _pivot.localPosition = target;
            return true;
        }

        return false;
    }

    protected override void OnDrawGizmosSelected()
    {
        // Draws the closed position in red and the open one in blue as unit-radius spheres,
        // converted from the pivot's parent space to world space.
        if(_pivot && _pivot.parent)
        {
            Gizmos.color=Color.red;
            Gizmos.DrawWireSphere(_pivot.parent.TransformPoint(_closedPosition), 1);

            Gizmos.color=Color.blue;
            Gizmos.DrawWireSphere(_pivot.parent.transform.TransformPoint(_openPosition), 1);
        }

    }
}
