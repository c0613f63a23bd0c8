/*
 * Sets the event system's drag threshold from screen density, never below 5 pixels.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DragThreshholdSetter : MonoBehaviour
{
    void Start()
    {
        var eventSystem = GetComponent<EventSystem>();
        // At 480 dpi this gives floor(7.55) = 7; at 160 dpi it gives 2, which is raised to 5
        // below, as is a dpi of 0 when the density is unknown.
        eventSystem.pixelDragThreshold = Mathf.FloorToInt(0.015723271f * Screen.dpi); // about 0.4 mm in pixels
        if(eventSystem.pixelDragThreshold < 5)
        {
            eventSystem.pixelDragThreshold = 5;
        }
    }
}
