// Stand-in for UnityEngine.Component and UnityEngine.Behaviour (Unity can't run here): a part attached to
// a GameObject, with the component queries; a Behaviour can be enabled/disabled (OnEnable/OnDisable for
// MonoBehaviours, only while its object is active in the hierarchy).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        // Creation order (the order Awake, Start and Update run in).
        internal long m_Order;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return ReferenceEquals(m_GameObject, null) ? null : m_GameObject.m_Transform; }
        }

        // Called by the engine right after the component is attached (gameObject/transform set). For an
        // Instantiate clone: after its fields were copied and the clone's hierarchy and pose are in place.
        protected internal virtual void OnComponentAdded()
        {
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return m_GameObject.GetComponent(type);
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>();
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return m_GameObject.FindAllInChildren(type).ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_GameObject.GetComponentsInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null)
                {
                    EngineHost.Refresh(mb);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get
            {
                return m_Enabled && !m_Destroyed && !ReferenceEquals(m_GameObject, null)
                    && m_GameObject.activeInHierarchy && !m_GameObject.IsAsset;
            }
        }
    }
}
