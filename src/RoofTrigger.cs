using UnityEngine;

/// <summary>
/// A trigger volume under a roof (layer "RoofTrigger"). While the observed player (the one the
/// camera follows) stands inside, the roof is hidden so the player stays visible. NetworkedPlayer
/// also calls both handlers by hand with the observed player's capsule when the observer changes.
/// </summary>
public class RoofTrigger : MonoBehaviour
{
	[SerializeField]
	private Renderer[] roofRenderers;

	public void OnTriggerEnter(Collider other)
	{
		if (IsObserver(other))
		{
			SetRoofVisible(false);
		}
	}

	public void OnTriggerExit(Collider other)
	{
		if (IsObserver(other))
		{
			SetRoofVisible(true);
		}
	}

	/// <summary>
	/// Only the observed player's own capsule counts, so its other colliders and other players
	/// passing through do not toggle the roof.
	/// </summary>
	private bool IsObserver(Collider other)
	{
		NetworkedPlayer observer = NetworkedPlayer.observerPlayer;
		return other != null && observer != null && other == observer.GetComponent<CapsuleCollider>();
	}

	private void SetRoofVisible(bool visible)
	{
		if (roofRenderers == null)
		{
			return;
		}
		foreach (Renderer r in roofRenderers)
		{
			if (r != null)
			{
				r.enabled = visible;
			}
		}
	}
}
