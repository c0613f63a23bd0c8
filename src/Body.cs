/*
 * Drives a character's body rig. It re-parents a head, a gun and clothing onto named pivot
 * transforms, turns the live pose into a physics ragdoll, tints its renderers, plays body sounds
 * and relays animation events. Rigging inserts extra pivot objects: a damage pivot above the head,
 * and aim pivots in the right arm. Update eases those pivots back toward stored rest values every
 * frame. RigAimUpPivot must run before RigGun, which reads the aim pivots, and clothing rigging
 * waits until a head is set. Blueify and UnBlueify share the isBlue flag, so a running fade stops
 * once the other one flips it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Body : BodyPart {

	public enum Sex {
		MALE,
		FEMALE,
		NON_BINARY
	}

	/// <summary>
	/// Set by ResolveAttackTransform to the highest-priority AttackTransform below this body, or
	/// null when there is none.
	/// </summary>
	[HideInInspector]
	public Transform attackTransform;
	public Transform headPivot;
	public Transform bodyPivot;
	public Transform legsPivot;
	[SerializeField]
	GameObject[] rightArmParts;
	/// <summary>
	/// Given to clothing as the right-arm slot only while no aim pivot exists; RigAimUpPivot looks
	/// up its own arm pivot by name instead.
	/// </summary>
	[SerializeField]
	Transform rightArmPivot;
	[SerializeField]
	Transform leftArmPivot;
	[SerializeField]
	Transform rightLegPivot;
	[SerializeField]
	Transform leftLegPivot;
    /// <summary>
    /// Selects the gun arm name in RigAimUpPivot and the healing sound, and is passed on to
    /// clothing rigging.
    /// </summary>
    [SerializeField]
    bool male;
    Animator anim;
	Head head;
	/// <summary>
	/// Mapped to a footstep sound in PlayFootStep.
	/// </summary>
	[HideInInspector]
	public SurfaceType surfaceType = SurfaceType.Grass;
	/// <summary>
	/// Rest local positions captured in Start; Update pulls the pivots back to them at 2 units per
	/// second.
	/// </summary>
	Vector3 defaultBodyPosition;
	Vector3 defaultLegsPosition;
	/// <summary>
	/// Always identity, because it is read right after the damage pivot's rotation is set;
	/// TakeDamage tilts away from it and Update returns to it.
	/// </summary>
	Quaternion defaultHeadRotation;
	/// <summary>
	/// Created between headPivot and the head when a head is rigged. It is null before that and
	/// after Ragdollify, and every user checks for null.
	/// </summary>
	Transform headPivot_damage;
	/// <summary>
	/// Created under the right arm pivot and holding that pivot's former children, so rotating it
	/// raises the whole arm.
	/// </summary>
	Transform aimUpPivot;
	/// <summary>
	/// Mount point for guns, kept under aimUpPivot so a mounted gun follows the aim.
	/// </summary>
	Transform aimUpPivot_gun;
	/// <summary>
	/// Identity at rest, or -90 degrees about local X after AimUp.
	/// </summary>
	Quaternion aimUpTarget = Quaternion.identity;
	bool isBlue;
	/// <summary>
	/// Flips after every footstep and is passed along with the surface when the sound is chosen.
	/// </summary>
	bool stepTick;
	/// <summary>
	/// Captures rest positions after the base setup; a pivot that is null here is also skipped by
	/// Update.
	/// </summary>
	protected override void Start () {
		base.Start();
		if(bodyPivot!=null)
		{
			defaultBodyPosition = bodyPivot.transform.localPosition;
		}
		if(legsPivot!=null)
		{
			defaultLegsPosition = legsPivot.transform.localPosition;
		}
	}
    /// <summary>
    /// ResetPickup and Landed use anim without a null check, so an Animator is expected on this
    /// same object.
    /// </summary>
    private void Awake()
    {
        anim = GetComponent<Animator>();
    }
    public void SetHead(Head h)
	{
		head = h;
		if (head != null)
		{
			// Only the existence of this child is checked; the damage pivot is parented to
			// headPivot, not to t.
			Transform t = FindDeepChild(transform, "head_pivot_anim");
			if (t != null)
			{
				GameObject hd = new GameObject("head_pivot_damage");
				headPivot_damage = hd.transform;
				headPivot_damage.SetParent(headPivot);
				headPivot_damage.localPosition = Vector3.zero;
				headPivot_damage.localRotation = Quaternion.identity;
				headPivot_damage.localScale = Vector3.one;
				defaultHeadRotation = headPivot_damage.localRotation;
				head.transform.SetParent(headPivot_damage);
				head.transform.localPosition = Vector3.zero;
				head.transform.localScale = Vector3.one;
				head.transform.localRotation = Quaternion.identity;
			}
			// The first SkinPart builds a material from the head's skin colour and every later
			// part shares it. With no SkinParts nothing is tinted.
			Material mat = null;
			SkinPart[] parts = GetComponentsInChildren<SkinPart>(true);
			foreach(SkinPart part in parts)
			{
				if(mat == null)
				{
					mat = part.Colorize(head.skinColor);
				}
				else
				{
					part.ShareMaterial(mat);
				}
			}
		}	
	}

	/// <summary>
	/// Moves every existing child of the right arm pivot under a new zeroed aim_up_pivot, so one
	/// rotation lifts the whole arm. It then adds the gun mount and keeps that mount's world pose
	/// when it moves it under the aim pivot.
	/// </summary>
	public void RigAimUpPivot()
	{
		Transform rightArmPivot = FindDeepChild(transform, "arm_right_pivot");
		if(rightArmPivot != null)
		{
			// Children are copied to a list first because reparenting while iterating the
			// transform would change the set being enumerated.
			List<Transform> rightArm = new List<Transform>();
			foreach(Transform child in rightArmPivot)
			{
				if(child!=rightArmPivot)
				{
					rightArm.Add(child);
				}
			}
			GameObject apObject = new GameObject("aim_up_pivot");
			aimUpPivot = apObject.transform;
			aimUpPivot.SetParent(rightArmPivot);
			aimUpPivot.localPosition = Vector3.zero;
			aimUpPivot.localScale = Vector3.one;
			aimUpPivot.localRotation = Quaternion.identity;
			foreach(Transform child in rightArm)
			{
				// The new pivot has an identity local pose, so keeping world position leaves every
				// arm part visually where it was.
				child.SetParent(aimUpPivot, true);
			}
		}
		// Female bodies start the gun mount under arm_right_female, a different bone than the one
		// used for the aim pivot above.
		rightArmPivot = FindDeepChild(transform, male ? "arm_right_pivot" : "arm_right_female");
		if(rightArmPivot != null)
		{
			GameObject apObject = new GameObject("aim_up_pivot_gun");
			aimUpPivot_gun = apObject.transform;
			aimUpPivot_gun.SetParent(rightArmPivot);
			aimUpPivot_gun.localPosition = Vector3.zero;
			aimUpPivot_gun.localScale = Vector3.one;
			aimUpPivot_gun.localRotation = Quaternion.identity;
			aimUpPivot_gun.SetParent(aimUpPivot, true);
		}
		// Stops every mesh renderer, inactive ones included, from receiving shadows.
		MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>(true);
		foreach(MeshRenderer render in renderers)
		{
			render.receiveShadows = false;
		}
	}

	/// <summary>
	/// Recycles every Gun already under the aim pivot and mounts g on the gun mount with an
	/// identity local pose. It then shows g's laser pointers and re-resolves the attack point,
	/// which the new gun may supply.
	/// </summary>
	public void RigGun(Gun g)
	{
		Gun[] guns = aimUpPivot.GetComponentsInChildren<Gun>();
		foreach(Gun gun in guns)
		{
			gun.Recycle();
		}
		g.transform.SetParent(aimUpPivot_gun);
		g.transform.localScale = Vector3.one;
		g.transform.localRotation = Quaternion.identity;
		g.transform.localPosition = Vector3.zero;
		LaserPointer[] laserPointers = g.GetComponentsInChildren<LaserPointer>();
		foreach(LaserPointer laser in laserPointers)
		{
			laser.Show();
		}
		ResolveAttackTransform();
	}

	/// <summary>
	/// Parents the head under a new damage pivot at headPivot, but only when a child named
	/// head_pivot_anim exists somewhere below. Skin parts are coloured whenever a head is given.
	/// </summary>
	public void RigHead(Head head)
	{
		this.head = head;
		if (this.head != null)
		{
			Transform t = FindDeepChild(transform, "head_pivot_anim");
			if (t != null)
			{
				GameObject hd = new GameObject("head_pivot_damage");
				headPivot_damage = hd.transform;
				// The pivot is zeroed under headPivot before the head is attached, so the head
				// ends up exactly on headPivot.
				headPivot_damage.SetParent(headPivot);
				headPivot_damage.localPosition = Vector3.zero;
				headPivot_damage.localRotation = Quaternion.identity;
				headPivot_damage.localScale = Vector3.one;
				defaultHeadRotation = headPivot_damage.localRotation;
				head.transform.SetParent(headPivot_damage);
				head.transform.localPosition = Vector3.zero;
				head.transform.localScale = Vector3.one;
				head.transform.localRotation = Quaternion.identity;
			}
			Material mat = null;
			SkinPart[] parts = GetComponentsInChildren<SkinPart>(true);
			foreach(SkinPart part in parts)
			{
				if(mat == null)
				{
					mat = part.Colorize(head.skinColor);
				}
				else
				{
					part.ShareMaterial(mat);
				}
			}
		}	
	}

	public void ShowNormalHead()
	{
		if(head!=null)
		{
			head.ShowNormalHead();
		}
	}
	public void ShowShootingHead()
	{		
		if(head!=null)
		{
			head.ShowShootingHead();
		}
	}

	/// <summary>
	/// Places the ragdoll at this body's position, rotated like the body pivot when one exists, and
	/// detaches it. For six named pivots, the live pivot is snapped onto its ragdoll counterpart
	/// and that rigidbody gets the velocity. The head gets 10% more, so (0,5,0) becomes (0,5.5,0).
	/// </summary>
	public void Ragdollify(Transform ragdollTransform, Vector3 velocity)
	{
		if(transform == null)
		{
			return;
		}
		// Parenting and then zeroing puts the ragdoll root on this transform; SetParent(null,
		// true) then detaches it and keeps that world pose.
		ragdollTransform.SetParent(transform);
		ragdollTransform.localPosition = Vector3.zero;
		ragdollTransform.localScale = Vector3.one;
		if(bodyPivot!=null)
		{
			ragdollTransform.rotation = bodyPivot.rotation;
		}
		ragdollTransform.SetParent(null, true);

		Transform ragdollPivot = FindDeepChild(ragdollTransform, "leg_left_pivot");
		Transform pivot = FindDeepChild(transform, "leg_left_pivot");
		if(ragdollPivot!=null && pivot!=null){
			pivot.SetParent(ragdollPivot, true);
			pivot.localPosition = Vector3.zero;
			pivot.localRotation = Quaternion.identity;
			pivot.localScale = Vector3.one;
			// Each matched ragdoll pivot must carry a Rigidbody, because the component is used
			// without a check.
			ragdollPivot.GetComponent<Rigidbody>().velocity = velocity;
		}
		ragdollPivot = FindDeepChild(ragdollTransform, "leg_right_pivot");
		pivot = FindDeepChild(transform, "leg_right_pivot");
		if(ragdollPivot!=null && pivot!=null){
			pivot.SetParent(ragdollPivot, true);
			pivot.localPosition = Vector3.zero;
			pivot.localRotation = Quaternion.identity;
			pivot.localScale = Vector3.one;
			ragdollPivot.GetComponent<Rigidbody>().velocity = velocity;
		}
		ragdollPivot = FindDeepChild(ragdollTransform, "head_pivot_anim");
		pivot = FindDeepChild(transform, "head_pivot_anim");
		if(ragdollPivot!=null && pivot!=null){
			pivot.SetParent(ragdollPivot, true);
			pivot.localPosition = Vector3.zero;
			pivot.localRotation = Quaternion.identity;
			pivot.localScale = Vector3.one;
			ragdollPivot.GetComponent<Rigidbody>().velocity = velocity*1.1f;
		}
		ragdollPivot = FindDeepChild(ragdollTransform, "arm_left_pivot");
		pivot = FindDeepChild(transform, "arm_left_pivot");
		if(ragdollPivot!=null && pivot!=null){
			pivot.SetParent(ragdollPivot, true);
			pivot.localPosition = Vector3.zero;
			pivot.localRotation = Quaternion.identity;
			pivot.localScale = Vector3.one;
			ragdollPivot.GetComponent<Rigidbody>().velocity = velocity;
		}
		ragdollPivot = FindDeepChild(ragdollTransform, "arm_right_pivot");
		pivot = FindDeepChild(transform, "arm_right_pivot");
		if(ragdollPivot!=null && pivot!=null){
			pivot.SetParent(ragdollPivot, true);
			pivot.localPosition = Vector3.zero;
			pivot.localRotation = Quaternion.identity;
			pivot.localScale = Vector3.one;
			ragdollPivot.GetComponent<Rigidbody>().velocity = velocity;
		}
		ragdollPivot = FindDeepChild(ragdollTransform, "body_pivot");
		pivot = FindDeepChild(transform, "body_pivot");
		if(ragdollPivot!=null && pivot!=null){
			pivot.SetParent(ragdollPivot, true);
			pivot.localPosition = Vector3.zero;
			pivot.localRotation = Quaternion.identity;
			pivot.localScale = Vector3.one;
			ragdollPivot.GetComponent<Rigidbody>().velocity = velocity;
		}
		// Clearing these stops Update, TakeDamage and clothing rigging from acting on parts that
		// now belong to the ragdoll; the damage and aim pivots are reset to identity first.
		bodyPivot = null;
		legsPivot = null;
		if(headPivot_damage!=null)
		{
			headPivot_damage.localRotation = Quaternion.identity;
		}
		headPivot_damage = null;
		if (aimUpPivot != null)
		{
			aimUpPivot.localRotation = Quaternion.identity;
		}
		aimUpPivot = null;
	}

	/// <summary>
	/// Applies the same force and torque once per frame until timeout seconds have passed or rb is
	/// destroyed.
	/// </summary>
	IEnumerator ApplyForceOverTime(Rigidbody rb, Vector3 force, Vector3 torque, float timeout)
	{
		float end = Time.time + timeout;
		while(rb!=null && Time.time<end)
		{
			rb.AddForce(force);
			rb.AddTorque(torque);
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// After one frame, zeroes the local pose of each non-null transform so it sits exactly on its
	/// parent.
	/// </summary>
	IEnumerator WaitThenFixRagdoll(Transform[] transforms)
	{
		yield return new WaitForEndOfFrame();
		for(int i=0;i<transforms.Length;i++)
		{
			if(transforms[i]!=null)
			{
				transforms[i].localPosition = Vector3.zero;
				transforms[i].localRotation = Quaternion.identity;
				transforms[i].localScale = Vector3.one;
			}
		}
	}



	
	/// <summary>
	/// Depth-first search by name. It checks t's direct children with Transform.Find, then recurses
	/// into each child in order and returns the first match or null. A deep match inside an early
	/// child beats a direct child of a later sibling.
	/// </summary>
	public static Transform FindDeepChild(Transform t, string tName)
	{
		Transform result = t.Find(tName);
		if(result != null)
		{
			return result;
		}
		foreach(Transform child in t)
		{
			if(child!=t)
			{
				result = FindDeepChild(child, tName);
				if(result!=null)
				{
					return result;
				}
			}
		}
		return null;
	}



	/// <summary>
	/// Locked bodies are refused; otherwise the id is stored under the selectedBody preference and
	/// true is returned.
	/// </summary>
	public override  bool Select()
	{
		if(!unlocked)
		{
			return false;
		}
		PlayerPrefs.SetString("selectedBody", id);
		return true;
	}

	/// <summary>
	/// The coroutine runs synchronously up to its first yield and only reads isBlue after that, by
	/// which time the flag is already set.
	/// </summary>
	public void Blueify(float overTime)
	{
		if(!isBlue)
		{
			StartCoroutine(BlueifyOverTime(overTime));
			isBlue = true;
		}
	}

	/// <summary>
	/// Fades mesh renderers from white to cyan over time seconds, and renderer.material gives each
	/// renderer its own material instance. For example, time 0.5 gives rate 2, so at 60 fps percent
	/// rises about 0.033 per frame and the fade takes about 30 frames. Renderers are gathered once,
	/// so parts added later are not tinted.
	/// </summary>
	IEnumerator BlueifyOverTime(float time)
	{
		MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
		if(time <= 0f)
		{
			foreach(MeshRenderer renderer in renderers)
			{
				renderer.material.color = Color.cyan;
			}
			yield break;
		} 
		float percent = 0f;
		float rate = 1f/time;
		while(percent<1f)
		{
			foreach(MeshRenderer renderer in renderers)
			{
				if(renderer!=null)
				{
					renderer.material.color = Color.Lerp(Color.white, Color.cyan, percent);
				}
			}
			percent += Time.deltaTime*rate;
			yield return new WaitForEndOfFrame();
			// UnBlueify has taken over the colour.
			if(!isBlue)
			{
				yield break;
			}
		}
		// Finishes exactly on cyan, because the last lerp in the loop used a percent below 1.
		foreach(MeshRenderer renderer in renderers)
		{
			if(renderer!=null)
			{
				renderer.material.color = Color.cyan;
			}
		}
	}

	public void ResumeAnimations()
	{
		NetworkedPlayer p = GetComponentInParent<NetworkedPlayer>();
		if(p!=null)
		{
			p.ResumeAnimations();
		}
	}

	/// <summary>
	/// Clears animator flags on the Animator cached in Awake.
	/// </summary>
	public void ResetPickup()
	{
		anim.SetBool("PickingUp", false);
	}
	public void Landed()
	{
		anim.SetBool("InAir", false);
	}

	public void UnBlueify(float overTime)
	{
		if(isBlue)
		{
			StartCoroutine(UnBlueifyOverTime(overTime));
			isBlue = false;
		}
	}

	/// <summary>
	/// Same timing as BlueifyOverTime, fading from cyan back to white.
	/// </summary>
	IEnumerator UnBlueifyOverTime(float time)
	{
		MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
		if(time <= 0f)
		{
			foreach(MeshRenderer renderer in renderers)
			{
				renderer.material.color = Color.white;
			}
			yield break;
		} 
		float percent = 0f;
		float rate = 1f/time;
		while(percent<1f)
		{
			foreach(MeshRenderer renderer in renderers)
			{
				if(renderer!=null)
				{
					renderer.material.color = Color.Lerp(Color.cyan, Color.white, percent);
				}
			}
			percent += Time.deltaTime*rate;
			yield return new WaitForEndOfFrame();
			// Blueify has taken over the colour.
			if(isBlue)
			{
				yield break;
			}
		}
		foreach(MeshRenderer renderer in renderers)
		{
			if(renderer!=null)
			{
				renderer.material.color = Color.white;
			}
		}
	}

	/// <summary>
	/// Returns the Body component on a new body prefab of the given sex, or null when the factory
	/// returns nothing or the prefab has no Body.
	/// </summary>
	public static Body Create(bool male)
	{
		Body body = null;


		GameObject b = PrefabFactory.Instance().CreateBodyPrefab(male);
		if(b!=null)
		{
			body = b.GetComponent<Body>();
			if (body != null)
			{
				return body;
			}
		}
		return body;
	}

	/// <summary>
	/// Plays the sound for the current surface, then flips stepTick so the next step passes the
	/// other value.
	/// </summary>
	public void PlayFootStep()
	{
		SoundManager.PlaySoundAt(FootstepZone.SurfaceToGameSound(surfaceType, stepTick), transform.position, 0.8f);
		stepTick = !stepTick;
	}

	public void PlayParachuteSound()
	{
		SoundManager.PlaySoundAt(GameSound.Gameplay_ParachuteClose, transform.position, 1f);
	}
	public void PlayHealingSound()
	{
		if(male)
		{
			SoundManager.PlaySoundAt(GameSound.Gameplay_MaleHealing, transform.position, 1f);
		}
		else
		{
			SoundManager.PlaySoundAt(GameSound.Gameplay_FemaleHealing, transform.position, 1f);
		}

	}
	/// <summary>
	/// Keeps the first AttackTransform with the strictly highest priority, inactive ones included;
	/// for example, priorities 2, 5, 5 select the first 5. Only priorities above -1 qualify. If the
	/// winner sits under a Gun, the gun's muzzle moves there and the player's FireEffect takes the
	/// returned particle system as its muzzle flash.
	/// </summary>
	void ResolveAttackTransform()
	{
		attackTransform = null;
		int bestPriority = -1;
		AttackTransform[] transforms = GetComponentsInChildren<AttackTransform>(true);
		foreach(AttackTransform t in transforms)
		{
			if(t.priority>bestPriority)
			{
				attackTransform = t.transform;
				bestPriority = t.priority;
			}
		}
		if(attackTransform!=null)
		{
			Gun g = attackTransform.GetComponentInParent<Gun>();
			if(g!=null)
			{
				ParticleSystem muzzle = g.MoveMuzzle(attackTransform);
				NetworkedPlayer np = GetComponentInParent<NetworkedPlayer>();
				if(np!=null)
				{
					FireEffect fireEffect = np.GetComponentInChildren<FireEffect>();
					if(fireEffect!=null)
					{
						fireEffect.muzzleFlash = muzzle;
					}
				}
			}
		}
	}
	/// <summary>
	/// Tilts the head damage pivot away from the hit. The damage is mapped from 0..20 to 0..1 and
	/// clamped to at least 0.1, then multiplied by -15 degrees along the axis perpendicular to
	/// direction and up. Damage 10 gives a 7.5 degree tilt, and 40 caps at 15. A vertical direction
	/// gives a zero axis and no tilt.
	/// </summary>
	public void TakeDamage(float damage, Vector3 direction)
	{
		Vector3 localPos = direction.normalized * Mathf.Clamp(Mathf.InverseLerp(0f, 20f, damage), 0.1f, 1f) * 0.2f;

		if(headPivot_damage!=null)
		{
			// Resetting first means each hit tilts from rest rather than adding to the current
			// tilt.
			headPivot_damage.localRotation = defaultHeadRotation;
			headPivot_damage.Rotate(Vector3.Cross(direction, Vector3.up).normalized * Mathf.Clamp(Mathf.InverseLerp(0f, 20f, damage), 0.1f, 1f) * -15f, Space.World);
		}
	}
	/// <summary>
	/// Eases displaced pivots back each frame: body and legs at 2 units per second, the head tilt
	/// at 120 degrees per second and the aim pivot at 900. A 15 degree head tilt settles in 0.125
	/// s, and a 90 degree aim raise takes 0.1 s.
	/// </summary>
	void Update()
	{
		if(bodyPivot!=null)
		{
			if(bodyPivot.localPosition!=defaultBodyPosition)
			{
				bodyPivot.localPosition = Vector3.MoveTowards(bodyPivot.localPosition, defaultBodyPosition, 2f*Time.deltaTime);
			}
		}
		if (legsPivot != null)
		{
			if (legsPivot.localPosition != defaultLegsPosition)
			{
				legsPivot.localPosition = Vector3.MoveTowards(legsPivot.localPosition, defaultLegsPosition, 2f * Time.deltaTime);
			}
		}
		if (headPivot_damage != null)
		{
			if(headPivot_damage.localRotation!=defaultHeadRotation)
			{
				headPivot_damage.localRotation = Quaternion.RotateTowards(headPivot_damage.localRotation, defaultHeadRotation, 120*Time.deltaTime);
			}
		}
		if (aimUpPivot != null)
		{
			if (aimUpPivot.localRotation != aimUpTarget)
			{
				aimUpPivot.localRotation = Quaternion.RotateTowards(aimUpPivot.localRotation, aimUpTarget, 900f * Time.deltaTime);
			}
		}
	}
	/// <summary>
	/// Only sets the target; Update performs the rotation.
	/// </summary>
	public void AimUp()
	{
		aimUpTarget = Quaternion.Euler(-90, 0f, 0f);
	}
	public void AimDown()
	{
		aimUpTarget = Quaternion.identity;
	}

	/// <summary>
	/// Found by name on each call, so after RigAimUpPivot this still returns the arm bone, not the
	/// aim pivot.
	/// </summary>
	public Transform RightArmPivot()
	{
		return FindDeepChild(transform, "arm_right_pivot");
	}

	/// <summary>
	/// Destroys every ClothingPart object below, inactive ones included. Unity destroys them at the
	/// end of the frame, so they can still be found until then.
	/// </summary>
	public void ClearClothing()
	{
		ClothingPart[] clothingParts = GetComponentsInChildren<ClothingPart>(true);
		foreach(ClothingPart part in clothingParts)
		{
			Object.Destroy(part.gameObject);
		}
	}

	public void  RigClothing(Clothing clothing, bool purgeExistingItems, bool inGame = true)
	{
		// Inside a match, a starter hat becomes head armor on the passed Clothing object itself,
		// so later calls see the changed type.
		if(inGame && clothing.isStarterItem && clothing.type == Clothing.Type.HAT)
		{
			clothing.type = Clothing.Type.HEAD_ARMOR;
		}

		// Without a head, rigging retries every frame until one is set; with a head but no damage
		// pivot, nothing is rigged.
		if(head!=null)
		{
			if(headPivot_damage!=null)
			{
				// The damage tilt is removed while rigging so clothing is placed against the rest
				// pose, then restored so the hit reaction keeps easing back.
				Quaternion previousRotation = headPivot_damage.localRotation;
				headPivot_damage.localRotation = Quaternion.identity;
				// The right-arm slot gets the aim pivot when it exists, so arm clothing turns with
				// aiming.
				clothing.Rig(headPivot, head.NormalTransform(), head.ShootingTransform(), bodyPivot, aimUpPivot != null? aimUpPivot : rightArmPivot, leftArmPivot, 
						rightLegPivot, leftLegPivot, male, purgeExistingItems, false);
				headPivot_damage.localRotation = previousRotation;
			}
		}
		else
		{
			StartCoroutine(WaitForHeadThenRigClothing(clothing, purgeExistingItems, inGame));
		}
	}

	/// <summary>
	/// Menu and snapshot form: rigs outside a match, so a starter hat stays a hat. first or
	/// dropCurrent purges items of the same type first; no foliage penetrator exists, so
	/// addFoliagePenetrator changes nothing.
	/// </summary>
	public void RigClothing(Clothing clothing, bool first = false, bool addFoliagePenetrator = false, bool dropCurrent = false)
	{
		RigClothing(clothing, first || dropCurrent, false);
	}

	/// <summary>
	/// Polls once per frame; if no head is ever set, it runs until this object is disabled or
	/// destroyed.
	/// </summary>
	IEnumerator WaitForHeadThenRigClothing(Clothing clothing, bool purgeExistingItems, bool inGame)
	{
		while(head == null)
		{
			yield return new WaitForEndOfFrame();
		}
		RigClothing(clothing, purgeExistingItems, inGame);
	}
	
}
