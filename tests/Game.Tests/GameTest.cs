using System;
using System.IO;
using System.Reflection;
using CyviRa.Saving;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a fresh run of the game: no objects, no saved data, the host's scenes and prefabs
/// registered.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Engine.DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
        if (Directory.Exists(Engine.DataPath)) Directory.Delete(Engine.DataPath, true);
        Restart();
        UnityEngine.Random.InitState(1);
        Scenes.Register();
    }

    /// <summary>
    /// As if the game were closed and started again: the engine drops every object, the settings and the
    /// unsaved preferences; only what was saved to disk stays.
    /// </summary>
    protected static void Restart()
    {
        Engine.Reset();
        typeof(SaveManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    public void Dispose()
    {
        Engine.Reset();
    }
}
