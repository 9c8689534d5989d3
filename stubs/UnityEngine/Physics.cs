// Stand-in for the Unity engine's physics queries and bodies (UnityEngine): Physics.Raycast and
// RaycastAll against the enabled BoxColliders of active objects in the layer mask, by their world
// bounds (position + center, size x lossyScale, rotation ignored); a ray that starts inside a box
// doesn't hit it. Rigidbody only holds its values: nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                Vector3 worldSize = new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), Math.Abs(size.z * scale.z));
                return new Bounds(transform.position + center, worldSize);
            }
        }
    }

    /// <summary>
    /// A MeshCollider is never hit by the raycasts below, unlike Unity, where it blocks rays like
    /// any other enabled collider.
    /// </summary>
    public class MeshCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float maxAngularVelocity = 7f;
    }

    public static class Physics
    {
        // The engine's default: every layer but "Ignore Raycast" (2).
        const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// Gravity is a fixed value that can't be assigned in this stub, unlike Unity, where it
        /// comes from the project's physics settings and has a setter.
        /// </summary>
        public static Vector3 gravity => new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, maxDistance, layerMask).Count > 0;
        }

        /// <summary>hitInfo is the nearest hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        /// <summary>Every hit, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            // Unity leaves the order of RaycastAll's hits undefined; this stub always sorts them
            // nearest first.
            return Cast(origin, direction, maxDistance, layerMask).ToArray();
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            float length = direction.magnitude;
            if (length == 0f)
            {
                return hits;
            }
            Vector3 dir = direction / length;
            foreach (BoxCollider box in EngineHost.colliders)
            {
                if (box.destroyed || !box.enabled || !box.gameObject.activeInHierarchy || (layerMask & (1 << box.gameObject.layer)) == 0)
                {
                    continue;
                }
                Bounds b = box.bounds;
                Vector3 min = b.min;
                Vector3 max = b.max;
                double enter = double.NegativeInfinity;
                double exit = double.PositiveInfinity;
                if (Slab(origin.x, dir.x, min.x, max.x, ref enter, ref exit)
                    && Slab(origin.y, dir.y, min.y, max.y, ref enter, ref exit)
                    && Slab(origin.z, dir.z, min.z, max.z, ref enter, ref exit)
                    && enter >= 0 && enter <= exit && enter <= maxDistance)
                {
                    float distance = (float)enter;
                    hits.Add(new RaycastHit { point = origin + dir * distance, distance = distance, collider = box });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        /// <summary>Narrows [enter, exit] to where the ray is between lo and hi on one axis.</summary>
        static bool Slab(float origin, float dir, float lo, float hi, ref double enter, ref double exit)
        {
            if (dir == 0f)
            {
                return origin >= lo && origin <= hi;
            }
            double t0 = (lo - origin) / (double)dir;
            double t1 = (hi - origin) / (double)dir;
            enter = Math.Max(enter, Math.Min(t0, t1));
            exit = Math.Min(exit, Math.Max(t0, t1));
            return true;
        }
    }

    public static class Physics2D
    {
        /// <summary>
        /// Gravity is a fixed value that can't be assigned in this stub, unlike Unity, where it
        /// comes from the project's 2D physics settings and has a setter.
        /// </summary>
        public static Vector2 gravity => new Vector2(0f, -9.81f);
    }
}
