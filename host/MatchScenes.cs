using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The battle maps and the tutorial: the match manager, the arena (a flat square of 240 units
/// round the origin, where the zone's first ring fits, with loot areas, a wander loop and the
/// ground), the zone, the camera rig, the HUD with its slots and the landing map, and the sticks.
/// </summary>
public static partial class Scenes
{
	const float ArenaHalf = 120f;

	static partial void RegisterMatchScenes()
	{
		for (int i = 1; i <= 4; i++)
		{
			SceneManager.Register("battleMap" + i, () => BuildMatch(typeof(MatchManager), typeof(Arena)));
		}
		SceneManager.Register("Tutorial", BuildTutorial);
	}

	/// <summary>
	/// What the Menu scene holds for the match: the pickers on the canvas, the collider lookup that
	/// outlives the match scenes (it clears itself on "Empty"), the results texts and animator on
	/// the results panel, the origins of the coins the results give, and the clips of the bodies'
	/// pick-up animations.
	/// </summary>
	static void WireMatch(GameObject game, GameObject canvas)
	{
		Wiring.Child("ColliderDictionaryManager", game.transform).AddComponent<ColliderDictionaryManager>();
		// The bonus offer and the mode and difficulty pickers are kept overlays that the results
		// use again to play on, so they sit on the canvas beside the menus, not in the start menu.
		foreach (Type picker in new[] { typeof(PerkPrompt), typeof(GameModeSelect), typeof(DifficultySelect) })
		{
			canvas.GetComponentsInChildren<MonoBehaviour>(true).First(picker.IsInstanceOfType).transform.SetParent(canvas.transform, false);
		}
		MenuMatchOverMP results = canvas.GetComponentInChildren<MenuMatchOverMP>(true);
		foreach (string text in new[] { "killsLabelText", "rankValueText", "killCountValueText", "gearValueText", "scoreValueText", "coinsValueText", "coinsCalcText", "trophyKills", "getCoinsText" })
		{
			Wiring.Set(results, text, Wiring.Add<Text>(text, results.menuObj.transform));
		}
		// The results animator: when a trophy was won, the clip that dismisses it ends in the event
		// that goes on to the results' coins, buttons and sound.
		Clip dismiss = Clip.Add(Wiring.Child("dmAnimator", results.menuObj.transform), "Dismiss", 1f, "DoResults");
		Wiring.Set(dismiss.gameObject.AddComponent<DoResultsShim>(), "menu", results);
		Wiring.Set(results, "dmAnimator", dismiss.GetComponent<Animator>());
		// The results give their coins from the third origin the coins fly from; the flying coins
		// are copies of hidden coins on the kept canvas, so a scene load does not take them.
		CurrencyUI currency = canvas.GetComponentInChildren<CurrencyUI>(true);
		if (Wiring.Get<RectTransform[]>(currency, "dingerOrigin").Length < 3)
		{
			Wiring.Set(currency, "dingerOrigin", new[] { "menu", "prize", "results" }.Select(o => Wiring.Add<RectTransform>(o + "CoinsOrigin", currency.transform)).ToArray());
		}
		foreach (string dinger in new[] { "coinDingerObj", "gemDingerObj" })
		{
			if (Wiring.Get<CoinDinger>(currency, dinger) == null)
			{
				CoinDinger coin = Wiring.Child(dinger, currency.transform, false).AddComponent<CoinDinger>();
				coin.isPremium = dinger == "gemDingerObj";
				Wiring.Set(currency, dinger, coin);
			}
		}
		PrefabFactory factory = game.GetComponentInChildren<PrefabFactory>(true);
		foreach (string body in new[] { "maleBodyPrefab", "femaleBodyPrefab" })
		{
			GameObject prefab = Wiring.Get<GameObject>(factory, body);
			foreach (string trigger in new[] { "PickupGun", "PickupOther", "Heal" })
			{
				Clip.Add(prefab, trigger, 0.6f, "ResetPickup");
			}
		}
	}

	static void BuildMatch(Type managerType, Type arenaType)
	{
		GameObject match = new GameObject("Match");
		match.AddComponent<PhotonView>();
		match.AddComponent(managerType);

		GameObject arenaObject = new GameObject("Arena");
		arenaObject.AddComponent<PhotonView>();
		Arena arena = (Arena)arenaObject.AddComponent(arenaType);
		Wiring.Set(arena, "origin", Point("origin", arenaObject.transform, -ArenaHalf, -ArenaHalf));
		Wiring.Set(arena, "right", Point("right", arenaObject.transform, ArenaHalf, -ArenaHalf));
		Wiring.Set(arena, "forward", Point("forward", arenaObject.transform, -ArenaHalf, ArenaHalf));
		// The wander loop winds in from near the edge to the centre, 5 units between nodes and 3
		// between turns, so every ring of the zone but the last (a point) holds a node wherever
		// its centre falls.
		AIWanderLoop loop = Wiring.Add<AIWanderLoop>("WanderLoop", arenaObject.transform);
		List<Transform> nodes = new List<Transform>();
		for (float r = 118f, angle = 0f; r > 1f; angle += 5f / r, r -= 3f * 5f / (2f * Mathf.PI * r))
		{
			nodes.Add(Point("node" + nodes.Count, loop.transform, Mathf.Cos(angle) * r, Mathf.Sin(angle) * r));
		}
		loop.nodes = nodes.ToArray();
		Wiring.Set(arena, "aiWanderLoop", loop);
		arena.lootAreas = new LootArea[25];
		for (int i = 0; i < arena.lootAreas.Length; i++)
		{
			int x = i % 5 - 2, z = i / 5 - 2;
			LootArea area = Wiring.Add<LootArea>("LootArea" + i, arenaObject.transform);
			area.transform.position = new Vector3(x * 45f, 0f, z * 45f);
			Wiring.Set(area, "radius", 15f);
			Wiring.Set(area, "rarity", (Rarity)(2 - Mathf.Max(Mathf.Abs(x), Mathf.Abs(z))));
			arena.lootAreas[i] = area;
		}
		BoxCollider ground = Wiring.Add<BoxCollider>("Ground", arenaObject.transform);
		ground.transform.position = new Vector3(0f, -5f, 0f);
		ground.size = new Vector3(4000f, 10f, 4000f);

		GameObject zone = new GameObject("PlayAreaWall");
		zone.AddComponent<PhotonView>();
		PlayAreaWall wall = zone.AddComponent<PlayAreaWall>();
		Wiring.Set(wall, "playZoneWall", Wiring.Child("playZoneWall", zone.transform).transform);
		Wiring.Set(wall, "safeZoneMarker", Wiring.Child("safeZoneMarker", zone.transform).transform);

		// The camera looks straight down from above the player, so screen up is world +z.
		GameObject rig = new GameObject("MainCameraTarget");
		rig.AddComponent<FollowPlayer>();
		Camera camera = Wiring.Add<Camera>("MainCamera", rig.transform);
		camera.tag = "MainCamera";
		camera.transform.localPosition = new Vector3(0f, 30f, 0f);
		camera.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
		camera.gameObject.AddComponent<GameCamera>();
		GameObject uiCamera = new GameObject("UICamera", typeof(Camera));
		uiCamera.tag = "UICamera";

		GameObject hud = BuildHud();
		WireTeamHud(hud);
		GameObject input = new GameObject("InputManager");
		input.AddComponent<InputManager>();
		Wiring.Fill(match, arenaObject, zone, rig, hud, input);
	}

	static Transform Point(string name, Transform parent, float x, float z)
	{
		Transform point = Wiring.Child(name, parent).transform;
		point.position = new Vector3(x, 0f, z);
		return point;
	}

	/// <summary>
	/// The HUD canvas lies at the origin in screen pixels (1080 x 1920), so a touch position is a
	/// canvas position.
	/// </summary>
	static GameObject BuildHud()
	{
		GameObject root = new GameObject("UIManager");
		root.AddComponent<PhotonView>();
		UIManager ui = root.AddComponent<UIManager>();
		Transform canvas = Wiring.Add<Canvas>("Canvas", root.transform).transform;

		GameObject start = Wiring.Child("StartPanel", canvas);
		start.AddComponent<CanvasGroup>();
		Wiring.Set(ui, "startPanel", start);
		Wiring.Set(ui, "startProgressBar", Wiring.Add<Image>("startProgressBar", start.transform));
		BuildLandingMap(start.transform);

		GameObject gameplay = Wiring.Child("Gameplay", canvas);
		Wiring.Set(ui, "gameplayUI", gameplay);
		Wiring.Set(ui, "gameplayGroup", gameplay.AddComponent<CanvasGroup>());
		Wiring.Set(ui, "playerCountRemaining", Wiring.Add<Text>("playersLeft", gameplay.transform));
		foreach (string slot in new[] { "pistolSlot", "smgSlot", "shotgunSlot", "rifleSlot" })
		{
			WeaponSlot weapon = Wiring.Add<WeaponSlot>(slot, gameplay.transform);
			Wiring.Set(weapon, "flash", Hidden("flash", weapon.transform));
			Wiring.Set(weapon, "ammoText", Wiring.Add<Text>("ammo", weapon.transform));
			TakeButton<WeaponComparisonButton>(weapon.transform, "SelectComparedWeapon");
			Wiring.Set(ui, slot, weapon);
		}
		foreach (string slot in new[] { "headSlot", "faceSlot", "bodySlot", "legSlot", "footSlot", "backpackSlot" })
		{
			ClothingSlot clothing = Wiring.Add<ClothingSlot>(slot, gameplay.transform);
			Wiring.Set(clothing, "flash", Hidden("flash", clothing.transform));
			TakeButton<ClothingComparisonButton>(clothing.transform, "SelectComparedClothing");
			Wiring.Set(ui, slot, clothing);
		}
		HealthSlot health = Wiring.Add<HealthSlot>("healthSlot", gameplay.transform);
		Wiring.Set(ui, "healthText", Wiring.Add<Text>("healthPacks", health.transform));
		Wiring.Set(TakeButton<HealthPickupComparisonButton>(health.transform, "SelectComparedHealthPickup"), "fullAmmo", Wiring.Add<Image>("full", health.transform));
		Wiring.Set(ui, "healthSlot", health);
		GrenadeSlot grenade = Wiring.Add<GrenadeSlot>("grenadeSlot", gameplay.transform);
		Wiring.Set(ui, "grenadeText", Wiring.Add<Text>("grenades", grenade.transform));
		Wiring.Set(TakeButton<GrenadePickupComparisonButton>(grenade.transform, "SelectComparedGrenadePickup"), "fullAmmo", Wiring.Add<Image>("full", grenade.transform));
		Wiring.Set(ui, "grenadeSlot", grenade);

		// The kill feed shows each entry for its clip, then waits in its idle state for the next.
		DeathMessageQueue feed = Wiring.Add<DeathMessageQueue>("KillFeed", gameplay.transform);
		Clip.Add(feed.gameObject, "On", 2f, null, "DeathMessage_On", "DeathMessage_Idle");
		Wiring.Set(feed, "animator", feed.GetComponent<Animator>());
		foreach (string text in new[] { "killerText", "killedText", "killeeText" })
		{
			Wiring.Set(feed, text, Wiring.Add<Text>(text, feed.transform));
		}
		Wiring.Set(ui, "deathMessageQueue", feed);

		CanvasGroup cover = Hidden("screenCover", canvas);
		cover.gameObject.SetActive(false);
		Wiring.Set(ui, "screenCover", cover);
		CanvasGroup spectate = Hidden("Spectate", canvas);
		spectate.gameObject.SetActive(false);
		Wiring.Set(ui, "spectateGroup", spectate);
		return root;
	}

	static CanvasGroup Hidden(string name, Transform parent)
	{
		CanvasGroup group = Wiring.Add<CanvasGroup>(name, parent);
		group.alpha = 0f;
		return group;
	}

	/// <summary>
	/// A slot's take button, shown while the slot compares a pickup: pressing it plays its fill,
	/// whose clip ends by taking the pickup.
	/// </summary>
	static T TakeButton<T>(Transform slot, string takeEvent) where T : MonoBehaviour
	{
		T button = Wiring.Add<T>("TakeButton", slot);
		Clip.Add(button.gameObject, "Press", 0.5f, takeEvent);
		slot.gameObject.AddComponent<ShownWhileActive>().button = button.gameObject;
		GameObject fill = Wiring.Child("selectionFill", button.transform);
		fill.AddComponent<Animator>();
		Wiring.Set(button, "selectionFill", fill);
		return button;
	}

	/// <summary>
	/// The landing map of the start panel: a 900-pixel square in the middle of the screen, with
	/// the local player's marker and one marker per teammate.
	/// </summary>
	static void BuildLandingMap(Transform panel)
	{
		RectTransform map = Wiring.Add<RectTransform>("SpawnSelector", panel);
		map.localPosition = new Vector3(540f, 960f, 0f);
		map.sizeDelta = new Vector2(900f, 900f);
		SpawnSelector selector = map.gameObject.AddComponent<SpawnSelector>();
		foreach (string corner in new[] { "origin", "right", "top" })
		{
			RectTransform point = Wiring.Add<RectTransform>(corner, map);
			point.localPosition = new Vector3(corner == "right" ? 450f : -450f, corner == "top" ? 450f : -450f, 0f);
			Wiring.Set(selector, corner, point);
		}
		SpawnMarker[] markers = new SpawnMarker[5];
		for (int i = 0; i < markers.Length; i++)
		{
			RectTransform marker = Wiring.Add<RectTransform>(i == 0 ? "marker" : "teammate" + i, map);
			marker.gameObject.AddComponent<Animator>();
			marker.gameObject.SetActive(false);
			markers[i] = marker.gameObject.AddComponent<SpawnMarker>();
		}
		Wiring.Set(selector, "marker", markers[0].transform);
		Wiring.Set(selector, "markers", new[] { markers[1], markers[2], markers[3], markers[4] });
	}
}
