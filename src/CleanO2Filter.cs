/*
 * Cleaning task: opening spawns clones of a template object at random points around a spawn area.
 * CleanLitter destroys the clones one at a time and completes and closes the task once none
 * remain.
 */
using System.Collections.Generic;
using UnityEngine;

public class CleanO2Filter : BaseTask
{
    [SerializeField]
    private int _spawnAmount = 5;
    [SerializeField]
    private Transform _spawnArea = null;
    [SerializeField]
    private MouseDragable _cleanablePrefab = null;
    private List<GameObject> _spawned = new List<GameObject>();

    [Space]
    [Header("Audio")]
    [SerializeField]
    private AudioSource _cleanAudio;

    protected override void InternalOpen() {
        // The template is active only while it is being cloned, so the clones start active while
        // the template stays hidden. The clones share the template's rotation and parent.
        _cleanablePrefab.gameObject.SetActive(true);
        // Set on the template so every clone copies it, which limits how fast overlapping clones
        // push apart.
        _cleanablePrefab.GetComponent<Rigidbody>().maxDepenetrationVelocity = 1;
        for (int i = 0; i < _spawnAmount; i++) {
            var clone = Instantiate(_cleanablePrefab, GetRandomPoint(), _cleanablePrefab.transform.rotation, _cleanablePrefab.transform.parent);
            _spawned.Add(clone.gameObject);
        }
        _cleanablePrefab.gameObject.SetActive(false);
    }

    Vector3 GetRandomPoint() {
        // A point in the unit sphere is mapped through the spawn area's transform, so that
        // transform's position, rotation and scale shape the region.
        var point = Random.insideUnitSphere;
        return _spawnArea.TransformPoint(point);
    }

    public void CleanLitter(GameObject target) {
        // Only clones spawned by this task count; any other object passed in is ignored.
        if (_spawned.Contains(target)) {
            _spawned.Remove(target);
            Destroy(target);

            if (_spawned.Count == 0) {
                Complete();
                CommandOpen(false, true);
            }

            _cleanAudio?.Play();
            
        }
    }
    private void OnDrawGizmos() {
        if (_spawnArea) {
            // Radius is the length of the scale vector; for example, a scale of (1,1,1) draws a
            // radius of about 1.73.
            Gizmos.DrawWireSphere(_spawnArea.position, _spawnArea.localScale.magnitude);
        }
    }
}
