using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// HUD slot for the held weapon: fits the gun model inside the limit rects, tints by rarity, and
/// shows ammo bars, flashes and an up/down/equal comparison against a weapon on the ground.
/// </summary>
public class WeaponSlot : MonoBehaviour
{
	[SerializeField]
	private RectTransform centerTransform;
	[SerializeField]
	private RectTransform weaponParentTransform;
	[SerializeField]
	private RectTransform scalerTransform;
	[SerializeField]
	private RectTransform leftLimit;
	[SerializeField]
	private RectTransform rightLimit;
	[SerializeField]
	private RectTransform bottomLimit;
	[SerializeField]
	private RectTransform topLimit;
	[SerializeField]
	private Color[] rarityColors;
	[SerializeField]
	private Color[] rarityColors_outline;
	[SerializeField]
	private Image backgroundImage;

	[SerializeField]
	private RectTransform comparisonCenterTransform;
	[SerializeField]
	private RectTransform comparisonGunParentTransform;
	[SerializeField]
	private RectTransform comparisonScalerTransform;
	[SerializeField]
	private RectTransform comparisonLeftLimit;
	[SerializeField]
	private RectTransform comparisonRightLimit;
	[SerializeField]
	private RectTransform comparisonBottomLimit;
	[SerializeField]
	private RectTransform comparisonTopLimit;
	[SerializeField]
	private Image comparisonBackgroundImage;
	[SerializeField]
	private Image[] damageStatImages;
	[SerializeField]
	private Image[] rateOfFireStatImages;
	[SerializeField]
	private Image[] accuracyStatImages;
	[SerializeField]
	private Image[] capacityStatImages;

	[SerializeField]
	private CanvasGroup flash;

	[SerializeField]
	private Text ammoText;
	[SerializeField]
	private Text ammoText_plus;
	[SerializeField]
	private LayoutElement ammoBar;
	[SerializeField]
	private Image bonusAmmoBar;
	[SerializeField]
	private Image currentAmmo;
	[SerializeField]
	private LayoutElement comparisonAmmoBar;
	[SerializeField]
	private Text comparisonAmmoText;
	[SerializeField]
	private Image moreAmmo;
	[SerializeField]
	private Image fullAmmo;
	[SerializeField]
	private Image dryFire;

	[SerializeField]
	private Animator radialAnimator;

	public float ammoMax = 350.0f;
	public float ammoMin = 150.0f;

	public float ammoMinWidth = 80.0f;
	private float ammoMaxWidth = 185.0f;

	/// <summary>
	/// Null until the first successful Populate; comparisons made before then treat every stat of
	/// the ground weapon as an improvement.
	/// </summary>
	private Gun.GunDescriptor currentDescriptor;

	/// <summary>
	/// Every Animator under this slot, radialAnimator included if it is a child; their "Active"
	/// flag is on only while a comparison weapon is shown.
	/// </summary>
	private Animator[] animator;

	[HideInInspector]
	public GunPickup currentComparisonPickup;

	private Job dryFireJob;

	private void Awake()
	{
		animator = GetComponentsInChildren<Animator>();	
	}

	/// <summary>
	/// Rebuilds the held-weapon preview. Does nothing if the descriptor yields no gun, so the
	/// previous model and descriptor stay on screen. alreadyCarrying skips the flash and equip
	/// sound.
	/// </summary>
	public void Populate( Gun.GunDescriptor withDescriptor, bool alreadyCarrying )
	{
		Gun gun = Gun.CreateFromDescriptor( withDescriptor );
		if( gun != null )
		{
			backgroundImage.gameObject.SetActive( true );

			if( radialAnimator != null )
			{
				AnimatorStateInfo info = radialAnimator.GetCurrentAnimatorStateInfo( 0 );
				if( info.IsName( "RadialFull" ) )
				{
					radialAnimator.SetTrigger( "Clear" );
				}
			}

			if( !alreadyCarrying )
			{
				flash.alpha = 1.0f;

				// The equip sound is suppressed until the local player has spawned, so initial
				// loadouts stay silent.
				if( NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.hasSpawned )
				{
					SoundManager.PlaySound2D( GameSound.Gameplay_Equip_Weapon );
				}
			}

			//Recycle all existing weapons
			Gun[] guns = weaponParentTransform.GetComponentsInChildren<Gun>();
			foreach( Gun g in guns )
			{
				g.Recycle();
			}
			//Disable all laser pointers on the weapon.
			LaserPointer[] pointers = gun.GetComponentsInChildren<LaserPointer>();
			foreach( LaserPointer pointer in pointers )
			{
				pointer.Hide();
			}

			//Set the scaler's parent back to the regular parent and reset its transform values.
			scalerTransform.SetParent( centerTransform.parent );
			scalerTransform.localScale = Vector3.one;
			scalerTransform.localPosition = Vector3.zero;
			scalerTransform.localRotation = Quaternion.identity;

			//Set the weapon's parent back to the regular parent and reset its position.
			weaponParentTransform.SetParent( centerTransform.parent );
			weaponParentTransform.localPosition = Vector3.zero;

			//Set the gun's parent to the weapon's parent and reset its transform values.
			gun.transform.SetParent( weaponParentTransform );
			gun.transform.localScale = Vector3.one;
			gun.transform.localRotation = Quaternion.identity;
			gun.transform.localPosition = Vector3.zero;

			//Create the gun's bounds.
			List<MeshRenderer> meshes = new List<MeshRenderer>();
			//Include all enabled attachments that aren't magazines + the default magazine.
			MeshRenderer[] renderers = gun.GetComponentsInChildren<MeshRenderer>( true );
			foreach( MeshRenderer renderer in renderers )
			{
				GunAttachment attachment = renderer.GetComponentInParent<GunAttachment>();
				//If the renderer's parent is not a GunAttachment, or the attachment is enabled and is not a magazine, include it.
				if( attachment == null || ( attachment.isActiveAndEnabled && attachment.type != GunAttachment.Type.MAGAZINE ) ||
					( attachment.type == GunAttachment.Type.MAGAZINE && gun.IsDefaultAttachment( attachment ) ) )
				{
					meshes.Add( renderer );
				}
			}
			// If no active renderer passes the filter, bounds stays zero-sized at the origin,
			// scale stays 1 and the gun is shifted so the origin lands on the center.
			Bounds bounds = default( Bounds );
			bool first = true;
			foreach( MeshRenderer rend in meshes )
			{
				// Inactive renderers were gathered above because of the includeInactive flag; they
				// must not widen the bounds.
				if( !rend.gameObject.activeSelf )
				{
					continue;
				}

				if( first )
				{
					bounds = rend.bounds;
					first = false;
				}
				else
				{
					bounds.Encapsulate( rend.bounds );
				}
			}
			meshes.Clear();

			//Get our bounds relative to the center position.
			Vector3 centeringOffset = centerTransform.position - bounds.center;
			//Move the gun's parent so that the bounds are at the center.
			weaponParentTransform.position = weaponParentTransform.position + centeringOffset;



			//Compare the weapon's bounds to our limit transforms to scale it correctly to fit in our slot views.
			float width = rightLimit.position.x - leftLimit.position.x;
			float height = topLimit.position.y - bottomLimit.position.y;

			float scale = 1.0f;
			if( bounds.size.x > width )
			{
				scale = width / bounds.size.x;
			}
			if( bounds.size.y * scale > height )
			{
				scale *= height / ( bounds.size.y * scale );
			}

			// worldPositionStays keeps the centering offset applied above, so the scaler shrinks
			// the gun around the scaler's origin.
			weaponParentTransform.SetParent( scalerTransform, true );
			scalerTransform.localScale = Vector3.one * scale;

			// Rarities beyond the color table keep whatever background color was set last.
			if( ( int ) withDescriptor.rarity < rarityColors.Length )
			{
				backgroundImage.color = rarityColors[( int ) withDescriptor.rarity];
			}
			Util.SetLayerRecursively( gun.gameObject, LayerMask.NameToLayer( "UI" ) );

			currentDescriptor = withDescriptor;
		}
	}

	/// <summary>
	/// Shows a ground weapon next to the held one. A null pickup or descriptor clears the
	/// comparison and turns the animations off; the given pickup is stored only when shown.
	/// </summary>
	public void SetComparison( GunPickup forPickup )
	{
		Gun gun = null;
		if( forPickup != null && forPickup.gunDescriptor != null )
		{
			gun = Gun.CreateFromDescriptor( forPickup.gunDescriptor );
		}
		if( gun != null )
		{
			// Animations are started only on the transition from no comparison to a comparison,
			// not on every swap between pickups.
			if( currentComparisonPickup == null )
			{
				//Get some animations going.
				foreach( Animator anim in animator )
				{
					anim.SetBool( "Active", true );
				}
			}

			//Recycle all existing weapons
			Gun[] guns = comparisonGunParentTransform.GetComponentsInChildren<Gun>();
			foreach( Gun g in guns )
			{
				g.Recycle();
			}
			//Disable all laser pointers on the weapon.
			LaserPointer[] pointers = gun.GetComponentsInChildren<LaserPointer>();
			foreach( LaserPointer pointer in pointers )
			{
				pointer.Hide();
			}

			//Set the scaler's parent back to the regular parent and reset its transform values.
			comparisonScalerTransform.SetParent( comparisonCenterTransform.parent );
			comparisonScalerTransform.localScale = Vector3.one;
			comparisonScalerTransform.localPosition = Vector3.zero;
			comparisonScalerTransform.localRotation = Quaternion.identity;

			//Set the weapon's parent back to the regular parent and reset its position.
			comparisonGunParentTransform.SetParent( comparisonCenterTransform.parent );
			comparisonGunParentTransform.localPosition = Vector3.zero;

			//Set the gun's parent to the weapon's parent and reset its transform values.
			gun.transform.SetParent( comparisonGunParentTransform );
			gun.transform.localScale = Vector3.one;
			gun.transform.localRotation = Quaternion.identity;
			gun.transform.localPosition = Vector3.zero;

			//Create the gun's bounds.
			List<MeshRenderer> meshes = new List<MeshRenderer>();
			//Include all enabled attachments that aren't magazines + the default magazine.
			MeshRenderer[] renderers = gun.GetComponentsInChildren<MeshRenderer>( true );
			foreach( MeshRenderer renderer in renderers )
			{
				GunAttachment attachment = renderer.GetComponentInParent<GunAttachment>();
				//If the renderer's parent is not a GunAttachment, or the attachment is enabled and is not a magazine, include it.
				if( attachment == null || ( attachment.isActiveAndEnabled && attachment.type != GunAttachment.Type.MAGAZINE ) ||
					( attachment.type == GunAttachment.Type.MAGAZINE && gun.IsDefaultAttachment( attachment ) ) )
				{
					meshes.Add( renderer );
				}
			}
			Bounds bounds = default( Bounds );
			bool first = true;
			foreach( MeshRenderer rend in meshes )
			{
				if( !rend.gameObject.activeSelf )
				{
					continue;
				}

				if( first )
				{
					bounds = rend.bounds;
					first = false;
				}
				else
				{
					bounds.Encapsulate( rend.bounds );
				}
			}
			meshes.Clear();

			//Get our bounds relative to the center position.
			Vector3 centeringOffset = comparisonCenterTransform.position - bounds.center;
			//Move the gun's parent so that the bounds are at the center.
			comparisonGunParentTransform.position = comparisonGunParentTransform.position + centeringOffset;



			//Compare the weapon's bounds to our limit transforms to scale it correctly to fit in our slot views.
			float width = comparisonRightLimit.position.x - comparisonLeftLimit.position.x;
			float height = comparisonTopLimit.position.y - comparisonBottomLimit.position.y;

			float scale = 1.0f;
			if( bounds.size.x > width )
			{
				scale = width / bounds.size.x;
			}
			if( bounds.size.y * scale > height )
			{
				scale *= height / ( bounds.size.y * scale );
			}

			comparisonGunParentTransform.SetParent( comparisonScalerTransform, true );
			comparisonScalerTransform.localScale = Vector3.one * scale;

			if( ( int ) forPickup.gunDescriptor.rarity < rarityColors.Length )
			{
				comparisonBackgroundImage.color = rarityColors[( int ) forPickup.gunDescriptor.rarity];
			}
			Util.SetLayerRecursively( gun.gameObject, LayerMask.NameToLayer( "UI" ) );

			// NegativeInfinity makes every stat read as better when nothing is held yet.
			SetStatVisual( damageStatImages, currentDescriptor == null ? float.NegativeInfinity : currentDescriptor.damageStat, forPickup.gunDescriptor.damageStat );
			SetStatVisual( rateOfFireStatImages, currentDescriptor == null ? float.NegativeInfinity : currentDescriptor.rateOfFireStat, forPickup.gunDescriptor.rateOfFireStat );
			SetStatVisual( accuracyStatImages, currentDescriptor == null ? float.NegativeInfinity : currentDescriptor.accuracyStat, forPickup.gunDescriptor.accuracyStat );
			SetStatVisual( capacityStatImages, currentDescriptor == null ? float.NegativeInfinity : currentDescriptor.capacity, forPickup.gunDescriptor.capacity );
		}
		else
		{
			foreach( Animator anim in animator )
			{
				anim.SetBool( "Active", false );
			}
		}
		currentComparisonPickup = gun != null ? forPickup : null;
	}

	/// <summary>
	/// Expects exactly three images in the order better, worse, equal; any other count leaves the
	/// visuals unchanged. Exactly one is enabled.
	/// </summary>
	private void SetStatVisual( Image[] withImages, float oldStat, float newStat )
	{
		if( withImages.Length != 3 )
		{
			return;
		}
		if( newStat > oldStat )
		{
			withImages[0].enabled = true;
			withImages[1].enabled = false;
			withImages[2].enabled = false;
		}
		else if( newStat < oldStat )
		{
			withImages[0].enabled = false;
			withImages[1].enabled = true;
			withImages[2].enabled = false;
		}
		else
		{
			withImages[0].enabled = false;
			withImages[1].enabled = false;
			withImages[2].enabled = true;
		}
	}

	public void SelectComparedWeapon( GunPickup referencePickup )
	{
		// Only the pickup currently on display can be picked up from here; the request goes to the
		// master client, carrying the local player's view id.
		if( currentComparisonPickup != null && currentComparisonPickup == referencePickup )
		{
			if( NetworkedPlayer.myPlayer != null )
			{
				currentComparisonPickup.photonView.RPC( "PickUp", PhotonTargets.MasterClient, NetworkedPlayer.myPlayer.photonView.viewID );
			}
		}
	}

	private void Update()
	{
		// Exponential fade: each frame closes 5 * deltaTime of the remaining gap, so alpha only
		// nears zero; the exact-zero check rarely stops it.
		if( flash.alpha != 0.0f )
		{
			flash.alpha = Mathf.Lerp( flash.alpha, 0.0f, 5.0f * Time.deltaTime );
		}
	}

	public void UpdateAmmo( int ammo, int capacity, int bonusCapacity )
	{
		if( !ammoText.gameObject.activeSelf )
		{
			ammoText.gameObject.SetActive( true );
		}
		if( bonusCapacity > 0 )
		{
			ammoText_plus.gameObject.SetActive( true );
		}
		else
		{
			ammoText_plus.gameObject.SetActive( false );
		}
		ammoText.text = string.Format( "{0}", ammo );

		float currentAmmoAmount = ammo;
		float maxAmmoAmount = capacity;
		float bonusAmmoAmount = bonusCapacity;

		if( currentAmmo != null )
		{
			// Fill is ammo over capacity plus bonus, e.g. 30 of 40 + 10 fills 0.6. InverseLerp
			// clamps to 0..1, and a zero total yields 0.
			currentAmmo.fillAmount = Mathf.InverseLerp( 0.0f, maxAmmoAmount + bonusAmmoAmount, currentAmmoAmount );
		}
		if( ammoBar != null )
		{
			// Bar width grows with total capacity, clamped: 150 or less gives 80 px, 350 or more
			// gives 185, 250 gives 132.5.
			ammoBar.minWidth = Mathf.Lerp( ammoMinWidth, ammoMaxWidth, Mathf.InverseLerp( ammoMin, ammoMax, maxAmmoAmount + bonusAmmoAmount ) );
		}

		if( bonusAmmoBar != null )
		{
			if( bonusCapacity > 0 )
			{
				// Bonus fill has a 0.1 floor so a small bonus stays visible.
				bonusAmmoBar.fillAmount = Mathf.Max( Mathf.InverseLerp( 0.0f, maxAmmoAmount + bonusAmmoAmount, bonusAmmoAmount ), 0.1f );
			}
			else
			{
				bonusAmmoBar.fillAmount = 0.0f;
			}
		}

		if( currentComparisonPickup != null )
		{
			float maxComparisonAmmoAmount = currentComparisonPickup.gunDescriptor.capacity;
			if( comparisonAmmoBar != null )
			{
				// The comparison bar adds the held weapon's bonus capacity to the ground weapon's
				// capacity. It only refreshes when UpdateAmmo runs.
				comparisonAmmoBar.minWidth = Mathf.Lerp( ammoMinWidth, ammoMaxWidth, Mathf.InverseLerp( ammoMin, ammoMax, maxComparisonAmmoAmount + bonusAmmoAmount ) );
			}
		}
	}

	public void GotAmmo()
	{
		StartCoroutine( Flicker( moreAmmo ) );
	}

	public void DeniedAmmo()
	{
		StartCoroutine( Flicker( fullAmmo ) );
	}

	public void DryFired()
	{
		if( dryFire != null )
		{
			// A new dry-fire flicker starts only after the previous one finishes, so rapid dry
			// fires do not stack.
			if( dryFireJob == null || !dryFireJob.running )
			{
				dryFireJob = new Job( Flicker( dryFire ) );
			}
		}
	}

	/// <summary>
	/// Shows the image for 0.2 seconds, then hides it.
	/// </summary>
	private IEnumerator Flicker( Image flickerImg )
	{
		flickerImg.enabled = true;
		yield return new WaitForSeconds( 0.2f );
		flickerImg.enabled = false;
	}
}
