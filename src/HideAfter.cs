/*
 * Each time the object is enabled, it waits the serialized number of seconds and then deactivates
 * itself, so re-enabling it shows it again.
 */
using System.Collections;

using UnityEngine;

public class HideAfter : MonoBehaviour
{

    [SerializeField]
    private float after;

    private void OnEnable()
    {
        StartCoroutine(WaitThenHide(this.after));
    }

    IEnumerator WaitThenHide(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        this.gameObject.SetActive(false);
    }
}
