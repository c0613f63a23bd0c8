using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Online play and teams: on the start menu the "OnlineMode" panel beside the "OfflineMode" one
/// (showing one of them switches the play mode, as the game's panels do), the connection overlay
/// with its prompts and reconnect button; in the battle maps the team HUD: the teammate list and
/// the edge markers on the HUD canvas, the minimap on the gameplay HUD, the teammates' colours and
/// the spectate panel with its label and its previous / next buttons.
/// </summary>
public static partial class Scenes
{
	static readonly Color[] TeammateColors = { new Color(1f, 0.85f, 0.2f), new Color(0.3f, 0.8f, 1f), new Color(1f, 0.45f, 0.75f), new Color(0.5f, 1f, 0.4f) };

	static partial void WireOnline(GameObject game, GameObject canvas)
	{
		Transform start = canvas.GetComponentInChildren<MenusManager>(true).menus[0].menuObj.transform;
		Wiring.Child("OnlineMode", start, false).AddComponent<OnlineMode>();

		// The overlay's prompts lie on its own canvas, shown while one of them is up.
		ConnectionOverlay overlay = game.GetComponentInChildren<ConnectionOverlay>(true);
		GameObject overlayCanvas = Wiring.Child("ConnectionCanvas", overlay.transform, false);
		Wiring.Set(overlay, "canvas", overlayCanvas);
		GameObject[] prompts = new GameObject[4];
		string[] names = { "connectivityPrompt", "joinFailPrompt", "connectingPrompt", "loadingPrompt" };
		for (int i = 0; i < names.Length; i++)
		{
			prompts[i] = Wiring.Child(names[i], overlayCanvas.transform, false);
			prompts[i].AddComponent<CanvasGroup>();
			Wiring.Set(overlay, names[i], prompts[i]);
		}
		Wiring.Set(overlay, "joinFailText", Wiring.Add<Text>("joinFailText", prompts[1].transform));
		PhotonConnectButton reconnect = Wiring.Add<PhotonConnectButton>("PhotonConnectButton", prompts[0].transform);
		reconnect.gameObject.AddComponent<Button>().onClick.AddListener(reconnect.OnClick);
		Wiring.Set(reconnect, "connectivityPrompt", prompts[0]);
		Wiring.Set(reconnect, "connectingPrompt", prompts[2]);
	}

	/// <summary>
	/// The team HUD of a battle map, on the HUD built by BuildHud. The HUD canvas gets its rect (the
	/// screen, from the origin), which the edge markers pin to.
	/// </summary>
	static void WireTeamHud(GameObject hud)
	{
		UIManager ui = hud.GetComponent<UIManager>();
		Wiring.Set(ui, "teammateIconColors", TeammateColors);
		RectTransform canvas = hud.GetComponentInChildren<Canvas>(true).gameObject.AddComponent<RectTransform>();
		canvas.pivot = Vector2.zero;
		canvas.sizeDelta = new Vector2(1080f, 1920f);

		TeammateList list = Wiring.Add<TeammateList>("TeammateList", canvas);
		TeammateListEntry[] entries = new TeammateListEntry[TeammateColors.Length];
		for (int i = 0; i < entries.Length; i++)
		{
			// The entry is its icon; the name, number and marks lie on it, and the list shows or
			// hides it whole.
			TeammateListEntry entry = Wiring.Add<TeammateListEntry>("teammate" + (i + 1), list.transform);
			Image icon = entry.gameObject.AddComponent<Image>();
			Wiring.Set(entry, "icon", icon);
			Wiring.Set(entry, "playerName", Wiring.Add<Text>("playerName", icon.transform));
			Text number = Wiring.Add<Text>("number", icon.transform);
			number.text = (i + 1).ToString();
			Wiring.Set(entry, "number", number.gameObject);
			Wiring.Set(entry, "skullIcon", Wiring.Child("skullIcon", icon.transform, false));
			Text spectating = Wiring.Add<Text>("spectatingIcon", icon.transform);
			spectating.text = "SPECTATING";
			spectating.gameObject.SetActive(false);
			Wiring.Set(entry, "spectatingIcon", spectating.gameObject);
			entries[i] = entry;
		}
		Wiring.Set(list, "entries", entries);

		EdgeMarkerController edges = Wiring.Add<EdgeMarkerController>("EdgeMarkers", canvas);
		EdgeMarker[] markers = new EdgeMarker[TeammateColors.Length];
		for (int i = 0; i < markers.Length; i++)
		{
			markers[i] = Wiring.Add<EdgeMarker>("edgeMarker" + (i + 1), edges.transform);
			markers[i].gameObject.AddComponent<Image>();
			markers[i].gameObject.SetActive(false);
		}
		Wiring.Set(edges, "markers", markers);

		MiniMap map = Wiring.Add<MiniMap>("MiniMap", ui.transform.Find("Canvas/Gameplay"));
		foreach (string corner in new[] { "origin", "right", "top" })
		{
			RectTransform point = Wiring.Add<RectTransform>(corner, map.transform);
			point.localPosition = new Vector3(corner == "right" ? 100f : -100f, corner == "top" ? 100f : -100f, 0f);
			Wiring.Set(map, corner, point);
		}
		Image[] icons = new Image[TeammateColors.Length];
		for (int i = 0; i < icons.Length; i++)
		{
			icons[i] = Wiring.Add<Image>("teammateIcon" + (i + 1), map.transform);
		}
		Wiring.Set(map, "teammateIcons", icons);

		Transform spectate = Wiring.Get<CanvasGroup>(ui, "spectateGroup").transform;
		Text label = Wiring.Add<Text>("spectateText", spectate);
		label.text = "SPECTATING";
		Wiring.Set(ui, "spectateText", label);
		GameObject previous = Wiring.Child("spectatePrev", spectate);
		previous.AddComponent<Button>().onClick.AddListener(ui.SpectatePrev);
		GameObject next = Wiring.Child("spectateNext", spectate);
		next.AddComponent<Button>().onClick.AddListener(ui.SpectateNext);
		Wiring.Set(ui, "spectateButtons", new[] { previous, next });
	}
}
