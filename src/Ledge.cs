/*
 * A grab or jump point with a type and facing. In play it picks a random ledge mesh from the
 * environment; in the editor it mirrors itself through x scale to match its direction.
 */
using System;
using UnityEngine;

public class Ledge : TilePiece
{
    public enum Type
    {
        Platform,
        JumpUp,
        JumpAway,
    }

    public Ledge.Type type = Type.JumpAway;
    public Pawn.Direction direction;
    public BoxCollider boxCollider;

    void Start()
    {
        if (Application.isPlaying && The.gameLogic && The.world && The.world.environment)
        {
            this.meshFilter.sharedMesh = The.world.environment.ledges[UnityEngine.Random.Range(0, The.world.environment.ledges.Length)];
        }
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        if (!Application.isPlaying)
        {
            if (direction == Pawn.Direction.Right)
            {
                // Right is drawn mirrored and Left unmirrored; any other direction value leaves
                // the scale alone.
                transform.localScale = new Vector3(-1, 1, 1);
            }
            else if (direction == Pawn.Direction.Left)
            {
                transform.localScale = new Vector3(1, 1, 1);
            }
        }
    }
}
