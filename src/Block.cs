/*
 * Builds brick graphics over a box collider's front, side and bottom faces, and can start a block
 * displaced so it slides into a randomly varied resting spot when the player nears. Generate
 * chooses the row parity, computes the resting position from seedRandom, applies startOffset and
 * fills each enabled face with bricks. LateGenerate then marks the renderers static. In play,
 * LateUpdate watches the player's x and calls StartMove, whose coroutine lerps to origPos; Restart
 * stops it and puts the block back. Corner bricks go into a world-wide list so touching faces can
 * merge them into whole bricks.
 */
using Rennotra.Math;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class Block : TilePiece
{
    [Header("Block")]
    public BoxCollider boxCollider;
    public MeshRenderer frontFace;
    public MeshRenderer leftFace;
    public MeshRenderer rightFace;
    public MeshRenderer bottomFace;
    
    [Header("Brick generation, faces")]
    public OddEvenType brickPlacement;
    public bool renderBottom;

    [Header("Physics")]
    public bool canLedgeGrab;
    public bool canLand;
    /// <summary>
    /// Set in Generate from brickPlacement; GenerateBricksInRect uses it to pick which rows start
    /// one unit in from the left edge.
    /// </summary>
    internal bool isEven;

    [Header("Animation")]
    public Animator anim;
    public bool startMove;
    public StartMoveActivationType startMoveActivation;
    public Vector3 startOffset;
    public Vector3 maxVariance;
    public Vector3 minVariance;
    [HideInInspector]
    public System.Random seedRandom;
    internal bool moving;
    /// <summary>
    /// Resting position the slide ends at; computed once in Generate, and only when startMove is
    /// set.
    /// </summary>
    Vector3 origPos;
    Vector3 origSpawnPos;
    Coroutine moveCoroutine;
    [Header("Debug")]
    public MeshRenderer editorOnlyRenderer;

    // hidden
    bool graphicsGenerated;

    // generation
    public bool generateBricks = true;
    /// <summary>
    /// Each flag decides both whether that side face is built and whether the front face gets
    /// corner bricks on that edge.
    /// </summary>
    public bool rightSide = true;
    public bool leftSide = true;

    // animation settings
    public float movementDuration = 0.75f;
    public AnimationCurve movementCurve = Curves.CreateSmoothCurve();

    public enum OddEvenType
    {
        Auto,
        Odd,
        Even,
    }

    public enum StartMoveActivationType
    {
        Distance,
        Manual,
    }

    /// <summary>
    /// generated is set only when a world environment exists, so without one the child platforms
    /// are left as they are.
    /// </summary>
    public virtual void Start()
    {
        // Enable all platform pieces that are children of this block.
        if (Application.isPlaying && !generated)
        {
            if (editorOnlyRenderer)
                editorOnlyRenderer.enabled = false;

            if (The.world && The.world.environment)
            {
                var platforms = transform.GetComponentsInChildren<Platform>();
                foreach (var p in platforms)
                    p.enabled = true;
                generated = true;
            }
        }
    }

    public override void LateUpdate()
    {
        if (!Application.isPlaying && boxCollider)
        {

        }
        else
        {
            // moving stays true after the slide ends, so the distance trigger fires once until
            // Restart clears it.
            if (startMove && !moving)
            {
                switch (startMoveActivation)
                {
                    case StartMoveActivationType.Distance:
                        // Fires when the player's x passes 11.5 units left of the block's left
                        // edge: a block at x 100 with width 4 triggers at 86.5.
                        if (The.player.transform.position.x > transform.position.x - boxCollider.size.x * 0.5f - 11.5f) // 11.5 is exactly how much the player moves to the right half a second after starting the game
                            StartMove();
                        break;
                    case StartMoveActivationType.Manual:
                        break;
                }
            }
        }
    }

    public void StartMove()
    {
        // Calls made while the block is already moving are ignored.
        if (moving)
            return;

        moving = true;

        if (moveCoroutine != null) StopCoroutine(moveCoroutine);
        moveCoroutine = StartCoroutine(StartMoveSequence());
    }

    /// <summary>
    /// Slides from the current position to origPos over movementDuration seconds, shaped by
    /// movementCurve; a block already at origPos does nothing.
    /// </summary>
    IEnumerator StartMoveSequence()
    {
        float t = 0;
        Vector3 startPos = transform.position;
        if (startPos != origPos)
        {
            GameSound movingSound = null;

            // Sound plays only for blocks right of the camera and is parented to the block so it
            // follows the slide.
            if (transform.position.x > The.gameCamera.transform.position.x)
            {
                movingSound = Audio.PlayClipAt(The.sounds.movingObject, transform.position + new Vector3(0, boxCollider.size.y * 0.5f, 0));
                if (movingSound && movingSound.source)
                {
                    movingSound.source.minDistance = 10;
                    movingSound.source.maxDistance = 30;
                    movingSound.transform.SetParent(transform);
                }
            }

            while (t < 1)
            {
                t += Time.deltaTime / movementDuration;
                transform.position = Vector3.Lerp(startPos, origPos, movementCurve.Evaluate(t));
                yield return null;
            }

            // The loop sound is destroyed on arrival and a separate stop sound plays at the same
            // height above the centre.
            if (movingSound)
                Destroy(movingSound.gameObject);

            if (transform.position.x > The.gameCamera.transform.position.x)
            {
                movingSound = Audio.PlayClipAt(The.sounds.movingObjectStop, transform.position + new Vector3(0, boxCollider.size.y * 0.5f, 0));
                if (movingSound && movingSound.source)
                {
                    movingSound.source.minDistance = 10;
                    movingSound.source.maxDistance = 30;
                    movingSound.transform.SetParent(transform);
                }
            }
        }
    }

    public override void Generate()
    {
        base.Generate();

        // With generateBricks off, neither bricks nor the start-move offset are set up.
        if (!generateBricks || graphicsGenerated)
            return;

        switch (brickPlacement)
        {
            case OddEvenType.Auto:
                // 2 by 2 blocks always use odd rows; other sizes take parity from their height
                // through IsEven.
                if (boxCollider.size.x == 2 && boxCollider.size.y == 2)
                    isEven = false;
                else isEven = IsEven();
                break;
            case OddEvenType.Odd:
                isEven = false;
                break;
            case OddEvenType.Even:
                isEven = true;
                break;
        }

        graphicsGenerated = true;

        if (startMove)
        {
            // Authored position plus integer offsets; Next excludes its upper bound, so min -3 and
            // max 2 give -3 to 1, and a min above max collapses to max. Computed before
            // startOffset is added, so it stays relative to the authored spot.
            origPos = transform.position + new Vector3(
                seedRandom.Next((int)Mathf.Min(minVariance.x, maxVariance.x), (int)maxVariance.x),
                seedRandom.Next((int)Mathf.Min(minVariance.y, maxVariance.y), (int)maxVariance.y), 
                seedRandom.Next((int)Mathf.Min(minVariance.z, maxVariance.z), (int)maxVariance.z));
            transform.position += startOffset;
            origSpawnPos = transform.position;
        }

        if (frontFace)
        {
            SetBlockBackground(frontFace);
            // The front spans width by height and gets corners only on enabled sides.
            GenerateBricksInRect(frontFace.transform, boxCollider.size, false, leftSide, rightSide); // front  
        }

        if (leftFace)
        {
            if (leftSide)
            {
                SetBlockBackground(leftFace);
                // Side faces span depth by height; the left face takes corners only on its left
                // edge, the right face only on its right.
                GenerateBricksInRect(leftFace.transform, new Vector2(boxCollider.size.z, boxCollider.size.y), true, true, false); //left
            }
            else
            {
                leftFace.gameObject.SetActive(false);
            }
        }

        if (rightFace)
        {
            if (rightSide)
            {
                SetBlockBackground(rightFace);
                GenerateBricksInRect(rightFace.transform, new Vector2(boxCollider.size.z, boxCollider.size.y), true, false, true); // right
            }
            else
            {
                rightFace.gameObject.SetActive(false);
            }
        }

        if (bottomFace)
        {
            if (renderBottom)
            {
                SetBlockBackground(bottomFace);
            }
            else
            {
                bottomFace.gameObject.SetActive(false);
            }
        }
    }

    public override void LateGenerate()
    {
        var renderers = transform.GetComponentsInChildren<MeshRenderer>(true);
        foreach (var rend in renderers)
            rend.gameObject.isStatic = true;

        if (startMove)
            The.world.BatchChildren(gameObject);
    }

    /// <summary>
    /// The background mesh is always set; the palette material only when the world has an
    /// environment.
    /// </summary>
    void SetBlockBackground(MeshRenderer rend)
    {
        rend.GetComponent<MeshFilter>().sharedMesh = Environment.GetBlockBackgroundMesh();

        if (The.world.environment)
            rend.material = Environment.GetPaletteMaterial();
    }

    /// <summary>
    /// Rows are 1.33333 units tall, laid from the top down; maxY is 0.75 of the height so rows fill
    /// it, e.g. height 4 gives rows 0 to 2. Blocks with collider height 2 or less get one taller
    /// row instead.
    /// </summary>
    void GenerateBricksInRect(Transform holder, Vector2 rectSize, bool isSide, bool leftCorners, bool rightCorners)
    {
        float halfSizeX = rectSize.x * 0.5f;
        float halfSizeY = rectSize.y * 0.5f;

        float maxY = rectSize.y * 0.75f;

        bool isThin = boxCollider.size.y <= 2;
        if (isThin)
            maxY = 1;

        for (int y = 0; y < maxY; y++)
        {
            float x = -halfSizeX;
            float offsetX = 0;
            float offsetScale = 0;

            // Rows alternate: shifted rows start one unit in, the others run two units further so
            // bricks reach both edges. For width 4, a shifted row places bricks at -1 and 1, the
            // other at -2, 0 and 2, where the ends become corners or are skipped.
            if ((isEven && Math.IsOdd(y)) ||
               (!isEven && !Math.IsOdd(y)))
            {
                offsetX = 1;
            }
            else
            {
                offsetScale = 2;
            }

            for (; x < halfSizeX + offsetScale; x += 2)
            {
                Vector3 brickScale = Vector3.one;
                float height = halfSizeY - 0.666665f - y * 1.33333f;

                if (isThin)
                {
                    height = -0.1f;
                    brickScale.y = 1.55f;
                }

                Vector3 pos = new Vector3(offsetX + x, height, 0.05f);

                Vector3 worldPos = holder.position + holder.rotation * pos;
                // Whole bricks get a random horizontal flip; corners get a fixed one, 1 on the
                // left and -1 on the right, so they mirror.
                float dirMult = Rand.MinusOrPlusOne();
                BrickType brickType = BrickType.Whole;

                if (offsetX + x <= -halfSizeX)
                {
                    if (leftCorners)
                    {
                        brickType = BrickType.SmallCorner;
                        dirMult = 1;
                    }
                    else
                    {
                        brickType = BrickType.None;
                    }
                }

                if (offsetX + x >= halfSizeX)
                {
                    if (rightCorners)
                    {
                        brickType = BrickType.SmallCorner;
                        dirMult = -1;
                    }
                    else
                    {
                        brickType = BrickType.None;
                    }
                }

                if (brickType != BrickType.None)
                {
                    // If a corner brick from an earlier face or block already sits here, it is
                    // destroyed and a whole brick is built instead, joining the two corners.
                    foreach (var createdCorner in The.world.generatedCornerBricks)
                    {
                        if (!createdCorner)
                            continue;

                        if (createdCorner.transform.position == holder.position + holder.rotation * pos)
                        {
                            Destroy(createdCorner.gameObject);
                            brickType = BrickType.Whole;
                            break;
                        }
                    }

                    GenerateBrick(brickType, holder, pos, brickScale, dirMult);
                }
            }
        }
    }

    /// <summary>
    /// Creates a static brick as a sibling of the face, at the same world position the corner check
    /// used; only corners are added to the shared list.
    /// </summary>
    void GenerateBrick(BrickType brickType, Transform holder, Vector3 pos, Vector3 brickScale, float dirMult)
    {
        if (brickType == BrickType.None)
            return;

        GameObject brick = new GameObject("Brick");
        brick.isStatic = true;
        MeshFilter meshFilter = brick.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = brick.AddComponent<MeshRenderer>();

        brickScale.x *= dirMult;

        meshFilter.sharedMesh = Environment.GetBrickMesh(brickType);
        meshRenderer.material = Environment.GetPaletteMaterial();

        brick.transform.SetParent(holder.parent);
        brick.transform.position = holder.position + holder.rotation * pos;
        brick.transform.rotation = holder.rotation;
        brick.transform.localScale = brickScale;

        if (brickType == BrickType.BigCorner || brickType == BrickType.SmallCorner)
        {
            The.world.generatedCornerBricks.Add(brick.transform);
        }
    }

    /// <summary>
    /// Uses the top edge: y 10 with height 4 gives top 12, and 12 / 4 = 3 is what goes to
    /// Math.IsEven.
    /// </summary>
    bool IsEven()
    {
        return Math.IsEven(Mathf.FloorToInt((transform.position.y + boxCollider.size.y * 0.5f) / 4));
    }

    /// <summary>
    /// Run by Unity in the editor when the component is added or reset; it fetches the collider and
    /// animator on the same object.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        boxCollider = GetComponent<BoxCollider>();
        anim = GetComponent<Animator>();
    }

    public override void Restart()
    {
        if (The.world && The.world.environment)
        {
            // Clearing moving lets the distance trigger slide the block again from its displaced
            // spawn position.
            if (startMove)
            {
                if (moveCoroutine != null) StopCoroutine(moveCoroutine);

                moving = false;
                transform.position = origSpawnPos;
            }
        }
    }

    /// <summary>
    /// The blue cube and white line show the offset start; the yellow slabs, at the collider's top
    /// height, mark the min and max variance.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (startMove)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawCube(transform.position + startOffset, boxCollider.size);
            Gizmos.color = Color.white;
            Gizmos.DrawLine(transform.position, transform.position + startOffset);

            Gizmos.color = Color.yellow;
            Gizmos.DrawCube(transform.position + minVariance + new Vector3(0, boxCollider.size.y / 2, 0), new Vector3(boxCollider.size.x, 0.25f, boxCollider.size.z));
            Gizmos.DrawCube(transform.position + maxVariance + new Vector3(0, boxCollider.size.y / 2, 0), new Vector3(boxCollider.size.x, 0.25f, boxCollider.size.z));
        }
    }
}
