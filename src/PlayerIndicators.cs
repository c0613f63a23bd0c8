using UnityEngine;

/// <summary>
/// Indicators drawn on the ground around the local player: the object follows the player set in
/// myPlayer and shows its indicators only while that player is alive.
/// </summary>
public class PlayerIndicators : MonoBehaviour
{
	/// <summary>
	/// The local player, set when its NetworkedPlayer is created.
	/// </summary>
	public static NetworkedPlayer myPlayer;

	[SerializeField]
	private GameObject indicators;

	void LateUpdate()
	{
		bool show = myPlayer != null && myPlayer.IsAlive();

		if (show)
		{
			transform.position = myPlayer.transform.position;
		}

		if (indicators != null && indicators.activeSelf != show)
		{
			indicators.SetActive(show);
		}
	}
}
