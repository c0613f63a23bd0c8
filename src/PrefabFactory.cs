using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes the game's models by id: heads, clothing and guns from the catalogue entries, and the two
/// bodies, the ragdoll and the pickup indicator. Clothing and guns come from the object pools and
/// go back with their Recycle; heads, bodies and ragdolls are plain copies. Random choices skip
/// items marked doNotUse and the ids in the server's item blacklist.
/// </summary>
public class PrefabFactory : MonoBehaviour
{
	[Serializable]
	public class PrefabEntry
	{
		public string id;
		public GameObject prefab;
	}

	private static PrefabFactory instance;

	public PrefabEntry[] headEntries;

	[SerializeField]
	private PrefabEntry[] clothingEntries;

	[SerializeField]
	private PrefabEntry[] gunEntries;

	[SerializeField]
	private GameObject maleBodyPrefab;

	[SerializeField]
	private GameObject femaleBodyPrefab;

	[SerializeField]
	private GameObject ragdollPrefab;

	[SerializeField]
	private GameObject pickupUIPrefab;

	/// <summary>
	/// One tinted copy per skin colour and source shader, shared by every skin part of that colour.
	/// </summary>
	private List<Material> skinMaterials = new List<Material>();

	public static PrefabFactory Instance()
	{
		return instance;
	}

	private void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	#region Creation

	/// <summary>
	/// A pooled clothing item; null for an unknown id. Return it with Clothing.Recycle.
	/// </summary>
	public GameObject CreateClothingPrefab(string id)
	{
		PrefabEntry entry = Find(clothingEntries, id);
		if (entry == null)
		{
			return null;
		}
		return ObjectPoolManager.CreatePooled(entry.prefab, Vector3.zero, Quaternion.identity);
	}

	/// <summary>
	/// A pooled gun model without a descriptor; null for an unknown id. Return it with
	/// Gun.Recycle.
	/// </summary>
	public GameObject CreateGunPrefab(string id)
	{
		PrefabEntry entry = Find(gunEntries, id);
		if (entry == null)
		{
			return null;
		}
		return ObjectPoolManager.CreatePooled(entry.prefab, Vector3.zero, Quaternion.identity);
	}

	public GameObject CreateHeadPrefab(string id)
	{
		PrefabEntry entry = Find(headEntries, id);
		if (entry == null)
		{
			return null;
		}
		return Instantiate(entry.prefab);
	}

	public GameObject CreateBodyPrefab(bool male)
	{
		GameObject prefab = male ? maleBodyPrefab : femaleBodyPrefab;
		if (prefab == null)
		{
			return null;
		}
		return Instantiate(prefab);
	}

	public GameObject CreateRagdoll()
	{
		if (ragdollPrefab == null)
		{
			return null;
		}
		return Instantiate(ragdollPrefab);
	}

	/// <summary>
	/// Shows "+amount" with the icon of the type at the position; the indicator returns to its
	/// pool by itself.
	/// </summary>
	public void CreatePickupUI(AmmoPickupUI.IndicatorType type, int amount, Vector3 worldPos)
	{
		GameObject go = ObjectPoolManager.CreatePooled(pickupUIPrefab, worldPos, Quaternion.identity);
		if (go == null)
		{
			return;
		}
		AmmoPickupUI indicator = go.GetComponent<AmmoPickupUI>();
		if (indicator != null)
		{
			indicator.Indicate(type, amount);
		}
		else
		{
			ObjectPoolManager.DestroyPooled(go);
		}
	}

	/// <summary>
	/// A loot box prize: a locked menu item (a starter item unlocked through loot boxes) of the
	/// rarity. When noDuplicates finds none still locked, any rarity is tried, then duplicates.
	/// Null only when there is no such item at all.
	/// </summary>
	public Clothing CreateRandomPrizeClothing(Rarity rarity, bool shirtsOnly, bool noDuplicates)
	{
		List<string> ids = PrizeIds(rarity, shirtsOnly, noDuplicates);
		if (ids.Count == 0 && noDuplicates)
		{
			ids = PrizeIds(Rarity.COUNT, shirtsOnly, true);
		}
		if (ids.Count == 0)
		{
			ids = PrizeIds(rarity, shirtsOnly, false);
		}
		if (ids.Count == 0)
		{
			ids = PrizeIds(Rarity.COUNT, shirtsOnly, false);
		}
		if (ids.Count == 0)
		{
			return null;
		}
		GameObject go = CreateClothingPrefab(ids[UnityEngine.Random.Range(0, ids.Count)]);
		return go != null ? go.GetComponent<Clothing>() : null;
	}

	/// <summary>
	/// The first skin material made for this colour from the same shader, or a new tinted copy of
	/// the source. The source may be destroyed afterwards.
	/// </summary>
	public Material SkinMaterial(Color color, Material source)
	{
		Shader shader = source != null ? source.shader : null;
		foreach (Material m in skinMaterials)
		{
			if (m != null && m.color == color && m.shader == shader)
			{
				return m;
			}
		}
		Material material = source != null ? new Material(source) : new Material(Shader.Find("Standard"));
		material.color = color;
		material.name = string.Format("Skin {0}", color);
		skinMaterials.Add(material);
		return material;
	}

	#endregion

	#region Ids

	public string[] ClothingIds()
	{
		List<string> ids = new List<string>();
		foreach (PrefabEntry entry in Entries(clothingEntries))
		{
			ids.Add(entry.id);
		}
		return ids.ToArray();
	}

	/// <summary>
	/// The menu items of a type, in catalogue order, locked ones included.
	/// </summary>
	public PrefabEntry[] StarterClothingEntries(Clothing.Type type)
	{
		List<PrefabEntry> entries = new List<PrefabEntry>();
		foreach (PrefabEntry entry in Entries(clothingEntries))
		{
			Clothing clothing = entry.prefab.GetComponent<Clothing>();
			if (clothing != null && clothing.isStarterItem && !clothing.doNotUse && clothing.type == type)
			{
				entries.Add(entry);
			}
		}
		return entries.ToArray();
	}

	public string RandomHeadPrefabId()
	{
		List<string> ids = new List<string>();
		foreach (PrefabEntry entry in Entries(headEntries))
		{
			if (!IsBlacklisted(entry.id))
			{
				ids.Add(entry.id);
			}
		}
		return RandomOf(ids);
	}

	/// <summary>
	/// A gun of a type weighted by the pistol, SMG, shotgun and rifle drop rates.
	/// </summary>
	public string RandomGunPrefabId()
	{
		Gun.Type type = Util.WeightedChoice(new float[] {
			ServerSideSettings.CurrentSettings().pistolDropRate,
			ServerSideSettings.CurrentSettings().smgDropRate,
			ServerSideSettings.CurrentSettings().shotgunDropRate,
			ServerSideSettings.CurrentSettings().rifleDropRate
		}, Gun.Type.PISTOL, Gun.Type.SMG, Gun.Type.SHOTGUN, Gun.Type.RIFLE);
		return RandomGunPrefabId(type);
	}

	public string RandomSmgPrefabId()
	{
		return RandomGunPrefabId(Gun.Type.SMG);
	}

	/// <summary>
	/// A gun of the type; any gun when the catalogue has none of that type.
	/// </summary>
	public string RandomGunPrefabId(Gun.Type ofType)
	{
		List<string> ofThatType = new List<string>();
		List<string> all = new List<string>();
		foreach (PrefabEntry entry in Entries(gunEntries))
		{
			Gun gun = entry.prefab.GetComponent<Gun>();
			if (gun == null || IsBlacklisted(entry.id))
			{
				continue;
			}
			all.Add(entry.id);
			if (gun.type == ofType)
			{
				ofThatType.Add(entry.id);
			}
		}
		return ofThatType.Count > 0 ? RandomOf(ofThatType) : RandomOf(all);
	}

	public string RandomStarterHatId()
	{
		return RandomStarterId(Clothing.Type.HAT);
	}

	public string RandomStarterShirtId()
	{
		return RandomStarterId(Clothing.Type.SHIRT);
	}

	public string RandomStarterPantsId()
	{
		return RandomStarterId(Clothing.Type.PANTS);
	}

	public string RandomStarterShoeId()
	{
		return RandomStarterId(Clothing.Type.SHOES);
	}

	/// <summary>
	/// A loot item (not a menu item) of the type and rarity. When none has that rarity, the
	/// rarest one below it is taken, then any of the type. Null when the type has none.
	/// </summary>
	public string RandomArmorPrefabId(Rarity rarity, Clothing.Type type, bool baseItemsOnly)
	{
		List<string> exact = new List<string>();
		List<string> below = new List<string>();
		List<string> any = new List<string>();
		Rarity rarestBelow = Rarity.COMMON;
		foreach (PrefabEntry entry in Entries(clothingEntries))
		{
			Clothing clothing = entry.prefab.GetComponent<Clothing>();
			if (clothing == null || clothing.isStarterItem || clothing.doNotUse || clothing.type != type || (baseItemsOnly && !clothing.isBaseItem) || IsBlacklisted(entry.id))
			{
				continue;
			}
			any.Add(entry.id);
			if (clothing.rarity == rarity)
			{
				exact.Add(entry.id);
			}
			else if (clothing.rarity < rarity)
			{
				if (below.Count == 0 || clothing.rarity > rarestBelow)
				{
					below.Clear();
					rarestBelow = clothing.rarity;
				}
				if (clothing.rarity == rarestBelow)
				{
					below.Add(entry.id);
				}
			}
		}
		if (exact.Count > 0)
		{
			return RandomOf(exact);
		}
		if (below.Count > 0)
		{
			return RandomOf(below);
		}
		return RandomOf(any);
	}

	/// <summary>
	/// The rarity a loot box opens with: the asked one while it still has locked prizes, otherwise
	/// the nearest lower, then higher, rarity that has. Unchanged when every prize is owned.
	/// </summary>
	public Rarity CorrectedRarity(Rarity rarity)
	{
		if (PrizeIds(rarity, false, true).Count > 0)
		{
			return rarity;
		}
		for (int r = (int)rarity - 1; r >= (int)Rarity.COMMON; r--)
		{
			if (PrizeIds((Rarity)r, false, true).Count > 0)
			{
				return (Rarity)r;
			}
		}
		for (int r = (int)rarity + 1; r < (int)Rarity.COUNT; r++)
		{
			if (PrizeIds((Rarity)r, false, true).Count > 0)
			{
				return (Rarity)r;
			}
		}
		return rarity;
	}

	#endregion

	/// <summary>
	/// Loot box prizes: menu items unlocked through loot boxes. Rarity.COUNT takes every rarity;
	/// lockedOnly leaves out the ones already unlocked.
	/// </summary>
	private List<string> PrizeIds(Rarity rarity, bool shirtsOnly, bool lockedOnly)
	{
		List<string> ids = new List<string>();
		foreach (PrefabEntry entry in Entries(clothingEntries))
		{
			Clothing clothing = entry.prefab.GetComponent<Clothing>();
			if (clothing == null || !clothing.isStarterItem || clothing.doNotUse || clothing.unlockType != Clothing.UnlockType.LOOTBOX || IsBlacklisted(entry.id))
			{
				continue;
			}
			if ((rarity != Rarity.COUNT && clothing.rarity != rarity) || (shirtsOnly && clothing.type != Clothing.Type.SHIRT) || (lockedOnly && Clothing.IsIdUnlocked(entry.id)))
			{
				continue;
			}
			ids.Add(entry.id);
		}
		return ids;
	}

	/// <summary>
	/// Any menu item of the type, locked or not; empty when the type has none.
	/// </summary>
	private string RandomStarterId(Clothing.Type type)
	{
		List<string> ids = new List<string>();
		foreach (PrefabEntry entry in StarterClothingEntries(type))
		{
			if (!IsBlacklisted(entry.id))
			{
				ids.Add(entry.id);
			}
		}
		return ids.Count > 0 ? RandomOf(ids) : string.Empty;
	}

	private static bool IsBlacklisted(string id)
	{
		string[] blacklist = ServerSideSettings.CurrentSettings().itemBlacklist;
		return blacklist != null && Array.IndexOf(blacklist, id) >= 0;
	}

	private static string RandomOf(List<string> ids)
	{
		if (ids.Count == 0)
		{
			return null;
		}
		return ids[UnityEngine.Random.Range(0, ids.Count)];
	}

	/// <summary>
	/// The entries that have an id and a prefab.
	/// </summary>
	private static List<PrefabEntry> Entries(PrefabEntry[] entries)
	{
		List<PrefabEntry> usable = new List<PrefabEntry>();
		if (entries != null)
		{
			foreach (PrefabEntry entry in entries)
			{
				if (entry != null && !string.IsNullOrEmpty(entry.id) && entry.prefab != null)
				{
					usable.Add(entry);
				}
			}
		}
		return usable;
	}

	private static PrefabEntry Find(PrefabEntry[] entries, string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return null;
		}
		foreach (PrefabEntry entry in Entries(entries))
		{
			if (string.Equals(entry.id, id))
			{
				return entry;
			}
		}
		return null;
	}
}
