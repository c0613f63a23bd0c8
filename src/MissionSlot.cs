using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One mission row: the goal text, progress, reward, time left and the claim button. When the
/// mission's time is up the slot gets a new mission from MissionsManager and starts it, since
/// only started missions progress.
/// </summary>
public class MissionSlot : MonoBehaviour
{
	public int slot;

	[SerializeField] private GameObject contents;
	[SerializeField] private Text descriptionText;
	[SerializeField] private Text progressText;
	[SerializeField] private Image progressFill;
	[SerializeField] private Text rewardText;
	[SerializeField] private GameObject coinIcon;
	[SerializeField] private GameObject gemIcon;
	[SerializeField] private Text timerText;
	[SerializeField] private GameObject claimButton;
	[SerializeField] private GameObject claimedMark;

	private MissionsManager.Mission mission;

	/// <summary>
	/// Shows the mission, or hides the row for null. A mission that was never started is started
	/// here, so it counts from the moment it is shown.
	/// </summary>
	public void Populate(MissionsManager.Mission m)
	{
		mission = m;
		if (contents != null)
		{
			contents.SetActive(m != null);
		}
		if (m == null)
		{
			return;
		}
		StartMission(m);

		descriptionText.text = m.Stringify();
		rewardText.text = m.rewardValue.ToString();
		if (coinIcon != null)
		{
			coinIcon.SetActive(!m.isRewardGems);
		}
		if (gemIcon != null)
		{
			gemIcon.SetActive(m.isRewardGems);
		}
		if (claimedMark != null)
		{
			claimedMark.SetActive(m.claimed);
		}
		UpdateTimer();
	}

	/// <summary>
	/// Progress made while the row is shown (coins earned in the menu) shows with the timer, and
	/// so does the claim button of a mission completed then.
	/// </summary>
	private void ShowProgress(MissionsManager.Mission m)
	{
		progressText.text = string.Format("{0}/{1}", m.goalProgress, m.goalAmount);
		if (progressFill != null)
		{
			progressFill.fillAmount = m.goalAmount > 0 ? Mathf.Clamp01((float)m.goalProgress / m.goalAmount) : 1f;
		}
		claimButton.SetActive(m.IsCompleted() && !m.claimed);
	}

	/// <summary>
	/// Shows the progress and the time left; when it has run out, the mission is replaced and the
	/// new one shown.
	/// </summary>
	public void UpdateTimer()
	{
		if (mission == null)
		{
			return;
		}
		if (mission.TimeIsUp())
		{
			MissionsManager.Mission replaced = MissionsManager.Instance().ReplaceMission(slot);
			if (replaced != null)
			{
				StartMission(replaced);
			}
			Populate(replaced);
			return;
		}
		ShowProgress(mission);
		TimeSpan left = mission._endDate.Subtract(UnbiasedTime.Instance.Now());
		timerText.text = Util.TimeToString((float)left.TotalSeconds);
	}

	/// <summary>
	/// Claim button: pays a completed mission's reward once.
	/// </summary>
	public void ClaimPressed()
	{
		if (mission == null || !mission.IsCompleted())
		{
			SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
			return;
		}
		if (mission.Claim())
		{
			if (mission.isRewardGems)
			{
				CurrencyUI.Instance().GiveRewardedGems(mission.rewardValue);
			}
			else
			{
				CurrencyUI.Instance().GiveRewardedCoins(mission.rewardValue);
			}
		}
		Populate(mission);
	}

	private static void StartMission(MissionsManager.Mission m)
	{
		if (!m.started)
		{
			m.Start();
			MissionsManager.Instance().SaveMissions();
		}
	}
}
