/*
 * Holds a static handle to the last ConfirmationWindow that ran Awake. Open puts the given message
 * into the text field and shows the window. Instance returns null until some window has run Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmationWindow : MonoBehaviour
{
    [SerializeField] private GameObject window;
    [SerializeField] private Text text;

    public static ConfirmationWindow confirmationWindow;

    private void Awake()
    {
        confirmationWindow = this;   
    }


    public static ConfirmationWindow Instance()
    {
        return confirmationWindow;
    }


    public void Open(string msg)
    {
        text.text = msg;
        window.SetActive(true);
    }
}
