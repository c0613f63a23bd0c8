using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveMessage : MonoBehaviour
{
    //store text ui component
    [SerializeField]
    private Text text;
    //set objective text info
    public void SetText(string msg)
    {
        text.text = msg;
    }
    //after pause, disable messageBox
    private void OnEnable()
    {
        // Runs on every enable, so each reactivation shows the message for three seconds and then
        // hides it.
        StartCoroutine(WaitThenDisable());
    }

    IEnumerator WaitThenDisable()
    {
        yield return new WaitForSeconds(3);
        gameObject.SetActive(false);
    }
}
