/*
 * When enabled with animateIn set, slides a ScrollRect from well past its end back to position
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class StartScrollAtZero : MonoBehaviour 
{
    [SerializeField] private bool animateIn;

    private ScrollRect sr;

    // Use this for initialization
    void OnEnable () 
    {
        sr = GetComponent<ScrollRect>();

        if (sr != null && animateIn)
        {
            StartCoroutine(AnimateIn());
        }
	}

    IEnumerator AnimateIn()
    {
        // Both positions start at 5 and drop by 20 per second, so they reach zero after about 5 /
        // 20 = 0.25 seconds.
        sr.horizontalNormalizedPosition = 5f;
        sr.verticalNormalizedPosition = 5f;

        while (sr.horizontalNormalizedPosition >= 0f && sr.verticalNormalizedPosition >= 0f)
        {
            sr.horizontalNormalizedPosition -= 20 * Time.deltaTime;
            sr.verticalNormalizedPosition -= 20 * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // The last step overshoots below zero, so both positions are set exactly to 0.
        sr.horizontalNormalizedPosition = 0;
        sr.verticalNormalizedPosition = 0;
    }
}
