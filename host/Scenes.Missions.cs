using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Menu scene's missions, notifications prompt, stats window, best scores, trophies and the
/// difficulty locks. Labels stand in for the icons, so that `screen` shows the state they show.
/// </summary>
public static partial class Scenes
{
	static partial void WireMissions(GameObject game, GameObject canvas)
	{
		// The trophy targets (total xp) are scene data.
		TrophiesManager trophies = game.GetComponentInChildren<TrophiesManager>(true);
		JsonUtility.FromJsonOverwrite(Data("Trophies.json"), trophies);

		// Three mission rows; each slot's script sits on its claim button, which the slot shows
		// only while its mission can be claimed.
		MissionsUI missionsUI = canvas.GetComponentInChildren<MissionsUI>(true);
		MissionSlot[] slots = new MissionSlot[3];
		for (int i = 0; i < slots.Length; i++)
		{
			string name = "mission" + i;
			GameObject contents = Wiring.Child("contents", Wiring.Child(name + "Row", missionsUI.transform).transform, false);
			GameObject claim = Wiring.Child(name + "Claim", contents.transform);
			claim.AddComponent<Text>().text = "CLAIM";
			MissionSlot slot = claim.AddComponent<MissionSlot>();
			claim.AddComponent<Button>().onClick.AddListener(slot.ClaimPressed);
			slot.slot = i;
			Wiring.Set(slot, "contents", contents);
			Wiring.Set(slot, "claimButton", claim);
			Wiring.Set(slot, "descriptionText", Wiring.Add<Text>(name, contents.transform));
			Wiring.Set(slot, "progressText", Wiring.Add<Text>(name + "Progress", contents.transform));
			Wiring.Set(slot, "progressFill", Wiring.Add<Image>(name + "Fill", contents.transform));
			Wiring.Set(slot, "rewardText", Wiring.Add<Text>(name + "Reward", contents.transform));
			Wiring.Set(slot, "timerText", Wiring.Add<Text>(name + "Timer", contents.transform));
			Wiring.Set(slot, "coinIcon", Label(name + "Coins", "coins", contents.transform));
			Wiring.Set(slot, "gemIcon", Label(name + "Gems", "gems", contents.transform));
			Wiring.Set(slot, "claimedMark", Label(name + "Claimed", "CLAIMED", contents.transform));
			slots[i] = slot;
		}
		Wiring.Set(missionsUI, "missions", slots);

		// The prompt that asks to allow the return notifications; accepting or declining closes it.
		GameObject prompt = Wiring.Child("notificationPrompt", canvas.transform, false);
		prompt.AddComponent<CanvasGroup>();
		MissionsManager missions = game.GetComponentInChildren<MissionsManager>(true);
		Wiring.Set(missions, "notificationPrompt", prompt);
		PressButton("acceptNotificationsButton", prompt.transform, missions.AcceptNotifications, () => prompt.SetActive(false));
		DismissButton(prompt.transform, 2, () => prompt.SetActive(false));

		// Rewards fly from an origin to the totals: 0 the menus, 1 the trophy prize, 2 the results.
		CurrencyUI currency = canvas.GetComponentInChildren<CurrencyUI>(true);
		if (Wiring.Get<RectTransform[]>(currency, "dingerOrigin").Length == 0)
		{
			Wiring.Set(currency, "dingerOrigin", new[] { Wiring.Add<RectTransform>("dingerOrigin0", currency.transform),
				Wiring.Add<RectTransform>("dingerOrigin1", currency.transform), Wiring.Add<RectTransform>("dingerOrigin2", currency.transform) });
		}

		// The stats window, with the best scores (trophy, total score, rank) it opens.
		StatsWindow stats = canvas.GetComponentInChildren<StatsWindow>(true);
		GameObject window = Wiring.Child("statsWindow", stats.transform, false);
		window.AddComponent<CanvasGroup>();
		Wiring.Set(stats, "window", window);
		foreach (string field in new[] { "firsts", "seconds", "thirds", "easyWins", "medWins", "hardWins", "proWins",
			"totalKills_On", "totalMatches_On", "totalKills_Off", "totalMatches_Off" })
		{
			Wiring.Set(stats, field, Wiring.Add<Text>(field, window.transform));
		}
		GameObject bestScores = canvas.GetComponentInChildren<BestScoresUI>(true).gameObject;
		bestScores.SetActive(false);
		Wiring.Set(stats, "bestScoresUI", bestScores);

		// The difficulty panel: hard and pro show a lock until the trophies that open them.
		DifficultySelect difficulty = canvas.GetComponentInChildren<DifficultySelect>(true);
		GameObject panel = Wiring.Child("difficultyPanel", difficulty.transform, false);
		panel.AddComponent<CanvasGroup>();
		Wiring.Set(difficulty, "canvas", panel);
		foreach (string level in new[] { "hard", "pro" })
		{
			GameObject locked = Wiring.Child(level + "Locked", panel.transform);
			locked.AddComponent<CanvasGroup>();
			Wiring.Set(difficulty, level + "LockedButton", locked);
		}
	}

	static GameObject Label(string name, string text, Transform parent)
	{
		Text label = Wiring.Add<Text>(name, parent);
		label.text = text;
		return label.gameObject;
	}
}
