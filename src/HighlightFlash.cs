/*
 * Starts hidden. Each time it is enabled, it stays visible for waitTime seconds (half a second by
 * default) and then deactivates itself.
 */
using System.Collections;

using UnityEngine;

public class HighlightFlash : MonoBehaviour {

    [SerializeField]
    private float waitTime = 0.5f;

	private void Start ()
    {
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        StartCoroutine(HoldOn());
    }

    IEnumerator HoldOn()
    {
        yield return new WaitForSeconds(this.waitTime);

        gameObject.SetActive(false);
    }
}
