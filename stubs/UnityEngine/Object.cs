// Stand-in for the Unity engine's Object and ScriptableObject (UnityEngine): names, destroyed
// objects comparing equal to null, Destroy / DestroyImmediate / DontDestroyOnLoad, Instantiate
// (a deep copy of the hierarchy, see Serialization.cs), FindObjectsOfType and CreateInstance.
using System;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>Takes effect at the end of the frame, or once t seconds of scaled time have passed.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj)
            {
                EngineHost.QueueDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
            {
                EngineHost.DestroyNow(obj);
            }
        }

        /// <summary>Moves the object's root to the scene that scene loads and unloads leave alone.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
            {
                go.transform.root.gameObject.sceneName = EngineHost.DontDestroyScene;
            }
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Serializer.Instantiate(original, true, position, rotation);
        }

        /// <summary>The live components (or game objects) of type T, in creation order.</summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            return EngineHost.FindAll<T>(includeInactive);
        }
    }

    /// <summary>An asset made in code; no scene load destroys it.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T asset = (T)Serializer.Create(typeof(T));
            if (EngineHost.building)
            {
                EngineHost.builtAssets.Add(asset);
            }
            return asset;
        }
    }
}
