/*
 * Scrolls text back and forth horizontally when it is wider than the space between two limit
 * markers, pausing at each end. Init resets the text to its start position and measures again, so
 * it can be called after the text changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TextScroller : MonoBehaviour 
{
	[SerializeField] RectTransform rectTransform;
	[SerializeField] RectTransform leftEdge;
	[SerializeField] RectTransform rightEdge;

	[SerializeField] RectTransform leftLimit;
	[SerializeField] RectTransform rightLimit;

	bool inner;

	float startX;
	float pause;
	float direction = -1;

	const float scrollSpeed = 40;
	

	void Start ()
	{
		startX = rectTransform.localPosition.x;
		Init();
	}

	public void Init()
	{
		StartCoroutine(_init());
	}

	IEnumerator _init()
	{
		rectTransform.localPosition = new Vector3 (startX , rectTransform.localPosition.y, rectTransform.localPosition.z);

		// Waits a frame so layout has sized the text before its edges are compared with the
		// limits.
		yield return new WaitForEndOfFrame();

		// inner is set when the text fits between the limits, and Update then does nothing.
		if(rightEdge.position.x - leftEdge.position.x <= rightLimit.position.x - leftLimit.position.x)
		{
			inner = true;
		}
		else
		{
			inner = false;
		}


	}

	void Update ()
	{
		if (inner)
		{
			return;
		}

		if (pause > 0)
		{
			pause = Mathf.MoveTowards(pause, 0, Time.deltaTime);
			return;
		}

		// Moves 40 units per second. Going left, it stops once the right edge passes the right
		// limit, waits 3 seconds and reverses; going right, it mirrors this with the left edge.
		rectTransform.localPosition += Vector3.right * scrollSpeed * direction * Time.deltaTime;

		if (direction < 0)
		{
			if (rightEdge.position.x < rightLimit.position.x)
			{
				direction = 1;
				pause = 3;
			}
		}
		else
		{
			if (leftEdge.position.x > leftLimit.position.x)
			{
				direction = -1;
				pause = 3;
			}
		}
	}
}
