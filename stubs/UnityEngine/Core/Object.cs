// Stand-in for UnityEngine.Object (Unity can't be had here): names, the "destroyed is null" test, Instantiate, Destroy, Find.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private int _id = ++_nextId;
        internal string _name = "";
        internal bool _destroyed;

        public string name
        {
            get => this is Component c && c._gameObject != null ? c._gameObject._name : _name;
            set
            {
                if (this is Component c && c._gameObject != null) c._gameObject._name = value;
                else _name = value;
            }
        }

        public int GetInstanceID() => _id;
        internal void Renew()
        {
            _id = ++_nextId;
            _destroyed = false;
        }
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;
        public override int GetHashCode() => _id;

        private static bool IsNull(Object o) => o is null || o._destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Engine.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Engine.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Engine.Clone(original, parent, true, position, rotation);

        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null && !go._isAsset) go.transform.root.gameObject._scene = Engine.DontDestroyScene;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
            => Engine.FindAll(typeof(T), includeInactive).Cast<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
            => Engine.FindAll(typeof(T), includeInactive).Cast<T>().ToArray();
    }
}
