/*
 * Creates scene objects and components in code so that whole scenes can be put together without
 * saved assets. Every builder goes through Obj, which names, parents and places a new object, and
 * Add, a typed AddComponent. The asset helpers make empty named meshes, materials and sprites,
 * plus silent clips. The UI helpers stack a RectTransform, then a graphic or control, then the
 * game's own component and its child parts. Nothing here keeps state besides the SolidLayer
 * constant.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small helpers the scene code uses to create objects, blank placeholder assets and wired buttons,
/// as a saved scene would hold them.
/// </summary>
public static class Build
{
    /// <summary>
    /// Layer index for the pieces the player stands on or collides with; Pieces.Solid puts objects
    /// on it, and GameScene turns it into the mask 1 &lt;&lt; 8 = 256 for GameLogic.solidLayers.
    /// </summary>
    public const int SolidLayer = 8;

    public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = new GameObject(name);
        // Unity's bool test also treats a destroyed Transform as no parent. SetParent with false
        // keeps local values, so the position set next is always relative to the parent, or a
        // world position when there is none.
        if (parent)
        {
            go.transform.SetParent(parent, false);
        }
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    public static T Add<T>(GameObject go) where T : Component
    {
        return go.AddComponent<T>();
    }

    public static Mesh Mesh(string name)
    {
        return new Mesh { name = name };
    }

    public static Material Material(string name)
    {
        // The cast picks the Material-copying constructor over the Shader one, which a bare null
        // would leave ambiguous.
        return new Material((Material)null) { name = name };
    }

    public static Sprite Sprite(string name)
    {
        Sprite sprite = ScriptableObject.CreateInstance<Sprite>();
        sprite.name = name;
        return sprite;
    }

    /// <summary>A silent clip of the given length.</summary>
    public static AudioClip Clip(string name, float seconds = 0.5f)
    {
        // One channel at 1000 samples a second, so the sample count is the length in milliseconds,
        // truncated: 0.5 s gives 500 samples and 0.2 s gives 200.
        return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
    }

    public static AudioGroup Sound(string name, float seconds = 0.5f)
    {
        // Wraps one silent clip, named and timed as in Clip, as a one-entry AudioGroup.
        return new AudioGroup { clips = new[] { Clip(name, seconds) } };
    }

    /// <summary>A child with a mesh filter and renderer, the usual visible part of a piece.</summary>
    public static MeshRenderer Model(Transform parent, string name = "Model", float x = 0, float y = 0, float z = 0)
    {
        GameObject go = Obj(name, parent, x, y, z);
        Add<MeshFilter>(go);
        MeshRenderer renderer = Add<MeshRenderer>(go);
        renderer.sharedMaterial = Material(name);
        return renderer;
    }

    public static BoxCollider Box(GameObject go, Vector3 size, Vector3 center = default(Vector3))
    {
        BoxCollider box = Add<BoxCollider>(go);
        box.size = size;
        box.center = center;
        return box;
    }

    public static GameEffect Effect(string name, Transform parent, float x = 0, float y = 0)
    {
        GameObject go = Obj(name, parent, x, y);
        GameEffect effect = Add<GameEffect>(go);
        effect.particleSystems = new[] { Add<ParticleSystem>(Obj("Particles", go.transform)) };
        return effect;
    }

    // UI

    public static GameObject UI(string name, Transform parent)
    {
        GameObject go = Obj(name, parent);
        Add<RectTransform>(go);
        return go;
    }

    public static Text Text(string name, Transform parent, string text = "")
    {
        Text t = Add<Text>(UI(name, parent));
        t.text = text;
        return t;
    }

    public static Image Image(string name, Transform parent)
    {
        return Add<Image>(UI(name, parent));
    }

    public static Button Button(string name, Transform parent, Action onClick)
    {
        GameObject go = UI(name, parent);
        Button button = Add<Button>(go);
        button.targetGraphic = Add<Image>(go);
        if (onClick != null)
        {
            // Action and UnityAction are different delegate types, so the action is wrapped in a
            // lambda; a null action leaves the button with no listener, for callers that wire it
            // up themselves.
            button.onClick.AddListener(() => onClick());
        }
        return button;
    }

    public static GameButton GameButton(string name, Transform parent, Action onClick)
    {
        Button button = Button(name, parent, onClick);
        GameButton gameButton = Add<GameButton>(button.gameObject);
        gameButton.currencyImage = Image("Currency", button.transform);
        gameButton.enabledGraphics = UI("Enabled", button.transform).GetComponent<RectTransform>();
        gameButton.disabledGraphics = UI("Disabled", button.transform).GetComponent<RectTransform>();
        return gameButton;
    }

    public static FillBar FillBar(string name, Transform parent)
    {
        GameObject go = UI(name, parent);
        FillBar bar = Add<FillBar>(go);
        bar.holderRect = go.GetComponent<RectTransform>();
        bar.fillImage = Image("Fill", go.transform);
        return bar;
    }

    /// <summary>A menu screen: a UI object with a canvas group, an animator and a title.</summary>
    public static T Screen<T>(string name, Transform parent, string title = null) where T : MenuScreen
    {
        GameObject go = UI(name, parent);
        CanvasGroup group = Add<CanvasGroup>(go);
        Animator anim = Add<Animator>(go);
        T screen = Add<T>(go);
        screen.canvasGroup = group;
        screen.anim = anim;
        // Only a null title skips the Text; an empty string still creates one, and the integration
        // screen in GameScene relies on that.
        if (title != null)
        {
            screen.title = Text("Title", go.transform, title);
        }
        return screen;
    }

    public static List<T> List<T>(params T[] items)
    {
        return new List<T>(items);
    }
}
