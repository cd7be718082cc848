using UnityEngine;

/// <summary>
/// Follow target and stretch cilinder from current position to target.
/// </summary>
public class PivotFollow : MonoBehaviour
{
    [SerializeField]
    private Transform _target;
    [SerializeField]
    private float _scaleMultiplier = 1;

    private void LateUpdate()
    {
        Vector3 dir = _target.position - transform.position;

        // LookAt points the z axis at the target, so the z scale stretches along the line to it.
        transform.LookAt(_target, Vector3.up);

        Vector3 scale = transform.localScale;

        // Scale z is the distance times the multiplier; for example, 4 units and 0.5 give 2.
        scale.z = dir.magnitude * _scaleMultiplier;

        transform.localScale = scale;
    }
}
