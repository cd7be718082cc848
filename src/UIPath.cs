/*
 * Defines a quadratic Bezier curve by start, control and end points in this transform's local
 * space, and converts points on it to world space.
 */
using UnityEngine;

public class UIPath : MonoBehaviour
{
    [SerializeField]
    private Vector3 _start = Vector2.zero;
    [SerializeField]
    private Vector3 _end = Vector2.right;
    [SerializeField]
    private Vector3 _control = Vector2.up;

    [System.NonSerialized]
    private bool _init;

    public Vector3 Start => _start;
    public Vector3 End => _end;
    public Vector3 Control => _control;
    /// <summary>
    /// World-space ends of the curve, which it passes through at 0 and 1.
    /// </summary>
    public Vector3 StartPoint
    {
        get
        {
            Init();
            return transform.TransformPoint(_start);
        }
    }
    public Vector3 EndPoint
    {
        get
        {
            Init();
            return transform.TransformPoint(_end);
        }
    }

    private void Init()
    {
        if (_init)
        {
            return;
        }
        _init = true;
    }


    /// <summary>
    /// At t = 0.5, start, control and end are weighted 0.25, 0.5 and 0.25, which gives (0.25, 0.5,
    /// 0) with the defaults. time is not clamped, so values outside 0 to 1 extrapolate.
    /// </summary>
    public Vector3 CalculatePoint(float time)
    {
        float tzero = 1 - time;
        float tsq = (time * time);
        Vector3 p = tzero * tzero * _start;
        p += (2 * tzero * time) * _control;
        p += tsq * _end;

        return transform.TransformPoint(p);
    }

}
