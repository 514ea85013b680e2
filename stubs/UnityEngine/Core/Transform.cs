// Stand-in for UnityEngine.Transform (Unity can't run here): the local position/rotation/scale of a
// GameObject, its parent and children, and the world pose and matrices computed through the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        private Vector3 m_LocalPosition = Vector3.zero;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = Vector3.one;

        internal Transform()
        {
        }

        // ---- local pose

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        // ---- world pose

        public Vector3 position
        {
            get
            {
                return ReferenceEquals(m_Parent, null)
                    ? m_LocalPosition
                    : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition);
            }
            set
            {
                m_LocalPosition = ReferenceEquals(m_Parent, null)
                    ? value
                    : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value);
            }
        }

        public Quaternion rotation
        {
            get
            {
                return ReferenceEquals(m_Parent, null) ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            }
            set
            {
                m_LocalRotation = ReferenceEquals(m_Parent, null)
                    ? value
                    : Quaternion.Inverse(m_Parent.rotation) * value;
            }
        }

        // The world scale as the product of the local scales up the chain (rotation ignored, as an
        // approximation, like Unity's "lossy" scale).
        public Vector3 lossyScale
        {
            get
            {
                return ReferenceEquals(m_Parent, null) ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
            }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value, Vector3.up); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return ReferenceEquals(m_Parent, null) ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return localToWorldMatrix.inverse; }
        }

        // ---- hierarchy

        public Transform parent
        {
            get { return m_Parent; }
        }

        internal Transform root
        {
            get
            {
                Transform t = this;
                while (!ReferenceEquals(t.m_Parent, null))
                {
                    t = t.m_Parent;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public Transform GetChild(int index)
        {
            return m_Children[index];
        }

        // Keeps the world pose.
        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        // worldPositionStays false keeps the local values instead.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_Parent))
            {
                return;
            }
            for (Transform t = parent; !ReferenceEquals(t, null); t = t.m_Parent)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("Cannot make " + name + " a child of itself or of one of its children.");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            SetParentRaw(parent);
            if (worldPositionStays)
            {
                rotation = worldRotation;
                position = worldPosition;
                Vector3 parentScale = ReferenceEquals(parent, null) ? Vector3.one : parent.lossyScale;
                m_LocalScale = new Vector3(
                    parentScale.x != 0f ? worldScale.x / parentScale.x : worldScale.x,
                    parentScale.y != 0f ? worldScale.y / parentScale.y : worldScale.y,
                    parentScale.z != 0f ? worldScale.z / parentScale.z : worldScale.z);
            }
            EngineHost.HierarchyChanged(m_GameObject);
        }

        // Moves this transform to the end of the new parent's children; no messages, pose untouched.
        internal void SetParentRaw(Transform parent)
        {
            if (!ReferenceEquals(m_Parent, null))
            {
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = parent;
            if (!ReferenceEquals(parent, null))
            {
                parent.m_Children.Add(this);
            }
        }

        // A direct child by name, or a path "a/b" through children (inactive ones included).
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (ReferenceEquals(next, null))
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        // Like Unity's: walks the children by index, so it sees the list as it is at each step.
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                yield return m_Children[i];
            }
        }

        // ---- rotation helpers

        // Rotates by angle degrees about axis given in local space.
        public void Rotate(Vector3 axis, float angle)
        {
            m_LocalRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
        }

        // Rotates about a world-space axis through a world point (position and rotation both change).
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        // Turns forward towards the world point, with world up as the up hint.
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 1e-12f)
            {
                rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
        }
    }
}
