using UnityEngine;

/// <summary>
/// Shows the game's ads through the Ogury component and hands the reward of a watched video to the
/// screen that asked for it. A reward is only given from Ogury's OnAdRewarded, through DoReward,
/// and only once per video shown. Lives across scene loads.
/// </summary>
public class AdController : MonoBehaviour
{
	public enum RewardID
	{
		COINS_20,
		FREE_GEMS,
		POWER_UP,
		PRIZE_BOX_COINS
	}

	/// <summary>
	/// 1 once the no-ads purchase is confirmed by the store (Purchaser), 0 while ads are on.
	/// </summary>
	public static int noAds = 0;

	/// <summary>
	/// Set when a rewarded video has been offered; the next interstitial is skipped and this is
	/// cleared, so a player is not shown a full-screen ad right after a video offer.
	/// </summary>
	public static bool vidOffered = false;

	[SerializeField]
	private Ogury ogury;

	[SerializeField]
	private WatchAgainMenu watchAgainMenu;

	[SerializeField]
	private RewardBox rewardBox;

	/// <summary>
	/// The in-game banner view; it is only shown while ads are on.
	/// </summary>
	[SerializeField]
	private GameObject bannerView;

	private static AdController instance;

	private bool rewardPending;
	private RewardID pendingReward;
	/// <summary>
	/// For COINS_20: true when the results screen asked for the video, false for the character menu.
	/// </summary>
	private bool coinsForResults;

	private void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
		if (ogury == null)
		{
			ogury = GetComponent<Ogury>();
		}
	}

	public static AdController Instance()
	{
		return instance;
	}

	public bool IsRewardedVideoAvailable()
	{
		return ogury != null && ogury.RewardedAdAvailable();
	}

	/// <summary>
	/// Remembers which reward this video is for, then shows it. Nothing is given here; the reward
	/// comes with DoReward when the ad network reports the video as watched.
	/// </summary>
	public void ShowRewardedVideoAd(RewardID id)
	{
		if (!IsRewardedVideoAvailable())
		{
			SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
			return;
		}
		pendingReward = id;
		coinsForResults = MenuMatchOverMP.Instance() != null && MenuMatchOverMP.Instance().menuObj.activeInHierarchy;
		rewardPending = true;
		ogury.ShowRewardedAd();
	}

	/// <summary>
	/// Shows an interstitial unless ads are bought off, the server has popup ads off, or a video was
	/// just offered. Returns true when one was shown.
	/// </summary>
	public bool ShowInterstitialAd()
	{
		if (noAds == 1 || !ServerSideSettings.CurrentSettings().UsePopupAds())
		{
			return false;
		}
		if (vidOffered)
		{
			vidOffered = false;
			return false;
		}
		if (ogury == null || !ogury.InterstitialAvailable())
		{
			return false;
		}
		ogury.ShowInterstitial();
		return true;
	}

	public void ShowBannerAd()
	{
		if (bannerView == null || noAds == 1 || !ServerSideSettings.CurrentSettings().UsePopupAds())
		{
			return;
		}
		bannerView.SetActive(true);
	}

	public void HideBannerAd()
	{
		if (bannerView != null)
		{
			bannerView.SetActive(false);
		}
	}

	/// <summary>
	/// Called by Ogury's OnAdRewarded only. Gives the reward of the video that was shown to the
	/// screen that asked for it; without a shown video it does nothing.
	/// </summary>
	public void DoReward()
	{
		if (!rewardPending)
		{
			return;
		}
		rewardPending = false;

		switch (pendingReward)
		{
			case RewardID.COINS_20:
				if (coinsForResults)
				{
					MenuMatchOverMP.Instance().FinishedRewardedVideo();
				}
				else
				{
					MenuCharacter.Instance().FinishedRewardedVideo();
				}
				break;
			case RewardID.FREE_GEMS:
				if (watchAgainMenu == null)
				{
					watchAgainMenu = FindObjectOfType<WatchAgainMenu>();
				}
				if (watchAgainMenu != null)
				{
					watchAgainMenu.FinishedRewardedVideo();
				}
				break;
			case RewardID.POWER_UP:
				PerkPrompt.Instance().RewardWithBonusGun();
				break;
			case RewardID.PRIZE_BOX_COINS:
				if (rewardBox == null)
				{
					rewardBox = FindObjectOfType<RewardBox>();
				}
				if (rewardBox != null)
				{
					rewardBox.OpenBox();
				}
				break;
		}
	}
}
