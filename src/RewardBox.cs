/*
 * Runs a timed coin box in the start menu. Each frame, Update fills a timer image from WizTimer's
 * remaining time and shows the prize button or the time button, depending on matches played,
 * tutorial progress, rewarded-video availability and prize readiness. Opening the box, either
 * directly or after a rewarded video, rolls a prize, grants it after a delay and increments a
 * persisted prize count. That count chooses both the next wait and the fill divisor, so the two
 * scales must change together.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class RewardBox : MonoBehaviour
{
	private void Start()
	{
		this.startMenu = true;
		this.prizeNum = PlayerPrefs.GetInt("prizeNum", 0);
	}

	private void Update()
	{
		if (this.prizeNum == 0)
		{
			// A count of zero means no prize has been taken yet, so the bar is shown full.
			this.fillTimer.fillAmount = 1f;
		}
		else if (this.prizeNum == 1)
		{
			// The divisors 60, 120, 180 and 300 pair with the 1, 2, 3 and 5 that GiveCoins passes
			// to SetNewPrizeTime; for example, with 30 left out of 60 the fill is 0.5.
			this.fillTimer.fillAmount = Mathf.Clamp01(1f - WizTimer.Instance().GetTimeLeft() / 60f);
		}
		else if (this.prizeNum == 2)
		{
			this.fillTimer.fillAmount = Mathf.Clamp01(1f - WizTimer.Instance().GetTimeLeft() / 120f);
		}
		else if (this.prizeNum == 3)
		{
			this.fillTimer.fillAmount = Mathf.Clamp01(1f - WizTimer.Instance().GetTimeLeft() / 180f);
		}
		else if (this.prizeNum >= 4)
		{
			this.fillTimer.fillAmount = Mathf.Clamp01(1f - WizTimer.Instance().GetTimeLeft() / 300f);
		}
		if (this.startMenu)
		{
			if (this.availableText != null)
			{
				this.availableText.SetActive(true);
			}
			// Any failed gate hides both buttons and stops the box's ready animation.
			if (GameController.matchesRun == 0 || GameController.menuTutorialStatus < 2 || !AdController.Instance().IsRewardedVideoAvailable())
			{
				this.anim.SetBool("Ready", false);
				this.availableAnim.SetBool("Ready", false);
				this.prizeButton.gameObject.SetActive(false);
				this.timeButton.gameObject.SetActive(false);
				return;
			}
			if (WizTimer.Instance().PrizeAvailable())
			{
				this.anim.SetBool("Ready", true);
				this.availableAnim.SetBool("Ready", true);
				// Kept hidden while the box is opening, so it cannot be opened twice.
				this.prizeButton.gameObject.SetActive(!this.opening);
				this.timeButton.gameObject.SetActive(false);
				return;
			}
			this.anim.SetBool("Ready", false);
			this.availableAnim.SetBool("Ready", false);
			this.prizeButton.gameObject.SetActive(false);
			// Stays hidden until the countdown started by CheckTime has finished.
			this.timeButton.gameObject.SetActive(Time.time >= this.timeShownUntil);
			return;
		}
		else
		{
			this.anim.SetBool("Ready", false);
			this.availableText.SetActive(false);
		}
	}

	public void WatchVidForReward()
	{
		// With ads enabled the video is shown instead, and nothing here opens the box on that
		// path.
		if (AdController.noAds == 0)
		{
			AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.PRIZE_BOX_COINS);
			return;
		}
		this.OpenBox();
	}

	public void OpenBox()
	{
		this.anim.SetTrigger("Open");
		this.availableAnim.SetTrigger("Open");
		this.coinAmount.SetTrigger("Open");
		SoundManager.PlaySound2D(GameSound.Menu_DailyPrize, 1f);
		// The integer overload excludes its upper bound, so the prize is 20 to 32.
		this.coinPrize = UnityEngine.Random.Range(20, 33);
		this.coinPrizeText.text = "+" + this.coinPrize.ToString(CultureInfo.InvariantCulture);
		this.opening = true;
		base.StartCoroutine(this.GiveCoins());
	}

	private IEnumerator GiveCoins()
	{
		yield return new WaitForSeconds(1.75f);
		GameController.GetCoins(this.coinPrize);
		// Saved before the next wait is chosen, so the new count survives a restart.
		this.prizeNum++;
		PlayerPrefs.SetInt("prizeNum", this.prizeNum);
		GameController.Save();
		yield return new WaitForSeconds(1f);
		// The wait follows the new count; every count from 4 up uses 5.
		if (this.prizeNum == 1)
		{
			WizTimer.Instance().SetNewPrizeTime(1f);
		}
		else if (this.prizeNum == 2)
		{
			WizTimer.Instance().SetNewPrizeTime(2f);
		}
		else if (this.prizeNum == 3)
		{
			WizTimer.Instance().SetNewPrizeTime(3f);
		}
		else if (this.prizeNum >= 4)
		{
			WizTimer.Instance().SetNewPrizeTime(5f);
		}
		CurrencyUI.Instance().UpdateUI();
		this.timeAnim.SetTrigger("Check");
		base.StartCoroutine(this.ShowTime());
		this.prizeButton.gameObject.SetActive(false);
		this.timeButton.gameObject.SetActive(true);
		this.anim.SetBool("Ready", false);
		this.availableAnim.SetBool("Ready", false);
		this.opening = false;
		yield break;
	}

	public void CheckTime()
	{
		// Hidden while the countdown shows (ShowTime's 2.75 s), so repeated presses cannot stack
		// display coroutines.
		this.timeButton.gameObject.SetActive(false);
		// 2.75 equals ShowTime's waits of 1 + 1 + 0.75, so Update's gate reopens as ShowTime
		// reshows the button.
		this.timeShownUntil = Time.time + 2.75f;
		base.StartCoroutine(this.ShowTime());
	}

	private IEnumerator ShowTime()
	{
		// The text is refreshed three times so the countdown visibly ticks while shown.
		this.timerText.text = WizTimer.Instance().GetTimerString();
		yield return new WaitForSeconds(1f);
		this.timerText.text = WizTimer.Instance().GetTimerString();
		yield return new WaitForSeconds(1f);
		this.timerText.text = WizTimer.Instance().GetTimerString();
		yield return new WaitForSeconds(0.75f);
		this.timeButton.gameObject.SetActive(true);
		yield break;
	}

	public void Deactivate()
	{
		this.startMenu = false;
	}

	public void Activate()
	{
		this.startMenu = true;
	}

	[SerializeField]
	private Animator anim;

	[SerializeField]
	private Animator timeAnim;

	[SerializeField]
	private Animator availableAnim;

	[SerializeField]
	private Animator coinAmount;

	[SerializeField]
	private GameObject availableText;

	[SerializeField]
	private Button timeButton;

	[SerializeField]
	private Button prizeButton;

	[SerializeField]
	private Text timerText;

	[SerializeField]
	private Image fillTimer;

	[SerializeField]
	private Text coinPrizeText;

	private int coinPrize;

	private float timeShownUntil;

	private bool startMenu;

	private int prizeNum;

	private bool opening;
}
