// Stand-in for UnityEngine.Events (UnityEvent with listeners called in order) and UnityEngine.EventSystems
// (IPointerDownHandler, PointerEventData), plus EngineHost.PointerDown for the host to press on an object
// as a player would (Unity can't run here).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [System.Serializable]
    public class UnityEvent
    {
        // Serialized so that Instantiate copies the wiring along with the object.
        [SerializeField] private List<UnityAction> m_Calls = new List<UnityAction>();

        public UnityEvent()
        {
        }

        public void AddListener(UnityAction call)
        {
            m_Calls.Add(call);
        }

        // Calls every listener in the order they were added; listeners added during the call take effect
        // from the next Invoke.
        public void Invoke()
        {
            foreach (UnityAction call in m_Calls.ToArray())
            {
                if (call != null)
                {
                    call();
                }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public PointerEventData()
        {
        }
    }
}

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // A pointer pressed on go: OnPointerDown on each of its IPointerDownHandler components that is
        // enabled on an active live object. Returns how many ran.
        public static int PointerDown(GameObject go)
        {
            List<EventSystems.IPointerDownHandler> handlers = new List<EventSystems.IPointerDownHandler>();
            foreach (EventSystems.IPointerDownHandler handler in Live<EventSystems.IPointerDownHandler>())
            {
                Component component = handler as Component;
                if (component == null || component.gameObject != go)
                {
                    continue;
                }
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null ? behaviour.isActiveAndEnabled : go.activeInHierarchy)
                {
                    handlers.Add(handler);
                }
            }
            foreach (EventSystems.IPointerDownHandler handler in handlers)
            {
                handler.OnPointerDown(new EventSystems.PointerEventData());
            }
            return handlers.Count;
        }
    }
}
