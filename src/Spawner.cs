/*
 * Instantiates a random prefab from the list at a random local spawn point, jittered by up to the
 * max offset, and parents it to this object; the points are drawn as gizmos while the object is
 * selected.
 */
using UnityEngine;

/// <summary>
/// Spawns random objects at random spawn points.
/// </summary>
public class Spawner : MonoBehaviour
{
    [SerializeField] private GameObject[] _spawneables;
    [SerializeField] private Vector3[] _spawnPoints;
    [SerializeField] private float _maxOffset = 1;

    /// <summary>
    /// Spawn a random spawneable object.
    /// </summary>
    public void Spawn()
    {
        GameObject spawneable = _spawneables[Random.Range(0, _spawneables.Length)];
        Vector3 point = _spawnPoints[Random.Range(0, _spawnPoints.Length)];

        // The jitter is added before TransformPoint, so it is in local units and scales with this
        // object's transform.
        point += Random.insideUnitSphere * _maxOffset;

        Instantiate(spawneable, transform.TransformPoint(point), spawneable.transform.rotation, transform).gameObject.SetActive(true);
    }

    private void OnDrawGizmosSelected()
    {
        if (_spawnPoints == null)
            return;

        Gizmos.color = Color.green;

        for (int i = 0; i < _spawnPoints.Length; i++)
        {
            Gizmos.DrawCube(transform.TransformPoint(_spawnPoints[i]), Vector3.one * 0.5f);
        }
    }
}
