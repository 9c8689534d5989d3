/*
 * Holds the head, torso and legs transforms of a character skin, assigned in the inspector.
 */
using UnityEngine;

public class Skin : MonoBehaviour
{
    public Transform head, torso, legs;
}
