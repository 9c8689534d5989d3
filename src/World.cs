/*
 * Holds the current environment and palette and applies them to the scene. Awake registers it as
 * The.world, turns on the sun and mutes the ambient sound. SetEnvironment picks a palette and sets
 * the background, gradient, sun, flat ambient light and ambient sound from it. BatchChildren
 * combines the static meshes under an object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

public class World : MonoBehaviour
{
    public Environment environment;
    public EnvPalette palette;

    [Reorderable]
    public Environment[] environments;

    [Header("Graphics")]
    public Light sunLight;

    [Header("Audio")]
    public GameSound ambientSource;

    public int environmentSwitchFrequency = 2;
    internal List<Transform> generatedCornerBricks = new List<Transform>();

    private void Awake()
    {
        The.world = this;
        sunLight.enabled = true;
        ambientSource.volume = 0;
    }

    public void SetEnvironment(Environment env)
    {
        // Setting the same environment again does nothing, so the palette is not recomputed even
        // if the level has changed.
        if (environment == env)
        {
            return;
        }

        environment = env;
        // Integer math: with currentLevel 20, 8 levels, frequency 2, 3 environments and 4
        // palettes, max(0, 14) / 6 = 2, and 2 % 4 = 2. A zero frequency or an empty environments
        // array divides by zero.
        var paletteId = Mathf.Max(0, Var.currentLevel - The.gameLogic.levels.Length + The.world.environmentSwitchFrequency) / (The.world.environmentSwitchFrequency * The.world.environments.Length) % (environment.palettes.Length);
        palette = env.palettes[paletteId];
        Var.previousEnvironment = env;

        The.background.cam.backgroundColor = palette.backgroundColor;
        if (palette.useGradient)
        {
            The.background.gradient.gameObject.SetActive(true);
            The.background.gradient.color = palette.gradientColor;
        }
        else
        {
            The.background.gradient.gameObject.SetActive(false);
        }

        if (sunLight)
        {
            sunLight.color = palette.sunColor;
            sunLight.intensity = palette.sunIntensity;
        }
        // Flat mode makes the single ambientLight color apply everywhere.
        RenderSettings.ambientMode = AmbientMode.Flat;
        RenderSettings.ambientLight = palette.ambientColor * palette.ambientIntensity;

        ambientSource.source.clip = env.ambiance;
        ambientSource.source.Play();
    }

    public void BatchWorld()
    {
        BatchChildren(this.gameObject);
    }

    public void BatchChildren(GameObject parent)
    {
        List<GameObject> batchedChildren = new List<GameObject>();
        var renders = parent.GetComponentsInChildren<MeshRenderer>(true);
        foreach (var render in renders)
        {
            // Objects tagged Animated are left out even when static; inactive ones count, since
            // the search includes them.
            if (render.gameObject.isStatic && render.gameObject.tag != "Animated")
            {
                batchedChildren.Add(render.gameObject);
            }
        }
        StaticBatchingUtility.Combine(batchedChildren.ToArray(), parent);
    }
}
