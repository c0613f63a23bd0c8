using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trigger volume of a world pickup. While the local player stands in it, the pickup is
/// registered with that player, which offers it on the HUD for comparison and pick-up. Hiding the
/// pickup moves the trigger away instead of disabling it.
/// </summary>
public class WorldPickupTrigger : MonoBehaviour
{
	private WorldPickup pickup;

	/// <summary>
	/// Overlapping colliders per player, so a player with several colliders registers once and
	/// deregisters when the last one leaves.
	/// </summary>
	private Dictionary<NetworkedPlayer, int> contacts = new Dictionary<NetworkedPlayer, int>();

	protected virtual void OnTriggerEnter(Collider other)
	{
		NetworkedPlayer player = LocalPlayer(other);
		if (player == null)
		{
			return;
		}
		if (contacts.ContainsKey(player))
		{
			contacts[player]++;
		}
		else
		{
			contacts.Add(player, 1);
			if (Pickup() != null)
			{
				Pickup().RegisterWithPlayer(player);
			}
		}
	}

	protected virtual void OnTriggerExit(Collider other)
	{
		NetworkedPlayer player = LocalPlayer(other);
		if (player == null || !contacts.ContainsKey(player))
		{
			return;
		}
		contacts[player]--;
		if (contacts[player] <= 0)
		{
			contacts.Remove(player);
			if (Pickup() != null)
			{
				Pickup().DeregisterWithPlayer(player);
			}
		}
	}

	public void Enable()
	{
		transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Moves the trigger 1000 units out on each axis, and at once withdraws the pickup from the
	/// players in it.
	/// </summary>
	public void Disable()
	{
		transform.localPosition = Vector3.one * 1000f;
		List<NetworkedPlayer> players = new List<NetworkedPlayer>(contacts.Keys);
		contacts.Clear();
		foreach (NetworkedPlayer player in players)
		{
			if (player != null && Pickup() != null)
			{
				Pickup().DeregisterWithPlayer(player);
			}
		}
	}

	private WorldPickup Pickup()
	{
		if (pickup == null)
		{
			pickup = GetComponentInParent<WorldPickup>();
		}
		return pickup;
	}

	/// <summary>
	/// The local human player the collider belongs to, or null.
	/// </summary>
	private static NetworkedPlayer LocalPlayer(Collider other)
	{
		NetworkedPlayer player;
		if (ColliderDictionaryManager.Instance != null && ColliderDictionaryManager.Instance.TryGet<NetworkedPlayer>(other, out player) && player != null && player == NetworkedPlayer.myPlayer)
		{
			return player;
		}
		return null;
	}
}
