/*
 * A menu that lets the player watch rewarded ads for free gems. adNum and price both count videos
 * finished since the last accepted reward. FinishedRewardedVideo shows the earned frame, hides the
 * close button, and hides every free-gems button. AcceptRewardedGems grants price gems, resets
 * both counters, and closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class WatchAgainMenu : MonoBehaviour
{
	#region CONSTANTS
	#endregion

	#region EXPOSED DATA
	[SerializeField]	private GameObject watchAgainBG	= null;
	[SerializeField]	private GameObject[] frames		= null;
	[SerializeField]	private RectTransform frameEarned = null;
	#endregion

	#region DATA
	[SerializeField]	private GameObject closeButton		= null;
	[SerializeField]	private Text priceText				= null;
	[SerializeField]	private GameObject[] freeGemsButtons = null;

	private int adNum;
	private int price;
	#endregion

	#region METHODS
	void Start()
	{
		adNum = 0;
		price = 0;
	}


	public void Toggle()
	{
		watchAgainBG.SetActive(true);
		SoundManager.PlaySound2D(GameSound.Menu_Forward);
	}

	public void ShowFrame()
	{
		for (int i = 0, count = frames.Length; i < count; i++)
		{
			// Only the frame whose index equals adNum stays active. If adNum is past the array,
			// every frame is hidden.
			if (i == adNum)
				frames[i].SetActive(true);
			else
				frames[i].SetActive(false);
		}
	}

	public void PressedWatchAd()
	{
		AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.FREE_GEMS);
		SoundManager.PlaySound2D(GameSound.Menu_Forward);
	}

	public void FinishedRewardedVideo()
	{
		watchAgainBG.SetActive(true);
		adNum++;
		price++;
		closeButton.SetActive(false);
		priceText.text = price.ToString();

		frameEarned.gameObject.SetActive(true);

		// adNum only ever goes up or back to 0, so after the increment it is at least 1 and this
		// block runs on each call.
		if (adNum >= 1)
		{
			WizTimer.Instance().SetNewRewardedAdsTime(1.0f);

			foreach (GameObject freeGemsButton in freeGemsButtons)
			{
				freeGemsButton.SetActive(false);
			}
		}
	}

	public void AcceptRewardedGems()
	{
		CurrencyUI.Instance().GiveRewardedGems(price, 0, 0.0f);

		// Counters are cleared only when something was granted. The panel closes either way.
		if (price >= 1)
		{
			adNum = 0;
			price = 0;
		}
		Dismiss();
	}

	public void Dismiss()
	{
		watchAgainBG.SetActive(false);
		SoundManager.PlaySound2D(GameSound.Menu_Back);
	}
	#endregion
}
