/*
 * Level asset listing progression type, length, ordered start patterns, end pattern, environment
 * and difficulty range. current reads from and jumps through the game logic, and returns null when
 * there is none.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Level", menuName = "PoP/Level", order = 1)]
public class Level : ScriptableObject
{
    public enum ProgressionType
    {
        Random,
        Manual,
    }

    public ProgressionType progressionType;
    public float length;
    internal float manualLength;
    [Header("Patterns")]
    [Reorderable]
    public string[] startPatterns;

    public string endPattern;

    [Header("Graphics")]
    [SerializeField]
    public Environment environment;

    [Range(1, 5)]
    public int minDifficulty = 1;
    [Range(1, 5)]
    public int maxDifficulty = 1;

    public static Level current
    {
        get
        {
            if (The.gameLogic)
                return The.gameLogic.currentLevel;

            return null;
        }
        set
        {
            if (The.gameLogic)
                The.gameLogic.GotoSpecificLevel(value);
        }
    }

    /// <summary>
    /// Sums each start pattern's end point x, so patterns ending at 40 and 60 give 100; needs
    /// The.gameLogic to be set.
    /// </summary>
    float GetManualPatternLength()
    {
        float length = 0f;
        foreach(string name in startPatterns)
        {
            length += The.gameLogic.GetPatternByName(name).endPoint.localPosition.x;
        }
        return length;
    }
}
