using UnityEngine;

/// <summary>
/// Button on a weapon slot that takes the compared gun from the ground. The pickup is captured at
/// press time; SelectComparedWeapon, called when the press animation ends, asks for that one
/// even if the slot's comparison has changed since.
/// </summary>
public class WeaponComparisonButton : MonoBehaviour
{
	private GunPickup comparedPickup;

	[SerializeField]
	private GameObject selectionFill;
	private Animator radialFill;

	private void Awake()
	{
		radialFill = selectionFill.GetComponentInChildren<Animator>();
	}

	/// <summary>
	/// The PickupGunAnim RPC goes to all clients, so every player sees the pickup animation.
	/// </summary>
	public void OnPress()
	{
		radialFill.SetTrigger("Fill");
		WeaponSlot weaponSlot = GetComponentInParent<WeaponSlot>();
		if (weaponSlot != null)
		{
			comparedPickup = weaponSlot.currentComparisonPickup;
		}

		GetComponent<Animator>().SetTrigger("Press");
		if (NetworkedPlayer.myPlayer != null)
		{
			NetworkedPlayer.myPlayer.photonView.RPC("PickupGunAnim", PhotonTargets.All);
		}
	}

	/// <summary>
	/// Clears both Active flags before picking up. If no WeaponSlot is found in the parents, it
	/// only resets the animators.
	/// </summary>
	public void SelectComparedWeapon()
	{
		GetComponent<Animator>().SetBool("Active", false);
		radialFill.SetBool("Active", false);
		WeaponSlot weaponSlot = GetComponentInParent<WeaponSlot>();
		if (weaponSlot != null)
		{
			weaponSlot.SelectComparedWeapon(comparedPickup);
		}
	}
}
