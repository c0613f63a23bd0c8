using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings area of the Menu scene: the settings panel under the start menu (its main frame,
/// info and help panels and the three switches), the store page and leaderboards buttons, and the
/// cloud backup prompt and message of GameController, and the sign-in window. Panels carry a
/// CanvasGroup so that the host's screen lists them while they are shown.
/// </summary>
public static partial class Scenes
{
	static partial void WireSettings(GameObject game, GameObject canvas)
	{
		Transform start = canvas.GetComponentInChildren<MenuStart>(true).menuObj.transform;
		SettingsMenu settings = start.GetComponentInChildren<SettingsMenu>(true);
		GameObject background = SettingsPanel("settingsBG", settings.transform, false);
		GameObject mainFrame = SettingsPanel("mainFrame", background.transform, true);
		Wiring.Set(settings, "settingsBG", background);
		Wiring.Set(settings, "mainFrame", mainFrame);
		Wiring.Set(settings, "info", SettingsPanel("info", background.transform, false));
		Wiring.Set(settings, "help", SettingsPanel("help", background.transform, false));
		DismissButton(background.transform, 2, settings.Dismiss);
		foreach (string toggle in new[] { "soundToggle", "aimAssistToggle", "inviteToggle" })
		{
			Wiring.Set(settings, toggle + "Anim", Wiring.Add<Animation>(toggle, mainFrame.transform));
		}
		Wiring.Add<StorePageButton>("StorePageButton", mainFrame.transform);
		Wiring.Add<LeaderboardsButton>("LeaderboardsButton", start);

		GameController controller = game.GetComponent<GameController>();
		foreach (string cloud in new[] { "cloudPrompt", "cloudMessage" })
		{
			GameObject panel = SettingsPanel(cloud, canvas.transform, false);
			Wiring.Set(controller, cloud, panel);
			Wiring.Set(controller, cloud + "Text", Wiring.Add<Text>(cloud + "Text", panel.transform));
		}
		SignInBG signIn = SettingsPanel("SignInBG", canvas.transform, false).AddComponent<SignInBG>();
		DismissButton(signIn.transform, 2, signIn.Dismiss);
	}

	static GameObject SettingsPanel(string name, Transform parent, bool active)
	{
		GameObject panel = Wiring.Child(name, parent, active);
		panel.AddComponent<CanvasGroup>();
		return panel;
	}
}
