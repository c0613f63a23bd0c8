/*
 * Waits one second after Start, then eases the CanvasGroup's alpha toward fully opaque each frame.
 */
using UnityEngine;

public class MarkerGroup : MonoBehaviour
{
    CanvasGroup canvasGroup;

    float startTime;

    void Start()
    {
        canvasGroup = gameObject.GetComponent<CanvasGroup>();
        startTime = Time.time;
    }

    void Update()
    {

        if (Time.time < startTime + 1.0f)
            return;

        if (canvasGroup.alpha != 1.0f)
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1.0f, Time.deltaTime*6.0f);
    }
}
