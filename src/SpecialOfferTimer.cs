/*
 * Each frame, shows the special offer countdown text, or deactivates the parent object once no
 * offer is available.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpecialOfferTimer : MonoBehaviour {

    Text timer;
    WizTimer wizTimer;
	// Use this for initialization
	void Start () {
        timer = GetComponent<Text>();
        wizTimer = WizTimer.Instance();
	}
	
	// Update is called once per frame
	void Update () {
        if (wizTimer.SpecialOfferAvailable())
        {
            
            timer.text = WizTimer.Instance().GetSOTimerString();
        }
        else
        {
            // Hides the parent rather than only this text, so the whole offer display disappears.
            transform.parent.gameObject.SetActive(false);
        }
	}
}
