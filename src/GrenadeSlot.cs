using UnityEngine;

/// <summary>
/// Grenade slot UI: shows the grenade count, pickup comparison and throwing a grenade.
/// </summary>
public class GrenadeSlot : MonoBehaviour
{
	[SerializeField]
	private Animator radialAnimator;

	[SerializeField]
	private Animator cooldownAnimator;

	[HideInInspector]
	public GrenadePickup currentComparisonPickup;

	private Animator[] animator;

	private int lastCount = 0;

	private void Awake()
	{
		animator = GetComponentsInChildren<Animator>();
	}

	public void Populate(int count)
	{
		if (radialAnimator != null && radialAnimator.GetCurrentAnimatorStateInfo(0).IsName("RadialFull"))
		{
			radialAnimator.SetTrigger("Clear");
		}

		// Sound plays only when the count goes up, not when a grenade is thrown.
		if (count > 0 && count > lastCount)
		{
			SoundManager.PlaySound2D(GameSound.Gameplay_Equip_Weapon);
		}

		lastCount = count;
	}

	/// <summary>
	/// A null pickup closes the comparison; the given pickup is stored either way.
	/// </summary>
	public void SetComparison(GrenadePickup forPickup)
	{
		if (forPickup == null)
		{
			// Deactivates only if a comparison was showing, so repeated null calls do nothing.
			if (currentComparisonPickup != null)
			{
				foreach (Animator anim in animator)
				{
					anim.SetBool("Active", false);
				}
			}
		}
		else
		{
			foreach (Animator anim in animator)
			{
				if (!anim.GetBool("Active"))
				{
					anim.SetBool("Active", true);
				}
			}
		}

		currentComparisonPickup = forPickup;
	}

	public void SelectComparedGrenadePickup(GrenadePickup referencePickup)
	{
		// Stops a stale press from picking up a pickup that has since been replaced or gone.
		if (currentComparisonPickup != null && currentComparisonPickup == referencePickup)
		{
			if (NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.HasGrenadeSpace())
			{
				// Sent only to the host, which decides who gets the pickup.
				currentComparisonPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, NetworkedPlayer.myPlayer.photonView.viewID);
			}
		}
	}

	/// <summary>
	/// The throw button. With no grenade, or within a second of the last throw, it plays the error
	/// animation and sound instead.
	/// </summary>
	public void UseGrenade()
	{
		bool used = false;

		if (NetworkedPlayer.myPlayer != null)
		{
			used = NetworkedPlayer.myPlayer.UseGrenade();
		}

		if (used)
		{
			if (cooldownAnimator != null)
			{
				cooldownAnimator.SetTrigger("Press");
			}
		}
		else
		{
			if (cooldownAnimator != null && cooldownAnimator.GetCurrentAnimatorStateInfo(0).IsName("CooldownIdle"))
			{
				cooldownAnimator.SetTrigger("Error");
			}
			SoundManager.PlaySound2D(GameSound.Menu_Error);
		}
	}
}
