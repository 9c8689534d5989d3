// Stand-in for the Unity engine's GameObject and Component (UnityEngine): components, the
// hierarchy searches, active state (with Awake on first activation and coroutines ending on
// deactivation), tag, layer, isStatic and scene membership. A UI object's transform is a
// RectTransform.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool hierActive = true;
        /// <summary>The scene of a root object; a child belongs to its root's scene.</summary>
        internal string sceneName;

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, whose tag setter rejects a
        /// tag that is not defined in the project's tag list.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is kept as the layer in this stub, unlike Unity, which rejects a layer outside 0
        /// to 31 with an error.
        /// </summary>
        public int layer;
        public bool isStatic;

        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            sceneName = EngineHost.SceneForNewObject;
            Transform t = new Transform();
            t.go = this;
            components.Add(t);
            EngineHost.objects.Add(this);
            foreach (Type type in componentTypes)
            {
                AddComponent(type);
            }
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => hierActive;

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }
            activeSelfFlag = value;
            RefreshActive();
        }

        /// <summary>Recomputes activeInHierarchy below this object; newly active objects get their Awake.</summary>
        internal void RefreshActive()
        {
            List<GameObject> woke = new List<GameObject>();
            Refresh(woke);
            foreach (GameObject g in woke)
            {
                EngineHost.AwakeObject(g);
            }
        }

        void Refresh(List<GameObject> woke)
        {
            Transform parent = transform.parentT;
            bool now = activeSelfFlag && (parent == null || parent.go.hierActive);
            if (now == hierActive)
            {
                return;
            }
            hierActive = now;
            if (now)
            {
                woke.Add(this);
            }
            else
            {
                foreach (Component c in components)
                {
                    if (c is MonoBehaviour mb)
                    {
                        EngineHost.StopCoroutines(mb);
                    }
                }
            }
            foreach (Transform child in transform.children)
            {
                child.go.Refresh(woke);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                return UseRectTransform();
            }
            // Only these UI types get a RectTransform added in this stub; Unity also adds every
            // component named by a type's [RequireComponent] attributes, which this stub never
            // reads.
            if (typeof(Graphic).IsAssignableFrom(type) || type == typeof(Button) || type == typeof(CanvasGroup))
            {
                UseRectTransform();
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb && hierActive && !EngineHost.building)
            {
                EngineHost.Awake(mb);
            }
            return c;
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            EngineHost.Register(c);
        }

        /// <summary>Swaps the plain Transform for a RectTransform in place, keeping its place in the hierarchy.</summary>
        internal RectTransform UseRectTransform()
        {
            Transform old = transform;
            if (old is RectTransform existing)
            {
                return existing;
            }
            RectTransform rt = new RectTransform();
            rt.go = this;
            rt.TakeOver(old);
            components[0] = rt;
            old.destroyed = true;
            return rt;
        }

        /// <summary>
        /// A T that is neither a Component nor an interface just finds nothing and gives default in
        /// this stub, unlike Unity, which throws an ArgumentException for such a type.
        /// </summary>
        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            AddComponentsTo(found);
            return found.ToArray();
        }

        /// <summary>Adds this object's live components of type T to the list.</summary>
        internal void AddComponentsTo<T>(List<T> found)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T t)
                {
                    found.Add(t);
                }
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        /// <summary>Depth first from this object; inactive objects only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            GameObject g = t.go;
            if (!includeInactive && !g.hierActive)
            {
                return;
            }
            g.AddComponentsTo(found);
            foreach (Transform child in t.children)
            {
                Collect(child, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parentT)
            {
                T found = t.go.hierActive ? t.go.GetComponent<T>() : default(T);
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;

        public override string name
        {
            get { return go.name; }
            set { go.name = value; }
        }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }
}
