/*
 * Counts how many colliders of each locally owned player overlap the trigger, asking that player
 * for ammo only on the first contact. The count drops on each exit and the entry is removed at the
 * last one. Enable and Disable move the trigger to its parent's origin or 1000 units away on each
 * axis.
 */
using System.Collections.Generic;
using UnityEngine;

public class AmmoPickupTrigger : WorldPickupTrigger
{
	[SerializeField]
	private AmmoPickup ammoPickup;
    private Dictionary<NetworkedPlayer, int> playerContacts = new Dictionary<NetworkedPlayer, int>();

	protected override void OnTriggerEnter(Collider other)
	{
        NetworkedPlayer player;
        // Remote player copies are skipped, so only the owning client asks for the pickup.
        if (ColliderDictionaryManager.Instance.TryGet<NetworkedPlayer>(other, out player) && player != null && player.photonView.isMine)
        {
            if (playerContacts.ContainsKey(player))
            {
                playerContacts[player]++;
            }
            else
            {
                playerContacts.Add(player, 1);
                // Only a player's first overlapping collider reaches this call; further colliders
                // just raise the count.
                player.TryGetAmmo(ammoPickup);
            }
		}
    }

	protected override void OnTriggerExit(Collider other)
	{
        NetworkedPlayer player;
        if (ColliderDictionaryManager.Instance.TryGet<NetworkedPlayer>(other, out player) && player != null && player.photonView.isMine)
        {
            // The entry is cleared when the last contact leaves, so the next enter asks again.
            if (playerContacts.ContainsKey(player) && playerContacts[player] > 1)
            {
                playerContacts[player]--;
            }
            else
            {
                // Also runs for a player with no entry, which leaves the dictionary unchanged.
                playerContacts.Remove(player);
            }
        }
    }

    public void Enable()
    {
        transform.localPosition = Vector3.zero;
    }

    public void Disable()
    {
        transform.localPosition = Vector3.one * 1000f;
    }
}
