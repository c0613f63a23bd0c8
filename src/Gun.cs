using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A gun model, made and pooled by PrefabFactory. Generate rolls a descriptor for this model;
/// the descriptor is what travels over the network and decides damage, fire period, spread,
/// range and magazine size. CreateFromDescriptor builds the model back from a descriptor.
/// </summary>
public class Gun : MonoBehaviour
{
	/// <summary>
	/// The first four values are sent as ints and used as HUD slot indices (0 pistol, 1 SMG,
	/// 2 rifle, 3 shotgun), so their order must stay.
	/// </summary>
	public enum Type
	{
		PISTOL,
		SMG,
		RIFLE,
		SHOTGUN,
		NONE,
		MELEE,
		BAT
	}

	[Serializable]
	public class GunDescriptor
	{
		public Gun.Type type;
		public Rarity rarity;
		/// <summary>
		/// PrefabFactory id of the model.
		/// </summary>
		public string baseId;
		/// <summary>
		/// View id of the GunPickup this gun came from; -1 when there is none (the default gun).
		/// </summary>
		public int worldCounterpartId = -1;
		public int capacity;
		/// <summary>
		/// Shots per burst; 1 fires evenly. Never below 1.
		/// </summary>
		public int bursts = 1;
		public bool silenced;
		public bool isReward;
		public float damageStat;
		public float rateOfFireStat;
		public float accuracyStat;
		public float _actualDamage;
		public float _actualPeriod;
		public float _actualAngle;
		public float _actualRange;
		public GameSound shotSound;
		public float shotVolume;
	}

	[SerializeField]
	public Gun.Type type;

	[SerializeField]
	private string id;

	[SerializeField]
	private int bursts = 1;

	/// <summary>
	/// A model with a built-in silencer; other guns are never silenced.
	/// </summary>
	[SerializeField]
	private bool silenced;

	[SerializeField]
	private ParticleSystem muzzleFlash;

	[HideInInspector]
	public GunDescriptor descriptor;

	/// <summary>
	/// Id of the model every player starts with; the catalogue must contain it.
	/// </summary>
	private const string defaultGunId = "gun_pistol_00";

	private const float minStat = 0.0f;
	private const float maxStat = 10.0f;

	// Tables indexed by (int)Type: PISTOL, SMG, RIFLE, SHOTGUN, NONE, MELEE, BAT. Damage is a
	// fraction of full health per bullet (a shotgun fires five pellets), the period is in seconds
	// between shots, the angle is the spread in degrees, the range in units. Capacities match the
	// starting capacities of NetworkedPlayer; the pistol has unlimited ammo.
	private static readonly float[] baseDamage = { 0.12f, 0.06f, 0.15f, 0.08f, 0.0f, 0.2f, 0.25f };
	private static readonly float[] basePeriod = { 0.4f, 0.1f, 0.3f, 0.9f, 1.0f, 0.6f, 0.7f };
	private static readonly float[] baseAngle = { 4.0f, 8.0f, 2.0f, 10.0f, 0.0f, 0.0f, 0.0f };
	private static readonly float[] baseRange = { 12.0f, 12.0f, 20.0f, 8.0f, 0.0f, 1.5f, 1.8f };
	private static readonly int[] baseCapacity = { 0, 90, 45, 12, 0, 0, 0 };
	// Gap between the shots inside one burst.
	private static readonly float[] burstGap = { 0.12f, 0.06f, 0.08f, 0.25f, 0.1f, 0.1f, 0.1f };
	private static readonly float[] typeShotVolume = { 0.6f, 0.5f, 0.8f, 1.0f, 0.0f, 0.4f, 0.4f };

	private static GunDescriptor defaultDescriptor;

	private List<GunAttachment> attachments = new List<GunAttachment>();
	private List<GunAttachment> defaultAttachments = new List<GunAttachment>();
	private int defaultLayer;
	private bool collected;

	private void Awake()
	{
		CollectParts();
	}

	/// <summary>
	/// Runs once per model, before its attachments are first switched: the attachments shown in
	/// the authored model are its default ones.
	/// </summary>
	private void CollectParts()
	{
		if (collected)
		{
			return;
		}
		collected = true;
		defaultLayer = gameObject.layer;
		attachments.AddRange(GetComponentsInChildren<GunAttachment>(true));
		foreach (GunAttachment attachment in attachments)
		{
			if (attachment.gameObject.activeSelf)
			{
				defaultAttachments.Add(attachment);
			}
		}
		if (muzzleFlash == null)
		{
			muzzleFlash = GetComponentInChildren<ParticleSystem>(true);
		}
	}

	/// <summary>
	/// The pistol every player holds from the start: the default model with the lowest stats.
	/// Always the same instance, so callers can tell it apart by reference.
	/// </summary>
	public static GunDescriptor DefaultDescriptor()
	{
		if (defaultDescriptor == null)
		{
			defaultDescriptor = Describe(Type.PISTOL, defaultGunId, Rarity.COMMON, 1, false, minStat, minStat, minStat);
		}
		return defaultDescriptor;
	}

	/// <summary>
	/// Returns the model for a descriptor, or null when the descriptor is missing, names no
	/// known model, or names a model of another type.
	/// </summary>
	public static Gun CreateFromDescriptor(GunDescriptor descriptor)
	{
		if (descriptor == null || string.IsNullOrEmpty(descriptor.baseId) || PrefabFactory.Instance() == null)
		{
			return null;
		}
		GameObject go = PrefabFactory.Instance().CreateGunPrefab(descriptor.baseId);
		if (go == null)
		{
			return null;
		}
		Gun gun = go.GetComponent<Gun>();
		if (gun == null)
		{
			ObjectPoolManager.DestroyPooled(go);
			return null;
		}
		if (gun.type != descriptor.type)
		{
			gun.Recycle();
			return null;
		}
		gun.descriptor = descriptor;
		gun.ShowAttachments();
		return gun;
	}

	/// <summary>
	/// The start-of-match bonus gun: a rare SMG, shotgun or rifle, the type weighted by the drop
	/// rates.
	/// </summary>
	public static GunDescriptor GenerateBonusDescriptor()
	{
		if (PrefabFactory.Instance() == null)
		{
			return null;
		}
		Type bonusType = Util.WeightedChoice(new float[] {
			ServerSideSettings.CurrentSettings().smgDropRate,
			ServerSideSettings.CurrentSettings().shotgunDropRate,
			ServerSideSettings.CurrentSettings().rifleDropRate
		}, Type.SMG, Type.SHOTGUN, Type.RIFLE);
		GameObject go = PrefabFactory.Instance().CreateGunPrefab(PrefabFactory.Instance().RandomGunPrefabId(bonusType));
		if (go == null)
		{
			return null;
		}
		Gun gen = go.GetComponent<Gun>();
		if (gen == null)
		{
			ObjectPoolManager.DestroyPooled(go);
			return null;
		}
		gen.Generate(Rarity.RARE);
		GunDescriptor bonus = gen.descriptor;
		gen.Recycle();
		return bonus;
	}

	/// <summary>
	/// Time to the next shot of a burst gun. shotNum counts 1, 2, ... and wraps to 0 on the last
	/// shot of a burst: shots inside a burst follow each other after the type's short gap, and
	/// the last one waits out the rest, so a burst of n takes n periods in all. For example a
	/// rifle with period 0.3 and 3 bursts fires at 0, 0.08 and 0.16, then again at 0.9.
	/// </summary>
	public static float BurstPeriod(float period, Type type, int bursts, int shotNum)
	{
		if (bursts <= 1)
		{
			return period;
		}
		float gap = Mathf.Min(period, burstGap[(int)type]);
		if (shotNum % bursts == 0)
		{
			return period * bursts - gap * (bursts - 1);
		}
		return gap;
	}

	/// <summary>
	/// Extra ammo room from the summed capacity stats of the worn clothing and the ammo upgrade:
	/// a sum of 20 or more doubles each base capacity, 10 adds half, 0 or less adds nothing.
	/// </summary>
	public static void ActualCapacityBonuses(float capacityStatSum, out int smg, out int shotgun, out int rifle)
	{
		float fraction = Mathf.Clamp01(capacityStatSum / 20.0f);
		smg = Mathf.RoundToInt(baseCapacity[(int)Type.SMG] * fraction);
		shotgun = Mathf.RoundToInt(baseCapacity[(int)Type.SHOTGUN] * fraction);
		rifle = Mathf.RoundToInt(baseCapacity[(int)Type.RIFLE] * fraction);
	}

	/// <summary>
	/// Rolls a descriptor of the given rarity for this model. Each stat is a whole number from 0 to
	/// 10: common 1-4, uncommon 4-7, rare 7-10. Rarer guns also get a bigger magazine.
	/// </summary>
	public void Generate(Rarity rarity)
	{
		Rarity actualRarity = rarity == Rarity.COUNT ? Rarity.COMMON : rarity;
		descriptor = Describe(type, id, actualRarity, bursts, silenced, RollStat(actualRarity), RollStat(actualRarity), RollStat(actualRarity));
		ShowAttachments();
	}

	/// <summary>
	/// Returns the model to the pool, with its muzzle flash, layer and attachments as authored.
	/// </summary>
	public void Recycle()
	{
		if (muzzleFlash != null && muzzleFlash.transform.parent != null && !muzzleFlash.transform.IsChildOf(transform))
		{
			muzzleFlash.transform.SetParent(transform);
		}
		descriptor = null;
		ShowAttachments();
		Util.SetLayerRecursively(gameObject, defaultLayer);
		ObjectPoolManager.DestroyPooled(gameObject);
	}

	/// <summary>
	/// Moves the muzzle flash onto the attack point, so it plays where the shots leave. Null when
	/// the model has no muzzle flash.
	/// </summary>
	public ParticleSystem MoveMuzzle(Transform attack)
	{
		if (muzzleFlash == null || attack == null || muzzleFlash.transform == attack)
		{
			return muzzleFlash;
		}
		muzzleFlash.transform.SetParent(attack);
		muzzleFlash.transform.localPosition = Vector3.zero;
		muzzleFlash.transform.localRotation = Quaternion.identity;
		return muzzleFlash;
	}

	public bool IsDefaultAttachment(GunAttachment attachment)
	{
		CollectParts();
		return defaultAttachments.Contains(attachment);
	}

	/// <summary>
	/// Shows the attachments the descriptor calls for: a silencer when silenced, the model's other
	/// magazines when the capacity is above the base one (the default magazines otherwise). With
	/// no descriptor the authored attachments are shown.
	/// </summary>
	private void ShowAttachments()
	{
		CollectParts();
		bool extended = false;
		if (descriptor != null && descriptor.capacity > baseCapacity[(int)type])
		{
			foreach (GunAttachment attachment in attachments)
			{
				if (attachment.type == GunAttachment.Type.MAGAZINE && !defaultAttachments.Contains(attachment))
				{
					extended = true;
				}
			}
		}
		foreach (GunAttachment attachment in attachments)
		{
			bool isDefault = defaultAttachments.Contains(attachment);
			bool show = isDefault;
			if (descriptor != null)
			{
				switch (attachment.type)
				{
					case GunAttachment.Type.MAGAZINE:
						show = extended ? !isDefault : isDefault;
						break;
					case GunAttachment.Type.SILENCER:
						show = descriptor.silenced;
						break;
				}
			}
			attachment.gameObject.SetActive(show);
		}
	}

	private static float RollStat(Rarity rarity)
	{
		switch (rarity)
		{
			case Rarity.UNCOMMON:
				return UnityEngine.Random.Range(4, 8);
			case Rarity.RARE:
				return UnityEngine.Random.Range(7, 11);
			default:
				return UnityEngine.Random.Range(1, 5);
		}
	}

	/// <summary>
	/// Stats map linearly onto the type's base values: damage 0.8x to 1.2x, fire period 1.2x to
	/// 0.8x, spread 1.4x to 0.6x. Capacity grows by a quarter of the base per rarity step.
	/// </summary>
	private static GunDescriptor Describe(Type type, string baseId, Rarity rarity, int bursts, bool silenced, float damageStat, float rateOfFireStat, float accuracyStat)
	{
		int t = (int)type;
		GunDescriptor d = new GunDescriptor();
		d.type = type;
		d.rarity = rarity;
		d.baseId = baseId;
		d.worldCounterpartId = -1;
		d.capacity = baseCapacity[t] + (baseCapacity[t] * (int)rarity) / 4;
		d.bursts = Mathf.Max(1, bursts);
		d.silenced = silenced;
		d.isReward = false;
		d.damageStat = damageStat;
		d.rateOfFireStat = rateOfFireStat;
		d.accuracyStat = accuracyStat;
		d._actualDamage = baseDamage[t] * Mathf.Lerp(0.8f, 1.2f, Mathf.InverseLerp(minStat, maxStat, damageStat));
		d._actualPeriod = basePeriod[t] * Mathf.Lerp(1.2f, 0.8f, Mathf.InverseLerp(minStat, maxStat, rateOfFireStat));
		d._actualAngle = baseAngle[t] * Mathf.Lerp(1.4f, 0.6f, Mathf.InverseLerp(minStat, maxStat, accuracyStat));
		d._actualRange = baseRange[t];
		// There is no shot sound per model; every gun uses the bang, quieter when silenced.
		d.shotSound = GameSound.Menu_TitleShotgunBang;
		d.shotVolume = typeShotVolume[t] * (silenced ? 0.3f : 1.0f);
		return d;
	}
}
