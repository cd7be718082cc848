// Stand-in for UnityEngine's Component, Behaviour, MonoBehaviour and ScriptableObject (Unity can't be had here).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;
        internal bool _awoken, _started, _enableSent;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?._transform;
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();

        // Whether lifecycle messages reach this component now (Behaviour adds its enabled flag).
        internal virtual bool IsEnabled => true;
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => _enabled && _gameObject != null && _gameObject.activeInHierarchy;
        internal override bool IsEnabled => _enabled;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Unlike Unity's MonoBehaviour, this stub has no StopCoroutine, CancelInvoke or
        /// InvokeRepeating, and no StartCoroutine overload that takes a method name.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this);

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.FillDefaults(so);
            Engine.SendMessage(so, "Awake");
            Engine.SendMessage(so, "OnEnable");
            return so;
        }
    }
}
