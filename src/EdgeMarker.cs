/*
 * Pins a UI marker to the screen edge toward a tracked player who is off screen, and parks it at
 * the canvas centre otherwise. SetUp picks the player and the tint, and Update reprojects every
 * frame against the follow rig that Start caches.
 */
using UnityEngine;
using UnityEngine.UI;

public class EdgeMarker : MonoBehaviour 
{
	NetworkedPlayer player;

	RectTransform canvasRect;

	FollowPlayer followPlayer;

	void Start()
	{
		canvasRect = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
		followPlayer = FollowPlayer.Instance();
	}

	public void SetUp(NetworkedPlayer player, Color color)
	{
		this.player = player;
		GetComponent<Image>().color = color;
	}

	Vector3 viewportPt;
	bool outside;
	Vector3 diff;
	void Update()
	{
		outside = false;
		if(NetworkedPlayer.observerPlayer == null || player == null || player.isDead) 
		{
			transform.localPosition = Vector3.zero;
			return;
		}
		diff = player.transform.position - followPlayer.transform.position;
		// A player farther than 20 units is replaced by a point 20 units from the rig in the
		// player's direction, so only the bearing is projected.
		if(diff.magnitude > 20.0f)
		{
			viewportPt = Camera.main.WorldToViewportPoint(followPlayer.transform.position + 20.0f * diff.normalized);
		}
		else
		{
			viewportPt = Camera.main.WorldToViewportPoint(player.transform.position);
		}
		if(viewportPt.x < 0.0f || viewportPt.x > 1.0f)
		{
			viewportPt.x = Mathf.Clamp01(viewportPt.x);
			outside = true;
		}
		if(viewportPt.y < 0.0f || viewportPt.y > 1.0f)
		{
			viewportPt.y = Mathf.Clamp01(viewportPt.y);
			outside = true;
		}

		// Example: viewport (1.3, 0.4) clamps to (1, 0.4), which puts the marker on the right
		// edge, 40% up the canvas.
		if(outside)
		{
			transform.localPosition = new Vector3(
				Mathf.Lerp(canvasRect.rect.xMin, canvasRect.rect.xMax, viewportPt.x),
				Mathf.Lerp(canvasRect.rect.yMin, canvasRect.rect.yMax, viewportPt.y),
				0.0f);
		}
		else 
		{
			transform.localPosition = Vector3.zero;
		}
	}
}
