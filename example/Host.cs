/*
 * Drives the game from text commands. Start registers the Game and Patterns scene builders and
 * loads Game; each Execute call then applies one command through EngineHost and answers with a
 * one-line status. Key commands and clicks each advance one step, so their effects show in the
 * status that follows, while wait runs for a given number of seconds. Clicks find buttons by name
 * and go only to those a player could reach.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The engine host's part: registers the game's two scenes, loads "Game" and plays it from typed
/// commands, one a line, each answered by one status line.
/// </summary>
public static class Host
{
    public static void Start()
    {
        EngineHost.RegisterScene("Game", GameScene.Build);
        EngineHost.RegisterScene("Patterns", PatternsScene.Build);
        EngineHost.LoadFirstScene("Game");
    }

    /// <summary>Runs one command; answers its status line, or null once the game should stop.</summary>
    public static string Execute(string line)
    {
        // Splits off the command from the rest of the line: "wait 1.5" gives "wait" and "1.5", and
        // a blank line gives no words and just reports status.
        string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return Status();
        }
        string arg = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "wait":
                // The seconds are parsed with the invariant culture, so "1.5" works in any locale;
                // a malformed number throws out of Execute.
                EngineHost.Run(float.Parse(arg, CultureInfo.InvariantCulture));
                break;
            case "hold":
                EngineHost.SetKey(Key(arg), true);
                EngineHost.Step();
                break;
            case "release":
                EngineHost.SetKey(Key(arg), false);
                EngineHost.Step();
                break;
            case "press":
                EngineHost.Press(Key(arg));
                EngineHost.Step();
                break;
            case "click":
                if (!Click(arg))
                {
                    return "no button \"" + arg + "\" can be clicked now | " + Status();
                }
                break;
            case "quit":
                return null;
            default:
                return "unknown command \"" + words[0] + "\" (wait, hold, release, press, click, quit) | " + Status();
        }
        // A command can itself ask the game to quit, which also ends in null.
        return EngineHost.quitRequested ? null : Status();
    }

    static KeyCode Key(string name)
    {
        // The match ignores case, so "space" and "Space" both name KeyCode.Space; an unknown name
        // throws.
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    /// <summary>
    /// Clicks the button of that name that a player could tap now: active, interactable and not
    /// under a canvas group that blocks it. The click's effects get one frame.
    /// </summary>
    public static bool Click(string name)
    {
        // When several buttons share a name, the first one found that can be tapped wins.
        foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
        {
            if (button.name == name && CanTap(button))
            {
                button.onClick.Invoke();
                EngineHost.Step();
                return true;
            }
        }
        return false;
    }

    static bool CanTap(Button button)
    {
        if (!button.gameObject.activeInHierarchy || !button.enabled || !button.interactable)
        {
            return false;
        }
        // Walks from the button up to the root; any CanvasGroup on the way that is not
        // interactable or does not block raycasts makes the button untappable.
        for (Transform t = button.transform; t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group && (!group.interactable || !group.blocksRaycasts))
            {
                return false;
            }
        }
        return true;
    }

    public static string Status()
    {
        var open = new List<string>();
        foreach (MenuScreen screen in UnityEngine.Object.FindObjectsOfType<MenuScreen>())
        {
            if (screen.open)
            {
                open.Add(screen.name);
            }
        }
        string score = The.gameUI ? The.gameUI.scoreText.text : "";
        string player = The.player
            ? string.Format(CultureInfo.InvariantCulture, "player ({0:F1}, {1:F1}) {2} {3}", The.player.transform.position.x,
                            The.player.transform.position.y, The.player.state, The.player.alive ? "alive" : "dead")
            : "no player";
        string mode = The.gameLogic ? The.gameLogic.mode.ToString() : "None";
        float progress = The.gameLogic ? The.gameLogic.levelProgress : 0;
        // progress is a fraction shown as a whole percent, so 0.456 reads 46; screens lists every
        // MenuScreen whose open flag is set.
        return string.Format(CultureInfo.InvariantCulture, "t={0:F2} mode={1} level={2} score={3} progress={4:P0} {5} screens=[{6}]",
                             Time.realtimeSinceStartup, mode, Var.currentLevel, score, progress, player, string.Join(",", open));
    }
}
