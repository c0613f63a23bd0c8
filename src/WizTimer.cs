using System;
using UnityEngine;

/// <summary>
/// Keeps the start menu's deadlines: the free prize box, the no-ads special offer and the rewarded
/// free gems. Each deadline is stored in PlayerPrefs as a file time and read against UnbiasedTime,
/// as MissionsManager does, so changing the device clock does not move it. Waits are given in
/// hours and GetTimeLeft answers in minutes, which is what RewardBox's gauge divides by.
/// </summary>
public class WizTimer : MonoBehaviour
{
	private const string prizeTimeKey = "prizeBoxTime";
	private const string specialOfferKey = "specialOfferEndTime";
	private const string rewardedAdsTimeKey = "rewardedAdsTime";

	/// <summary>
	/// How long the no-ads offer runs, counted from the first launch.
	/// </summary>
	[SerializeField]
	private float specialOfferHours = 24f;

	private static WizTimer instance;

	private void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);

		// The offer window is stamped once, on the first launch; a stored end is never moved.
		if (!PlayerPrefs.HasKey(specialOfferKey))
		{
			SetDeadline(specialOfferKey, specialOfferHours);
		}
	}

	public static WizTimer Instance()
	{
		return instance;
	}

	/// <summary>
	/// True on a first run, when no prize time is stored yet, and once the stored time has passed.
	/// </summary>
	public bool PrizeAvailable()
	{
		return !PlayerPrefs.HasKey(prizeTimeKey) || SecondsLeft(prizeTimeKey) <= 0.0;
	}

	/// <summary>
	/// Minutes until the next prize, 0 when it is available. A wait of 1 hour starts at 60.
	/// </summary>
	public float GetTimeLeft()
	{
		return (float)(Math.Max(0.0, SecondsLeft(prizeTimeKey)) / 60.0);
	}

	/// <summary>
	/// The next prize comes wait hours from now.
	/// </summary>
	public void SetNewPrizeTime(float wait)
	{
		SetDeadline(prizeTimeKey, wait);
	}

	public string GetTimerString()
	{
		return Util.TimeToString((float)Math.Max(0.0, SecondsLeft(prizeTimeKey)));
	}

	/// <summary>
	/// The no-ads offer runs until its end time and only for players who still see ads.
	/// </summary>
	public bool SpecialOfferAvailable()
	{
		return AdController.noAds == 0 && SecondsLeft(specialOfferKey) > 0.0;
	}

	public string GetSOTimerString()
	{
		return Util.TimeToString((float)Math.Max(0.0, SecondsLeft(specialOfferKey)));
	}

	/// <summary>
	/// The free gems offer comes back wait hours from now.
	/// </summary>
	public void SetNewRewardedAdsTime(float wait)
	{
		SetDeadline(rewardedAdsTimeKey, wait);
	}

	private static void SetDeadline(string key, float hours)
	{
		DateTime end = UnbiasedTime.Instance.Now().AddHours(hours);
		PlayerPrefs.SetString(key, end.ToFileTime().ToString());
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Seconds from now to the stored time; a missing or unreadable key counts as already passed.
	/// </summary>
	private static double SecondsLeft(string key)
	{
		long fileTime;
		if (!PlayerPrefs.HasKey(key) || !long.TryParse(PlayerPrefs.GetString(key), out fileTime))
		{
			return 0.0;
		}
		return DateTime.FromFileTime(fileTime).Subtract(UnbiasedTime.Instance.Now()).TotalSeconds;
	}
}
