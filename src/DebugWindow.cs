/*
 * Holds an on-screen message log. printMessage clones a hidden prototype text into a scrolling
 * content panel, Toggle shows or hides the window, and Clear removes the logged entries.
 */
using UnityEngine;
using System.Collections;

public class DebugWindow : MonoBehaviour
{
    [SerializeField] private GameObject[]             objects;
    [SerializeField] private UnityEngine.UI.ScrollRect scrollRect;
    [SerializeField] private Transform                content;
    [SerializeField] private GameObject               window;
    [SerializeField] private UnityEngine.UI.Text      prototypeMessage;

    private static DebugWindow _instance;

    private void Awake()
    {
        DestroyImmediate(gameObject);
    }
   

    IEnumerator Test()
    {
        yield return new WaitForSeconds(0.2f);
        printMessage("Test...", Color.white);
    }

    public static void PrintMessage(string message, Color color)
    {
    }

    private void printMessage(string message, Color color)
    {
        // Each line is prefixed with the time since startup, as formatted by Util.TimeToString.
        message = string.Format("{0}: {1}", Util.TimeToString(Time.time, true), message);

        var t = Instantiate<UnityEngine.UI.Text>(prototypeMessage);
        t.color = color;
        t.text = message;
        t.transform.SetParent(content);
        t.gameObject.SetActive(true);
        // Zero scrolls to the bottom, so the newest entry is in view.
        scrollRect.verticalNormalizedPosition = 0f;
    }

    public void Toggle()
    {
        window.SetActive(!window.activeSelf);
    }

    public void Clear()
    {
        foreach (Transform child in content)
        {
            if (child != content)
            {
                // Inactive children are kept; only entries that are showing are destroyed.
                if (child.gameObject.activeInHierarchy)
                {
                    Destroy(child.gameObject);
                }
            }
        }
    }
}
