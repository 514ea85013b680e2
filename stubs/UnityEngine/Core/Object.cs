// Stand-in for UnityEngine.Object (Unity can't run here): the base of every engine object, with Unity's
// "null" (a destroyed object equals null and converts to false), Destroy, DontDestroyOnLoad, Instantiate
// and FindObjectOfType. The work is done by EngineHost (EngineHost.cs, Instantiate.cs).
using System;

namespace UnityEngine
{
    public class Object
    {
        internal string m_Name = "";
        // Set once the object is really destroyed (end of frame, scene unload or EngineHost.Reset).
        internal bool m_Destroyed;

        // A component's name is its GameObject's name.
        public string name
        {
            get
            {
                Component c = this as Component;
                if (c != null && !ReferenceEquals(c.m_GameObject, null))
                {
                    return c.m_GameObject.m_Name;
                }
                return m_Name;
            }
            set
            {
                Component c = this as Component;
                if (c != null && !ReferenceEquals(c.m_GameObject, null))
                {
                    c.m_GameObject.m_Name = value;
                }
                else
                {
                    m_Name = value;
                }
            }
        }

        // ---- Unity null

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return m_Destroyed;
            }
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // ---- Destroy / DontDestroyOnLoad

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        // Takes effect at the end of the frame in which t scaled seconds have passed.
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            EngineHost.QueueDestroy(obj, t);
        }

        // Keeps the object's root GameObject across scene loads (a component means its GameObject).
        // ScriptableObjects are not part of a scene, so for them this changes nothing.
        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target))
            {
                return;
            }
            GameObject go = target as GameObject;
            Component c = target as Component;
            if (c != null)
            {
                go = c.m_GameObject;
            }
            if (!ReferenceEquals(go, null))
            {
                go.transform.root.gameObject.m_DontDestroyOnLoad = true;
            }
        }

        // ---- Instantiate (clones the whole hierarchy; see Instantiate.cs)

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)EngineHost.Clone(original, null, false, false, Vector3.zero, Quaternion.identity);
        }

        // Keeps the original's local pose under the new parent.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)EngineHost.Clone(original, parent, true, false, Vector3.zero, Quaternion.identity);
        }

        // Sets the clone's world pose.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)EngineHost.Clone(original, null, false, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)EngineHost.Clone(original, parent, true, true, position, rotation);
        }

        // The first live component of type T on an active scene object.
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Component c in EngineHost.Live<Component>())
            {
                T found = c as T;
                if (found != null && c.m_GameObject.activeInHierarchy)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
