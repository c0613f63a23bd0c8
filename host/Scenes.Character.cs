using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The character menu: the start menu's button to it, the head, character and clothing pickers
/// (popups shown by the menu's buttons, closed by picking), the coin prize crate, the loot box
/// overlay, the share snapshot camera, the confirmation window and the social pages.
/// </summary>
public static partial class Scenes
{
	static partial void WireCharacter(GameObject game, GameObject canvas)
	{
		MenusManager menus = canvas.GetComponentInChildren<MenusManager>(true);
		Menu start = Array.Find(menus.menus, m => m.menuType == MenuType.START);
		Menu character = Array.Find(menus.menus, m => m.menuType == MenuType.CHARACTER);
		Transform panel = character.menuObj.transform;
		Wiring.Child("StartMenuTransitionButton", start.menuObj.transform).AddComponent<StartMenuTransitionButton>();

		HeadPanel heads = Picker<HeadPanel, HeadPanelEntry>(panel, "HeadPanel", "headPanel");
		Picker<CharacterPanel, CharacterPanelEntry>(panel, "CharacterPanel", "characterPanel");
		foreach (Clothing.Type type in new[] { Clothing.Type.HAT, Clothing.Type.MASK, Clothing.Type.SHIRT, Clothing.Type.PANTS, Clothing.Type.SHOES })
		{
			ClothingPanel clothes = Picker<ClothingPanel, ClothingPanelEntry>(panel, "ClothingPanel_" + type, "clothingPanel");
			clothes.clothingType = type;
			Transform content = Wiring.Get<Transform>(clothes, "entryParent");
			Wiring.Set(clothes, "removeButton", Wiring.Child("RemoveButton", content).transform);
			ClothingPanelEntry proto = Wiring.Get<ClothingPanelEntry>(clothes, "entryProto");
			Wiring.Set(proto, "rarityColors", new Color[] { new Color(0.8f, 0.8f, 0.8f), new Color(0.3f, 0.8f, 0.3f), new Color(0.6f, 0.3f, 0.9f) });
			GameObject lockObject = Wiring.Child("lockObject", proto.transform);
			Wiring.Set(proto, "lockObject", lockObject);
			Wiring.Add<Image>("LockIcon", lockObject.transform);
		}

		// The loot box overlay sits over every menu: gem boxes and both prize crates open it.
		LootBoxMenuController lootBox = Add<LootBoxMenuController>(Wiring.Child("LootBoxMenu", canvas.transform, false));
		GameObject[] banners = new GameObject[(int)Rarity.COUNT];
		for (int i = 0; i < banners.Length; i++)
		{
			banners[i] = Wiring.Child("banner_" + (Rarity)i, lootBox.transform, false);
		}
		Wiring.Set(lootBox, "rarityBanners", banners);
		Wiring.Set(character, "lootBox", lootBox);
		DismissButton(lootBox.transform, 2, lootBox.Close);

		PrizePanel prize = Add<PrizePanel>(Wiring.Child("PrizePanel", panel));
		Wiring.Set(prize, "lootBox", lootBox);
		Wiring.Set(prize, "anim", prize.gameObject.AddComponent<Animation>());
		Wiring.Set(prize, "rayBlockers", new[] { Wiring.Child("rayBlocker", panel, false) });
		prize.gameObject.AddComponent<PrizeSpinClip>();

		ShareSnapshot share = game.GetComponentInChildren<ShareSnapshot>(true);
		GameObject shareCamera = Wiring.Child("camera", share.transform);
		Wiring.Set(share, "camera", shareCamera.AddComponent<Camera>());
		Wiring.Set(shareCamera.AddComponent<SnapshotShareCamera>(), "shareSnapshot", share);
		Wiring.Set(share, "snapshotRenderTexture", new RenderTexture(512, 512, 16));

		JsonUtility.FromJsonOverwrite(Data("SocialPrize.json"), game.GetComponentInChildren<SocialPrize>(true));
	}

	/// <summary>
	/// A picker popup (inactive until its button shows it): a scroll view whose content holds the
	/// hidden entry prototype the panel clones, each entry pointing back at the panel and at the
	/// scroll view it measures its visibility against.
	/// </summary>
	static P Picker<P, E>(Transform parent, string name, string backField) where P : MonoBehaviour where E : MonoBehaviour
	{
		P picker = Add<P>(Wiring.Child(name, parent, false));
		GameObject scroll = Wiring.Child("Scroll", picker.transform);
		RectTransform view = scroll.AddComponent<RectTransform>();
		Wiring.Set(picker, "scrollRect", scroll.AddComponent<ScrollRect>());
		Transform content = Wiring.Child("Content", scroll.transform).AddComponent<RectTransform>();
		Wiring.Set(picker, "entryParent", content);
		E proto = Wiring.Add<E>("Entry", content);
		Wiring.Set(picker, "entryProto", proto);
		Wiring.Set(proto, backField, picker);
		Wiring.Set(proto, "scrollRect", view);
		return picker;
	}
}

/// <summary>
/// The prize crate's spin clips (spinCommon, spinRare, spinEpic): when one is played, the clip's
/// events call PrizePanel.SpinStop as the wheel stops and PrizePanel.DoPrizeCrate at its end.
/// </summary>
public class PrizeSpinClip : MonoBehaviour
{
	const float stopAt = 2.5f, endAt = 3f;
	float time;
	bool stopped;

	void Update()
	{
		Animation anim = GetComponent<Animation>();
		if (!anim.playing.StartsWith("spin"))
		{
			return;
		}
		time += Time.deltaTime;
		PrizePanel prize = GetComponent<PrizePanel>();
		if (!stopped && time >= stopAt)
		{
			stopped = true;
			prize.SpinStop();
		}
		if (time >= endAt)
		{
			anim.playing = "";
			time = 0f;
			stopped = false;
			prize.DoPrizeCrate();
		}
	}
}
