// Stand-in for Unity's engine loop (Unity can't be had here): object registry, lifecycle messages, frames, Destroy, prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        private static readonly List<GameObject> _live = new List<GameObject>();
        private static readonly List<GameObject> _held = new List<GameObject>();
        private static readonly List<(Object obj, double time)> _pendingDestroy = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static int _assetDepth, _suspend;
        private static bool _inFrame;
        private static string _dataPath;

        public static event Action OnReset;

        public static string DataPath
        {
            get => _dataPath ?? Path.Combine(AppContext.BaseDirectory, "PersistentData");
            set
            {
                _dataPath = value;
                PlayerPrefs.Drop();
            }
        }

        // Builds an asset: the prefab and every GameObject made while build runs are never awoken nor found.
        public static GameObject CreatePrefab(string name, Action<GameObject> build = null)
        {
            _assetDepth++;
            try
            {
                var go = new GameObject(name);
                build?.Invoke(go);
                Resources.Register(name, go);
                return go;
            }
            finally
            {
                _assetDepth--;
            }
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void RunSeconds(float seconds) => Step(Mathf.Max(1, Mathf.RoundToInt(seconds / Time.fixedDeltaTime)));

        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            for (float t = 0; !condition(); t += Time.fixedDeltaTime)
            {
                if (t >= maxSeconds) return false;
                Frame();
            }
            return true;
        }

        public static void Reset()
        {
            _suspend = 0;
            _held.Clear();
            _inFrame = false;
            foreach (GameObject go in _live.Where(g => g._transform._parent == null).ToArray()) DestroyObject(go);
            _live.Clear();
            _pendingDestroy.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _pendingScenes.Clear();
            _triggerPairs.Clear();
            ResetScenes();
            SceneManagement.SceneManager.DropHandlers();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Drop();
            Resources.ReloadAssets();
            Screen.fullScreen = true;
            Application.targetFrameRate = -1;
            OnReset?.Invoke();
        }

        private static void Frame()
        {
            _inFrame = true;
            Time.Advance();
            Input.NextFrame();
            RunStarts();
            // Unity may run FixedUpdate and physics zero or several times a frame from accumulated
            // time; this stub runs them exactly once per frame, or not at all while timeScale is
            // not above 0.
            if (Time.timeScale > 0)
            {
                Broadcast("FixedUpdate");
                PhysicsStep();
                RunStarts();
            }
            Broadcast("Update");
            ResumeCoroutines();
            RunInvokes();
            Broadcast("LateUpdate");
            for (int guard = 0; guard < 100 && (_pendingScenes.Count > 0 || _pendingDestroy.Any(p => p.time <= Time.timeAsDouble)); guard++)
            {
                foreach (var p in _pendingDestroy.Where(p => p.time <= Time.timeAsDouble).ToArray())
                {
                    _pendingDestroy.Remove(p);
                    DestroyObject(p.obj);
                }
                var scenes = _pendingScenes.ToArray();
                _pendingScenes.Clear();
                foreach (Action load in scenes) load();
            }
            _inFrame = false;
        }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            if (_assetDepth > 0)
            {
                go._isAsset = true;
                return;
            }
            go._scene = CurrentSceneHandle;
            _live.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects(bool includeInactive)
            => _live.Where(g => !g._destroyed && (includeInactive || g.activeInHierarchy)).ToArray();

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            var gos = LiveObjects(includeInactive);
            if (type == typeof(GameObject) || type == typeof(Object)) return gos;
            return gos.SelectMany(g => g._components).Where(c => !c._destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        private static IEnumerable<Component> LiveComponents()
            => LiveObjects(false).SelectMany(g => g._components.ToArray()).ToArray();

        // ---- lifecycle ----

        internal static void ComponentAdded(Component c)
        {
            GameObject go = c._gameObject;
            if (go._isAsset) return;
            if (_suspend > 0) _held.Add(go);
            else if (go.activeInHierarchy) Wake(c);
        }

        internal static Component MakeRect(GameObject go)
        {
            Transform old = go._transform;
            var rect = new RectTransform { _gameObject = go };
            rect.CopyFrom(old);
            rect._parent = old._parent;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rect;
            foreach (Transform child in old._children)
            {
                child._parent = rect;
                rect._children.Add(child);
            }
            go._components[go._components.IndexOf(old)] = rect;
            go._transform = rect;
            old._destroyed = true;
            return rect;
        }

        private static void Wake(Component c)
        {
            if (c._destroyed) return;
            if (!c._awoken)
            {
                c._awoken = true;
                SendMessage(c, "Awake");
            }
            if (!c._destroyed && !c._enableSent && c.IsEnabled && c._gameObject.activeInHierarchy)
            {
                c._enableSent = true;
                SendMessage(c, "OnEnable");
            }
        }

        private static void WakeTree(GameObject go)
        {
            if (go._isAsset || !go.activeInHierarchy) return;
            foreach (Component c in go._components.ToArray()) Wake(c);
            foreach (Transform child in go._transform._children.ToArray()) WakeTree(child.gameObject);
        }

        private static void DisableTree(GameObject go)
        {
            foreach (Component c in go._components.ToArray()) Disable(c);
            foreach (Transform child in go._transform._children.ToArray())
                if (child.gameObject._activeSelf) DisableTree(child.gameObject);
        }

        private static void Disable(Component c)
        {
            if (c is MonoBehaviour mb) StopCoroutines(mb);
            if (!c._enableSent) return;
            c._enableSent = false;
            SendMessage(c, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (go._isAsset || now == wasActive) return;
            if (!now) DisableTree(go);
            else if (_suspend > 0) _held.Add(go);
            else WakeTree(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            GameObject go = b._gameObject;
            if (go == null || go._isAsset || !b._awoken || !go.activeInHierarchy) return;
            if (b.enabled && !b._enableSent)
            {
                b._enableSent = true;
                SendMessage(b, "OnEnable");
            }
            else if (!b.enabled && b._enableSent)
            {
                b._enableSent = false;
                SendMessage(b, "OnDisable");
            }
        }

        // Holds Awake/OnEnable back while a scene is built or a clone is made, then wakes what was held.
        private static void Suspend() => _suspend++;
        private static void Resume()
        {
            if (--_suspend > 0) return;
            var held = _held.ToArray();
            _held.Clear();
            foreach (GameObject go in held) WakeTree(go);
        }

        private static void RunStarts()
        {
            foreach (Component c in LiveComponents())
            {
                if (c._started || !c._awoken || c._destroyed || !c.IsEnabled || !c._gameObject.activeInHierarchy) continue;
                c._started = true;
                if (SendMessage(c, "Start") is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
        }

        private static void Broadcast(string message)
        {
            foreach (Component c in LiveComponents())
                if (c._started && !c._destroyed && c.IsEnabled && c._gameObject.activeInHierarchy) SendMessage(c, message);
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (_methods.TryGetValue((type, name, args), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
            return _methods[(type, name, args)] = found;
        }

        // Calls a message by name (any access level); an exception is logged, as Unity does, and the caller goes on.
        internal static object SendMessage(Object target, string name, object arg = null)
        {
            MethodInfo m = FindMethod(target.GetType(), name, arg == null ? 0 : 1);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, arg == null ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
                return null;
            }
        }

        // ---- destroy ----

        internal static void Destroy(Object obj, float t)
        {
            if (obj is null || obj._destroyed) return;
            if (t > 0 || _inFrame) _pendingDestroy.Add((obj, Time.timeAsDouble + t));
            else DestroyObject(obj);
        }

        /// <summary>
        /// An object that is neither a GameObject nor a Component, such as a ScriptableObject, is
        /// only marked destroyed: unlike Unity, it gets no OnDisable or OnDestroy.
        /// </summary>
        private static void DestroyObject(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                go._transform._parent?._children.Remove(go._transform);
                DestroyTree(go);
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c._gameObject._components.Remove(c);
            }
            else obj._destroyed = true;
        }

        private static void DestroyTree(GameObject go)
        {
            // As in Unity, a component's OnDestroy still finds its siblings: all are marked destroyed afterwards.
            Component[] components = go._components.ToArray();
            foreach (Component c in components) DestroyComponent(c, false);
            foreach (Component c in components) c._destroyed = true;
            foreach (Transform child in go._transform._children.ToArray()) DestroyTree(child.gameObject);
            _live.Remove(go);
            go._destroyed = true;
        }

        private static void DestroyComponent(Component c, bool mark = true)
        {
            if (c._destroyed) return;
            Disable(c);
            if (c._awoken)
            {
                c._awoken = false;
                SendMessage(c, "OnDestroy");
            }
            if (c is MonoBehaviour mb) CancelInvoke(mb);
            c._destroyed = mark;
        }
    }
}
