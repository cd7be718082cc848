using UnityEngine;

/// <summary>
/// Object looking at the forward movement vector when traveling.
/// </summary>
public class LookDirection : MonoBehaviour
{
    [SerializeField]
    private float _rotationSpeed = 90;

    private Vector3 _previousPosition;

    private void Start()
    {
        _previousPosition = transform.position;
    }

    private void LateUpdate()
    {
        Vector3 forward = transform.position - _previousPosition;

        // The motion is projected onto the plane facing the local right axis and then scaled up,
        // so tiny moves are not treated as zero.
        forward = Vector3.ProjectOnPlane(forward, -transform.right) * 1000;

        // The previous position is updated every frame, so the heading comes from the move since
        // the last frame.
        if (!Mathf.Approximately(forward.sqrMagnitude, 0))
        {
            transform.rotation = Quaternion.LookRotation(forward);
        }
        _previousPosition = transform.position;
    }
}
