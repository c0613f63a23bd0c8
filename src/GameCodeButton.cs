/*
 * Copies the shown game code to the clipboard, then fades the code out, fades a message in and
 * out, and fades the code back in.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class GameCodeButton : MonoBehaviour 
{
	[SerializeField]
	CanvasGroup codeGroup;

	[SerializeField]
	CanvasGroup messageGroup;

	public void Copy()
	{
		UniClipboard.SetText(codeGroup.GetComponent<Text>().text);
		// Stopping first lets a repeated press restart the fade instead of running two fades at
		// once.
		StopAllCoroutines();
		StartCoroutine(ShowCopyMessage());
	}

	IEnumerator ShowCopyMessage()
	{
		float speed = 9.0f;
		while(codeGroup.alpha > 0.05f)
		{
			// A Lerp by speed * deltaTime nears its target without reaching it, hence the snaps at
			// 0.05 and 0.95. At 60 fps each frame keeps 85% of the gap, so a fade out takes about
			// 19 frames.
			codeGroup.alpha = Mathf.Lerp(codeGroup.alpha, 0.0f, speed * Time.deltaTime);
			yield return null;
		}
		if(codeGroup.alpha <= 0.05f) codeGroup.alpha = 0.0f;
		while(messageGroup.alpha < 0.95f)
		{
			messageGroup.alpha = Mathf.Lerp(messageGroup.alpha, 1.0f, speed * Time.deltaTime);
			yield return null;
		}
		if(messageGroup.alpha >= 0.95f) messageGroup.alpha = 1.0f;
		while(messageGroup.alpha > 0.05f)
		{
			messageGroup.alpha = Mathf.Lerp(messageGroup.alpha, 0.0f, speed * Time.deltaTime);
			yield return null;
		}
		if(messageGroup.alpha <= 0.05f) messageGroup.alpha = 0.0f;
		while(codeGroup.alpha < 0.95f)
		{
			codeGroup.alpha = Mathf.Lerp(codeGroup.alpha, 1.0f, speed * Time.deltaTime);
			yield return null;
		}
		if(codeGroup.alpha >= 0.95f) codeGroup.alpha = 1.0f;
	}
}
