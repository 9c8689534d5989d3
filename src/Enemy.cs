/*
 * A Pawn that adds nothing of its own and inherits every behaviour.
 */
using UnityEngine;

public class Enemy : Pawn
{
}
