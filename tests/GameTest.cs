using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: each runs the game through the start's own scenes on a fresh save folder, with
/// the engine stand-in and every static of the game put back first.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath;

    protected GameTest()
    {
        EngineHost.Reset();
        ResetStatics();
        dataPath = Path.Combine(Path.GetTempPath(), "runner-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataPath);
        System.Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
    }

    public void Dispose()
    {
        EngineHost.Reset();
        try
        {
            Directory.Delete(dataPath, true);
        }
        catch (IOException)
        {
        }
    }

    /// <summary>The game's statics as they stood before any test ran, lists as copies.</summary>
    static readonly List<KeyValuePair<FieldInfo, object>> initialStatics = Snapshot(typeof(GameLogic).Assembly);

    static List<KeyValuePair<FieldInfo, object>> Snapshot(Assembly assembly)
    {
        var statics = new List<KeyValuePair<FieldInfo, object>>();
        foreach (Type type in assembly.GetTypes())
        {
            if (type.ContainsGenericParameters)
            {
                continue;
            }
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!field.IsLiteral && !field.IsInitOnly)
                {
                    statics.Add(new KeyValuePair<FieldInfo, object>(field, Copy(field.GetValue(null))));
                }
            }
        }
        return statics;
    }

    static object Copy(object value)
    {
        return value is IList list && value.GetType().IsGenericType ? Activator.CreateInstance(value.GetType(), list) : value;
    }

    /// <summary>Every static field of the game back to its value at the start.</summary>
    static void ResetStatics()
    {
        foreach (KeyValuePair<FieldInfo, object> pair in initialStatics)
        {
            pair.Key.SetValue(null, Copy(pair.Value));
        }
    }

    /// <summary>
    /// Starts the game and plays until the loading screen has made way for the main menu. setup runs
    /// once the scene is built, before its first frame (to lay out the manual level, say).
    /// </summary>
    protected void Launch(Action setup = null)
    {
        Host.Start();
        setup?.Invoke();
        Assert.True(RunUntil(() => !The.gameLogic.loadingScreen && The.gameUI.mainMenuScreen.canvasGroup.interactable),
                    "the main menu opened");
    }

    /// <summary>Quits and starts the app again on the same save folder: a later launch.</summary>
    protected void Relaunch(Action setup = null)
    {
        EngineHost.Reset();
        ResetStatics();
        Launch(setup);
    }

    /// <summary>Launch on a given level, as a save that holds it would.</summary>
    protected void LaunchOnLevel(int level, Action setup = null)
    {
        Var.currentLevel = level;
        Var.Save();
        Var.currentLevel = 1;
        Launch(setup);
    }

    /// <summary>Launches on the manual level 2 laid out from these patterns, ending at the door.</summary>
    protected void LaunchWithPatterns(params string[] patterns)
    {
        LaunchOnLevel(2, () => The.gameLogic.levels[1].startPatterns = patterns);
    }

    protected static void Wait(float seconds) => EngineHost.Run(seconds);

    protected static Player P => The.player;
    protected static float X => The.player.transform.position.x;
    protected static float Y => The.player.transform.position.y;

    /// <summary>Clicks the button as soon as a player could tap it (screens take input once opened).</summary>
    protected static void Click(string name) => Assert.True(RunUntil(() => Host.Click(name), 10), "clicked " + name);

    /// <summary>Launches on the manual level laid out from these patterns and taps Play.</summary>
    protected void Play(params string[] patterns)
    {
        LaunchWithPatterns(patterns);
        Click("PlayButton");
    }

    protected GameData SavedGame() => JsonUtility.FromJson<GameData>(File.ReadAllText(Path.Combine(dataPath, "GameSave.dat")));

    protected static void Hold(float seconds)
    {
        EngineHost.SetKey(KeyCode.UpArrow, true);
        EngineHost.Run(seconds);
        EngineHost.SetKey(KeyCode.UpArrow, false);
    }

    /// <summary>Plays until the scene has been loaded again and its main menu is open.</summary>
    protected static bool RunUntilRestarted(GameLogic old, float maxSeconds = 10)
    {
        return RunUntil(() => The.gameLogic != old && The.gameUI.mainMenuScreen.open && !The.gameLogic.loadingScreen, maxSeconds);
    }

    /// <summary>Plays until the condition holds, at most the given game time; answers whether it did.</summary>
    protected static bool RunUntil(Func<bool> condition, float maxSeconds = 10)
    {
        float end = Time.realtimeSinceStartup + maxSeconds;
        while (!condition())
        {
            if (Time.realtimeSinceStartup > end)
            {
                return false;
            }
            EngineHost.Step();
        }
        return true;
    }
}
