/*
 * Plays the offline solo match against bots, from the start menu through to the results. Most
 * tests begin with StartMatch, which seeds Unity's random generator, picks a difficulty, lands at
 * a screen point and checks that the player spawned alive. The tests then drive damage, pickups,
 * the zone, bots or the results menu through host commands, RPCs and private fields reached via
 * Wiring. Game time advances only through "wait" commands, so checks poll with short waits, as
 * FeedShows and WaitFor do. The results tests open MenuMatchOverMP directly with a chosen place
 * out of 16.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The solo offline match against bots: from the start menu through play to the results.
/// </summary>
public class MatchTests
{
	static string Scene()
	{
		return SceneManager.GetActiveScene().name;
	}

	/// <summary>
	/// Picks the difficulty, lands on the given pixel of the landing map and waits for the spawn.
	/// </summary>
	static Game StartMatch(int difficulty, string landing = "540 960")
	{
		// A fixed seed keeps Unity's random draws the same from run to run.
		Random.InitState(7);
		Game game = new Game();
		// The tutorial is declined and mode 0 and the difficulty are chosen. A touch down and up
		// on the map picks the landing point, and nine seconds cover the drop and spawn.
		game.Run("wait 3", "TutBut.OnPressed false", "GameModeSelect.SelectGameMode 0", "DifficultySelect.SelectDifficulty " + difficulty,
			"wait 1", "touch start " + landing, "touch up " + landing, "wait 9");
		Assert.True(NetworkedPlayer.myPlayer.IsAlive());
		return game;
	}

	static T Field<T>(object target, string name)
	{
		return Wiring.Get<T>(target, name);
	}

	static AIPlayer Bot()
	{
		// Returns the first living bot, in whatever order FindObjectsOfType gives.
		return Object.FindObjectsOfType<AIPlayer>().First(a => a.IsAlive());
	}

	[Fact]
	public void IdleMatchEndsWithResultsThatMatchThePlaceAndTheSavedStats()
	{
		// Landing in a corner puts the idle player outside the zone.
		Game game = StartMatch(1, "95 515");
		NetworkedPlayer me = NetworkedPlayer.myPlayer;
		// before starts at 16, the full field, in case the loop never runs. Each pass records the
		// count before waiting, so at death before and after bracket the moment.
		int before = 16, after = 0;
		// The loop allows at most 4500 waits of 0.1 s, 450 s of game time, for the zone to kill
		// the idle player.
		for (int i = 0; i < 4500 && me.IsAlive(); i++)
		{
			before = MatchManager.Instance().RemainingPlayers();
			game.Run("wait 0.1");
		}
		after = MatchManager.Instance().RemainingPlayers();
		ScoreboardEntry mine;
		// The score is read before the results replace the match.
		Assert.True(MatchManager.Instance().MyScore(out mine));
		game.Run("wait 8");
		string screen = game.Run("screen");

		Assert.Equal("Empty", Scene());
		Assert.Contains("panel: MenuMatchOverMP", screen);
		int place = int.Parse(Text(screen, "rankValueText").Split('/')[0]);
		Assert.Equal("16", Text(screen, "rankValueText").Split('/')[1]);
		// Worked example: with 5 left before the last wait and 3 after, the place is 4 or 5.
		Assert.InRange(place, after + 1, before);
		Assert.Equal(mine.kills.ToString(), Text(screen, "killCountValueText"));
		// The score text reads "SCORE: n", so the second word is the XP.
		int xp = int.Parse(Text(screen, "scoreValueText").Split(' ')[1]);
		GameController.Stats stats = JsonUtility.FromJson<GameController.Stats>(PlayerPrefs.GetString("playerStats"));
		Assert.Equal(1, stats.offlineMatches);
		Assert.Equal(mine.kills, stats.offlineKills);
		// Difficulty 1 counts a first place as a medium win.
		Assert.Equal(place == 1 ? 1 : 0, stats.offlineMediumWins);
		Assert.Equal(xp, PlayerPrefs.GetInt("highScore"));
		// Coins are a tenth of the XP rounded down, added to the starting 40.
		Assert.Equal((xp / 10).ToString(), Text(screen, "coinsValueText"));
		Assert.Equal(40 + xp / 10, GameController.numCoins);
		Assert.Equal(1, PlayerPrefs.GetInt("matchesRun"));
		Assert.Empty(Object.FindObjectsOfType<NetworkedPlayer>());
		Assert.Empty(Object.FindObjectsOfType<WorldPickup>());
		Assert.Equal(0, Engine.ExceptionCount);
	}

	/// <summary>
	/// The kill feed shows one entry at a time, so an entry may wait for the ones before it.
	/// </summary>
	static bool FeedShows(Game game, string killer, string killee)
	{
		// Twenty checks half a second apart give the feed ten seconds of game time.
		for (int i = 0; i < 20; i++)
		{
			string screen = game.Run("screen", "wait 0.5");
			// The killer text has two spaces after its colon, so both are matched.
			if (screen.Contains("text killerText:  " + killer) && screen.Contains("text killeeText: " + killee))
			{
				return true;
			}
		}
		return false;
	}

	static string Text(string screen, string name)
	{
		// Cuts "text ", the name and ": ", which is the name's length plus seven characters, then
		// trims. Example: "text rankValueText: 3/16" gives "3/16".
		return screen.Split('\n').First(l => l.StartsWith("text " + name + ": ")).Substring(name.Length + 7).Trim();
	}

	[Fact]
	public void ShotsHurtThroughArmourAndAKillCountsForTheShooter()
	{
		Game game = StartMatch(2);
		NetworkedPlayer me = NetworkedPlayer.myPlayer;
		AIPlayer bot = Bot();
		// A rare vest is generated and its descriptor is sent to all clients. The bot then wears
		// it, and its resistance is read from a private field.
		Clothing vest = PrefabFactory.Instance().CreateClothingPrefab("armor_vest_02").GetComponent<Clothing>();
		vest.Generate(Rarity.RARE);
		bot.photonView.RPC("EquipClothingWithDescriptor", PhotonTargets.All, JsonUtility.ToJson(vest.comboDescriptor));
		game.Run("wait 0.1");
		float resistance = Field<float>(bot, "damageResistance");
		Assert.InRange(resistance, 0.01f, 0.6f);

		// A human's shot hurts a bot half as much again below PRO; the armour takes its share.
		float health = bot.health;
		// The local player's view id makes this a human's hit. With resistance 0.3, the bot loses
		// 0.2 × 1.5 × 0.7 = 0.21, compared to four places.
		bot.photonView.RPC("HitCheck", PhotonNetwork.masterClient, 0.2f, bot.transform.position, Vector3.forward, me.photonView.viewID, -1, 0.0, PhotonNetwork.time);
		Assert.Equal(health - 0.2f * 1.5f * (1f - resistance), bot.health, 4);

		int remaining = MatchManager.Instance().RemainingPlayers();
		Vector3 deathPlace = bot.transform.position;
		// A larger hit from the same shooter kills the bot. The count drops by one, the kill is
		// credited, a visible crate lies within 2 units of the death spot and the feed names both.
		bot.photonView.RPC("HitCheck", PhotonNetwork.masterClient, 2f, bot.transform.position, Vector3.forward, me.photonView.viewID, -1, 0.0, PhotonNetwork.time);
		game.Run("wait 0.2");
		Assert.True(bot.isDead);
		Assert.Equal(remaining - 1, MatchManager.Instance().RemainingPlayers());
		ScoreboardEntry mine;
		Assert.True(MatchManager.Instance().MyScore(out mine));
		Assert.Equal(1, mine.kills);
		Assert.Contains(Object.FindObjectsOfType<CratePickup>(), c => !c.IsHidden() && Vector3.Distance(c.transform.position, deathPlace) < 2f);
		Assert.True(FeedShows(game, me.name, bot.name));
	}

	[Fact]
	public void TheZoneHurtsOnlyOutsideAndKillsThere()
	{
		Game game = StartMatch(1);
		Assert.True(PlayAreaWall.playZoneActive);
		float damage, volume;
		// At the centre the damage is zero. Twenty units past the radius, it equals the first
		// entry of the server's zone damages, at full volume.
		PlayAreaWall.DamageAndVolume(PlayAreaWall.playZoneCenter, out damage, out volume);
		Assert.Equal(0f, damage);
		Vector3 outside = PlayAreaWall.playZoneCenter + Vector3.right * (PlayAreaWall.playZoneRadius + 20f);
		PlayAreaWall.DamageAndVolume(outside, out damage, out volume);
		Assert.Equal(ServerSideSettings.CurrentSettings().zoneDamages[0], damage);
		Assert.Equal(1f, volume);

		AIPlayer bot = Bot();
		int remaining = MatchManager.Instance().RemainingPlayers();
		bot.navAgent.Warp(outside);
		// Health and its target are both set this low, so the zone kills the bot within the 1.2 s
		// wait.
		bot.health = bot.healthTarget = 0.009f;
		game.Run("wait 1.2");
		Assert.True(bot.isDead);
		Assert.Equal(remaining - 1, MatchManager.Instance().RemainingPlayers());
		// A zone death shows this fixed label as the killer.
		Assert.True(FeedShows(game, "非安全区", bot.name));
	}

	[Fact]
	public void APickupIsTakenFromItsSlotAndAmmoKeepsToCapacityAndDryFires()
	{
		Game game = StartMatch(0);
		NetworkedPlayer me = NetworkedPlayer.myPlayer;
		GunPickup smg = GunPickup.CreateSMG();
		smg.Drop(me.transform.position + new Vector3(0.5f, 0.5f, 0f), Quaternion.identity);
		string pressed = game.Run("wait 0.5", "WeaponComparisonButton.OnPress", "wait 1");
		Assert.Contains("pressed WeaponComparisonButton.OnPress", pressed);
		// Slot 1 receives the SMG, and worldCounterpartId links it to the pickup, which is hidden
		// instead of destroyed.
		Gun.GunDescriptor taken = me.GunDescriptors()[1];
		Assert.NotNull(taken);
		Assert.Equal(smg.photonView.viewID, taken.worldCounterpartId);
		Assert.True(smg.IsHidden());

		int capacity = Field<int>(me, "smgCapacity") + Field<int>(me, "smgBonusCapacity");
		// 1000 rounds exceeds the capacity, so the ammo stops at base plus bonus capacity.
		me.photonView.RPC("GiveAmmo", PhotonNetwork.player, (int)Gun.Type.SMG, 1000, me.transform.position, -1);
		Assert.Equal(capacity, Field<int>(me, "smgAmmo"));

		// Out of ammo the gun clicks without shooting, then gives way to the pistol.
		Wiring.Set(me, "smgAmmo", 0);
		// The SMG is selected with no ammo and a drag held from 800 960. It stays the current gun,
		// and no rounds are spent.
		game.Run("UIManager.GunButtonPressed 1", "touch start 800 960", "touch move 800 1100", "wait 0.5");
		Assert.Equal(Gun.Type.SMG, Field<Gun.GunDescriptor>(me, "currentGunDescriptor").type);
		Assert.Equal(0, Field<int>(me, "smgAmmo"));
		// After three more seconds of holding, the empty SMG gives way to the pistol.
		game.Run("wait 3", "touch up 800 1100");
		Assert.Equal(Gun.Type.PISTOL, Field<Gun.GunDescriptor>(me, "currentGunDescriptor").type);
	}

	[Fact]
	public void TheMasterClientsCoinGiftCountsEveryCoin()
	{
		StartMatch(1);
		int before = MenuMatchOverMP.coinsCollected;
		// The RPC is sent to the local player only, and all three coins must be added.
		NetworkedPlayer.myPlayer.photonView.RPC("GiveCoins", PhotonNetwork.player, 3);
		Assert.Equal(before + 3, MenuMatchOverMP.coinsCollected);
	}

	[Fact]
	public void AProjectileFiredFromThePlayersPlaceFliesOnThroughItsShooter()
	{
		Game game = StartMatch(1);
		NetworkedPlayer me = NetworkedPlayer.myPlayer;
		NetworkedProjectile projectile = NetworkedProjectile.Create();
		Vector3 start = me.transform.position + Vector3.up;
		// Fired a moment ago, it is placed on its path at once.
		projectile.Fire(start, Quaternion.identity, -0.01);
		game.Run("wait 0.5");
		// Unity's overloaded equality makes a destroyed object equal null, so this checks the
		// projectile survived passing through its shooter.
		Assert.True(projectile != null);
		// After half a second, it is between 1 and 2 units from the start.
		Assert.InRange(Vector3.Distance(start, projectile.transform.position), 1f, 2f);
	}

	[Fact]
	public void ADroppedPickupIsFrozenWhereItIsThreeSecondsAfterTheDrop()
	{
		Game game = StartMatch(1);
		GunPickup smg = GunPickup.CreateSMG();
		// Dropped high above the player, it is still falling when the freeze comes.
		smg.Drop(NetworkedPlayer.myPlayer.transform.position + Vector3.up * 60f, Quaternion.identity);
		// 3.1 s is just past the freeze. A zero velocity, an unchanged height one second later and
		// a height still above 10 show it stopped in the air.
		game.Run("wait 3.1");
		Rigidbody body = smg.GetComponent<Rigidbody>();
		float height = smg.transform.position.y;
		Assert.Equal(Vector3.zero, body.velocity);
		game.Run("wait 1");
		Assert.Equal(height, smg.transform.position.y);
		Assert.True(height > 10f);
	}

	[Fact]
	public void ResultsScorePlaceKillsAndGearByTheDifficulty()
	{
		Game game = StartMatch(2);
		NetworkedPlayer me = NetworkedPlayer.myPlayer;
		// Two kills by the local player are reported, then the results open at 3 of 16 without the
		// match ending.
		foreach (AIPlayer bot in Object.FindObjectsOfType<AIPlayer>().Take(2))
		{
			MatchManager.Instance().photonView.RPC("ReportKill", PhotonTargets.All, PhotonNetwork.player, -1, PhotonNetwork.masterClient, bot.AiPhotonViewId(), 0);
		}
		MenuMatchOverMP results = MenuMatchOverMP.Instance();
		results.Populate(3, 16);
		results.OpenMenu();
		string screen = game.Run("screen");

		// 100 x place (13 of 15 steps) + 150 (HARD) x 2 of 15 kills + 50 x gear (a common pistol of
		// nine slots): 86.7 + 20 + 1.9 = 109, and a tenth of it in coins.
		Assert.Equal("3/16", Text(screen, "rankValueText"));
		Assert.Equal("2", Text(screen, "killCountValueText"));
		Assert.Equal("SCORE: 109", Text(screen, "scoreValueText"));
		// 109 / 10 rounds down to 10 coins.
		Assert.Equal("10", Text(screen, "coinsValueText"));
		Assert.Equal(109, PlayerPrefs.GetInt("highScore"));
		GameController.Stats stats = JsonUtility.FromJson<GameController.Stats>(PlayerPrefs.GetString("playerStats"));
		Assert.Equal(2, stats.offlineKills);
		// Third place counts no hard win. The player is still alive because the match was never
		// ended.
		Assert.Equal(0, stats.offlineHardWins);
		Assert.True(me.IsAlive());
	}

	[Fact]
	public void AWinWithANewTrophyPaysTheResultsCoinsOnceThePrizeIsAccepted()
	{
		Game game = StartMatch(1);
		// The high score sits one under the first trophy's target, so any positive score from this
		// win earns that trophy.
		PlayerPrefs.SetInt("highScore", TrophiesManager.Instance().GetTargetXP(0) - 1);
		MenuMatchOverMP results = MenuMatchOverMP.Instance();
		results.Populate(1, 16);
		results.OpenMenu();
		// Opening the results neither pays the coins nor counts the match. Both wait for the prize
		// to be accepted.
		int coins = GameController.numCoins + int.Parse(Text(game.Run("screen"), "coinsValueText"));
		Assert.Equal(0, PlayerPrefs.GetInt("matchesRun"));

		game.Run("MenuMatchOverMP.TrophyPrizeAccepted", "wait 5");
		Assert.Equal(coins, GameController.numCoins);
		Assert.Equal(1, PlayerPrefs.GetInt("matchesRun"));
	}

	[Fact]
	public void ResultsAfterTheNoAdsPurchaseShowNoGameOverAd()
	{
		Game game = StartMatch(1);
		// Paying billing lets the purchase complete. The finally block turns it off and resets the
		// static noAds for later tests.
		BillingStore.SetPaying(true);
		try
		{
			game.Run("Purchaser.BuyNoAds");
			Assert.Equal(1, AdController.noAds);
			MenuMatchOverMP results = MenuMatchOverMP.Instance();
			results.Populate(3, 16);
			TextWriter console = System.Console.Out;
			StringWriter log = new StringWriter();
			// The log captured while the results open must hold no interstitial call.
			System.Console.SetOut(log);
			try { results.OpenMenu(); } finally { System.Console.SetOut(console); }
			Assert.Contains("panel: MenuMatchOverMP", game.Run("screen"));
			Assert.DoesNotContain("showInterstitial", log.ToString());
		}
		finally
		{
			BillingStore.SetPaying(false);
			AdController.noAds = 0;
		}
	}

	[Fact]
	public void LeavingDuringTheCountdownGoesBackToTheStartWithoutResults()
	{
		Game game = new Game();
		// Three seconds after the difficulty is picked, the match has not started.
		game.Run("wait 3", "TutBut.OnPressed false", "GameModeSelect.SelectGameMode 0", "DifficultySelect.SelectDifficulty 1", "wait 3");
		Assert.False(MatchManager.Instance().MatchStarted());
		string screen = game.Run("UIManager.EndGameButtonClicked", "wait 1", "screen");

		Assert.Contains("menu: START", screen);
		Assert.DoesNotContain("MenuMatchOverMP", screen);
		// Leaving before the start saves no stats and counts no match.
		Assert.False(PlayerPrefs.HasKey("playerStats"));
		Assert.Equal(0, PlayerPrefs.GetInt("matchesRun"));
		Assert.False(PhotonNetwork.inRoom);
		Assert.Empty(Object.FindObjectsOfType<NetworkedPlayer>());
	}

	[Fact]
	public void AStickHeldWhenTheMatchIsLeftGivesNoInputInTheNextMatch()
	{
		Game game = StartMatch(1);
		// A drag at the left of the screen produces move input.
		game.Run("touch start 200 960", "touch move 300 960", "wait 0.5");
		Assert.NotEqual(Vector2.zero, InputManager.MoveInput());

		// The finger is still down when the match is left and the next one starts.
		game.Run("UIManager.EndGameButtonClicked", "wait 8", "MenuMatchOverMP.PlayAgain null", "wait 1", "touch start 540 960", "touch up 540 960 1", "wait 9");
		NetworkedPlayer me = NetworkedPlayer.myPlayer;
		Assert.True(me.IsAlive());
		Vector3 place = me.transform.position;
		game.Run("wait 2");
		// No new touch has come, so the move input must be zero and the player stays where it
		// spawned.
		Assert.Equal(Vector2.zero, InputManager.MoveInput());
		Assert.Equal(place, me.transform.position);
	}

	static string StateOf(AIPlayer bot)
	{
		// The state name is read through the private aiController and its currentState.
		return Field<State>(Field<AIController>(bot, "aiController"), "currentState").name;
	}

	static void WaitFor(Game game, System.Func<bool> done)
	{
		// Waits up to 300 steps of 0.1 s, 30 s of game time, and stops once done holds. The final
		// assert fails the test on a timeout.
		for (int i = 0; i < 300 && !done(); i++)
		{
			game.Run("wait 0.1");
		}
		Assert.True(done());
	}

	[Fact]
	public void ABotHitWhileTakingLootStillSeesEnemiesWhenItLootsAgain()
	{
		Game game = StartMatch(1);
		NetworkedPlayer me = NetworkedPlayer.myPlayer;
		AIPlayer bot = Bot();
		AIController controller = Field<AIController>(bot, "aiController");
		Vector3 spot = me.transform.position + new Vector3(40f, 0f, 0f);
		// The bot is moved 40 units from the player with an SMG beside it, then left until it has
		// a gun and is wandering.
		bot.navAgent.Warp(spot);
		GunPickup.CreateSMG().Drop(spot + new Vector3(1.5f, 0.5f, 0f), Quaternion.identity);
		WaitFor(game, () => !bot.NeedsGun() && StateOf(bot) == "wander");

		// Four quick hits while it bends for a piece of clothing send it off to fight.
		ClothingPickup.CreateRandom().Drop(bot.transform.position + new Vector3(0f, 0.5f, 1.5f), Quaternion.identity);
		// The four hits all land within one frame while pickingUp is true.
		WaitFor(game, () => Field<bool>(controller, "pickingUp"));
		for (int i = 0; i < 4; i++)
		{
			bot.photonView.RPC("HitCheck", PhotonNetwork.masterClient, 0.01f, bot.transform.position, Vector3.forward, me.photonView.viewID, -1, 0.0, PhotonNetwork.time);
		}
		Assert.NotEqual("looting", StateOf(bot));
		WaitFor(game, () => StateOf(bot) == "wander");

		// Looting again, it turns on an enemy that comes near.
		spot = me.transform.position - new Vector3(40f, 0f, 0f);
		// On the other side, clothing 6 units away starts looting again. The bot is then moved 5
		// units from the player and has up to 2 s to turn to attacking or retreating.
		bot.navAgent.Warp(spot);
		ClothingPickup.CreateRandom().Drop(spot + new Vector3(0f, 0.5f, 6f), Quaternion.identity);
		WaitFor(game, () => StateOf(bot) == "looting");
		bot.navAgent.Warp(me.transform.position + new Vector3(5f, 0f, 0f));
		for (int i = 0; i < 20 && StateOf(bot) == "looting"; i++)
		{
			game.Run("wait 0.1");
		}
		Assert.Contains(StateOf(bot), new[] { "attacking", "retreating" });
	}
}
