// Stand-in for Unity's coroutines, yield instructions and Invoke timers (Unity can't be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) => _seconds = seconds;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done;
        // What the routine waits for: 0 next frame, 3 time, 4 another routine/operation.
        internal int _wait;
        internal long _frame;
        internal double _time;
        internal object _on;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Unity calls a handler that is added after the operation has completed right away; this
        /// plain event only reaches handlers added before Finish runs.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Finish()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public static partial class Engine
    {
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, double time)> _invokes
            = new List<(MonoBehaviour, string, double)>();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { _owner = owner };
            co._stack.Push(routine);
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in _coroutines.Where(c => c._owner == (object)owner).ToArray()) Finish(co);
        }

        private static void Finish(Coroutine co)
        {
            co._done = true;
            _coroutines.Remove(co);
        }

        // Runs the routine up to its next yield and records what it waits for.
        private static void Advance(Coroutine co)
        {
            while (!co._done)
            {
                if (co._stack.Count == 0)
                {
                    Finish(co);
                    return;
                }
                IEnumerator top = co._stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co._owner);
                    Finish(co);
                    return;
                }
                if (co._done) return;
                if (!moved)
                {
                    co._stack.Pop();
                    continue;
                }
                object y = top.Current;
                co._on = null;
                switch (y)
                {
                    case WaitForSeconds w:
                        co._wait = 3;
                        co._time = Time.timeAsDouble + w._seconds;
                        return;
                    case Coroutine _:
                    case AsyncOperation _:
                        co._wait = 4;
                        co._on = y;
                        return;
                    case IEnumerator nested:
                        co._stack.Push(nested);
                        continue;
                    // Every other yielded value, null included, resumes on the next frame after
                    // Update, even one that Unity would resume at a fixed step or at the end of
                    // the frame.
                    default:
                        co._wait = 0;
                        co._frame = Time.frameCount + 1;
                        return;
                }
            }
        }

        // After Update.
        private static void ResumeCoroutines()
        {
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (co._done) continue;
                bool ready = co._wait == 0 ? Time.frameCount >= co._frame :
                    co._wait == 3 ? Time.timeAsDouble >= co._time - 1e-5 :
                    co._wait == 4 && (co._on is Coroutine c ? c._done : ((AsyncOperation)co._on).isDone);
                if (ready) Advance(co);
            }
        }

        /// <summary>
        /// Unity logs an error when the named method can't be invoked; here a name that matches no
        /// parameterless method is skipped silently when its time comes.
        /// </summary>
        internal static void AddInvoke(MonoBehaviour owner, string method, float time)
            => _invokes.Add((owner, method, Time.timeAsDouble + time));

        internal static void CancelInvoke(MonoBehaviour owner)
            => _invokes.RemoveAll(i => i.owner == (object)owner);

        private static void RunInvokes()
        {
            foreach (var inv in _invokes.ToArray())
            {
                if (!_invokes.Contains(inv) || Time.timeAsDouble < inv.time - 1e-5) continue;
                _invokes.Remove(inv);
                if (!inv.owner._destroyed) SendMessage(inv.owner, inv.method);
            }
        }
    }
}
