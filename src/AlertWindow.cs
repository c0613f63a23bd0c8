/*
 * Keeps one globally reachable alert window, registered in Awake, whose Open call fills in the
 * title and message and then shows it.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlertWindow : MonoBehaviour
{
    [SerializeField]
    private GameObject window;
    [SerializeField]
    private Text text;
    [SerializeField]
    private Text titleText;

	public static AlertWindow alertWindow;

    private void Awake()
    {
        // A later Awake replaces the reference, so the last instance to wake wins.
        alertWindow = this;
	}

	public static AlertWindow Instance()
	{
		return alertWindow;
	}

    public void Open(string msg, string titleMsg)
    {
        titleText.text = titleMsg;
        text.text = msg;
        window.SetActive(true);
    }
}
