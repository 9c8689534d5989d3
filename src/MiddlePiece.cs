/*
 * Holds groups of optional objects and an end-marker transform.
 */
using UnityEngine;

public class MiddlePiece : MonoBehaviour
{
    public GameObject[] VariableDifficultyObjects;
    public GameObject[] VariableHelpfulObjects;
    public Transform middlePieceEnd;
}
