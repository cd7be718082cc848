// Stand-in for UnityEngine.Events (Unity can't be had here): UnityAction and UnityEvent with runtime and persistent
// listeners; UnityEditor.Events.UnityEventTools lets the host add persistent ones (the editor's part in Unity).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // A listener set in the editor: serialized, so Instantiate copies it and re-points a target inside the copy.
    // A dynamic one takes the event's own argument instead of a fixed one.
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal Object _target;
        [SerializeField] internal string _method, _parameter;
        [SerializeField] internal object _argument;
        [SerializeField] internal bool _dynamic;

        internal void Invoke(object eventArgument)
        {
            if (!_target) return;
            Type[] types = _parameter == null ? Type.EmptyTypes : new[] { Type.GetType(_parameter) };
            MethodInfo m = _target.GetType().GetMethod(_method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
            m.Invoke(_target, _parameter == null ? null : new[] { _dynamic ? eventArgument : _argument });
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> _persistentCalls = new List<PersistentCall>();

        internal void AddPersistent(Delegate call, object argument, bool dynamic = false)
        {
            ParameterInfo[] parameters = call.Method.GetParameters();
            _persistentCalls.Add(new PersistentCall
            {
                _target = call.Target as Object ?? throw new ArgumentException("A persistent listener calls a method of a UnityEngine.Object"),
                _method = call.Method.Name,
                _parameter = parameters.Length == 0 ? null : parameters[0].ParameterType.AssemblyQualifiedName,
                _argument = argument,
                _dynamic = dynamic
            });
        }

        // Persistent listeners are called first, as in Unity.
        protected void InvokePersistent(object eventArgument = null)
        {
            foreach (PersistentCall call in _persistentCalls.ToArray())
            {
                call.Invoke(eventArgument);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        // Runtime listeners are not serialized, so a copied event starts without them (as in Unity).
        private List<UnityAction> _calls;

        public void AddListener(UnityAction call) => (_calls ??= new List<UnityAction>()).Add(call);

        public void RemoveAllListeners() => _calls?.Clear();

        public void Invoke()
        {
            InvokePersistent();
            if (_calls == null)
            {
                return;
            }
            // A snapshot, so listeners added or removed while invoking don't disturb this call.
            foreach (UnityAction call in _calls.ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private List<UnityAction<T0>> _calls;

        public void AddListener(UnityAction<T0> call) => (_calls ??= new List<UnityAction<T0>>()).Add(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            if (_calls == null)
            {
                return;
            }
            foreach (UnityAction<T0> call in _calls.ToArray())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    // Stand-in for the editor's UnityEventTools: the host wires persistent listeners with it (a scene's or prefab's).
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => unityEvent.AddPersistent(call, null);

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument) => unityEvent.AddPersistent(call, argument);

        // A dynamic listener: called with the event's own argument.
        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => unityEvent.AddPersistent(call, null, true);
    }
}
