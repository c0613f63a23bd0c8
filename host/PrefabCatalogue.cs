using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The catalogue of heads, clothing and guns (src/Data/PrefabCatalogue.json) and the placeholder
/// models made from it for PrefabFactory: blank objects that carry the components and serialized
/// fields the game's code looks up, set the way the editor would have set them on the Menu scene's
/// PrefabFactory. Enum values are written by name in the JSON.
/// </summary>
[Serializable]
public class PrefabCatalogue
{
	[Serializable]
	public class HeadData
	{
		public string id;
		public bool male;
		/// <summary>
		/// Skin colour as red, green, blue from 0 to 1.
		/// </summary>
		public float[] skin;
	}

	[Serializable]
	public class ClothingData
	{
		public string id;
		/// <summary>
		/// A Clothing.Type name.
		/// </summary>
		public string type;
		public string rarity;
		/// <summary>
		/// A menu item (shown in the clothing panels, a loot box prize when unlocked by LOOTBOX).
		/// </summary>
		public bool starter;
		/// <summary>
		/// A loot item that can drop on its own; the others only join a set.
		/// </summary>
		public bool baseItem;
		/// <summary>
		/// A Clothing.UnlockType name.
		/// </summary>
		public string unlock;
		public bool doNotUse;
		public float armor;
		public float speed;
		public float visibility;
		public float capacity;
		public int health;
		public int grenade;
	}

	[Serializable]
	public class GunData
	{
		public string id;
		/// <summary>
		/// A Gun.Type name.
		/// </summary>
		public string type;
		public int bursts;
		public bool silenced;
		/// <summary>
		/// Whether the model has a larger magazine to show for the larger capacities of rarer guns.
		/// </summary>
		public bool extendedMagazine;
	}

	public HeadData[] heads;
	public ClothingData[] clothing;
	public GunData[] guns;

	private static Material plainMaterial;

	/// <summary>
	/// Fills the factory's entries and prefabs from the catalogue JSON; the prefabs are built outside
	/// the scene.
	/// </summary>
	public static void Load(PrefabFactory factory, string json)
	{
		PrefabCatalogue catalogue = Parse(json);
		Func<Func<GameObject>, GameObject> buildPrefab = Engine.BuildPrefab;
		factory.headEntries = catalogue.MakeHeadEntries(buildPrefab);
		Wiring.Set(factory, "clothingEntries", catalogue.MakeClothingEntries(buildPrefab));
		Wiring.Set(factory, "gunEntries", catalogue.MakeGunEntries(buildPrefab));
		Wiring.Set(factory, "maleBodyPrefab", buildPrefab(() => MakeBody(true)));
		Wiring.Set(factory, "femaleBodyPrefab", buildPrefab(() => MakeBody(false)));
		Wiring.Set(factory, "ragdollPrefab", buildPrefab(MakeRagdoll));
		Wiring.Set(factory, "pickupUIPrefab", buildPrefab(MakePickupUI));
	}

	private static PrefabCatalogue Parse(string json)
	{
		PrefabCatalogue catalogue = JsonUtility.FromJson<PrefabCatalogue>(json);
		if (catalogue.heads == null)
		{
			catalogue.heads = new HeadData[0];
		}
		if (catalogue.clothing == null)
		{
			catalogue.clothing = new ClothingData[0];
		}
		if (catalogue.guns == null)
		{
			catalogue.guns = new GunData[0];
		}
		return catalogue;
	}

	private PrefabFactory.PrefabEntry[] MakeHeadEntries(Func<Func<GameObject>, GameObject> buildPrefab)
	{
		List<PrefabFactory.PrefabEntry> entries = new List<PrefabFactory.PrefabEntry>();
		foreach (HeadData data in heads)
		{
			HeadData d = data;
			entries.Add(Entry(d.id, buildPrefab(() => MakeHead(d))));
		}
		return entries.ToArray();
	}

	private PrefabFactory.PrefabEntry[] MakeClothingEntries(Func<Func<GameObject>, GameObject> buildPrefab)
	{
		List<PrefabFactory.PrefabEntry> entries = new List<PrefabFactory.PrefabEntry>();
		foreach (ClothingData data in clothing)
		{
			ClothingData d = data;
			GameObject worldModel = buildPrefab(() => MakeModel(d.id + "_world", new Vector3(0.4f, 0.3f, 0.3f)));
			entries.Add(Entry(d.id, buildPrefab(() => MakeClothing(d, worldModel))));
		}
		return entries.ToArray();
	}

	private PrefabFactory.PrefabEntry[] MakeGunEntries(Func<Func<GameObject>, GameObject> buildPrefab)
	{
		List<PrefabFactory.PrefabEntry> entries = new List<PrefabFactory.PrefabEntry>();
		foreach (GunData data in guns)
		{
			GunData d = data;
			entries.Add(Entry(d.id, buildPrefab(() => MakeGun(d))));
		}
		return entries.ToArray();
	}

	/// <summary>
	/// A head with its normal and shooting models; both carry a SkinPart so the body tints them
	/// with the head's skin colour.
	/// </summary>
	private static GameObject MakeHead(HeadData data)
	{
		GameObject root = new GameObject(data.id);
		Head head = root.AddComponent<Head>();
		Wiring.Set(head, "id", data.id);
		head.male = data.male;
		head.skinColor = data.skin != null && data.skin.Length >= 3 ? new Color(data.skin[0], data.skin[1], data.skin[2], 1f) : Color.white;
		GameObject normal = MakeModel("head_normal", new Vector3(0.3f, 0.35f, 0.3f));
		normal.AddComponent<SkinPart>();
		normal.transform.SetParent(root.transform, false);
		GameObject shooting = MakeModel("head_shooting", new Vector3(0.3f, 0.35f, 0.3f));
		shooting.AddComponent<SkinPart>();
		shooting.transform.SetParent(root.transform, false);
		shooting.SetActive(false);
		Wiring.Set(head, "headModel_normal", normal);
		Wiring.Set(head, "headModel_shooting", shooting);
		return root;
	}

	/// <summary>
	/// An item with one part for male and one for female bodies; head items put them in the head
	/// slot, the others on the body. The world model (shown on the ground and in menus) is a
	/// separate prefab.
	/// </summary>
	private static GameObject MakeClothing(ClothingData data, GameObject worldModel)
	{
		Clothing.Type type = (Clothing.Type)Enum.Parse(typeof(Clothing.Type), data.type);
		GameObject root = new GameObject(data.id);
		Clothing item = root.AddComponent<Clothing>();
		Wiring.Set(item, "id", data.id);
		item.type = type;
		item.rarity = (Rarity)Enum.Parse(typeof(Rarity), data.rarity);
		item.isStarterItem = data.starter;
		item.isBaseItem = data.baseItem;
		item.doNotUse = data.doNotUse;
		item.unlockType = string.IsNullOrEmpty(data.unlock) ? Clothing.UnlockType.NONE : (Clothing.UnlockType)Enum.Parse(typeof(Clothing.UnlockType), data.unlock);
		item.worldModel = worldModel;
		Wiring.Set(item, "baseArmorStat", data.armor);
		Wiring.Set(item, "baseSpeedStat", data.speed);
		Wiring.Set(item, "baseVisiblityStat", data.visibility);
		Wiring.Set(item, "baseCapacityStat", data.capacity);
		Wiring.Set(item, "baseHealthStat", data.health);
		Wiring.Set(item, "baseGrenadeStat", data.grenade);

		ClothingPart[] parts = new ClothingPart[2];
		for (int i = 0; i < parts.Length; i++)
		{
			bool male = i == 0;
			GameObject partObject = MakeModel(male ? "part_male" : "part_female", new Vector3(0.4f, 0.3f, 0.3f));
			partObject.transform.SetParent(root.transform, false);
			parts[i] = partObject.AddComponent<ClothingPart>();
			parts[i].type = type;
			parts[i].male = male;
		}
		bool onHead = type == Clothing.Type.HAT || type == Clothing.Type.MASK || type == Clothing.Type.HEAD_ARMOR;
		Wiring.Set(item, onHead ? "headParts_A" : "bodyParts", parts);
		return root;
	}

	/// <summary>
	/// A gun: body, muzzle (attack point and flash), a default magazine, and the larger magazine
	/// and silencer when the model has them (hidden until a descriptor calls for them).
	/// </summary>
	private static GameObject MakeGun(GunData data)
	{
		GameObject root = new GameObject(data.id);
		Gun gun = root.AddComponent<Gun>();
		gun.type = (Gun.Type)Enum.Parse(typeof(Gun.Type), data.type);
		Wiring.Set(gun, "id", data.id);
		Wiring.Set(gun, "bursts", Mathf.Max(1, data.bursts));
		Wiring.Set(gun, "silenced", data.silenced);

		MakeModel("body", new Vector3(0.08f, 0.15f, 0.5f)).transform.SetParent(root.transform, false);

		GameObject muzzle = new GameObject("muzzle");
		muzzle.transform.SetParent(root.transform, false);
		muzzle.transform.localPosition = new Vector3(0f, 0.05f, 0.3f);
		muzzle.AddComponent<AttackTransform>().priority = 1;
		GameObject flash = new GameObject("muzzle_flash");
		flash.transform.SetParent(root.transform, false);
		Wiring.Set(gun, "muzzleFlash", flash.AddComponent<ParticleSystem>());

		AddAttachment(root, "magazine", GunAttachment.Type.MAGAZINE, true);
		if (data.extendedMagazine)
		{
			AddAttachment(root, "magazine_extended", GunAttachment.Type.MAGAZINE, false);
		}
		if (data.silenced)
		{
			AddAttachment(root, "silencer", GunAttachment.Type.SILENCER, true);
		}
		return root;
	}

	/// <summary>
	/// A body with the pivots Body and NetworkedPlayer look up by field or by name, an Animator and
	/// a skin-tinted torso. The female body has the arm_right_female pivot its gun hangs from.
	/// </summary>
	private static GameObject MakeBody(bool male)
	{
		GameObject root = new GameObject(male ? "Body_Male" : "Body_Female");
		Body body = root.AddComponent<Body>();
		root.AddComponent<Animator>();
		Wiring.Set(body, "id", male ? "body_male" : "body_female");
		Wiring.Set(body, "male", male);

		Transform legs = Pivot("legs_pivot", root.transform, Vector3.zero);
		Transform leftLeg = Pivot("leg_left_pivot", legs, new Vector3(-0.1f, 0.45f, 0f));
		Transform rightLeg = Pivot("leg_right_pivot", legs, new Vector3(0.1f, 0.45f, 0f));
		Transform torso = Pivot("body_pivot", root.transform, new Vector3(0f, 0.9f, 0f));
		Transform head = Pivot("head_pivot_anim", torso, new Vector3(0f, 0.45f, 0f));
		Transform rightArm = Pivot("arm_right_pivot", torso, new Vector3(0.25f, 0.35f, 0f));
		Transform leftArm = Pivot("arm_left_pivot", torso, new Vector3(-0.25f, 0.35f, 0f));
		if (!male)
		{
			Pivot("arm_right_female", rightArm, new Vector3(-0.02f, 0f, 0f));
		}
		GameObject skin = MakeModel("torso", new Vector3(0.4f, 0.6f, 0.25f));
		skin.AddComponent<SkinPart>();
		skin.transform.SetParent(torso, false);

		body.headPivot = head;
		body.bodyPivot = torso;
		body.legsPivot = legs;
		Wiring.Set(body, "rightArmPivot", rightArm);
		Wiring.Set(body, "leftArmPivot", leftArm);
		Wiring.Set(body, "rightLegPivot", rightLeg);
		Wiring.Set(body, "leftLegPivot", leftLeg);
		return root;
	}

	/// <summary>
	/// The pivots Body.Ragdollify moves the limbs onto, each with the Rigidbody it pushes.
	/// </summary>
	private static GameObject MakeRagdoll()
	{
		GameObject root = new GameObject("Ragdoll");
		string[] pivots = { "body_pivot", "head_pivot_anim", "arm_left_pivot", "arm_right_pivot", "leg_left_pivot", "leg_right_pivot" };
		foreach (string name in pivots)
		{
			Transform pivot = Pivot(name, root.transform, Vector3.zero);
			pivot.gameObject.AddComponent<Rigidbody>();
		}
		return root;
	}

	/// <summary>
	/// The "+amount" indicator: one hidden icon per indicator type, an Animator and the text.
	/// </summary>
	private static GameObject MakePickupUI()
	{
		GameObject root = new GameObject("PickupUI");
		AmmoPickupUI indicator = root.AddComponent<AmmoPickupUI>();
		root.AddComponent<Animator>();
		string[] icons = { "health", "grenade", "smg", "shotgun", "rifle" };
		foreach (string name in icons)
		{
			GameObject icon = new GameObject(name);
			icon.transform.SetParent(root.transform, false);
			icon.SetActive(false);
			Wiring.Set(indicator, name, icon);
		}
		GameObject amount = new GameObject("amount");
		amount.transform.SetParent(root.transform, false);
		amount.AddComponent<Text>();
		return root;
	}

	private static void AddAttachment(GameObject gun, string name, GunAttachment.Type type, bool shown)
	{
		GameObject part = MakeModel(name, new Vector3(0.05f, 0.1f, 0.1f));
		part.transform.SetParent(gun.transform, false);
		part.AddComponent<GunAttachment>().type = type;
		part.SetActive(shown);
	}

	private static Transform Pivot(string name, Transform parent, Vector3 localPosition)
	{
		GameObject pivot = new GameObject(name);
		pivot.transform.SetParent(parent, false);
		pivot.transform.localPosition = localPosition;
		return pivot.transform;
	}

	/// <summary>
	/// A blank visible model: a renderer with a shared plain material and a box-sized mesh, so
	/// bounds and pickup colliders have a size.
	/// </summary>
	private static GameObject MakeModel(string name, Vector3 size)
	{
		if (plainMaterial == null)
		{
			plainMaterial = new Material(Shader.Find("Standard"));
		}
		GameObject model = new GameObject(name);
		Mesh mesh = new Mesh();
		mesh.name = name;
		mesh.bounds = new Bounds(Vector3.zero, size);
		model.AddComponent<MeshFilter>().sharedMesh = mesh;
		model.AddComponent<MeshRenderer>().sharedMaterial = plainMaterial;
		return model;
	}

	private static PrefabFactory.PrefabEntry Entry(string id, GameObject prefab)
	{
		PrefabFactory.PrefabEntry entry = new PrefabFactory.PrefabEntry();
		entry.id = id;
		entry.prefab = prefab;
		return entry;
	}
}
