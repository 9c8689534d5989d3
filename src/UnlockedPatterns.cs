/*
 * Asset made from the editor menu, holding a list of pattern names and a level number.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Unlocked patterns", menuName = "PoP/Unlocked patterns", order = 2)]
public class UnlockedPatterns : ScriptableObject
{
    public string[] PatternsToUnlock;
    public int UnlockPatternsAtLevel = 20;
}
