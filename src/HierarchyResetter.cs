/*
 * Records the local pose and active state of child transforms once, on the first enable, and
 * restores them on every enable after that. Because Init runs inside OnEnable just before the
 * reset loop, the first enable writes back the values it has just read.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Resets hierarchy to its initial value after enabling.
/// </summary>
public class HierarchyResetter : MonoBehaviour
{
    [SerializeField] private bool _ignoreThis = true;

    private TransformData[] _hierarchy;
    /// <summary>
    /// Guards Init so the snapshot is taken only once per component instance.
    /// </summary>
    private bool _init;

    /// <summary>
    /// Fetches all transform data.
    /// </summary>
    private void Init ()
    {
        if (_init)
            return;

        _init = true;

        // This call skips inactive children by default, so only children active at the first
        // enable are recorded, and children added later are never tracked.
        List<Transform> transforms = new List<Transform>(GetComponentsInChildren<Transform>());

        if (_ignoreThis)
            transforms.Remove(transform);

        _hierarchy = new TransformData[transforms.Count];

        for (int i = 0; i < _hierarchy.Length; i++)
        {
            _hierarchy[i] = new TransformData(transforms[i]);
        }
    }

    private void OnEnable()
    {
        Init();

        for (int i = 0; i < _hierarchy.Length; i++)
        {
            _hierarchy[i].Reset();
        }
    }

    /// <summary>
    /// Contains transform references.
    /// </summary>
    [System.Serializable]
    public class TransformData
    {
        private Transform _transform;
        private Vector3 _position;
        private Quaternion _rotation;
        private bool _enabled;

        /// <summary>
        /// Stores positon, rotation, and hierarchy active state.
        /// </summary>
        public TransformData(Transform trans)
        {
            _transform = trans;
            _position = _transform.localPosition;
            _rotation = _transform.localRotation;
            _enabled = _transform.gameObject.activeSelf;
        }

        /// <summary>
        /// Resets values.
        /// </summary>
        public void Reset ()
        {
            _transform.localPosition = _position;
            _transform.localRotation = _rotation;
            // Restoring the active state can switch a child on or off, which runs that child's own
            // enable or disable callbacks.
            _transform.gameObject.SetActive(_enabled);
        }
    }
}
