/*
 * Drives the game into the character menu and checks dressing the stand, locked and social items,
 * the back key, gem loot boxes and coin prize crates. Every test builds a new Game through
 * CharacterMenu, which moves from the start menu to the character menu. Show and Tap play the
 * player's part by opening a picker panel and pressing one of its cells, and StandItems,
 * LockedPrizes, Prize and LastUnlocked read the result. Private members are reached by name
 * through Wiring.Get. PlayerPrefs, GameController's static gem and coin counts and the
 * GAME_PREFS_FILE variable are shared state, so a test that sets the variable clears it in
 * finally.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CharacterTests
{
	// What the character menu's buttons do in the editor: show a picker popup.
	static void Show(string name)
	{
		// Activates the named child of the character menu's object, then lets half a second of
		// frames run before the test looks at the popup.
		MenuCharacter.Instance().menuObj.transform.Find(name).gameObject.SetActive(true);
		Engine.RunSeconds(0.5f);
	}

	// The player's tap on the picker cell of that id.
	static void Tap<E>(string id) where E : MonoBehaviour
	{
		// Only active and enabled entries count, so hidden copies of a cell are skipped; First
		// throws and fails the test when no visible cell has that id. One frame then lets the
		// press take effect.
		E entry = UnityEngine.Object.FindObjectsOfType<E>().First(e => e.isActiveAndEnabled && Wiring.Get<string>(e, "id") == id);
		entry.SendMessage("OnButtonPressed");
		Engine.Frame();
	}

	static string[] StandItems()
	{
		Transform stand = Wiring.Get<Transform>(SoldierStand.Instance(), "bodyParent");
		// Head ids come before clothing ids, so index 0 is the worn head; the dressing test relies
		// on that order.
		return stand.GetComponentsInChildren<Head>().Select(h => h.Id()).Concat(stand.GetComponentsInChildren<Clothing>().Select(c => c.Id())).ToArray();
	}

	static Game CharacterMenu(string prefsFile = null)
	{
		// A null prefsFile removes the variable, so a test without a file does not inherit one
		// left set by another test.
		Environment.SetEnvironmentVariable("GAME_PREFS_FILE", prefsFile);
		Game game = new Game();
		// Three seconds of waiting, then the start menu's transition; the back-key test finds the
		// menu as CHARACTER after this.
		game.Run("wait 3", "StartMenuTransitionButton.DoTransition");
		return game;
	}

	[Fact]
	public void DressingOnTheStandPersists()
	{
		// The temp file starts as an empty JSON object and is the one prefs store both game runs
		// below use.
		string file = Path.GetTempFileName();
		File.WriteAllText(file, "{}");
		try
		{
			CharacterMenu(file);
			Show("HeadPanel");
			Tap<HeadPanelEntry>("male_head_02");
			// The starter shirt worn first is one of two, chosen at random: the other one is put on.
			string shirt = PlayerPrefs.GetString("selectedClothing_Torso") == "clothing_shirt_01" ? "clothing_shirt_001" : "clothing_shirt_01";
			Show("ClothingPanel_SHIRT");
			Tap<ClothingPanelEntry>(shirt);
			Assert.Equal("male_head_02", PlayerPrefs.GetString("selectedHead"));
			Assert.Equal(shirt, PlayerPrefs.GetString("selectedClothing_Torso"));
			Assert.Contains(shirt, StandItems());
			Assert.Equal("male_head_02", StandItems()[0]);
			// Ends the first run before a second game is built from the same file.
			Engine.Quit();

			// The second run must show the same head and shirt on the stand, read back from the
			// file.
			CharacterMenu(file);
			Assert.Contains(shirt, StandItems());
			Assert.Equal("male_head_02", StandItems()[0]);
			Assert.Equal(0, Engine.ExceptionCount);
		}
		finally
		{
			// Cleared and deleted even on failure, so no later test reads this file.
			Environment.SetEnvironmentVariable("GAME_PREFS_FILE", null);
			File.Delete(file);
		}
	}

	[Fact]
	public void LockedItemIsNotEquipped()
	{
		CharacterMenu();
		// The current hat choice is kept so the tap on the locked hat can be shown to change
		// nothing.
		string before = PlayerPrefs.GetString("selectedClothing_Head");
		Show("ClothingPanel_HAT");
		Tap<ClothingPanelEntry>("clothing_hat_00");
		Assert.Equal(before, PlayerPrefs.GetString("selectedClothing_Head"));
		Assert.DoesNotContain("clothing_hat_00", StandItems());
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void TheBackKeyClosesTheLootBoxThenGoesBackToTheStartMenu()
	{
		Game game = CharacterMenu();
		// The served update window is put away, so that the loot box is the window on top.
		string screen = game.Run("hide updateWindow", "show LootBoxMenu", "key Escape", "screen");
		Assert.False(Wiring.Get<LootBoxMenuController>(MenuCharacter.Instance(), "lootBox").gameObject.activeSelf);
		Assert.Contains("menu: CHARACTER", screen);
		Assert.Contains("menu: START", game.Run("key Escape", "screen"));
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void LootBoxSpendsGemsAndUnlocksAnItem()
	{
		Game game = CharacterMenu();
		// 20 gems, then box 1 leaves 15, so it costs 5 and gives a common prize.
		GameController.GetGems(20);
		int locked = LockedPrizes().Length;
		game.Run("MenuCharacter.BuyLootBox 1");
		Assert.Equal(15, GameController.numGems);
		Assert.Equal(locked - 1, LockedPrizes().Length);
		Assert.Equal(Rarity.COMMON, LastUnlocked().rarity);
		Assert.Equal(1, PlayerPrefs.GetInt("numLootOpened"));
		Assert.True(Wiring.Get<LootBoxMenuController>(MenuCharacter.Instance(), "lootBox").gameObject.activeSelf);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void LootBoxWithoutEnoughGemsOpensTheGemShop()
	{
		Game game = CharacterMenu();
		// 14 gems are too few for box 2: nothing is spent, no prize is unlocked and the gem shop
		// opens.
		GameController.GetGems(14);
		int locked = LockedPrizes().Length;
		game.Run("MenuCharacter.BuyLootBox 2");
		Assert.Equal(14, GameController.numGems);
		Assert.Equal(locked, LockedPrizes().Length);
		Assert.True(Wiring.Get<GameObject>(Purchaser.Instance(), "gemShop").activeSelf);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void PrizeCrateSpendsHundredCoinsForAPrize()
	{
		Game game = CharacterMenu();
		GameController.GetCoins(110);
		int locked = LockedPrizes().Length;
		// With the starting 40 coins (see PrizeCrateWithoutHundredCoinsSpendsNothing) plus 110 the
		// balance is 150; the first crate takes 100 at once, leaving 50, and the second call
		// cannot pay, so only one prize is counted after the 4-second wait.
		game.Run("PrizePanel.OpenPrizeCrate", "PrizePanel.OpenPrizeCrate");
		Assert.Equal(50, GameController.numCoins);
		game.Run("wait 4");
		Assert.Equal(locked - 1, LockedPrizes().Length);
		Assert.Equal(1, PlayerPrefs.GetInt("numLootOpened"));
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void ThePrizeCratesRatchetLoopsUntilThePrizeShows()
	{
		Game game = CharacterMenu();
		SoundManager sounds = UnityEngine.Object.FindObjectOfType<SoundManager>();
		SoundManager.GameSoundEntry ratchet = new SoundManager.GameSoundEntry();
		ratchet.gameSound = GameSound.PerkSelect_Ratchet;
		// 44100 samples at 44100 Hz on one channel make a one-second clip, added to the sound list
		// so the crate's ratchet has something to play.
		ratchet.soundClip = AudioClip.Create("ratchet", 44100, 1, 44100, false);
		Wiring.Get<System.Collections.Generic.List<SoundManager.GameSoundEntry>>(sounds, "soundDict").Add(ratchet);
		AudioSource source = Wiring.Get<AudioSource>(sounds, "audioSource2D");
		// 40 starting coins plus 110 pay for one crate.
		GameController.GetCoins(110);

		// The one-second clip still plays two seconds into the spin and stops with the prize.
		game.Run("PrizePanel.OpenPrizeCrate", "wait 2");
		Assert.True(source.isPlaying);
		game.Run("wait 2");
		Assert.False(source.isPlaying);
	}

	[Fact]
	public void PrizeCrateWithoutHundredCoinsSpendsNothing()
	{
		Game game = CharacterMenu();
		int locked = LockedPrizes().Length;
		game.Run("PrizePanel.OpenPrizeCrate", "wait 4");
		// 40 coins is below the crate's 100, so the count, the locked pool and numLootOpened stay
		// as they were.
		Assert.Equal(40, GameController.numCoins);
		Assert.Equal(locked, LockedPrizes().Length);
		Assert.Equal(0, PlayerPrefs.GetInt("numLootOpened"));
	}

	// Rare 0.05, uncommon 0.3, common 0.6 (of 0.95): read as the spin the crate starts.
	[Fact]
	public void CrateRollFollowsItsWeights()
	{
		CharacterMenu();
		PrizePanel crate = UnityEngine.Object.FindObjectOfType<PrizePanel>();
		// A fixed seed makes the 300 rolls repeatable.
		UnityEngine.Random.InitState(7);
		int[] counts = new int[3];
		for (int i = 0; i < 300; i++)
		{
			GameController.GetCoins(100);
			// Resetting the count each round keeps the fixed 5th and 8th openings from overriding
			// the roll.
			PlayerPrefs.SetInt("numLootOpened", 0);
			crate.OpenPrizeCrate();
			// Read right after OpenPrizeCrate, before DoPrizeCrate; index 0 is common, 1 uncommon,
			// 2 rare. The expected counts are about 300 × 0.6/0.95 ≈ 189, 300 × 0.3/0.95 ≈ 95 and
			// 300 × 0.05/0.95 ≈ 16, each inside its range.
			counts[Wiring.Get<int>(crate, "prizeType")]++;
			crate.DoPrizeCrate();
			foreach (string id in PrefabFactory.Instance().ClothingIds())
			{
				// Every clothing id is locked again, so each round draws from the same full pool.
				Clothing.LockId(id);
			}
		}
		Assert.InRange(counts[0], 160, 220);
		Assert.InRange(counts[1], 70, 120);
		Assert.InRange(counts[2], 5, 30);
	}

	// The 5th and 8th openings are fixed: uncommon, then rare.
	[Fact]
	public void CratePityCountsFixTheRarity()
	{
		Game game = CharacterMenu();
		GameController.GetCoins(160);
		// 40 starting coins plus 160 pay for both crates; a count of 4 makes this the 5th opening,
		// and 7 below makes the next the 8th.
		PlayerPrefs.SetInt("numLootOpened", 4);
		game.Run("PrizePanel.OpenPrizeCrate", "wait 4");
		Assert.Equal(Rarity.UNCOMMON, LastUnlocked().rarity);
		PlayerPrefs.SetInt("numLootOpened", 7);
		game.Run("PrizePanel.OpenPrizeCrate", "wait 4");
		Assert.Equal(Rarity.RARE, LastUnlocked().rarity);
		Assert.Equal(8, PlayerPrefs.GetInt("numLootOpened"));
	}

	// A gem box's type counts from 1 (3 is rare); a rarity all owned gives the nearest lower one,
	// and with everything owned a duplicate is still given and counted.
	[Fact]
	public void GemBoxRarityFallsBackToWhatIsStillLocked()
	{
		Game game = CharacterMenu();
		GameController.GetGems(30);
		// With every locked rare prize unlocked, a rare box has to fall back to uncommon.
		foreach (string id in LockedPrizes().Where(id => Prize(id).rarity == Rarity.RARE))
		{
			Clothing.UnlockId(id);
		}
		game.Run("MenuCharacter.BuyLootBox 3");
		Assert.Equal(Rarity.UNCOMMON, LastUnlocked().rarity);
		foreach (string id in LockedPrizes())
		{
			Clothing.UnlockId(id);
		}
		game.Run("MenuCharacter.BuyLootBox 3");
		Assert.Equal(Rarity.RARE, LastUnlocked().rarity);
		// Both boxes are counted, including the one that gave a duplicate.
		Assert.Equal(2, PlayerPrefs.GetInt("numLootOpened"));
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void SocialItemsUnlockOnReturnOrShare()
	{
		CharacterMenu();
		Show("ClothingPanel_HAT");
		StringWriter console = new StringWriter();
		TextWriter stdout = Console.Out;
		// Console output is captured to catch the OpenURL line and restored in finally so later
		// output still reaches the real console.
		Console.SetOut(console);
		try
		{
			Tap<ClothingPanelEntry>("clothing_hat_01");
		}
		finally
		{
			Console.SetOut(stdout);
		}
		Assert.Contains("OpenURL: https://facebook.example/", console.ToString());
		Assert.False(Clothing.IsIdUnlocked("clothing_hat_01"));
		// The hat stays locked until the game is told it has focus again.
		Engine.Broadcast("OnApplicationFocus", true);
		Assert.True(Clothing.IsIdUnlocked("clothing_hat_01"));
		// The unlocked cell is built again around one model copy, not a second beside the first.
		Engine.Frame();
		ClothingPanelEntry hat = UnityEngine.Object.FindObjectsOfType<ClothingPanelEntry>().First(e => e.isActiveAndEnabled && e.id == "clothing_hat_01");
		Assert.Equal(1, Wiring.Get<RectTransform>(hat, "clothingParentTransform").childCount);
		GameObject window = Wiring.Get<GameObject>(ConfirmationWindow.Instance(), "window");
		Assert.True(window.activeSelf);
		// Closed here so the shoe case can show the window opening again.
		window.SetActive(false);

		Show("ClothingPanel_SHOES");
		Tap<ClothingPanelEntry>("clothing_shoes_01");
		// The shoes unlock within half a second with no focus event sent.
		Engine.RunSeconds(0.5f);
		Assert.True(Clothing.IsIdUnlocked("clothing_shoes_01"));
		Assert.True(window.activeSelf);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	static string[] LockedPrizes()
	{
		// Still-locked clothing whose prefab unlocks through loot boxes and is marked as a starter
		// item.
		return PrefabFactory.Instance().ClothingIds().Where(id => !Clothing.IsIdUnlocked(id) && Prize(id).unlockType == Clothing.UnlockType.LOOTBOX && Prize(id).isStarterItem).ToArray();
	}

	static Clothing Prize(string id)
	{
		// First throws for an id with no prefab entry.
		return Wiring.Get<PrefabFactory.PrefabEntry[]>(PrefabFactory.Instance(), "clothingEntries").First(e => e.id == id).prefab.GetComponent<Clothing>();
	}

	// The clothing shown by the loot box: the item it unlocked last.
	static Clothing LastUnlocked()
	{
		Transform shown = Wiring.Get<Transform>(Wiring.Get<LootBoxMenuController>(MenuCharacter.Instance(), "lootBox"), "prizeParent");
		// The newest model is the last child; its name is the id followed by "_world", so
		// "clothing_shirt_01_world" gives "clothing_shirt_01". A name without "_world" makes
		// Substring throw.
		string model = shown.GetChild(shown.childCount - 1).name;
		return Prize(model.Substring(0, model.IndexOf("_world")));
	}
}
