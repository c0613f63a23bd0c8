using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Party lobbies, friends and join offers in the Menu scene: the matchmaking panel of the start menu
/// (friends list, the lobby with its chat and invite list, join by code), the custom game prompt,
/// the friends menu's list and prompt, and the join offer prompts. Labels are plain text.
/// </summary>
public static partial class Scenes
{
	static partial void WireLobby(GameObject game, GameObject canvas)
	{
		LobbyManager lobbyManager = game.GetComponentInChildren<LobbyManager>(true);
		MenusManager menus = canvas.GetComponentInChildren<MenusManager>(true);
		Transform start = menus.menus[0].menuObj.transform;

		// The matchmaking panel (shown by MenusManager.OpenMatchmakingMenu or by a lobby shown in it).
		MatchmakingPanel matchmaking = start.GetComponentInChildren<MatchmakingPanel>(true);
		Transform friendList = Wiring.Child("contents", matchmaking.transform).transform;
		Wiring.Set(matchmaking, "contents", friendList);
		Wiring.Set(matchmaking, "prototypeEntry", LobbyFriendEntry(friendList));
		LobbyDividers(matchmaking, friendList, "divider_lobby", "In a lobby", "divider_online", "Online", "divider_ingame", "In a match",
			"divider_offline", "Offline", "divider_version", "Other version");
		GameObject infoPanel = Wiring.Child("friendInfoPanel", matchmaking.transform, false);
		Wiring.Set(matchmaking, "friendInfoPanel", infoPanel);
		Wiring.Set(matchmaking, "infoFriendNameText", Wiring.Add<Text>("infoFriendNameText", infoPanel.transform));
		GameObject removePanel = Wiring.Child("removeFriendPanel", infoPanel.transform, false);
		Wiring.Set(matchmaking, "removeFriendPanel", removePanel);
		Wiring.Set(matchmaking, "removeFriendText", Wiring.Add<Text>("removeFriendText", removePanel.transform));

		// The lobby: LobbyManager's listener, shown inside the matchmaking panel.
		GameLobbyMenu lobbyMenu = Wiring.Child("GameLobbyMenu", matchmaking.transform, false).AddComponent<GameLobbyMenu>();
		Transform lobby = lobbyMenu.transform;
		Wiring.Set(lobbyManager, "gameLobbyMenu", lobbyMenu);
		Wiring.Set(lobbyMenu, "matchmakingMenu", matchmaking.gameObject);
		GameObject readyButton = Wiring.Child("readyButton", lobby);
		readyButton.AddComponent<Button>().onClick.AddListener(lobbyManager.ReadyUnready);
		Wiring.Set(lobbyMenu, "readyButton", readyButton);
		Wiring.Set(lobbyMenu, "readyButtonImage", readyButton.AddComponent<Image>());
		Wiring.Set(lobbyMenu, "readyButtonText", Wiring.Add<Text>("readyButtonText", readyButton.transform));
		// The lobby's back button leaves it for the matchmaking panel.
		DismissButton(lobby, 2, () => lobbyManager.LeaveGameLobby(false));
		Transform players = Wiring.Child("contents", lobby).transform;
		Wiring.Set(lobbyMenu, "contents", players);
		GameLobbyPlayerEntry playerEntry = Wiring.Child("prototypeEntry", players, false).AddComponent<GameLobbyPlayerEntry>();
		Wiring.Set(playerEntry, "text", Wiring.Add<Text>("text", playerEntry.transform));
		GameObject addFriendButton = Wiring.Child("addFriendButton", playerEntry.transform);
		addFriendButton.AddComponent<Button>().onClick.AddListener(playerEntry.AddFriend);
		Wiring.Set(playerEntry, "addFriendButton", addFriendButton);
		Wiring.Set(lobbyMenu, "prototypeEntry", playerEntry);
		foreach (string text in new[] { "occupancyText", "readyText", "gameTypeText" })
		{
			Wiring.Set(lobbyMenu, text, Wiring.Add<Text>(text, lobby));
		}
		Text code = Wiring.Add<Text>("gameCodeText", lobby);
		Wiring.Set(lobbyMenu, "gameCodeText", code);
		GameCodeButton copy = Wiring.Add<GameCodeButton>("GameCodeButton", lobby);
		Wiring.Set(copy, "codeGroup", code.gameObject.AddComponent<CanvasGroup>());
		CanvasGroup copied = Wiring.Add<CanvasGroup>("copiedMessage", copy.transform);
		copied.alpha = 0f;
		Wiring.Set(copy, "messageGroup", copied);
		foreach (string cover in new[] { "fullMessage", "partialMessage" })
		{
			GameObject coverObj = Wiring.Child(cover + "Cover", lobby, false);
			Wiring.Set(lobbyMenu, cover + "Cover", coverObj);
			Wiring.Set(lobbyMenu, cover + "Text", Wiring.Add<Text>(cover + "Text", coverObj.transform));
		}
		ScrollRect chat = Wiring.Add<ScrollRect>("chatScroll", lobby);
		Wiring.Set(lobbyMenu, "chatScroll", chat);
		Transform chatContent = Wiring.Child("chatContent", chat.transform).transform;
		Wiring.Set(lobbyMenu, "chatContent", chatContent);
		Text chatLine = Wiring.Add<Text>("chatEntryProto", chatContent);
		chatLine.gameObject.SetActive(false);
		Wiring.Set(lobbyMenu, "chatEntryProto", chatLine);
		Wiring.Set(lobbyMenu, "chatEntryInput", Wiring.Add<InputField>("chatEntryInput", lobby));

		// The invite list, opened by the lobby's invite button.
		GameInvitePanel invitePanel = Wiring.Child("GameInvitePanel", lobby, false).AddComponent<GameInvitePanel>();
		GameObject inviteButton = Wiring.Child("inviteButton", lobby, false);
		inviteButton.AddComponent<Button>().onClick.AddListener(() => invitePanel.gameObject.SetActive(true));
		Wiring.Set(lobbyMenu, "inviteButton", inviteButton);
		Transform inviteList = Wiring.Child("contents", invitePanel.transform).transform;
		Wiring.Set(invitePanel, "contents", inviteList);
		GameInviteEntry inviteEntry = Wiring.Child("prototypeEntry", inviteList, false).AddComponent<GameInviteEntry>();
		Wiring.Set(inviteEntry, "nameText", Wiring.Add<Text>("nameText", inviteEntry.transform));
		GameObject invite = Wiring.Child("inviteButton", inviteEntry.transform);
		invite.AddComponent<Button>().onClick.AddListener(inviteEntry.Invite);
		Wiring.Set(inviteEntry, "inviteButton", invite);
		Wiring.Set(invitePanel, "prototypeEntry", inviteEntry);
		LobbyDividers(invitePanel, inviteList, "divider_joined", "In this lobby", "divider_available", "Can be invited",
			"divider_unavailable", "Busy or offline", "divider_version", "Other version");
		Wiring.Set(invitePanel, "invitedText", Wiring.Add<Text>("invitedText", invitePanel.transform));

		// Join by code: the field shows its text, and its edits reach the panel as the editor wires them.
		GameCodePanel codePanel = Wiring.Add<GameCodePanel>("GameCodePanel", matchmaking.transform);
		Wiring.Set(codePanel, "buttonCover", Wiring.Child("buttonCover", codePanel.transform));
		InputField codeInput = Wiring.Add<InputField>("input", codePanel.transform);
		Text codeShown = Wiring.Add<Text>("codeText", codeInput.transform);
		codeInput.onValueChanged.AddListener(s => codeShown.text = s);
		codeInput.onValueChanged.AddListener(codePanel.OnValueChanged);
		codeInput.onEndEdit.AddListener(codePanel.OnEndEdit);
		Wiring.Set(codePanel, "input", codeInput);

		// The custom game prompt, opened over the start menu; launching or cancelling closes it.
		CreateGamePrompt createGame = Wiring.Child("CreateGamePrompt", start, false).AddComponent<CreateGamePrompt>();
		PressButton("launchButton", createGame.transform, createGame.Launch, () => createGame.gameObject.SetActive(false));
		DismissButton(createGame.transform, 2, () => createGame.gameObject.SetActive(false));
		Wiring.Set(createGame, "promptText", Wiring.Add<Text>("promptText", createGame.transform));
		Toggle publicToggle = Wiring.Add<Toggle>("publicPrivateToggle", createGame.transform);
		publicToggle.onValueChanged.AddListener(createGame.SetPublicPrivate);
		Wiring.Set(createGame, "publicPrivateToggle", publicToggle);

		// The friends menu.
		MenuFriends friends = canvas.GetComponentInChildren<MenuFriends>(true);
		Transform content = Wiring.Child("content", friends.menuObj.transform).transform;
		Wiring.Set(friends, "content", content);
		Wiring.Set(friends, "protoEntry", LobbyFriendEntry(content));
		GameObject prompt = Wiring.Child("prompt", friends.menuObj.transform, false);
		Wiring.Set(friends, "prompt", prompt);
		Wiring.Set(friends, "promptText", Wiring.Add<Text>("promptText", prompt.transform));
		Wiring.Set(friends, "instructionsText", Wiring.Child("instructionsText", friends.menuObj.transform, false));

		// The join offers: one prompt per display mode, under their controller; only the death menu's
		// prompt joins through that menu. An offer slides in and out of a shown prompt, so its dismiss
		// button is not one the back key presses.
		JoinGamePromptController prompts = game.GetComponentInChildren<JoinGamePromptController>(true);
		foreach (string name in new[] { "startPrompt", "bottomPrompt", "deathPrompt" })
		{
			JoinGamePrompt p = Wiring.Add<JoinGamePrompt>(name, prompts.transform);
			p.gameObject.AddComponent<Animator>();
			Wiring.Set(p, "animator", p.GetComponent<Animator>());
			Wiring.Set(p, "playerName", Wiring.Add<Text>("playerName", p.transform));
			Text message = Wiring.Add<Text>("messageText", p.transform);
			message.gameObject.AddComponent<Outline>();
			Wiring.Set(p, "messageText", message);
			Wiring.Set(p, "hideObjs", new GameObject[0]);
			PressButton("dismissButton", p.transform, p.Dismiss);
			// Its clips: an offer slides on and stays until the timeout or Dismiss resets it; the
			// slide off ends in End, which frees the controller for the next offer; a quick clear
			// takes it off at once.
			string slide = name == "bottomPrompt" ? "BottomMessage" : "SideMessage";
			Clip.Add(p.gameObject, "NewGame", float.PositiveInfinity, null, slide + "_SlideOn", slide + "_Idle");
			Clip.Add(p.gameObject, "Reset", 0.5f, "End", slide + "_SlideOff", slide + "_Idle");
			Clip.Add(p.gameObject, "QuickClear", 0f, null, slide + "_Idle", slide + "_Idle");
			if (name != "deathPrompt")
			{
				Wiring.SetNone(p, "deathMenu");
			}
			Wiring.Set(prompts, name, p);
		}
	}

	/// <summary>
	/// A friend row prototype (inactive): name, join button, info line and the button's text.
	/// </summary>
	static FriendEntry LobbyFriendEntry(Transform parent)
	{
		FriendEntry entry = Wiring.Child("prototypeEntry", parent, false).AddComponent<FriendEntry>();
		Wiring.Set(entry, "nameText", Wiring.Add<Text>("nameText", entry.transform));
		GameObject join = Wiring.Child("joinButton", entry.transform, false);
		join.AddComponent<Button>().onClick.AddListener(entry.Join);
		Wiring.Set(entry, "joinButton", join);
		Wiring.Set(entry, "buttonText", Wiring.Add<Text>("buttonText", join.transform));
		Wiring.Set(entry, "infoText", Wiring.Add<Text>("infoText", entry.transform));
		return entry;
	}

	/// <summary>
	/// Hidden dividers with their labels, given as field name and label pairs.
	/// </summary>
	static void LobbyDividers(MonoBehaviour list, Transform parent, params string[] namesAndLabels)
	{
		for (int i = 0; i < namesAndLabels.Length; i += 2)
		{
			GameObject divider = Wiring.Child(namesAndLabels[i], parent, false);
			divider.AddComponent<Text>().text = namesAndLabels[i + 1];
			Wiring.Set(list, namesAndLabels[i], divider);
		}
	}
}
