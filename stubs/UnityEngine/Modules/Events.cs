// Stand-in for UnityEngine.Events (Unity can't be had here): UnityAction and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        // Runtime listeners are not serialized, so a copied event starts without them (as in Unity).
        private List<UnityAction> _calls;

        public void AddListener(UnityAction call) => (_calls ??= new List<UnityAction>()).Add(call);

        public void RemoveListener(UnityAction call) => _calls?.RemoveAll(c => c == call);

        public void RemoveAllListeners() => _calls?.Clear();

        public void Invoke()
        {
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
    public class UnityEvent<T0>
    {
        private List<UnityAction<T0>> _calls;

        public void AddListener(UnityAction<T0> call) => (_calls ??= new List<UnityAction<T0>>()).Add(call);

        public void RemoveListener(UnityAction<T0> call) => _calls?.RemoveAll(c => c == call);

        public void RemoveAllListeners() => _calls?.Clear();

        public void Invoke(T0 arg0)
        {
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
