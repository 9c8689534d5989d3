/*
 * Base for level pieces that also runs in edit mode. Generate, LateGenerate, Restart and
 * LateUpdate are empty hooks for subclasses. Setup and Reset grab the first child renderer and
 * apply the palette material when one is available. Subclasses use generated to run one-time setup
 * only once.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class TilePiece : MonoBehaviour
{
    public MeshRenderer meshRend;
    public MeshFilter meshFilter;
    internal bool generated;
    public bool occludeable = true;

    public bool snapToGrid = true;
    internal Vector3 snapOffset = Vector3.zero;

    public virtual void LateUpdate()
    {

    }

    public virtual void Setup()
    {
        meshRend = GetComponentInChildren<MeshRenderer>();

        Material paletteMaterial = Environment.GetPaletteMaterial();
        // Without a palette material the renderer keeps its current material.
        if (paletteMaterial)
        {
            meshRend.material = paletteMaterial;
        }
    }

    public virtual void Generate()
    {

    }

    public virtual void LateGenerate()
    {

    }

    public virtual void Restart()
    {

    }

    /// <summary>
    /// Unlike Setup, this also refreshes meshFilter from the children.
    /// </summary>
    public virtual void Reset()
    {
        meshRend = GetComponentInChildren<MeshRenderer>();
        meshFilter = GetComponentInChildren<MeshFilter>();

        Material paletteMaterial = Environment.GetPaletteMaterial();
        if (paletteMaterial)
        {
            meshRend.material = paletteMaterial;
        }
    }
}
