/*
 * Each test starts a new Game, issues commands, and then reads coins, gems, PlayerPrefs and the ad
 * and store statics. The constructor calls Dispose so that the no-ads flag, the offered-video
 * flag, paying mode, video fill and server settings are reset before each test as well as after
 * it. SetDeadline saves a time as a FileTime string, the form the prize box and special offer keys
 * hold. BillingStore.SetPaying and PresageOptinVideo.SetNoFill decide whether purchases are paid
 * and whether a video is available.
 */
using System;
using System.Linq;
using PresageLib;
using UnityEngine;
using Xunit;

/// <summary>
/// Rewarded videos, the prize box and special offer timers, interstitials and banners, and the
/// store. The ad, store and settings state lives in statics, so each test starts and ends clean.
/// </summary>
public class ShopTests : IDisposable
{
	public ShopTests()
	{
		// Another test may have left these statics set, so they are reset before the test as well.
		Dispose();
	}

	public void Dispose()
	{
		AdController.noAds = 0;
		AdController.vidOffered = false;
		BillingStore.SetPaying(false);
		PresageOptinVideo.SetNoFill(false);
		ServerSideSettings.settings = null;
	}

	static T Find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	static void SetDeadline(string key, double hoursFromNow)
	{
		// A negative number of hours puts the deadline in the past.
		PlayerPrefs.SetString(key, DateTime.Now.AddHours(hoursFromNow).ToFileTime().ToString());
	}

	[Fact]
	public void CoinsVideoPaysItsHandlerOnce()
	{
		Game game = new Game();
		string screen = game.Run("wait 1", "MenuCharacter.PressedWatchCoinsAd", "wait 3", "screen");
		// 40 starting coins plus the 20 from the video make 60.
		Assert.Contains("text coinsText: 60", screen);
		Assert.Contains("text confirmationText: You got 20 coins!", screen);

		// The reward came with the video; a further DoReward without a new video gives nothing.
		Find<AdController>().DoReward();
		Assert.Contains("text coinsText: 60", game.Run("wait 3", "screen"));
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void EachVideoPaysTheScreenThatAskedForIt()
	{
		Game game = new Game();
		// The gems video pays its own screen: one gem, with coins left at 40.
		game.Run("wait 1", "WatchAgainMenu.PressedWatchAd", "WatchAgainMenu.AcceptRewardedGems", "wait 2");
		Assert.Equal(1, GameController.numGems);
		Assert.Equal(40, GameController.numCoins);
		Assert.True(PlayerPrefs.HasKey("rewardedAdsTime"));
		// After use, the first free-gems button is hidden.
		Assert.False(Wiring.Get<GameObject[]>(Find<WatchAgainMenu>(), "freeGemsButtons")[0].activeSelf);

		// The bonus gun prompt comes up within three tries; its video saves the offered gun.
		for (int i = 0; i < 3 && !Wiring.Get<GameObject>(PerkPrompt.Instance(), "bonusPrompt").activeSelf; i++)
		{
			game.Run("PerkPrompt.TryShowPerk 0");
		}
		// The offered gun is shrunk to fit between the prompt's limits, 0.2 wide and 0.1 tall.
		Transform weapon = Wiring.Get<RectTransform>(PerkPrompt.Instance(), "bonusPrompt_weaponParentTransform");
		// The bounds of all mesh renderers are merged into one box that covers the whole model.
		Bounds model = weapon.GetComponentsInChildren<MeshRenderer>().Select(r => r.bounds).Aggregate((a, b) => { a.Encapsulate(b); return a; });
		// A minimum width of 0.01 ensures the gun has not been shrunk to nothing.
		Assert.InRange(model.size.x, 0.01f, 0.2001f);
		Assert.InRange(model.size.y, 0f, 0.1001f);
		game.Run("PerkPrompt.PressedVideo");
		// The video saves the offered gun as the start bonus, and it pays no gems.
		Assert.Contains("\"baseId\":\"gun_", PlayerPrefs.GetString("StartBonusDescriptor"));
		Assert.Equal(1, GameController.numGems);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void WithNoVideoTheButtonsHideAndNothingIsGiven()
	{
		// No fill is set before the game starts, so no video is ever available.
		PresageOptinVideo.SetNoFill(true);
		Game game = new Game();
		game.Run("wait 1", "MenuCharacter.OpenMenu");
		Assert.False(Wiring.Get<GameObject>(MenuCharacter.Instance(), "vidButton").activeSelf);
		game.Run("MenuCharacter.PressedWatchCoinsAd", "RewardBox.WatchVidForReward", "WatchAgainMenu.PressedWatchAd", "wait 4");
		// Calling DoReward without a video gives nothing.
		Find<AdController>().DoReward();
		game.Run("wait 3");
		Assert.Equal(40, GameController.numCoins);
		Assert.Equal(0, PlayerPrefs.GetInt("prizeNum"));
		// No rewarded video was logged, so the key is never written.
		Assert.False(PlayerPrefs.HasKey("rewardedAdsTime"));
	}

	[Fact]
	public void PrizeBoxIsAvailableThenWaitsThenComesBack()
	{
		Game game = new Game();
		WizTimer timer = WizTimer.Instance();
		// A fresh start has no saved deadline, so the box is available.
		Assert.True(timer.PrizeAvailable());

		game.Run("wait 1", "RewardBox.WatchVidForReward", "wait 3");
		// The box adds between 20 and 32 coins to the starting 40.
		Assert.InRange(GameController.numCoins, 60, 72);
		Assert.Equal(1, PlayerPrefs.GetInt("prizeNum"));
		Assert.False(timer.PrizeAvailable());
		// The time left is between 59 and 60 and the timer reads 0:59:, so the first wait is just
		// under an hour.
		Assert.InRange(timer.GetTimeLeft(), 59f, 60f);
		Assert.StartsWith("0:59:", timer.GetTimerString());
		Assert.Contains("text timerText: 0:59:", game.Run("RewardBox.CheckTime", "screen"));

		// A saved deadline in the past makes it available again; the next wait is two hours.
		SetDeadline("prizeBoxTime", -0.01);
		Assert.True(timer.PrizeAvailable());
		game.Run("RewardBox.WatchVidForReward", "wait 3");
		Assert.Equal(2, PlayerPrefs.GetInt("prizeNum"));
		Assert.InRange(timer.GetTimeLeft(), 119f, 120f);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void SpecialOfferRunsUntilItsEndAndNotForNoAds()
	{
		Game game = new Game();
		WizTimer timer = WizTimer.Instance();
		Assert.True(timer.SpecialOfferAvailable());
		// A fresh start shows the offer with about a day left.
		Assert.Contains("text SpecialOfferTimer: 23:59:", game.Run("wait 1", "screen"));

		AdController.noAds = 1;
		// With no-ads bought, the offer is never available.
		Assert.False(timer.SpecialOfferAvailable());
		AdController.noAds = 0;

		SetDeadline("specialOfferEndTime", -0.01);
		Assert.False(timer.SpecialOfferAvailable());
		game.Run("wait 1");
		GameObject start = MenusManager.Instance().menus[0].menuObj;
		// Past its deadline, the offer's timer panel is hidden while the start menu stays open.
		Assert.False(start.GetComponentInChildren<SpecialOfferTimer>(true).transform.parent.gameObject.activeSelf);
		Assert.True(start.activeSelf);
	}

	[Fact]
	public void InterstitialsAndBannersSkipForNoAdsOrServerOff()
	{
		Game game = new Game();
		game.Run("wait 1");
		AdController ads = Find<AdController>();
		GameObject banner = Wiring.Get<GameObject>(ads, "bannerView");
		// Without server settings, no interstitial is shown and the banner stays hidden.
		Assert.False(ads.ShowInterstitialAd());
		ads.ShowBannerAd();
		Assert.False(banner.activeSelf);

		// The pa flag in server settings turns interstitials and banners on.
		ServerSideSettings.settings = new ServerSideSettings.Settings { pa = true };
		Assert.True(ads.ShowInterstitialAd());
		AdController.vidOffered = true;
		// With a video offered, one interstitial is skipped and the flag is cleared.
		Assert.False(ads.ShowInterstitialAd());
		Assert.False(AdController.vidOffered);
		ads.ShowBannerAd();
		Assert.True(banner.activeSelf);
		ads.HideBannerAd();

		AdController.noAds = 1;
		// The wait lets the game react to no-ads before the checks run.
		game.Run("wait 1");
		Assert.False(ads.ShowInterstitialAd());
		ads.ShowBannerAd();
		Assert.False(banner.activeSelf);
	}

	[Fact]
	public void StoreAnswersUnpaidAndGivesNothing()
	{
		Game game = new Game();
		string output = game.Run("wait 1", "MenuCharacter.BuyLootBox 1", "Purchaser.BuyGems 2", "Purchaser.BuyNoAds", "SettingsMenu.RestorePurchases", "wait 1", "screen");
		Assert.True(Wiring.Get<GameObject>(Purchaser.Instance(), "gemShop").activeSelf);
		// Unpaid purchases add no gems and no no-ads flag.
		Assert.Contains("text gemsText: 0", output);
		Assert.Equal(0, GameController.numGems);
		Assert.Equal(0, AdController.noAds);

		// A new start with the offer running still gets nothing.
		new Game().Run("wait 1", "Purchaser.BuyNoAds", "SettingsMenu.RestorePurchases");
		Assert.Equal(0, AdController.noAds);
	}

	[Fact]
	public void StorePaidByTheTestGivesAndKeepsWhatWasBought()
	{
		BillingStore.SetPaying(true);
		Game game = new Game();
		game.Run("wait 1", "Purchaser.BuyGems 1", "Purchaser.BuyNoAds");
		// Gem pack 1 gives 60 gems, saved to PlayerPrefs at once.
		Assert.Equal(60, GameController.numGems);
		Assert.Equal(60, PlayerPrefs.GetInt("numGems"));
		Assert.Equal(1, AdController.noAds);
		// Buying no-ads also ends the special offer.
		Assert.False(WizTimer.Instance().SpecialOfferAvailable());

		// The no-ads purchase comes back from the store at the next start.
		AdController.noAds = 0;
		new Game().Run("wait 1");
		Assert.Equal(1, AdController.noAds);
		Assert.Equal(0, Engine.ExceptionCount);
	}
}
