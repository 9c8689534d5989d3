using System;
using UnityEngine;

/// <summary>
/// A level theme: its palettes, ambient sound and the meshes that tiles take from it. The asset's
/// name ("Dungeon", "Palace", "Ruins" or "Temple") is what Pattern matches.
/// </summary>
public class Environment : ScriptableObject
{
    public EnvPalette[] palettes;
    public AudioClip ambiance;

    [Header("Blocks")]
    public Mesh blockBackground;
    public Mesh wholeBrick, smallCornerBrick, bigCornerBrick;

    [Header("Platforms")]
    public Mesh basicPlatform, pressurePlatePlatform, crumblingPlatform, spikesPlatform;
    public Mesh[] underPlatformDecorations;

    [Header("Props")]
    public Mesh[] torches, windows, debris, pillars, backgroundBricks, ledges;
    public Mesh LargeColumnsBottom, LargeColumnsMiddle, LargeColumnsTop;

    [Header("Mechanisms")]
    public Mesh gateBarsMesh;
    public Mesh endDoorBase, endDoors;
    public Mesh trampolineBase;

    [Header("Effects")]
    public GameEffect platformDebris;

    /// <summary>
    /// The world's current environment, or null while there is no world or no environment yet.
    /// </summary>
    static Environment Current
    {
        get
        {
            if (The.world == null)
            {
                return null;
            }

            return The.world.environment;
        }
    }

    /// <summary>
    /// The current palette's material; null until the world has an environment and palette.
    /// </summary>
    public static Material GetPaletteMaterial()
    {
        if (Current == null || The.world.palette == null)
        {
            return null;
        }

        return The.world.palette.material;
    }

    public static Mesh GetBlockBackgroundMesh()
    {
        if (Current == null)
        {
            return null;
        }

        return Current.blockBackground;
    }

    /// <summary>
    /// None has no mesh.
    /// </summary>
    public static Mesh GetBrickMesh(BrickType type)
    {
        if (Current == null)
        {
            return null;
        }

        switch (type)
        {
            case BrickType.Whole:
                return Current.wholeBrick;
            case BrickType.SmallCorner:
                return Current.smallCornerBrick;
            case BrickType.BigCorner:
                return Current.bigCornerBrick;
            default:
                return null;
        }
    }

    public static Mesh GetPlatformMesh(Platform.Type type)
    {
        if (Current == null)
        {
            return null;
        }

        switch (type)
        {
            case Platform.Type.PressurePlate:
                return Current.pressurePlatePlatform;
            case Platform.Type.Crumbling:
                return Current.crumblingPlatform;
            case Platform.Type.Spikes:
                return Current.spikesPlatform;
            default:
                return Current.basicPlatform;
        }
    }
}

/// <summary>
/// One colour scheme of an environment. World picks one per level and applies it to the camera,
/// the sun and the ambient light; the material is shared by the level's meshes.
/// </summary>
[Serializable]
public class EnvPalette
{
    public Material material;

    [Header("Background")]
    public Color backgroundColor;
    public bool useGradient;
    public Color gradientColor;

    [Header("Lighting")]
    public Color sunColor;
    public float sunIntensity = 1;
    public Color ambientColor;
    public float ambientIntensity = 1;

    [Header("Main menu")]
    public Color arcColor;
    public Color arcHighlightColor;
}

public enum BrickType
{
    None,
    Whole,
    SmallCorner,
    BigCorner,
}
