// Stand-in for the Unity engine's rendering, audio and effect pieces (UnityEngine,
// UnityEngine.Rendering): Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter, Mesh,
// Material, Light, Camera, TextMesh, Sprite, ParticleSystem, AudioSource, AudioClip,
// RenderSettings, AmbientMode, StaticBatchingUtility and Gizmos. They keep their values and draw
// or play nothing.
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Flat = 3,
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] Material[] shared = new Material[0];
        // The copies this renderer made for material / materials.
        Material[] own = new Material[0];

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set
            {
                if (shared.Length == 0)
                {
                    shared = new Material[1];
                }
                shared[0] = value;
            }
        }

        /// <summary>The renderer's own copy of its first material, made on first use.</summary>
        public Material material
        {
            get { return Own(0); }
            set { sharedMaterial = value; }
        }

        /// <summary>The renderer's own copies of all its materials.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < shared.Length; i++)
                {
                    Own(i);
                }
                return (Material[])shared.Clone();
            }
        }

        Material Own(int index)
        {
            if (index >= shared.Length)
            {
                return null;
            }
            if (own.Length != shared.Length)
            {
                Array.Resize(ref own, shared.Length);
            }
            Material m = shared[index];
            if (m && !ReferenceEquals(m, own[index]))
            {
                m = new Material(m);
                m.name += " (Instance)";
                shared[index] = own[index] = m;
            }
            return m;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Mesh : Object
    {
    }

    public class Material : Object
    {
        public Color color = Color.white;

        /// <summary>A copy of source; a blank material for null.</summary>
        public Material(Material source)
        {
            if (source)
            {
                name = source.name;
                color = source.color;
            }
        }

        /// <summary>Only "_Color", the main colour, is kept.</summary>
        public void SetColor(string name, Color value)
        {
            if (name == "_Color")
            {
                color = value;
            }
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public Color backgroundColor;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    /// <summary>Made with ScriptableObject.CreateInstance, as there are no textures to cut it from.</summary>
    public class Sprite : ScriptableObject
    {
    }

    public class ParticleSystem : Component
    {
        public void Stop()
        {
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public float minDistance = 1f;
        public float maxDistance = 500f;

        public void Play()
        {
        }

        public void Stop()
        {
        }
    }

    public class AudioClip : Object
    {
        float seconds;

        AudioClip()
        {
        }

        public float length => seconds;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, seconds = (float)lengthSamples / frequency };
        }
    }

    public static class RenderSettings
    {
        public static AmbientMode ambientMode;
        public static Color ambientLight;
    }

    /// <summary>Batching only speeds up drawing, so there is nothing to do.</summary>
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot)
        {
        }

        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
        }
    }

    /// <summary>Editor drawing; OnDrawGizmos is never called here.</summary>
    public static class Gizmos
    {
        public static Color color;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}
