using System.Collections.Generic;
using UnityEngine;

namespace CyviRa.Tools
{
    /// <summary>
    /// Scene object that calls ManagedUpdate from its Update and ManagedFixedUpdate from its
    /// FixedUpdate on every registered IUpdateable. Objects may register or leave during the calls.
    /// </summary>
    public class UpdateManager : MonoBehaviour
    {
        private static UpdateManager _instance;
        // Null when the scene holds no UpdateManager; callers then skip registering.
        public static UpdateManager Instance => _instance != null ? _instance : (_instance = FindObjectOfType<UpdateManager>());

        private readonly List<IUpdateable> _updateables = new List<IUpdateable>();
        private readonly List<IUpdateable> _fixedUpdateables = new List<IUpdateable>();
        private int _updateIndex;
        private int _fixedIndex;

        private void Awake()
        {
            _instance = this;
        }

        private void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
        }

        /// <summary>
        /// updateOnly: the object gets ManagedUpdate calls but no ManagedFixedUpdate calls.
        /// </summary>
        public void AddUpdateable(IUpdateable updateable, bool updateOnly = false)
        {
            if (_updateables.Contains(updateable))
                return;

            _updateables.Add(updateable);
            if (!updateOnly)
                _fixedUpdateables.Add(updateable);
        }

        public void RemoveUpdateable(IUpdateable updateable)
        {
            Remove(_updateables, updateable, ref _updateIndex);
            Remove(_fixedUpdateables, updateable, ref _fixedIndex);
        }

        // Steps the running loop's index back when an entry at or before it leaves, so none is skipped.
        private static void Remove(List<IUpdateable> list, IUpdateable updateable, ref int index)
        {
            int i = list.IndexOf(updateable);
            if (i < 0)
                return;

            list.RemoveAt(i);
            if (i <= index)
                index--;
        }

        private void Update()
        {
            for (_updateIndex = 0; _updateIndex < _updateables.Count; _updateIndex++)
            {
                _updateables[_updateIndex].ManagedUpdate();
            }
        }

        private void FixedUpdate()
        {
            for (_fixedIndex = 0; _fixedIndex < _fixedUpdateables.Count; _fixedIndex++)
            {
                _fixedUpdateables[_fixedIndex].ManagedFixedUpdate();
            }
        }
    }
}
