using UnityEngine;

namespace CyviRa.Saving
{
    /// <summary>
    /// Asset naming a saved value: its key and its value before anything was saved.
    /// </summary>
    public abstract class SaveableAsset<T> : ScriptableObject
    {
        [SerializeField] private string _key;
        [SerializeField] private T _default;

        public Saveable<T> Saveable => SaveManager.Instance.GetSaveable(_key, _default);
        public T Value => Saveable.Value;
    }
}
