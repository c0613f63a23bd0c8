using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The scene registry: each scene holds only the objects and references the game's code looks up;
/// art is a blank placeholder. The scene data that Unity keeps in the editor (the string table, the
/// prefab catalogue) is read from src/Data.
/// </summary>
public static partial class Scenes
{
	static bool registered;

	public static void Register()
	{
		if (registered)
		{
			return;
		}
		registered = true;
		SceneManager.Register("Menu", BuildMenu);
		SceneManager.Register("Empty", () => { });
		RegisterMatchScenes();
		RegisterPrefabs();
	}

	/// <summary>
	/// A file of src/Data, found from the program's folder upwards.
	/// </summary>
	public static string Data(string name)
	{
		for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
		{
			string path = Path.Combine(d.FullName, "src", "Data", name);
			if (File.Exists(path))
			{
				return File.ReadAllText(path);
			}
		}
		throw new FileNotFoundException("src/Data/" + name);
	}

	// The battle maps, the tutorial and the Resources prefabs (MatchScenes.cs, Prefabs.cs).
	static partial void RegisterMatchScenes();
	static partial void RegisterPrefabs();

	static T Add<T>(GameObject go) where T : Component
	{
		return go.AddComponent<T>();
	}

	static void BuildMenu()
	{
		GameObject game = new GameObject("Game");
		GameObject canvas = Wiring.Child("Canvas", game.transform);
		canvas.AddComponent<Canvas>();

		Add<GameController>(game);
		Localizer localizer = Add<Localizer>(Wiring.Child("Localizer", game.transform));
		JsonUtility.FromJsonOverwrite(Data("Strings.json"), localizer);
		PrefabFactory factory = Add<PrefabFactory>(Wiring.Child("PrefabFactory", game.transform));
		PrefabCatalogue.Load(factory, Data("PrefabCatalogue.json"));
		foreach (Type t in new[] { typeof(SoundManager), typeof(ServerSideSettings), typeof(MissionsManager), typeof(TrophiesManager),
			typeof(NetworkManagerWiz), typeof(LobbyManager), typeof(ConnectionOverlay), typeof(JoinGamePromptController), typeof(AdController),
			typeof(Ogury), typeof(Purchaser), typeof(WizTimer), typeof(SocialPrize), typeof(ArSupportWrapper), typeof(MenuArena), typeof(SoldierStand),
			typeof(HighScoreSnapshot), typeof(ShareSnapshot), typeof(Emailer), typeof(Notifications) })
		{
			Wiring.Child(t.Name, game.transform).AddComponent(t);
		}
		Add<CurrencyUI>(Wiring.Child("CurrencyUI", canvas.transform)).gameObject.AddComponent<Animation>();

		MenusManager menus = Add<MenusManager>(Wiring.Child("MenusManager", canvas.transform));
		menus.menus = new Menu[]
		{
			MakeMenu<MenuStart>(canvas, MenuType.START),
			MakeMenu<MenuJoin>(canvas, MenuType.MORE),
			MakeMenu<MenuCharacter>(canvas, MenuType.CHARACTER),
			MakeMenu<MenuMatchOverMP>(canvas, MenuType.COUNT),
			MakeMenu<MenuFriends>(canvas, MenuType.FRIENDS),
			MakeMenu<MenuLevelSelectMP>(canvas, MenuType.SETTINGS),
			MakeMenu<MenuArSetup>(canvas, MenuType.EULA),
		};
		Transform start = menus.menus[0].menuObj.transform;
		foreach (Type t in new[] { typeof(TitleAnim), typeof(VersionAndPlayers), typeof(TipsManager), typeof(RateUsPrompt), typeof(SettingsMenu),
			typeof(TutBut), typeof(PerkPrompt), typeof(GameModeSelect), typeof(DifficultySelect), typeof(MissionsUI), typeof(RewardBox),
			typeof(MatchmakingPanel), typeof(StatsWindow), typeof(BestScoresUI), typeof(SpecialOfferTimer), typeof(OfflineMode) })
		{
			Wiring.Child(t.Name, start).AddComponent(t);
		}
		start.Find("SpecialOfferTimer").gameObject.AddComponent<Text>();
		start.Find("TitleAnim").gameObject.AddComponent<TitleClip>();

		// The update and alert windows are shown by ServerSideSettings and faded in by the title.
		ServerSideSettings settings = game.GetComponentInChildren<ServerSideSettings>();
		TitleAnim titleAnim = start.GetComponentInChildren<TitleAnim>(true);
		foreach (string window in new[] { "update", "alert" })
		{
			CanvasGroup group = Wiring.Child(window + "Window", canvas.transform, false).AddComponent<CanvasGroup>();
			Wiring.Set(titleAnim, window + "Window", group);
			Wiring.Set(settings, window + "Window", group.gameObject);
			Wiring.Set(settings, window + "Title", Wiring.Add<Text>(window + "Title", group.transform));
			Wiring.Set(settings, window + "Body", Wiring.Add<Text>(window + "Body", group.transform));
		}
		RateUsPrompt rateUs = start.GetComponentInChildren<RateUsPrompt>(true);
		GameObject ratePrompt = Wiring.Child("ratePrompt", rateUs.transform, false);
		ratePrompt.AddComponent<CanvasGroup>();
		Wiring.Set(rateUs, "prompt", ratePrompt);
		Wiring.Set(titleAnim, "ratePrompt", ratePrompt);
		// The back key presses the dismiss button of the window on top (the windows over the prompt).
		DismissButton(ratePrompt.transform, 1, rateUs.PressedNo);
		DismissButton(canvas.transform.Find("updateWindow"), 3, () => settings.DismissUpdatePrompt(false));
		DismissButton(canvas.transform.Find("alertWindow"), 3, settings.DismissAlert);

		// The character and friends menus' back buttons switch to the start menu; the AR setup's
		// cancels it. The start menu's AR button opens the AR setup, and the launch hides it without AR.
		foreach (Menu menu in new[] { menus.menus[2], menus.menus[4] })
		{
			Button back = DismissButton(menu.menuObj.transform, 0);
			back.onClick.AddListener(SwitchButton(back, MenuType.START).OnClick);
		}
		MenuArSetup arSetup = (MenuArSetup)menus.menus[6];
		Wiring.Set(arSetup, "dismissButton", DismissButton(arSetup.menuObj.transform, 0, arSetup.Cancel).gameObject);
		Button arButton = PressButton("arModeButton", start);
		SwitchButton(arButton, MenuType.EULA);
		ArModeButton arMode = arButton.gameObject.AddComponent<ArModeButton>();
		arButton.onClick.AddListener(arMode.OnPressed);
		Wiring.Set(arSetup, "arModeButton", arMode);
		Wiring.Set(game.GetComponent<GameController>(), "arModeButton", arButton.gameObject);

		// The news board on the start menu with its unread badge, and the matchmaking panel that
		// MenusManager.OpenMatchmakingMenu opens over it.
		GameObject badge = Wiring.Child("newsNotification", start, false);
		Wiring.Set(settings, "newsNotification", badge);
		Wiring.Set(settings, "notificationCount", Wiring.Add<Text>("notificationCount", badge.transform));
		Wiring.Set(settings, "newsBody", Wiring.Add<Text>("newsBody", start));
		GameObject matchmaking = start.Find("MatchmakingPanel").gameObject;
		matchmaking.SetActive(false);
		matchmaking.AddComponent<CanvasGroup>();
		Wiring.Set(menus, "matchmakingPanelObj", matchmaking);
		// The window that confirms a reward or an unlock.
		ConfirmationWindow confirmation = Wiring.Add<ConfirmationWindow>("ConfirmationWindow", canvas.transform);
		GameObject confirmWindow = Wiring.Child("window", confirmation.transform, false);
		Wiring.Set(confirmation, "window", confirmWindow);
		Wiring.Set(confirmation, "text", Wiring.Add<Text>("confirmationText", confirmWindow.transform));

		WireCharacter(game, canvas);
		WireShop(game, canvas);
		WireMissions(game, canvas);
		WireSettings(game, canvas);
		WireLobby(game, canvas);
		WireMatch(game, canvas);
		WireOnline(game, canvas);
		Wiring.Fill(game);
	}

	// Each menu area's own objects and references, one file each.
	static partial void WireCharacter(GameObject game, GameObject canvas);
	static partial void WireShop(GameObject game, GameObject canvas);
	static partial void WireMissions(GameObject game, GameObject canvas);
	static partial void WireSettings(GameObject game, GameObject canvas);
	static partial void WireLobby(GameObject game, GameObject canvas);
	static partial void WireOnline(GameObject game, GameObject canvas);

	/// <summary>
	/// The launch as the player sees it: the "Menu" scene loaded, its first frame run, then the
	/// application gaining focus, which Unity sends to every script at launch.
	/// </summary>
	public static void Launch()
	{
		Register();
		SceneManager.LoadNow("Menu");
		Engine.Frame();
		Engine.Broadcast("OnApplicationFocus", true);
	}

	// A window's dismiss button; the back key presses the shown one of highest priority: a menu's (0),
	// the rate-us prompt's (1), a window's over a menu (2), the update and alert windows' (3).
	static Button DismissButton(Transform window, int priority, params UnityEngine.Events.UnityAction[] presses)
	{
		Button button = PressButton("dismissButton", window, presses);
		button.gameObject.AddComponent<BackButton>().priority = priority;
		return button;
	}

	// A button whose click makes the presses in turn.
	static Button PressButton(string name, Transform parent, params UnityEngine.Events.UnityAction[] presses)
	{
		Button button = Wiring.Add<Button>(name, parent);
		foreach (UnityEngine.Events.UnityAction press in presses)
		{
			button.onClick.AddListener(press);
		}
		return button;
	}

	// A MenuSwitchButton on the button, set to open the menu of that type.
	static MenuSwitchButton SwitchButton(Button button, MenuType type)
	{
		MenuSwitchButton menuSwitch = button.gameObject.AddComponent<MenuSwitchButton>();
		Wiring.Set(menuSwitch, "menuType", type);
		return menuSwitch;
	}

	static Menu MakeMenu<T>(GameObject canvas, MenuType type) where T : Menu
	{
		T menu = Add<T>(Wiring.Child(typeof(T).Name, canvas.transform));
		menu.menuType = type;
		menu.menuObj = Wiring.Child("Panel", menu.transform, false);
		return menu;
	}
}
