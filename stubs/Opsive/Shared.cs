// Small working replacement for Opsive's shared helpers (the library can't be had here), written from the project's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Opsive.Shared.Game
{
    public static class GameObjectExtensions
    {
        public static T GetCachedComponent<T>(this GameObject gameObject)
        {
            return gameObject.GetComponent<T>();
        }
    }

    // Runs callbacks after a delay, at the fixed step, from a hidden object kept across scenes.
    public static class SchedulerBase
    {
        private static SchedulerRunner _runner;

        public static void ScheduleFixed(float delay, Action action)
        {
            if (!_runner)
            {
                GameObject host = new GameObject("Scheduler");
                UnityEngine.Object.DontDestroyOnLoad(host);
                _runner = host.AddComponent<SchedulerRunner>();
            }
            _runner.Add(Time.time + delay, action);
        }
    }

    public class SchedulerRunner : MonoBehaviour
    {
        private readonly List<(float time, Action action)> _events = new List<(float, Action)>();

        internal void Add(float time, Action action)
        {
            _events.Add((time, action));
        }

        private void FixedUpdate()
        {
            for (int i = 0; i < _events.Count; i++)
            {
                if (_events[i].time <= Time.time)
                {
                    Action action = _events[i].action;
                    _events.RemoveAt(i--);
                    action();
                }
            }
        }
    }
}

namespace Opsive.Shared.Input.ControlFreak
{
    // The player's input source; while it is disabled the locomotion handler reads no input.
    public class ControlFreakInput : MonoBehaviour
    {
    }
}
