/*
 * Fires a serialized event as soon as a pointer presses on this object, rather than on release as
 * a normal Button click does.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OnPointerDownButtonHandler : MonoBehaviour, IPointerDownHandler
{
    [System.Serializable]
    public class ButtonPressEvent : UnityEngine.Events.UnityEvent { }

    public ButtonPressEvent OnPress = new ButtonPressEvent();

    public void OnPointerDown(PointerEventData eventData)
    {
        OnPress.Invoke();
    }
}
