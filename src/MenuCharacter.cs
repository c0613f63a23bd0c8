/*
 * Character and upgrades menu. Opening it refreshes currency, offers a rewarded-coins video when
 * one is available, advances the menu tutorial and requests an interstitial ad; it also sells loot
 * boxes for gems.
 */
using UnityEngine;

public class MenuCharacter : Menu
{
    private static MenuCharacter menuCharacter;

    [SerializeField]
    private LootBoxMenuController lootBox;

    [SerializeField]
    private GameObject vidButton;

    [SerializeField]
    private GameObject tutorialUpgrades;

    [SerializeField]
    private GameObject DisabledPrize;

    [SerializeField]
    private GameObject DisabledRare;

    [SerializeField]
    private GameObject DisabledEpic;

    private void Awake()
    {
        base.Awake();

        menuCharacter = this;
    }

    public static MenuCharacter Instance()
    {
        return menuCharacter;
    }

    public void GiveRewardedCoins(int amount)
    {
        CurrencyUI.Instance().GiveRewardedCoins(amount, 0, 0.0f);
    }

    public override void OpenMenu()
    {
        base.OpenMenu();
        CurrencyUI.Instance().UpdateUI();
        // The video button shows only when a rewarded video is ready; FinishedRewardedVideo hides
        // it after paying out.
        vidButton.SetActive(AdController.Instance().IsRewardedVideoAvailable());
        CheckCoins();
        // Tutorial status 1 moves on when this menu opens; CheckDoTutorial handles status 2.
        if (GameController.menuTutorialStatus == 1)
        {
            GameController.IncrementMenuTutorialStatus();
        }
        JoinGamePromptController.Instance().SwitchDisplayMode(JoinGamePromptController.DisplayMode.BOTTOM);

        // Calls a static showInterstitial method on an Android Java class, passing the placement
        // string below.
        AndroidJavaClass jc = new AndroidJavaClass ("com.crazy.craft.Ads");
            jc.CallStatic("showInterstitial", new object[] {"intervalequipment"});
            jc.Dispose();
    }

    public override void CloseMenu()
    {
        base.CloseMenu();
    }

    public void PressedWatchCoinsAd()
    {
        AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.COINS_20);
    }

    public void FinishedRewardedVideo()
    {
        // Grants 20 coins through CurrencyUI and shows a confirmation with the amount filled into
        // the localized text.
        GiveRewardedCoins(20);
        ConfirmationWindow.Instance().Open(Localizer.String("gr_77", false, "20"));
        vidButton.SetActive(false);
    }

    public void CheckDoTutorial()
    {
        if (GameController.menuTutorialStatus == 2)
        {
            GameController.IncrementMenuTutorialStatus();
            tutorialUpgrades.SetActive(true);
            GameController.Save();
        }
    }

    public void CheckCoins()
    {
        // Below 100 coins the prize is shown as disabled.
        if (GameController.numCoins < 100)
        {
            DisabledPrize.SetActive(true);
        }
        else
        {
            DisabledPrize.SetActive(false);
        }
    } 

    public void PressedOpenPrize()
    {
    }

    public void BuyLootBox(int type)
    {
        // Cost is five gems per type, except type 2, which costs 15: type 1 costs 5, type 2 costs
        // 15 and type 3 costs 15.
        int cost = 5 * type;
        if (type == 2)
        {
            cost = 15;
        }

        // With too few gems, an error sound plays and the gem store opens, and nothing is charged.
        if (GameController.numGems < cost)
        {
            SoundManager.PlaySound2D(GameSound.Menu_Error, 1);
            Purchaser.Instance().ShowGems();
            return;
        }

        // Gems are deducted by passing a negative amount before the loot box opens.
        GameController.GetGems(-cost);
        CurrencyUI.Instance().UpdateUI();
        SoundManager.PlaySound2D(GameSound.Menu_GemCollect, 1);

        lootBox.gameObject.SetActive(true);
        lootBox.Open(type, true);
    }
}
