/*
 * Jitters the task camera around an origin on every frame by a random offset of up to magnitude
 * times the multiplier set through Shake; a multiplier of 0 holds the camera at the origin.
 */
using UnityEngine;

public class TaskCameraShaker : MonoBehaviour
{
    [SerializeField]
    private float _magnitude = 1;
    [SerializeField]
    private Transform _origin = null;
    private float _multiplier = 0;

    public void Shake(float amount) {
        _multiplier = amount;
    }

    private void Update() {
        // The camera is positioned every frame even at zero shake, so it keeps following the
        // origin transform.
        TasksManager.Instance.TaskCamera.transform.position = _origin.position + Random.insideUnitSphere * _magnitude * _multiplier;
    }
}
