/*
 * Covers missions, notification scheduling, trophies, the stats window and the XP level table.
 * Each test launches the game through Engine, feeds it text commands through Program.Run, and
 * asserts on the "screen" dump, on PlayerPrefs and on statics such as GameController.numCoins.
 * Launch lets a callback write PlayerPrefs after the engine reset and before the Menu scene loads,
 * so the game reads that data at start-up. Saved builds a started mission paying 30 and serialises
 * it in the form the game keeps under activeMissionN.
 */
using System;
using System.IO;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MissionsTests
{
	// A launch of the game on PlayerPrefs saved before it starts, then the host's commands.
	static string Launch(Action saved, params string[] commands)
	{
		// The callback runs after the reset and before the scenes are registered and Menu is
		// loaded, so the menu sees the saved values on its first frame.
		Engine.Reset();
		if (saved != null)
		{
			saved();
		}
		Scenes.Register();
		SceneManager.LoadNow("Menu");
		// One frame runs the menu's start-up before the first command is issued.
		Engine.Frame();
		return Run(commands);
	}

	static string Run(params string[] commands)
	{
		// Every command writes to this one writer, so the result is the output of all commands in
		// order, e.g. whatever "wait 1" prints followed by the "screen" dump.
		StringWriter output = new StringWriter();
		foreach (string c in commands)
		{
			Program.Run(c, output);
		}
		return output.ToString();
	}

	static string Saved(int slot, MissionGoal goal, int amount, DateTime end)
	{
		// The started flag, reward and end date are set directly on the object before Marshal
		// turns it into the stored string.
		MissionsManager.Mission m = new MissionsManager.Mission(slot, goal, MissionScope.GLOBAL, amount);
		m.started = true;
		m.rewardValue = 30;
		m._endDate = end;
		return m.Marshal();
	}

	static MissionSlot Slot(int i)
	{
		// The true argument includes inactive children, so a hidden slot is still found; First
		// throws if no slot has that number.
		return UnityEngine.Object.FindObjectOfType<MissionsUI>().GetComponentsInChildren<MissionSlot>(true).First(s => s.slot == i);
	}

	[Fact]
	public void MissionsStartProgressFromCoinsPayOnceAndAreReplacedWhenTimeIsUp()
	{
		// Slot 2 gets this past time as both its end date and its saved last end time, so it has
		// expired at launch, while slot 1 runs for another 5 hours.
		DateTime past = DateTime.Now.AddHours(-1);
		string screen = Launch(() =>
		{
			PlayerPrefs.SetString("activeMission1", Saved(1, MissionGoal.COINS, 20, DateTime.Now.AddHours(5)));
			PlayerPrefs.SetString("activeMission2", Saved(2, MissionGoal.HEALS, 4, past));
			PlayerPrefs.SetString("lastMissionEndTime2", past.ToFileTime().ToString());
		}, "wait 1", "screen");
		// Nothing was saved for slot 0, yet the screen shows a tutorial mission there.
		Assert.Contains("text mission0: Complete 1 tutorial", screen);
		Assert.Contains("text mission1: Collect 20 coins", screen);
		Assert.Contains("text mission1Progress: 0/20", screen);
		// At 0/20 the claim button is not on the screen.
		Assert.DoesNotContain("mission1Claim", screen);

		// Slot 2's time was up: a new mission, started, so that it progresses.
		MissionsManager.Mission replaced = MissionsManager.Instance().GetActiveMission(2);
		Assert.NotEqual(MissionGoal.HEALS, replaced.goal);
		Assert.True(replaced._endDate > DateTime.Now);
		Assert.Contains("text mission2: " + replaced.Stringify(), screen);
		// Adding 1 towards the new mission's own goal counts at once, which shows the replacement
		// was started.
		MissionsManager.Instance().ProgressMissions(replaced.goal, 1);
		Assert.Equal(1, replaced.goalProgress);

		// Coins from the prize box complete the coins mission, shown while the menu stays open.
		screen = Run("RewardBox.WatchVidForReward", "wait 3", "screen");
		Assert.Contains("text mission1Progress: 20/20", screen);
		Assert.Contains("text mission1Claim: CLAIM", screen);

		int coins = GameController.numCoins;
		screen = Run("MissionSlot.ClaimPressed", "wait 3", "screen");
		// The payout equals the rewardValue of 30 that Saved set.
		Assert.Equal(coins + 30, GameController.numCoins);
		Assert.Contains("text mission1Claimed: CLAIMED", screen);
		// The claim is written back into the saved JSON as well as shown on screen.
		Assert.Contains("\"claimed\":true", PlayerPrefs.GetString("activeMission1"));

		// A second claim and a claim of an unfinished mission pay nothing.
		Slot(1).ClaimPressed();
		Slot(0).ClaimPressed();
		Run("wait 3");
		Assert.Equal(coins + 30, GameController.numCoins);
		// The tutorial mission in slot 0 is unfinished, so pressing claim leaves it unclaimed and
		// pays nothing.
		Assert.False(MissionsManager.Instance().GetActiveMission(0).claimed);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void NotificationsAreScheduledOnlyOnceAccepted()
	{
		// Pending is cleared first so the counts below include only what this launch schedules.
		NotificationManager.CancelAll();
		// With matchesRun at 1, the prompt appears and nothing is scheduled until the player
		// accepts.
		string screen = Launch(() => PlayerPrefs.SetInt("matchesRun", 1), "wait 3", "screen");
		Assert.Contains("panel: notificationPrompt", screen);
		Assert.Empty(NotificationManager.Pending);

		Assert.DoesNotContain("panel: notificationPrompt", Run("press acceptNotificationsButton", "screen"));
		Assert.Equal(1, PlayerPrefs.GetInt("notificationsAccepted"));
		// The first two pending entries have fixed delays, given in minutes.
		Assert.Equal(new[] { 10080.0, 43200.0 }, NotificationManager.Pending.Take(2).Select(n => n.delay.TotalMinutes));
		// One reminder, at the soonest mission end (slot 0, about 6 hours on).
		Assert.Equal(3, NotificationManager.Pending.Count);
		// The third entry is the mission reminder; 5.9 to 6.0 hours allows for the time that
		// passed since slot 0's mission started.
		Assert.InRange(NotificationManager.Pending[2].delay.TotalHours, 5.9, 6.0);
	}

	[Fact]
	public void TrophiesUnlockAtTheirTargetAndOpenTheHarderDifficulties()
	{
		Launch(null);
		TrophiesManager trophies = TrophiesManager.Instance();
		// -1 means no trophy has been unlocked yet.
		Assert.Equal(-1, TrophiesManager.trophyUnlocked);
		string screen = Run("DifficultySelect.Show false", "screen");
		Assert.Contains("panel: hardLocked", screen);
		Assert.Contains("panel: proLocked", screen);

		// A score one below the first target unlocks nothing; a score equal to trophy 1's target
		// unlocks trophy 1 and saves it.
		PlayerPrefs.SetInt("highScore", trophies.GetTargetXP(0) - 1);
		Assert.False(trophies.SubmitXP(0));
		PlayerPrefs.SetInt("highScore", trophies.GetTargetXP(1));
		Assert.True(trophies.SubmitXP(0));
		Assert.Equal(1, TrophiesManager.trophyUnlocked);
		Assert.Equal(1, PlayerPrefs.GetInt("trophyUnlocked"));
		screen = Run("DifficultySelect.Show false", "screen");
		Assert.DoesNotContain("panel: hardLocked", screen);
		Assert.Contains("panel: proLocked", screen);

		// Past the last target every trophy is held and there is no next target.
		PlayerPrefs.SetInt("highScore", trophies.GetTargetXP(7));
		// A single submission at the last target jumps straight to trophy 7; a repeat returns
		// false because nothing new was unlocked.
		Assert.True(trophies.SubmitXP(0));
		Assert.False(trophies.SubmitXP(0));
		Assert.Equal(7, TrophiesManager.trophyUnlocked);
		// -1 is what GetCurrentTargetXP returns when no next target remains.
		Assert.Equal(-1, trophies.GetCurrentTargetXP());
		Assert.DoesNotContain("panel: proLocked", Run("DifficultySelect.Show false", "screen"));

		int gems = GameController.numGems;
		// Accepting the trophy prize adds 5 gems.
		Run("MenuMatchOverMP.TrophyPrizeAccepted", "wait 2");
		Assert.Equal(gems + 5, GameController.numGems);
	}

	[Fact]
	public void StatsWindowShowsTheSavedStatsAndBestScores()
	{
		GameController.Stats saved = new GameController.Stats { onlineFirstPlaces = 3, offlineHardWins = 2, onlineKills = 41, offlineMatches = 7 };
		string screen = Launch(() =>
		{
			// The stats are stored as Unity JSON, the form the game reads back from playerStats.
			PlayerPrefs.SetString("playerStats", JsonUtility.ToJson(saved));
			PlayerPrefs.SetInt("highScore", 1500);
			PlayerPrefs.SetInt("trophyUnlocked", 1);
		}, "wait 1", "screen");
		// The stat texts are absent until the window is opened.
		Assert.DoesNotContain("text firsts", screen);

		screen = Run("StatsWindow.Open", "screen");
		Assert.Contains("panel: statsWindow", screen);
		Assert.Contains("text firsts: 3", screen);
		Assert.Contains("text hardWins: 2", screen);
		Assert.Contains("text totalKills_On: 41", screen);
		Assert.Contains("text totalMatches_Off: 7", screen);
		Assert.Contains("text highScore: TOTAL SCORE: 1500", screen);
		// A high score of 1500 with trophy 1 saved shows Bronze and 1500 out of a 2500 target.
		Assert.Contains("text rank: RANK: Bronze", screen);
		Assert.Contains("text curXPText: 1500 / 2500", screen);
	}

	[Fact]
	public void LevelsFollowTheXpSteps()
	{
		Launch(null);
		// Level 1 begins at exactly 100 XP, so 99 XP is still level 0.
		Assert.Equal(0, GameController.XpToLevel(99));
		Assert.Equal(1, GameController.XpToLevel(100));
		Assert.Equal(2, GameController.XpToLevel(205));
		Assert.Equal(9450, GameController.LevelToXp(17));
		Assert.Equal(17, GameController.XpToLevel(9450));
		// Past the table every level costs the last step.
		Assert.Equal(13450, GameController.LevelToXp(19));
		Assert.Equal(18, GameController.XpToLevel(13449));
		// The two conversions must agree: each level's threshold maps back to that level, and one
		// XP less maps to the level below, for every level up to 29.
		for (int level = 1; level < 30; level++)
		{
			Assert.Equal(level, GameController.XpToLevel(GameController.LevelToXp(level)));
			Assert.Equal(level - 1, GameController.XpToLevel(GameController.LevelToXp(level) - 1));
		}
		// Level 1 begins at 100 XP and level 2 at 205, so at 155 XP the progress is (155 - 100) /
		// (205 - 100) = 55/105.
		Assert.Equal(55f / 105f, GameController.ProgressToNextLevelNormalized(155), 4);
	}
}
