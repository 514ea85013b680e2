// Stand-in for UnityEngine.GameObject (Unity can't run here): name, tag, layer, active state, its list of
// components (the Transform first), component queries and tag searches.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal Transform m_Transform;
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        internal bool m_AssetRoot;       // set by EngineHost.MakeAsset
        private string m_Tag = "Untagged";

        public GameObject(string name)
        {
            m_Name = name;
            EngineHost.Register(this);
            Transform t = new Transform();
            m_Transform = t;
            EngineHost.Attach(this, t);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        /// <summary>
        /// Any int is stored here, unlike Unity, which rejects a layer outside 0 to 31 with an
        /// error.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return m_Tag; }
            // Any string is accepted here, unlike Unity, which throws when the tag is not defined
            // in the project's tag list.
            set { m_Tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return m_Tag == tag;
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; !ReferenceEquals(t, null); t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // An asset (prefab) or a part of one: never gets messages, no scene query finds it.
        internal bool IsAsset
        {
            get
            {
                for (Transform t = m_Transform; !ReferenceEquals(t, null); t = t.m_Parent)
                {
                    if (t.m_GameObject.m_AssetRoot)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        // Activation changes send Awake/OnEnable or OnDisable down the hierarchy (not while a scene is being
        // built); deactivation stops the coroutines of the scripts that became inactive.
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            m_ActiveSelf = value;
            EngineHost.HierarchyChanged(this);
        }

        // ---- components

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return EngineHost.AddComponent(this, componentType);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        // This object first, then children depth-first; children must be active in the hierarchy.
        public T GetComponentInChildren<T>()
        {
            Component c = FindInChildren(typeof(T));
            return c == null ? default(T) : (T)(object)c;
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> result = new List<T>();
            foreach (Component c in FindAllInChildren(typeof(T)))
            {
                result.Add((T)(object)c);
            }
            return result.ToArray();
        }

        internal Component FindInChildren(Type type)
        {
            // Here and in CollectInChildren, the object's own components are returned even when
            // the object itself is inactive, unlike Unity, which by default returns only
            // components found on active objects.
            Component own = GetComponent(type);
            if (!ReferenceEquals(own, null))
            {
                return own;
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                if (child.m_GameObject.activeInHierarchy)
                {
                    Component found = child.m_GameObject.FindInChildren(type);
                    if (!ReferenceEquals(found, null))
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        internal List<Component> FindAllInChildren(Type type)
        {
            List<Component> result = new List<Component>();
            CollectInChildren(type, result);
            return result;
        }

        private void CollectInChildren(Type type, List<Component> result)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    result.Add(c);
                }
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                if (child.m_GameObject.activeInHierarchy)
                {
                    child.m_GameObject.CollectInChildren(type, result);
                }
            }
        }

        // ---- tag searches (active, live scene objects only)

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject go in EngineHost.LiveGameObjects())
            {
                // An undefined tag simply matches nothing here, unlike Unity, which throws for a
                // tag not defined in the project.
                if (go.m_Tag == tag && go.activeInHierarchy)
                {
                    result.Add(go);
                }
            }
            return result.ToArray();
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in EngineHost.LiveGameObjects())
            {
                if (go.m_Tag == tag && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }
    }
}
