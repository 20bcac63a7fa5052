using System;
using System.IO;
using CSync.Lib;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test from Host's round. The plug-in loads once per run, from a fresh config folder holding a
/// file saved before it loaded, with a key that nothing binds.
/// </summary>
static class Round
{
    public static string ConfigFile;

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void LoadOnce()
    {
        BepInEx.Paths.BepInExRootPath = Path.Combine(Path.GetTempPath(), "slidingcompany-tests-" + Guid.NewGuid().ToString("N"));
        ConfigFile = Path.Combine(BepInEx.Paths.ConfigPath, "CyveDex.SlidingCompany.cfg");
        Directory.CreateDirectory(BepInEx.Paths.ConfigPath);
        File.WriteAllText(ConfigFile, "[Audio]\nSlideVolume = 0.5\n\n[Hits]\nPlayerHitMode = Tackle\nRetiredKey = 2\n");
        new Host();
    }

    public static Host New(int players = 1)
    {
        UnityEngine.Random.InitState(7);
        Host.Sprint(false);
        var host = new Host(players);
        host.Frames(2);
        return host;
    }

    /// <summary>
    /// Sprints for a second, then presses the slide key for one frame and lets go of everything.
    /// </summary>
    public static void SlideFromSprint(Host host, Key key = Key.LeftCtrl)
    {
        Host.Sprint(true);
        host.Frames(50);
        Tap(host, key);
        Host.Sprint(false);
    }

    public static void Tap(Host host, Key key)
    {
        Host.Key(key, true);
        host.Frames(1);
        Host.Key(key, false);
    }

    /// <summary>
    /// Sets a synced value for one test and puts it back when disposed.
    /// </summary>
    public static IDisposable Set<T>(SyncedEntry<T> entry, T value) => Set(entry.Entry, value);

    public static IDisposable Set<T>(BepInEx.Configuration.ConfigEntry<T> entry, T value)
    {
        T old = entry.Value;
        entry.Value = value;
        return new Undo(() => entry.Value = old);
    }

    /// <summary>
    /// Puts a player on a spot facing a heading (degrees from +z) and lets a frame pass.
    /// </summary>
    public static void Place(Host host, PlayerControllerB player, Vector3 position, float heading)
    {
        player.transform.position = position;
        player.transform.rotation = Quaternion.Euler(0, heading, 0);
        host.Frames(1);
    }

    /// <summary>
    /// Speed lost over the frames, as a rate per second.
    /// </summary>
    public static float Loss(Host host, int frames)
    {
        float before = host.Slide.GetSlideSpeed();
        host.Frames(frames);
        return (before - host.Slide.GetSlideSpeed()) / (frames * Host.FrameTime);
    }

    sealed class Undo : IDisposable
    {
        readonly Action action;
        public Undo(Action action) => this.action = action;
        public void Dispose() => action();
    }
}
