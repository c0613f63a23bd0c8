/*
 * Drives the end-of-match results screen. Populate runs once per match, guarded by donePopulate.
 * It turns the local player's gear, kills and placement into XP and coins and fills the labels. It
 * also updates and saves player stats, advances missions, the running score and trophies, and
 * schedules snapshots, leaving newTrophy and placement for later. OpenMenu then plays either the
 * trophy animation or the results flow, where DoResultsMenu pays out coinsCollected and picks the
 * free-coins, loot-box or rewarded-video offer. PlayAgain or ClearDonePopulate must reset
 * donePopulate before the next match can populate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class MenuMatchOverMP : Menu {
  [SerializeField] private Button[] playAgainButtons;
  [SerializeField] private Animator pictureButton;
  [SerializeField] private Animator dmAnimator;
  [SerializeField] private GameObject continueButtons;
  [SerializeField] private GameObject singleHomeButton;
  [SerializeField] private GameObject rewardedAdButton;
  [SerializeField] private GameObject RateUsButton;
  public GameObject noAdsButton;
  public Text noAdsSpecialOffer;
  [SerializeField] private GameObject freeCoinsButton;
  [SerializeField] private GameObject lootBoxButton;
  [SerializeField] private PrizePanel prizePanel;
  [SerializeField] private GameObject[] trophies;
  [SerializeField] private GameObject[] trophyTitles;
  [SerializeField] private GameObject[] topBands;
  [SerializeField] private GameObject[] midBands;
  [SerializeField] private GameObject[] bottomBands;
  [SerializeField] private Text trophyKills;

  [SerializeField] private LootBoxMenuController lootBox;

  [SerializeField] private Text getCoinsText;

  [SerializeField] private ParticleSystem confettii;
  
  [SerializeField] private Text killsLabelText;
  [SerializeField] private Text rankValueText;
  [SerializeField] private Text killCountValueText;
  [SerializeField] private Text gearValueText;
  [SerializeField] private Text scoreValueText;
  [SerializeField] private Text coinsValueText;
  [SerializeField] private Text coinsCalcText;
  
  [SerializeField] private Transform trophyBodyParent;

  private const int pointsPerKill = 10;
  private const int pointsPerLevel = 5;
  private const int pointsPerCoin = 1;

  /// <summary>
  /// Set by Populate from the match XP and paid out by GiveCollectedCoins, so Populate has to run
  /// before DoResultsMenu; being static, it is shared by every instance.
  /// </summary>
  public static int coinsCollected;

  public void GiveCollectedCoins()
  {
    CurrencyUI.Instance().GiveRewardedCoins(coinsCollected, 2);
  }

  public void GiveRewardedCoins(int amount)
  {
    CurrencyUI.Instance().GiveRewardedCoins(amount, 0);
  }
  
  private static MenuMatchOverMP menu;

  protected override void Awake()
  {
    base.Awake();
    // Records the most recently awakened instance for Instance(), which returns null until Awake
    // has run.
    menu = this;
  }

  public static MenuMatchOverMP Instance()
  {
    return menu;
  }

  /// <summary>
  /// Keeps Populate from running twice for one match; it is set once the labels are filled and
  /// cleared by PlayAgain and ClearDonePopulate.
  /// </summary>
  private bool donePopulate;
  
  /// <summary>
  /// Rank read by ResultsSound; it is 0 when the player never spawned, so the first-place sound and
  /// confetti only follow a real rank 1.
  /// </summary>
  private int placement;
  
  public void Populate(int rank, int outOf)
  {
    // create descriptors from local player
    if (donePopulate || MatchManager.isInTutorial || MatchManager.Instance().GameHasEnded())
    {
      return;
    }

    bool pregame = false;
    
    // Empty defaults let the gear loops below run zero times when no descriptors are found.
    Clothing.ClothingComboDescriptor[] clothingDescriptors = new Clothing.ClothingComboDescriptor[0];
    Gun.GunDescriptor[] gunDescriptors = new Gun.GunDescriptor[0];
    // Reads gear from the live player when one exists, otherwise from the static copies; a player
    // that exists but hasn't spawned marks the match as pregame, which blanks the stats and zeroes
    // XP and coins.
    if (NetworkedPlayer.myPlayer != null)
    {
      clothingDescriptors = NetworkedPlayer.myPlayer.ClothingDescriptors();
      gunDescriptors = NetworkedPlayer.myPlayer.GunDescriptors();

      if (NetworkedPlayer.myPlayer.hasSpawned == false)
      {
        pregame = true;
      }
    }
    else
    {
      if (NetworkedPlayer.myClothingDescriptors != null)
      {
        clothingDescriptors = NetworkedPlayer.myClothingDescriptors;
      }
      if (NetworkedPlayer.myGunDescriptors != null)
      {
        gunDescriptors = NetworkedPlayer.myGunDescriptors;
      }
    }
    
    int kills = 0;
    // Kills stay 0 if MyScore finds no scoreboard entry.
    bool killsSucceed = MatchManager.Instance().MyScore(out ScoreboardEntry entry);
    if (killsSucceed)
    {
      kills = entry.kills;
    }

    int gearScore = 0;
    int maxGearScore = 0;
    // Every slot, even a null one, adds 30 to the maximum, so empty slots lower the percentage.
    // Example: two RARE clothing pieces and one UNCOMMON bat give 30+30+20-10 = 70 of 90, shown as
    // ceil(77.8) = 78%.
    foreach (var descriptor in clothingDescriptors)
    {
      if (descriptor != null)
      {
        switch (descriptor.rarity)
        {
          case Rarity.COMMON:
            gearScore += 10;
            break;
          case Rarity.UNCOMMON:
            gearScore += 20;
            break;
          case Rarity.RARE:
            gearScore += 30;
            break;
        }
      }
      maxGearScore += 30;
    }

    foreach (var descriptor in gunDescriptors)
    {
      if (descriptor != null)
      {
        switch (descriptor.rarity)
        {
          case Rarity.COMMON:
            gearScore += 10;
            break;
          case Rarity.UNCOMMON:
            gearScore += 20;
            break;
          case Rarity.RARE:
            gearScore += 30;
            break;
        }

        // A bat scores 10 less than other guns of the same rarity, so a COMMON bat adds nothing.
        if (descriptor.type == Gun.Type.BAT)
        {
          gearScore -= 10;
        }
      }

      maxGearScore += 30;
    }
    
    rankValueText.text = String.Format("{0}/{1}", rank.ToString(), outOf.ToString());
    // Offline matches prefix the kills label with the coloured difficulty name; a difficulty
    // outside these four cases leaves the label as it was.
    if (NetworkManagerWiz.IsInOfflineMode())
    {
      switch (GameController.difficulty)
      {
        case Difficulty.EASY:
          killsLabelText.text = string.Format("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String("gr_164", true), Localizer.String("gr_79") );
          break;
        case Difficulty.MEDIUM:
          killsLabelText.text = string.Format("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String("gr_165", true), Localizer.String("gr_79") );
          break;
        case Difficulty.HARD:
          killsLabelText.text = string.Format("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String("gr_166", true), Localizer.String("gr_79") );
          break;
        case Difficulty.PRO:
          killsLabelText.text = string.Format("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String("gr_167", true), Localizer.String("gr_79") );
          break;
      }
    }
    else
    {
      killsLabelText.text = Localizer.String("gr_79");
    }

    if (pregame == true)
    {
      killCountValueText.text = "--";
      gearValueText.text = "--";
    }
    else
    {
      killCountValueText.text = string.Format("{0}", kills.ToString());
      // With no descriptors at all, maxGearScore is 0 and the gear shows as 0%.
      gearValueText.text = string.Format("{0}%", maxGearScore > 0 ? Mathf.CeilToInt((float)gearScore/maxGearScore * 100) : 0);
    }

    donePopulate = true;
    {
      // Collects the selected head and the non-empty ids of the five base clothing slots for the
      // snapshots below.
      string headId = Head.SelectedHeadId();
      string[] baseClothingIds;
      {
        List<String> base_clothing_ids = new List<String>();
        {
          String base_clothing_id = Clothing.SelectedClothingId(Clothing.Type.HAT);
          if (String.IsNullOrEmpty(base_clothing_id) == false) base_clothing_ids.Add(base_clothing_id);
          base_clothing_id = Clothing.SelectedClothingId(Clothing.Type.MASK);
          if (String.IsNullOrEmpty(base_clothing_id) == false) base_clothing_ids.Add(base_clothing_id);
          base_clothing_id = Clothing.SelectedClothingId(Clothing.Type.SHIRT);
          if (String.IsNullOrEmpty(base_clothing_id) == false) base_clothing_ids.Add(base_clothing_id);
          base_clothing_id = Clothing.SelectedClothingId(Clothing.Type.PANTS);
          if (String.IsNullOrEmpty(base_clothing_id) == false) base_clothing_ids.Add(base_clothing_id);
          base_clothing_id = Clothing.SelectedClothingId(Clothing.Type.SHOES);
          if (String.IsNullOrEmpty(base_clothing_id) == false) base_clothing_ids.Add(base_clothing_id);
        }
        baseClothingIds = base_clothing_ids.ToArray();

        // calc xp
        float minWinBonus = 100;

        if (NetworkManagerWiz.IsInOfflineMode())
        {
          switch (GameController.difficulty)
          {
            case Difficulty.EASY:
              minWinBonus = 50;
              break;
            case Difficulty.HARD:
              minWinBonus = 150;
              break;
            case Difficulty.PRO:
              minWinBonus = 200;
              break;
          }
        }

        if (pregame == true)
        {
          minWinBonus = 0;
        }
        
        // XP is 100 times placement (1 at rank 1, 0 at last) plus minWinBonus times kills over
        // outOf-1 plus 50 times the gear fraction. InverseLerp clamps each term to 0..1 and
        // returns 0 when its ends match, as in a one-player match. Example online, rank 1 of 10
        // with 9 kills and full gear: 100+100+50 = 250. Last place with no kills or gear gives 0,
        // raised to 5.
        int xp = Mathf.RoundToInt((100 * Mathf.InverseLerp(outOf, 1, rank)) + minWinBonus * Mathf.InverseLerp(0, outOf-1, kills) + 50 * Mathf.InverseLerp(0, maxGearScore, gearScore));
        if (xp < 5)
        {
          xp = 5;
        }
        else if (xp > 250) 
        {
          xp = 250;
        }

        if (pregame == true)
        {
          xp = 0;
        }

        if (pregame == true)
        {
          coinsCollected = 0;
          scoreValueText.text = string.Format("{0}: {1}", Localizer.String("gr_179", true), "--");
          coinsValueText.text = coinsCollected.ToString();
          coinsCalcText.text = string.Format("{0}/{1} =", Localizer.String("gr_179", true), (10 - GameController.coinMultLevel).ToString());
        }
        else
        {
          // Coins are XP divided by (10 - coinMultLevel) with integer division, e.g. 137 XP at
          // level 2 gives 137/8 = 17 coins.
          coinsCollected = xp / (10-GameController.coinMultLevel);
          scoreValueText.text = string.Format("{0}: {1}", Localizer.String("gr_179", true), xp.ToString());
          coinsValueText.text = coinsCollected.ToString();
          coinsCalcText.text = string.Format("{0}/{1} =", Localizer.String("gr_179", true), (10 - GameController.coinMultLevel).ToString());
          
          // Stats only change after a real match: offline counts a win only for rank 1 with at
          // least one opponent, and online counts podium places only with three or more players.
          if (NetworkManagerWiz.IsInOfflineMode())
          {
            if (rank == 1 && outOf > 1)
            {
              switch (GameController.difficulty)
              {
                case Difficulty.EASY:
                  GameController.playerStats.offlineEasyWins++;
                  break;
                case Difficulty.MEDIUM:
                  GameController.playerStats.offlineMediumWins++;
                  break;
                case Difficulty.HARD:
                  GameController.playerStats.offlineHardWins++;
                  break;
                case Difficulty.PRO:
                  GameController.playerStats.offlineProWins++;
                  break;
              }
            }

            GameController.playerStats.offlineKills += kills;
            GameController.playerStats.offlineMatches++;
          }
          else
          {
            if (outOf >= 3)
            {
              switch (rank)
              {
                case 1:
                  GameController.playerStats.onlineFirstPlaces++;
                  break;
                case 2:
                  GameController.playerStats.onlineSecondPlaces++;
                  break;
                case 3:
                  GameController.playerStats.onlineThirdPlaces++;
                  break;
              }
            }
            GameController.playerStats.onlineKills += kills;
            GameController.playerStats.onlineMatches++;
          }

          // Stats are saved as JSON under playerStats, skipped if serialization yields an empty
          // string.
          string statsJSONString = JsonUtility.ToJson(GameController.playerStats);
          if (!string.IsNullOrEmpty(statsJSONString))
          {
            PlayerPrefs.SetString("playerStats", statsJSONString);
            PlayerPrefs.Save();
          }
        }
        
        // Win missions use the same rank-1-with-opponents rule but run even pregame, as do the
        // gear and XP missions below.
        if (rank == 1 && outOf > 1)
        {
          if (!NetworkManagerWiz.IsInOfflineMode())
          {
            MissionsManager.Instance().ProgressMissions(MissionGoal.WIN_ONLINE, 1);
          }
          else
          {
            switch (GameController.difficulty)
            {
              case Difficulty.EASY:
                MissionsManager.Instance().ProgressMissions(MissionGoal.WIN_EASY, 1);
                break;
              case Difficulty.MEDIUM:
                MissionsManager.Instance().ProgressMissions(MissionGoal.WIN_MEDIUM, 1);
                break;
              case Difficulty.HARD:
                MissionsManager.Instance().ProgressMissions(MissionGoal.WIN_HARD, 1);
                break;
              case Difficulty.PRO:
                MissionsManager.Instance().ProgressMissions(MissionGoal.WIN_PRO, 1);
                break;
            }
          }
        }

        MissionsManager.Instance().ProgressMissions(MissionGoal.GEAR_SCORE, gearScore);
        
        MissionsManager.Instance().ProgressMissions(MissionGoal.XP, xp);

        // highScore is a running XP total across matches rather than a best score; the new total
        // is what goes to the leaderboard.
        int totalXP = PlayerPrefs.GetInt("highScore", 0) + xp;

        PlayerPrefs.SetInt("highScore", totalXP);
        AppAdvisory.social.LeaderboardManager.ReportScore(totalXP);

        // Snapshot info is saved at once when this rank ties or beats the stored best or none is
        // stored (highestRank 0 or less); the rendered snapshots follow 3 seconds later in every
        // case.
        if (rank <= HighScoreSnapshot.highestRank || HighScoreSnapshot.highestRank <= 0)
        {
          HighScoreSnapshot.Instance().SaveInfo(headId, baseClothingIds, clothingDescriptors, gunDescriptors, pregame ? 0 : rank);
        }
        StartCoroutine(WaitThenMakeSnapshot(3.0f, headId, baseClothingIds, clothingDescriptors, gunDescriptors, pregame ? 0 : rank));
        
        placement = pregame ? 0 : rank;
        
        // The label first shows the current XP target; when SubmitXP reports an unlock it switches
        // to that trophy's target and sets newTrophy for OpenMenu.
        trophyKills.text = TrophiesManager.Instance().GetCurrentTargetXP().ToString();
        if (TrophiesManager.Instance().SubmitXP(xp))
        {
          trophyKills.text = TrophiesManager.Instance().GetTargetXP(TrophiesManager.trophyUnlocked).ToString();
          newTrophy = true;
          // Turn on Trophy
          for (int i = 0; i < trophies.Length; ++i)
          {
            trophies[i].SetActive(i == TrophiesManager.trophyUnlocked);
            trophyTitles[i].SetActive(i == TrophiesManager.trophyUnlocked);
            topBands[i].SetActive(i == TrophiesManager.trophyUnlocked);
            midBands[i].SetActive(i == TrophiesManager.trophyUnlocked);
            bottomBands[i].SetActive(i == TrophiesManager.trophyUnlocked);
          }
        }
      }
    }
  }

  /// <summary>
  /// Renders both snapshots after waitTime seconds, using the values captured when Populate ran.
  /// </summary>
  private IEnumerator WaitThenMakeSnapshot(float waitTime, string headId, string[] baseClothingIds, Clothing.ClothingComboDescriptor[] clothingDescriptors, Gun.GunDescriptor[] gunDescriptors, int rank)
  {
    yield return new WaitForSeconds(waitTime);
    HighScoreSnapshot.Instance().MakeSnapshot(headId, baseClothingIds, clothingDescriptors, gunDescriptors, rank);
    ShareSnapshot.Instance().MakeSnapshot(headId, baseClothingIds, clothingDescriptors, gunDescriptors, rank);
  }
  
  /// <summary>
  /// Set by Populate and cleared by OpenMenu once the trophy animation has been triggered.
  /// </summary>
  private bool newTrophy;
  public override void OpenMenu()
  {
    base.OpenMenu();
    // Re-enables the play-again buttons, skipping unassigned array entries.
    foreach( var playAgainButton in playAgainButtons )
    {
      if( playAgainButton != null )
      {
        playAgainButton.enabled = true;
      }
    }
    pictureButton.gameObject.SetActive(false);
    // With a new trophy, DoResultsMenu and ResultsSound are not started here; otherwise the
    // NoTrophy path runs them straight away.
    if (newTrophy)
    {
      dmAnimator.SetTrigger("GetTrophy");
      SoundManager.PlaySound2D(GameSound.Menu_TrophyAward);
      newTrophy = false;
    }
    else
    {
      dmAnimator.SetTrigger("NoTrophy");
      DoResultsMenu();
      ResultsSound();
    }
    CurrencyUI.Instance().Show(true);

    // Show interstitial for game over, unless the player bought no ads
    if (AdController.noAds == 0)
    {
      // Calls a static showInterstitial method on an Android Java class through JNI, then disposes
      // the handle.
      AndroidJavaClass jc = new AndroidJavaClass("com.crazy.craft.Ads");
      jc.CallStatic("showInterstitial", "intervalgameclear");
      jc.Dispose();
    }
  }

  /// <summary>
  /// Counts the results screens this instance has shown and drives the every-third rewarded-video
  /// offer.
  /// </summary>
  private int localMatchesRun;

  public void ResultsSound()
  {
    if (placement == 1)
    {
      SoundManager.PlaySound2D(GameSound.Menu_Results_First);
      confettii.Play();
    }
    else
    {
      SoundManager.PlaySound2D(GameSound.Menu_Results_Regular);
    }
  }

  /// <summary>
  /// Set when a rewarded video should be offered; it stays set until a later results screen
  /// actually shows the rewarded button.
  /// </summary>
  private bool doRewardedVid;
  public void DoResultsMenu()
  {
    JoinGamePromptController.Instance().SwitchDisplayMode(JoinGamePromptController.DisplayMode.DEATH);

    GameController.IncrementMatchRun();
    localMatchesRun++;

    // Adds coinsCollected to numCoins as read before GiveCollectedCoins runs; the loot-box checks
    // below use this sum.
    int totalCoins = GameController.numCoins + coinsCollected;

    GiveCollectedCoins();
    // SET DEFAULT BUTTONS
    continueButtons.SetActive(true);
    singleHomeButton.SetActive(false);
    noAdsButton.SetActive(false);
    rewardedAdButton.SetActive(false);
    freeCoinsButton.SetActive(false);
    lootBoxButton.SetActive(false);

    // True on this instance's 1st, 4th, 7th... results screens, since (1+2)%3 and (4+2)%3 are 0,
    // and only when a video is available.
    if( AdController.Instance().IsRewardedVideoAvailable() && ( localMatchesRun + 2 ) % 3 == 0 )
    {
      doRewardedVid = true;
    }

    if( AdController.noAds == 0  && GameController.matchesRun > 1 ) // new players don't get ads on first userview of Results
    {
      if( AdController.Instance().ShowInterstitialAd() )
      {
        noAdsButton.SetActive( false );
      }

      if( WizTimer.Instance().SpecialOfferAvailable() )
      {
        noAdsSpecialOffer.gameObject.SetActive( true );
      }
      else
      {
        noAdsSpecialOffer.gameObject.SetActive( false );
      }
    }

    // SHOW FREE COINS BUTTON ON FIRST GAME AND EVERY TENTH GAME
    if (GameController.matchesRun == 1 || GameController.matchesRun % 10 == 0)
    {
      noAdsButton.SetActive(false);
      freeCoinsButton.SetActive(true);

      // TURN OFF CONTINUE BUTTONS ON FIRST RESULTS MENU USERVIEW
      if (GameController.matchesRun == 1 && totalCoins >= 40)
      {
        continueButtons.SetActive(false);
      }
      return;
    }
    // do results after 1 game run
    else
    {
      // With 100 or more coins the loot box is offered and the method returns, leaving
      // doRewardedVid set for a later screen; below that, a pending rewarded video shows its
      // button and sets vidOffered.
      if( totalCoins >= 100 )
      {
        noAdsButton.SetActive( false );
        lootBoxButton.SetActive( true );
        return;
      }
      else if( doRewardedVid )
      {
        noAdsButton.SetActive(false);
        rewardedAdButton.SetActive(true);
        AdController.vidOffered = true;
        doRewardedVid = false;
      }
    }
  }

  /// <summary>
  /// Pays a fixed 20 coins and, if numCoins plus 20 reaches 100, offers the loot box after a delay.
  /// </summary>
  public void FinishedRewardedVideo()
  {
    rewardedAdButton.SetActive(false);
    GiveRewardedCoins(20);
    ConfirmationWindow.Instance().Open(Localizer.String("gr_77", false,new string[]{"20"}));
    getCoinsText.text = "+" + 20;
    dmAnimator.SetTrigger("GetCoins");
    if( GameController.numCoins + 20 >= 100 )
    {
      StartCoroutine( OfferLootCrate()); 
    }
  }

  public void ShowPictureButton()
  {
    pictureButton.gameObject.SetActive(true);
    pictureButton.Play("pictureButton_appear");
  }

  /// <summary>
  /// Clears donePopulate so the next match's results can populate, then cleans up the match and
  /// joins the named game or, with an empty name, a random one.
  /// </summary>
  public void PlayAgain(string name, bool friendGame = false)
  {
    donePopulate = false;
    dmAnimator.SetTrigger("static");
    MatchManager.Instance().CleanUp();
    SoundManager.PlaySound2D(GameSound.Menu_TitleSound);
    if (!String.IsNullOrEmpty(name))
    {
      NetworkManagerWiz.Instance().JoinGame(name, false, friendGame);
    }
    else
    {
      NetworkManagerWiz.Instance().JoinRandomGame(false);
    }
  }

  public void OpenPrizeCrate()
  {
    prizePanel.OpenPrizeCrate();
    dmAnimator.SetTrigger("static");
    StartCoroutine(CheckNumCoinStatus());
  }

  /// <summary>
  /// Six seconds after the crate opens, hides the loot-box button if coins have dropped below 100.
  /// </summary>
  private IEnumerator CheckNumCoinStatus()
  {
    yield return new WaitForSeconds(6f);
    if (GameController.numCoins < 100)
    {
      lootBoxButton.SetActive(false);
    }
  }

  private int prizeType;

  public void FreeCoinsPressed()
  {
    freeCoinsButton.SetActive(false);
    int numPrizesGiven = PlayerPrefs.GetInt("numPrizesGiven", 0); 
    // The payout shrinks by 10 for each prize already given and stops falling at 20: 60, 50, 40,
    // 30, then 20 from the fifth prize on. The count persists in PlayerPrefs.
    int prizeAmount = 60 - 10 * Mathf.Min(4, numPrizesGiven);
    GiveRewardedCoins(prizeAmount);
    getCoinsText.text = "+" + prizeAmount;
    PlayerPrefs.SetInt("numPrizesGiven", numPrizesGiven + 1);
    dmAnimator.SetTrigger("GetCoins");
    if( GameController.numCoins + prizeAmount >= 100 )
    {
      StartCoroutine( OfferLootCrate()); 
    }
  }

  /// <summary>
  /// Shows the loot box after 1.8 seconds; on the first match it also shows the single home button
  /// six seconds later, since the continue buttons may have been hidden.
  /// </summary>
  IEnumerator OfferLootCrate()
  {
    yield return new WaitForSeconds(1.8f);
    lootBoxButton.SetActive(true);
    if (GameController.matchesRun == 1)
    {
      yield return new WaitForSeconds(6);
      
      singleHomeButton.SetActive(true);
    }
  }

  public void WatchAdPressed()
  {
    AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.COINS_20);
  }

  public void TrophyPrizeAccepted()
  {
    dmAnimator.SetTrigger("Dismiss");

    // Give 5 GEMS
    CurrencyUI.Instance().GiveRewardedGems(5, originIndx: 1);
  }

  /// <summary>
  /// Lets other code allow Populate to run again without going through PlayAgain.
  /// </summary>
  public void ClearDonePopulate()
  {
    donePopulate = false;
  }
}
