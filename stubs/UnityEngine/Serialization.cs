// Stand-in for the Unity engine's serializer as Instantiate and JsonUtility use it (UnityEngine).
// The serialized fields of a type are its public fields that are not [NonSerialized] and its
// [SerializeField] ones, through its base classes, when their type is serializable: primitives,
// enums, strings, engine values, Object references, one-level arrays and List<T> of those, and
// [Serializable] classes. The engine's own helper types (AnimationCurve, ...) copy all their
// fields but the [NonSerialized] ones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    internal static class Serializer
    {
        const int MaxDepth = 10;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> plainCache = new Dictionary<Type, bool>();

        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
            {
                return cached;
            }
            bool engineHelper = type.Assembly == engine && !typeof(Object).IsAssignableFrom(type);
            List<FieldInfo> fields = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (engineHelper || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType)))
                    {
                        fields.Add(f);
                    }
                }
            }
            return fieldCache[type] = fields.ToArray();
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            }
            if (IsList(t))
            {
                return IsElement(t.GetGenericArguments()[0]);
            }
            // Every generic type other than List<T> is refused in this stub, unlike Unity, which
            // also serializes a field whose type is a closed generic [Serializable] class such as
            // Wrapper<int>.
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType)
            {
                return false;
            }
            if (t.Assembly == engine)
            {
                return true;
            }
            return t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsElement(Type t)
        {
            return !t.IsArray && !IsList(t) && IsSerializable(t);
        }

        static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        /// <summary>Strings and values that hold no references: copied as they are.</summary>
        static bool IsPlain(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
            {
                return true;
            }
            if (!t.IsValueType)
            {
                return false;
            }
            if (plainCache.TryGetValue(t, out bool plain))
            {
                return plain;
            }
            plain = true;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                plain &= IsPlain(f.FieldType);
            }
            return plainCache[t] = plain;
        }

        /// <summary>A new instance through its parameterless constructor, so field initialisers run.</summary>
        internal static object Create(Type t)
        {
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>
        /// Copies the original's whole GameObject hierarchy: new objects and components, serialized
        /// fields copied, references into the hierarchy pointed at the copies. The root is named
        /// "name(Clone)" and has no parent; active scripts get Awake before this returns.
        /// </summary>
        internal static Object Instantiate(Object original, bool placed, Vector3 position, Quaternion rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // A ScriptableObject or any other Object that isn't a GameObject or Component throws
            // in this stub, unlike Unity, whose Instantiate clones those as well.
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentException("Only game objects and components can be instantiated here: " + original.GetType().Name);
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<GameObject> made = new List<GameObject>();
            GameObject root = CloneTree(source, null, map, made);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
            }
            root.name = source.name + "(Clone)";
            root.transform.localPosition = placed ? position : source.transform.position;
            root.transform.localRotation = placed ? rotation : source.transform.rotation;
            foreach (GameObject g in made)
            {
                if (g.hierActive)
                {
                    EngineHost.AwakeObject(g);
                }
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject from, Transform parent, Dictionary<Object, Object> map, List<GameObject> made)
        {
            GameObject g = new GameObject(from.name);
            g.tag = from.tag;
            g.layer = from.layer;
            g.isStatic = from.isStatic;
            g.activeSelfFlag = from.activeSelfFlag;
            if (from.transform is RectTransform)
            {
                g.UseRectTransform();
            }
            if (parent != null)
            {
                g.transform.parentT = parent;
                parent.children.Add(g.transform);
            }
            g.hierActive = g.activeSelfFlag && (parent == null || parent.go.hierActive);
            made.Add(g);
            map[from] = g;
            map[from.transform] = g.transform;
            foreach (Component c in from.components)
            {
                if (!(c is Transform) && !c.destroyed)
                {
                    Component copy = (Component)Create(c.GetType());
                    g.Attach(copy);
                    map[c] = copy;
                }
            }
            foreach (Transform child in from.transform.children)
            {
                CloneTree(child.go, g.transform, map, made);
            }
            return g;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map, depth));
            }
        }

        internal static object Copy(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return Empty(type);
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object copy) ? copy : o;
            }
            Type t = value.GetType();
            if (IsPlain(t))
            {
                return value;
            }
            if (value is Array array)
            {
                Type element = t.GetElementType();
                if (IsPlain(element))
                {
                    return array.Clone();
                }
                Array result = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    result.SetValue(Copy(array.GetValue(i), element, map, depth), i);
                }
                return result;
            }
            if (IsList(t))
            {
                Type element = t.GetGenericArguments()[0];
                IList result = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    result.Add(Copy(item, element, map, depth));
                }
                return result;
            }
            if (depth >= MaxDepth)
            {
                return null;
            }
            object instance = Create(t);
            CopyFields(value, instance, map, depth + 1);
            return instance;
        }

        /// <summary>
        /// Gives the object's missing serialized values what loading it from a saved scene or asset
        /// would (see Empty), in nested objects, arrays and lists too.
        /// </summary>
        internal static void FillNulls(object obj)
        {
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                f.SetValue(obj, Fill(f.GetValue(obj), f.FieldType, 1));
            }
        }

        static object Fill(object value, Type type, int depth)
        {
            if (value == null)
            {
                value = Empty(type);
            }
            if (value == null || value is Object || value is string || value.GetType().IsValueType || depth >= MaxDepth)
            {
                return value;
            }
            Type t = value.GetType();
            if (t.IsArray || IsList(t))
            {
                IList list = (IList)value;
                Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                if (!IsPlain(element) && !typeof(Object).IsAssignableFrom(element))
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i] = Fill(list[i], element, depth + 1);
                    }
                }
                return value;
            }
            foreach (FieldInfo f in Fields(t))
            {
                f.SetValue(value, Fill(f.GetValue(value), f.FieldType, depth + 1));
            }
            return value;
        }

        /// <summary>What the engine's serializer makes of a missing value: empty arrays, lists and strings, a new [Serializable] object.</summary>
        static object Empty(Type type)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (IsList(type))
            {
                return Activator.CreateInstance(type);
            }
            if (type.Assembly != engine && !typeof(Object).IsAssignableFrom(type) && IsSerializable(type))
            {
                return Create(type);
            }
            return null;
        }
    }

    /// <summary>JSON of the serialized fields (see Serializer), through Newtonsoft.Json.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        /// <summary>
        /// Unity writes an Object reference as {"instanceID":n} and gives "{}" for a top-level
        /// array or primitive. In this stub, a reference goes through the same field resolver as a
        /// nested object, and an array or primitive becomes a JSON array or value.
        /// </summary>
        public static string ToJson(object obj)
        {
            // As the engine's serializer, null lists, arrays, strings and [Serializable] objects are written empty.
            return JsonConvert.SerializeObject(obj == null ? null : Serializer.Copy(obj, obj.GetType(), new Dictionary<Object, Object>(), 0), settings);
        }

        /// <summary>Bad JSON throws ArgumentException, as the engine's does.</summary>
        public static T FromJson<T>(string json)
        {
            try
            {
                // Unity refuses a T that derives from MonoBehaviour or ScriptableObject with an
                // ArgumentException; this stub makes no such check before deserializing.
                return JsonConvert.DeserializeObject<T>(json, settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return new List<MemberInfo>(Serializer.Fields(objectType));
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            /// <summary>Classes without a parameterless constructor are made blank and filled, as the engine does.</summary>
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && objectType.GetConstructor(Type.EmptyTypes) == null)
                {
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                }
                return contract;
            }
        }
    }
}
