// Stand-in for UnityEngine.SceneManagement (Unity can't be had here): scenes are build actions the host registers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int _handle;
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool IsValid() => _handle != 0;
        public static bool operator ==(Scene a, Scene b) => a._handle == b._handle;
        public static bool operator !=(Scene a, Scene b) => a._handle != b._handle;
        public override bool Equals(object other) => other is Scene s && s._handle == _handle;
        public override int GetHashCode() => _handle;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => Engine.ActiveScene;
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.LoadScene(Engine.SceneIndex(sceneName), mode);
        /// <summary>
        /// The load runs at once outside a frame, or when the current frame ends inside one, and
        /// the operation finishes with it; Unity's asynchronous load instead spreads its work over
        /// later frames.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Engine.LoadScene(sceneBuildIndex, mode);
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => Engine.UnloadScene(s => s.buildIndex == sceneBuildIndex);

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) => sceneLoaded?.Invoke(scene, mode);
        // A restarted game starts with no handlers (those of the previous run's objects are gone).
        internal static void DropHandlers() => sceneLoaded = null;
    }
}

namespace UnityEngine
{
    public static partial class Engine
    {
        private static readonly List<(string name, Action build)> _sceneRegistry = new List<(string, Action)>();
        private static readonly List<Scene> _loadedScenes = new List<Scene>();
        private static readonly List<Action> _pendingScenes = new List<Action>();
        private static int _nextSceneHandle = 1;
        private static Scene _active, _building;

        internal static readonly int DontDestroyScene = 1;

        static Engine() => ResetScenes();

        // Scenes get build indexes in registration order; registering a name again replaces its build.
        public static void RegisterScene(string name, Action build)
        {
            int i = SceneIndex(name);
            if (i >= 0) _sceneRegistry[i] = (name, build);
            else _sceneRegistry.Add((name, build));
        }

        private static void ResetScenes()
        {
            _loadedScenes.Clear();
            _nextSceneHandle = 1;
            _loadedScenes.Add(NewScene("DontDestroyOnLoad", -1));
            _active = NewScene("", -1);
            _loadedScenes.Add(_active);
            _building = default;
        }

        private static Scene NewScene(string name, int index) => new Scene { _handle = _nextSceneHandle++, name = name, buildIndex = index };

        internal static int SceneIndex(string name) => _sceneRegistry.FindIndex(s => s.name == name);
        internal static Scene ActiveScene => _active;
        private static int CurrentSceneHandle => _building.IsValid() ? _building._handle : _active._handle;

        internal static GameObject[] RootsOf(int handle)
            => _live.Where(g => !g._destroyed && g._transform._parent == null && g._scene == handle).ToArray();

        internal static AsyncOperation LoadScene(int index, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            if (index < 0 || index >= _sceneRegistry.Count)
            {
                Debug.LogError($"Scene with build index {index} couldn't be loaded because it has not been added to the build settings");
                return op;
            }
            Action load = () =>
            {
                var (name, build) = _sceneRegistry[index];
                if (mode == LoadSceneMode.Single)
                {
                    foreach (GameObject go in _live.Where(g => g._transform._parent == null && g._scene != DontDestroyScene).ToArray()) DestroyObject(go);
                    _loadedScenes.RemoveAll(s => s._handle != DontDestroyScene);
                }
                Scene scene = NewScene(name, index);
                _loadedScenes.Add(scene);
                if (mode == LoadSceneMode.Single)
                {
                    _active = scene;
                    Time.LevelLoaded();
                }
                Scene before = _building;
                _building = scene;
                Suspend();
                try
                {
                    build?.Invoke();
                }
                finally
                {
                    _building = before;
                    Resume();
                }
                op.Finish();
                SceneManager.RaiseLoaded(scene, mode);
            };
            if (_inFrame) _pendingScenes.Add(load);
            else load();
            return op;
        }

        internal static AsyncOperation UnloadScene(Func<Scene, bool> match)
        {
            var op = new AsyncOperation();
            Action unload = () =>
            {
                Scene scene = _loadedScenes.FirstOrDefault(s => s._handle != DontDestroyScene && match(s));
                if (!scene.IsValid()) return;
                foreach (GameObject go in RootsOf(scene._handle)) DestroyObject(go);
                _loadedScenes.Remove(scene);
                if (_active == scene) _active = _loadedScenes.LastOrDefault(s => s._handle != DontDestroyScene);
                op.Finish();
            };
            if (_inFrame) _pendingScenes.Add(unload);
            else unload();
            return op;
        }
    }
}
