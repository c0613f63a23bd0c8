/*
 * Sets the static isSharing flag on Share and clears it five seconds later in a coroutine;
 * overlapping calls each start their own timer, so the earliest timer clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ShareButton : MonoBehaviour
{
	public static bool isSharing;

	public void Share()
	{
		isSharing = true;
		StartCoroutine (WaitThenSetNotSharing ());
	}

	IEnumerator WaitThenSetNotSharing()
	{
		yield return new WaitForSeconds (5);
		isSharing = false;
	}
}
