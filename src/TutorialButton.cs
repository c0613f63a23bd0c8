/*
 * Keeps a public isPressed flag that is true while a pointer is held down on this UI element.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class TutorialButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    public bool isPressed;
    public void OnPointerDown(PointerEventData data)
    {
        isPressed = true;
    }

    public void OnPointerUp(PointerEventData data)
    {
        isPressed = false;
    }
}
