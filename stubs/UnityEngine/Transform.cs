// Stand-in for the Unity engine's Transform (UnityEngine): the parent/child hierarchy and
// position, rotation and scale. Local values are stored; world values go through the parent
// chain (world = parent.position + parent.rotation * (parent.lossyScale x local)).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        // Serialized, so Instantiate copies them; parent and children are rebuilt by the copy.
        [SerializeField] Vector3 localPos;
        [SerializeField] Quaternion localRot = Quaternion.identity;
        [SerializeField] Vector3 localScl = Vector3.one;

        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return parentT; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentT != null)
                {
                    t = t.parentT;
                }
                return t;
            }
        }

        public IEnumerator GetEnumerator()
        {
            // Enumeration runs over a copy of the child list, so reparenting children inside a
            // foreach still visits every one here. Unity walks the live list by index, where doing
            // the same skips children.
            return children.ToArray().GetEnumerator();
        }

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
            set { localRot = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get
            {
                World(out Vector3 p, out Quaternion r, out Vector3 s);
                return p;
            }
            set
            {
                if (parentT == null)
                {
                    localPos = value;
                    return;
                }
                parentT.World(out Vector3 p, out Quaternion r, out Vector3 s);
                localPos = Divide(Quaternion.Inverse(r) * (value - p), s);
            }
        }

        public Quaternion rotation
        {
            get
            {
                World(out Vector3 p, out Quaternion r, out Vector3 s);
                return r;
            }
            set { localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get
            {
                World(out Vector3 p, out Quaternion r, out Vector3 s);
                return s;
            }
        }

        void World(out Vector3 position, out Quaternion rotation, out Vector3 scale)
        {
            if (parentT == null)
            {
                position = localPos;
                rotation = localRot;
                scale = localScl;
                return;
            }
            parentT.World(out Vector3 p, out Quaternion r, out Vector3 s);
            position = p + r * Vector3.Scale(s, localPos);
            rotation = r * localRot;
            // World scale here is the component-wise product of local scales along the chain,
            // ignoring rotations. Unity derives lossyScale from the full world matrix, so under a
            // rotated, non-uniformly scaled parent the two give different values.
            scale = Vector3.Scale(s, localScl);
        }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        /// <summary>With worldPositionStays the world position, rotation and scale are kept; otherwise the local ones.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (!newParent)
            {
                newParent = null;
            }
            if (ReferenceEquals(newParent, parentT))
            {
                return;
            }
            for (Transform t = newParent; t != null; t = t.parentT)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("Can't parent '" + name + "' to itself or one of its children.");
                    return;
                }
            }
            World(out Vector3 p, out Quaternion r, out Vector3 s);
            string scene = root.go.sceneName;
            parentT?.children.Remove(this);
            parentT = newParent;
            newParent?.children.Add(this);
            if (newParent == null)
            {
                go.sceneName = scene;
            }
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
                localScl = newParent == null ? s : Divide(s, newParent.lossyScale);
            }
            go.RefreshActive();
        }

        /// <summary>Takes the place of the transform it replaces (see GameObject.UseRectTransform).</summary>
        internal void TakeOver(Transform old)
        {
            localPos = old.localPos;
            localRot = old.localRot;
            localScl = old.localScl;
            parentT = old.parentT;
            if (parentT != null)
            {
                parentT.children[parentT.children.IndexOf(old)] = this;
            }
            children.AddRange(old.children);
            foreach (Transform child in children)
            {
                child.parentT = this;
            }
        }
    }
}
