using UnityEngine;

/// <summary>
/// The start (home) menu. Each opening puts the join prompts in start mode, shows the currency bar
/// and the menu arena, and moves the menu tutorial on after the first match. DoStartStuff runs once,
/// when the title animation ends: it turns on invite link handling and asks for notifications.
/// </summary>
public class MenuStart : Menu
{
	/// <summary>
	/// Badge on the character button, shown while something in the shop can be afforded.
	/// </summary>
	[SerializeField]
	private GameObject spendNotification;

	/// <summary>
	/// Hint pointing at the character button, shown while the menu tutorial is at step 1.
	/// </summary>
	[SerializeField]
	private GameObject characterTutorialHint;

	[SerializeField]
	private RewardBox rewardBox;

	/// <summary>
	/// The cheapest loot box (MenuCharacter.BuyLootBox type 1) and the coin prize crate
	/// (PrizePanel).
	/// </summary>
	private const int cheapestBoxGems = 5;
	private const int prizeCrateCoins = 100;

	/// <summary>
	/// False until the title animation has finished; until then the title plays the music.
	/// </summary>
	private bool startStuffDone;

	/// <summary>
	/// This is always the START menu, the one MenusManager opens first.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		menuType = MenuType.START;
	}

	public override void OpenMenu()
	{
		// COUNT as the last menu means no menu was open before this one: a match has just ended
		// (MenusManager.CloseAllMenus), or this is the first opening at launch.
		bool fromMatch = MenusManager.lastMenu == MenuType.COUNT;

		base.OpenMenu();
		if (JoinGamePromptController.Instance() != null)
		{
			JoinGamePromptController.Instance().SwitchDisplayMode(JoinGamePromptController.DisplayMode.START);
		}
		if (CurrencyUI.Instance() != null)
		{
			CurrencyUI.Instance().Show(true);
		}
		if (MenuArena.Instance() != null)
		{
			MenuArena.Instance().Show();
		}
		if (rewardBox != null)
		{
			rewardBox.Activate();
		}
		CheckMenuTutorial();

		if (startStuffDone)
		{
			if (fromMatch)
			{
				SoundManager.PlayMenuMusic();
			}
			// Rate limited by ServerSideSettings itself to one fetch every few minutes.
			if (ServerSideSettings.Instance() != null)
			{
				ServerSideSettings.Instance().FetchSettings(false);
			}
		}
	}

	public override void CloseMenu()
	{
		base.CloseMenu();
		if (rewardBox != null)
		{
			rewardBox.Deactivate();
		}
	}

	/// <summary>
	/// Called once by the title animation's last event.
	/// </summary>
	public void DoStartStuff()
	{
		startStuffDone = true;

		// Menu.ProcessDeepLink handles invite links only after one call with first set; focus
		// and resume calls do the rest.
		StartCoroutine(ProcessDeepLink(true));

		CheckMenuTutorial();

		// Asked once per launch, after the first match, until the player accepts.
		if (GameController.matchesRun > 0 && !PlayerPrefs.HasKey("notificationsAccepted") && MissionsManager.Instance() != null)
		{
			MissionsManager.Instance().PromptNotifications();
		}

		// A launch link to a game lobby opens that lobby.
		string lobbyId;
		if (LobbyManager.Instance() != null && GameController.ParseLobbyInvite(out lobbyId))
		{
			LobbyManager.Instance().TryGameLobby(lobbyId);
		}
	}

	/// <summary>
	/// Shows the badge when the prize crate or the cheapest loot box can be paid for.
	/// </summary>
	public void CheckSpendNotification()
	{
		if (spendNotification == null)
		{
			return;
		}
		spendNotification.SetActive(GameController.numCoins >= prizeCrateCoins || GameController.numGems >= cheapestBoxGems);
	}

	/// <summary>
	/// After the first match the menu tutorial moves from step 0 to 1 and the hint leads to the
	/// character menu, whose opening moves it on to step 2.
	/// </summary>
	private void CheckMenuTutorial()
	{
		if (GameController.matchesRun > 0 && GameController.menuTutorialStatus == 0)
		{
			GameController.IncrementMenuTutorialStatus();
			GameController.Save();
		}
		if (characterTutorialHint != null)
		{
			characterTutorialHint.SetActive(GameController.menuTutorialStatus == 1);
		}
	}
}
