// Stand-in for the LeanTween tweening library (global namespace: LeanTween, LTDescr), reduced to the delayed calls
// the game uses: delayedCall runs its action once after that much game time (real time, Time.realtimeSinceStartup,
// after setUseEstimatedTime(true), as the library does); cancel drops it. Driven by the engine stand-in's frames
// (EngineHost.Updated); pending calls are dropped on EngineHost.Reset.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LeanTween
{
    private static readonly List<LTDescr> pending = new List<LTDescr>();
    private static int lastId;

    static LeanTween()
    {
        EngineHost.Updated += Update;
        EngineHost.Resetting += () => pending.Clear();
    }

    /// <summary>Runs callback once, delay seconds of game time from now.</summary>
    public static LTDescr delayedCall(float delay, Action callback)
    {
        var descr = new LTDescr(++lastId, delay, callback);
        pending.Add(descr);
        return descr;
    }

    /// <summary>Drops the delayed call with that id; an unknown id (e.g. -1) does nothing.</summary>
    public static void cancel(int id)
    {
        pending.RemoveAll(d => d.id == id);
    }

    private static void Update()
    {
        // Calls made from a callback wait for the next frame.
        foreach (var descr in pending.ToArray())
        {
            // Cancelled by an earlier callback of this frame.
            if (!pending.Contains(descr))
            {
                continue;
            }
            if (descr.Due())
            {
                pending.Remove(descr);
                descr.callback();
            }
        }
    }
}

public class LTDescr
{
    public int id { get; private set; }

    internal readonly Action callback;
    private readonly float delay;
    private readonly float startTime;
    private readonly float startRealTime;
    private bool useEstimatedTime;

    internal LTDescr(int id, float delay, Action callback)
    {
        this.id = id;
        this.delay = delay;
        this.callback = callback;
        startTime = Time.time;
        startRealTime = Time.realtimeSinceStartup;
    }

    /// <summary>Counts the delay in real time (it runs on while the game is paused, timeScale 0) when true.</summary>
    public LTDescr setUseEstimatedTime(bool useEstimatedTime)
    {
        this.useEstimatedTime = useEstimatedTime;
        return this;
    }

    internal bool Due()
    {
        return useEstimatedTime
            ? Time.realtimeSinceStartup - startRealTime >= delay
            : Time.time - startTime >= delay;
    }
}
