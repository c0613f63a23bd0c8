/*
 * Holds game tuning values and social content that are downloaded at startup, keeping them in
 * static fields that other classes read. Awake installs default Settings and an empty Social, then
 * Start forces one settings download and one social download. Each download runs as a coroutine
 * that swaps in the parsed result only when the request has no error and parsing returns non-null.
 * CurrentSettings picks the per-room copy while in a Photon room and the downloaded or default
 * copy otherwise. After social content arrives, the news panel is rebuilt, then either an update
 * prompt or the first unseen alert is shown, and dismissals are kept in PlayerPrefs so later runs
 * skip what was already seen.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using System;

public class ServerSideSettings : MonoBehaviour
{
	/// <summary>
	/// Public fields are the JSON keys written and read through JsonUtility by ToJson and FromJson,
	/// and the whole object is replaced rather than edited when new values arrive.
	/// </summary>
	[Serializable]
	public class Settings
	{
		public float pistolDamageMultiplier = 1f;
		public float smgDamageMultiplier = 1f;
		public float shotgunDamageMultiplier = 1f;
		public float rifleDamageMultiplier = 1f;

		public float weaponDropRate = 2.2f;
		public float clothingDropRate = 3f;
		public float consumableDropRate = 2f;

		public float pistolDropRate = 0.7f;
		public float smgDropRate = 3f;
		public float shotgunDropRate = 2f;
		public float rifleDropRate = 1f;

		public float backpackDropRate = 1.2f;
		public float shoesDropRate = 0.22f;
		public float beltDropRate = 0.75f;
		public float legArmorDropRate = 0.75f;
		public float maskDropRate = 0.4f;
		public float headArmorDropRate = 0.4f;
		public float jacketDropRate = 0.5f;
		public float bodyArmorDropRate = 0.5f;
		public float glovesDropRate = 0.3f;

		public float ammoDropRate = 1f;
		public float healthDropRate = 2f;
		public float grenadeDropRate = 2f;

		public int extra_numDrops = 0;
		public float extra_weaponDropRate = 1f;
		public float extra_clothingDropRate = 3f;
		public float extra_consumableDropRate = 2f;

		public float extra_commonDropRate = 3f;
		public float extra_uncommonDropRate = 2f;
		public float extra_rareDropRate = 1f;

		public string[] itemBlacklist = new string[0];

		public float[] zoneDamages = new float[] { 0.01f, 0.018f, 0.025f, 0.04f, 0.08f, 0.12f, 0.20f };
		public float[] zoneStartTimes = new float[] { 30, 20f, 20f, 30f, 45f, 45f };
		public float[] zoneShrinkTimes = new float[] { 30, 25f, 20f, 15f, 10f };
		public float[] zoneRadii = new float[] { 120, 80, 60, 32, 12, 6, 3, 0 };

		public float onlineMatchmakingLength = 20f;
		public float offlineMatchmakingLength = 8f;
		public int maxPlayers = 14;
		public int maxAiPlayers = 13;

		public int maxPlayers_map1 = 16;
		public int maxAiPlayers_map1 = 15;
		public int maxPlayers_map2 = 16;
		public int maxAiPlayers_map2 = 15;
		public int maxPlayers_map3 = 16;
		public int maxAiPlayers_map3 = 15;
		public int maxPlayers_map4 = 16;
		public int maxAiPlayers_map4 = 15;

		public bool doJoinPrompts = true;

		/// <summary>
		/// Pairs of strings swapped in the JSON text: ToJson replaces each pair's first entry with
		/// its second, and FromJson applies the reverse before parsing; with the array empty, both
		/// are plain JsonUtility calls.
		/// </summary>
		private static string[][] obfuscators = new string[][]
		{
		};

		public string ToJson()
		{
			string json = JsonUtility.ToJson (this, true);
			foreach (var ob in obfuscators)
			{
				json = json.Replace (ob[0], ob[1]);
			}
			return json;
		}

		/// <summary>
		/// ParseRoomSettings parses with JsonUtility directly, so room JSON gets no replacement
		/// pass from this method.
		/// </summary>
		public static Settings FromJson(string json)
		{
			foreach (var ob in obfuscators)
			{
				json = json.Replace (ob[1], ob[0]);
			}
			return JsonUtility.FromJson<Settings> (json);
		}

		public bool UsePopupAds()
		{
			return pa;
		}

		/// <summary>
		/// True only when the running game version exactly matches one entry of sms, compared
		/// ordinally and case-sensitively; with the default list, a client reporting "gr1.06" gets
		/// true and any other version gets false.
		/// </summary>
		public bool UseStealthMode()
		{
			if (sms == null || sms.Length == 0)
			{
				return false;
			}
			else
			{
				string currentVersion = NetworkManagerWiz.Instance ().GameVersion ();
				foreach (string v in sms)
				{
					if (string.Equals (v, currentVersion))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Smallest SOLO capacity over level indexes 0 to 3, starting from a ceiling of 100. It
		/// reads through CurrentSettings, so inside a room the room copy's caps apply; with the
		/// defaults every map gives 16, so it returns 16.
		/// </summary>
		public int MaxGameLobbyCapacity()
		{
			int minPlayers = 100;
			for (int i = 0; i < 4; i++)
			{
				minPlayers = Mathf.Min(
					minPlayers,
					ServerSideSettings.CurrentSettings().MaxPlayers(i, GameType.SOLO)
				);
			}
			return minPlayers;
		}

		/// <summary>
		/// Picks the level's cap, with any level other than MAP2 to MAP4 using the map1 value, then
		/// rounds down to whole teams: DUO to a multiple of 2, SQUAD to a multiple of 4, other
		/// types unchanged. Example: a cap of 15 gives 14 for DUO and 12 for SQUAD.
		/// </summary>
		public int MaxPlayers(int forLevel, GameType andGameType)
		{
			int max = maxPlayers_map1;
			switch ((Level)forLevel)
			{
				case Level.MAP2:
					max = maxPlayers_map2;
					break;
				case Level.MAP3:
					max = maxPlayers_map3;
					break;
				case Level.MAP4:
					max = maxPlayers_map4;
					break;
				default:
					break;
			}
			if (andGameType == GameType.DUO)
			{
				max = Mathf.FloorToInt (max / 2f) * 2;
			}
			else if (andGameType == GameType.SQUAD)
			{
				max = Mathf.FloorToInt (max / 4f) * 4;
			}
			return max;
		}

		/// <summary>
		/// Same level mapping as MaxPlayers but with no team rounding.
		/// </summary>
		public int MaxAiPlayers(int forLevel)
		{
			switch ((Level)forLevel)
			{
				case Level.MAP2:
					return maxAiPlayers_map2;
				case Level.MAP3:
					return maxAiPlayers_map3;
				case Level.MAP4:
					return maxAiPlayers_map4;
				default:
					return maxAiPlayers_map1;
			}
		}

		public bool ShouldShowXmasOffer()
		{
			return shouldShowXmasOffer;
		}

		public bool closeFullRooms = true;

		public bool resurrect = true;
		public bool closeOnResurrect = false;
		public bool safeResurrect = true;

		public bool forceSpawns = true;
		public bool safeForceSpawns = true;

		public bool masterLootRecovery = true;
		public bool otherLootRecovery = true;
		public bool safeLootRecovery = true;

		public float healAmount = 0.4f;
		public bool pa = false;
		public bool sm = true;
		public bool sm2 = true;
		/// <summary>
		/// Version strings that UseStealthMode compares against the running version.
		/// </summary>
		public string[] sms = new [] { "gr1.06" };

		public bool crossPlay = true;

		public float hitSpeedPenalty = 0.3f;
		public bool shouldShowXmasOffer = false;

		public bool lootSetupRecovery = true;
		public bool lootSetupRecovery_onJoin = true;

	    public bool ammoRecovery = true;

	    public bool networkKeepAlive = true;
	    public bool chatKeepAlive = true;

	    public bool allowTeamBasedModes = true;
	}

	/// <summary>
	/// Social content payload of news, alerts and an optional update prompt, serialized with
	/// JsonUtility.
	/// </summary>
	[System.Serializable]
	public class Social
	{
		[Serializable]
		public class News
		{
			public int id;
			/// <summary>
			/// Instant used by code; date carries the same instant through JSON as a file-time
			/// long, converted by Social.ToJson and Social.FromJson.
			/// </summary>
			public System.DateTime _date;

			public long date;
			public Localizer.Entry title;
			public Localizer.Entry body;

			/// <summary>
			/// Builds rich text: translated title, a size-12 age label, then the translated body at
			/// size 20. The age is whole days since _date by UnbiasedTime: zero or negative shows
			/// Today, 1 shows Yesterday, and 5 shows "(5 days ago)".
			/// </summary>
			public string Stringify()
			{
				DateTime now = UnbiasedTime.Instance.Now();
				TimeSpan daysAgo = now.Subtract(_date);

				string timeText;
				if (daysAgo.Days <= 0)
				{
					timeText = "(Today)";
				}
				else if (daysAgo.Days == 1)
				{
					timeText = "(Yesterday)";
				}
				else
				{
					timeText = string.Format("({0} days ago)", daysAgo.Days);
				}

				return string.Format("{0} <size=12>{1}</size>\n\n{2}\n",
					Localizer.Translate(title),
					timeText,
					string.Format("<size=20>{0}</size>",
						Localizer.Translate(body)));
			}
		}

		[Serializable]
		public class Alert
		{
			public int		id;
			public Localizer.Entry	title;
			public Localizer.Entry	body;
			public string[]		gameVersions;
		}

		[Serializable]
		public class UpdatePrompt
		{
			public string version;
			public Localizer.Entry title;
			public Localizer.Entry body;
		}

		public News[]		news;
		public Alert[]		alerts;
		public UpdatePrompt	updatePrompt;

		/// <summary>
		/// Refreshes each news item's file-time date from _date before serializing; null items are
		/// skipped, but the news array itself must be non-null for the loop.
		/// </summary>
		public string ToJson()
		{
			foreach (News n in news)
			{
				if (n != null)
				{
					n.date = n._date.ToFileTime();
				}
			}

			return JsonUtility.ToJson(this, true);
		}

		/// <summary>
		/// Rebuilds _date on every non-null news item and returns null when JsonUtility does.
		/// </summary>
		public static Social FromJson(string json)
		{
			Social s = JsonUtility.FromJson<Social>(json);

			if (s != null && s.news != null)
			{
				foreach (News n in s.news)
				{
					if (n != null)
					{
						n._date = System.DateTime.FromFileTime(n.date);
					}
				}
			}

			return s;
		}
	}

	private static ServerSideSettings _instance;

	/// <summary>
	/// Downloaded or default settings, replaced as a whole by each successful fetch.
	/// </summary>
	public static Settings settings;
	/// <summary>
	/// Settings in force inside a room, set by ParseRoomSettings; it starts as the same object as
	/// settings, and a later fetch replaces settings without changing this field.
	/// </summary>
	public static Settings roomSettings;

	public static Social social;

	// Wait 5 minutes between auto fetches
	const float fetchLimitSeconds = 300;

	/// <summary>
	/// Time.time when the last fetch started; starting at 0, an unforced call fetches only after
	/// 300 seconds of play time.
	/// </summary>
	float lastFetchTime;

	const string settingsUrl = "https://config.example/GunsRoyale/settings.json";
	const string socialUrl = "https://config.example/GunsRoyale/social.json";

	/// <summary>
	/// Installs defaults so readers have values before any download finishes; DontDestroyOnLoad
	/// keeps this object and its coroutines alive across scene loads.
	/// </summary>
	void Awake()
	{
		_instance = this;
		settings = new Settings();
		roomSettings = settings;
		social = new Social();

		DontDestroyOnLoad(gameObject);
	}

	public static ServerSideSettings Instance()
	{
		return _instance;
	}

    /// <summary>
    /// Never returns null: when both static copies are null, a fresh default Settings is returned.
    /// </summary>
    public static Settings CurrentSettings()
    {
        if (PhotonNetwork.inRoom && ServerSideSettings.roomSettings != null)
        {
            return ServerSideSettings.roomSettings;
        }
        else if (ServerSideSettings.settings != null)
        {
            return ServerSideSettings.settings;
        }
        else
        {
            return new Settings();
        }
    }

    /// <summary>
    /// If parsing yields null, the room falls back to the current global settings object.
    /// </summary>
    public static void ParseRoomSettings(string settingsJson)
    {
        Settings newSettings = JsonUtility.FromJson<Settings>(settingsJson);
        if (newSettings != null)
        {
            ServerSideSettings.roomSettings = newSettings;
        }
        else
        {
            ServerSideSettings.roomSettings = ServerSideSettings.settings;
        }
    }

    void Start ()
	{
		FetchSettings (true);
		FetchSocial ();
	}

	/// <summary>
	/// Allows one unforced download per 300 seconds, stamped when the request starts rather than
	/// when it ends. Example: a fetch at 10s means an unforced call at 200s does nothing, while one
	/// at 311s starts another.
	/// </summary>
	public void FetchSettings(bool force=false)
	{
		if (force || Time.time > lastFetchTime + fetchLimitSeconds)
		{
			StartCoroutine (_fetchSettings ());
			lastFetchTime = Time.time;
		}
	}

	IEnumerator _fetchSettings()
	{
		Dictionary<string, string> headers = new Dictionary<string, string> ();
		headers.Add ("Cache-Control", "no-cache, no-store, must-revalidate");
		headers.Add ("Pragma", "no-cache");
		headers.Add ("Expires", "0");
		// The headers and a random query value ask caches not to serve a stored copy; the one-byte
		// body makes WWW send a POST rather than a GET.
		WWW www = new WWW (settingsUrl + "?t=" + UnityEngine.Random.value, new byte[1], headers);
	    {
	        yield return www;
	        if (!string.IsNullOrEmpty(www.error))
	        {
	        	// Failed, use defaults
	            www.Dispose();
	        }
	        else
	        {
	            // A null parse keeps the previous settings; a successful one also passes the
	            // inverse of crossPlay to SplitPlay, so crossPlay false turns split play on.
	            Settings newSettings = Settings.FromJson(www.text);
	            if (newSettings != null)
	            {
	                ServerSideSettings.settings = newSettings;
					NetworkManagerWiz.Instance ().SplitPlay (!ServerSideSettings.settings.crossPlay);
	            }
	            www.Dispose();
	        }
	    }
	}

	/// <summary>
	/// Unlike FetchSettings, this starts a download on every call, with no throttle.
	/// </summary>
	public void FetchSocial ()
	{
		StartCoroutine (_fetchSocial ());
	}

	IEnumerator _fetchSocial()
	{
		Dictionary<string, string> headers = new Dictionary<string, string> ();
		headers.Add ("Cache-Control", "no-cache, no-store, must-revalidate");
		headers.Add ("Pragma", "no-cache");
		headers.Add ("Expires", "0");
		WWW www = new WWW (socialUrl + "?t=" + UnityEngine.Random.value, new byte[1], headers);
		{
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				// Failed, defaults
				www.Dispose();
			}
			else
			{
				Social newSocial = Social.FromJson (www.text);
				if (newSocial != null)
				{
					ServerSideSettings.social = newSocial;
					// News is refreshed first; alerts are shown only when no update prompt was
					// opened, and dismissing the prompt runs them later.
					UpdateNews ();
					if (!DoUpdatePrompts ())
					{
						DoAlerts ();
					}
				}
				www.Dispose();
			}
		}
	}

	[SerializeField]
	GameObject updateWindow;

	[SerializeField]
	Text updateTitle;

	[SerializeField]
	Text updateBody;

	/// <summary>
	/// Kept in memory only, so the prompt can appear again after the app restarts.
	/// </summary>
	bool dismissedThisRun = false;

	/// <summary>
	/// Shows the window only when version, title and body are present and the server version number
	/// is higher. Both strings drop leading g and r characters and parse as floats: game "gr1.06"
	/// against server "gr1.1" compares 1.06 to 1.1, so it shows. Returns whether the window was
	/// opened.
	/// </summary>
	public bool DoUpdatePrompts()
	{
		if (!dismissedThisRun && social != null && social.updatePrompt != null)
		{
			Social.UpdatePrompt nuUpdatePrompt = social.updatePrompt;

			float gameVersion;
			float serverVersion;
			if (!string.IsNullOrEmpty (nuUpdatePrompt.version) &&
			   nuUpdatePrompt.title != null &&
			   nuUpdatePrompt.body != null &&
			   float.TryParse (NetworkManagerWiz.Instance().GameVersion().TrimStart (new char[]{'g', 'r'}), out gameVersion) &&
			   float.TryParse (nuUpdatePrompt.version.TrimStart (new char[]{'g', 'r'}), out serverVersion) &&
			   serverVersion > gameVersion)
			{
				updateTitle.text = Localizer.Translate (nuUpdatePrompt.title);
				updateBody.text = string.Format ("\n{0}", Localizer.Translate (nuUpdatePrompt.body));

				updateWindow.SetActive (true);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// After closing, and optionally opening the store page, waits half a second and then runs the
	/// alert pass the prompt held back.
	/// </summary>
	public void DismissUpdatePrompt(bool goToStore)
	{
		dismissedThisRun = true;

		SoundManager.PlaySound2D (GameSound.Menu_Forward, 1f);

		updateWindow.SetActive (false);

		if (goToStore)
		{
			Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.gunsroyale");
		}

		StartCoroutine (WaitThenDoAlerts ());
	}

	[SerializeField]
	GameObject alertWindow;

	[SerializeField]
	Text alertTitle;

	[SerializeField]
	Text alertBody;

	/// <summary>
	/// Id of the alert on screen, -1 before any is shown; DismissAlert saves it.
	/// </summary>
	int currentAlertId = -1;

	public void DoAlerts()
	{
		if (social != null && social.alerts != null && social.alerts.Length > 0)
		{
			// A sorted copy by ascending id, so the lowest qualifying id shows first and at most
			// one window opens per call. Example: with 3 dismissed and alerts 2, 5, 4, alert 4
			// shows, then 5 after it is dismissed.
			List<Social.Alert> nuAlerts = new List<Social.Alert> (social.alerts);
			nuAlerts.Sort (delegate(Social.Alert a1, Social.Alert a2) {
				return a1.id.CompareTo (a2.id);
			});
			// Defaults to -1 when nothing was dismissed, so any id of 0 or more qualifies.
			int dismissedAlertId = PlayerPrefs.GetInt ("dismissedAlertId", -1);
			foreach (Social.Alert a in nuAlerts)
			{
				// Only alerts with an id above the last dismissed one are shown, one at a time, and
				// only on the game versions an alert lists (every version when it lists none).
				if (a.id > dismissedAlertId && (a.gameVersions == null || a.gameVersions.Length == 0 || Array.IndexOf (a.gameVersions, NetworkManagerWiz.Instance ().GameVersion ()) >= 0))
				{
					currentAlertId = a.id;

					alertTitle.text = Localizer.Translate (a.title);
					alertBody.text = string.Format ("\n{0}", Localizer.Translate (a.body));

					alertWindow.SetActive (true);
					break;
				}
			}
		}
	}

	public void DismissAlert()
	{
		alertWindow.SetActive (false);

		// Saves only a higher id, so the stored value never goes down.
		if (currentAlertId > PlayerPrefs.GetInt ("dismissedAlertId", -1))
		{
			PlayerPrefs.SetInt ("dismissedAlertId", currentAlertId);
		}
		StartCoroutine (WaitThenDoAlerts ());
	}

	/// <summary>
	/// The half-second wait separates one window closing from the next opening.
	/// </summary>
	IEnumerator WaitThenDoAlerts()
	{
		yield return new WaitForSeconds (0.5f);
		DoAlerts ();
	}

	[SerializeField]
	GameObject newsNotification;

	[SerializeField]
	Text notificationCount;

	[SerializeField]
	Text newsBody;

	/// <summary>
	/// Highest news id in the latest content, saved to PlayerPrefs only by MarkNewsRead.
	/// </summary>
	int highestNewsId = -1;

	/// <summary>
	/// Lists news newest-first by _date and counts items whose id is above the saved highestNewsId
	/// as unread; the badge shows that count or hides at zero. Example: saved 7 and items 6, 8, 9
	/// gives 2 unread and highestNewsId 9.
	/// </summary>
	public void UpdateNews()
	{
		if (social != null && social.news != null && social.news.Length > 0)
		{
			List<Social.News> nuNews = new List<Social.News> (social.news);
			// Sort descending, newest first
			nuNews.Sort (delegate(Social.News n1, Social.News n2) {
				return System.DateTime.Compare (n2._date, n1._date);
			});

			// Starting from the saved value keeps highestNewsId from falling below it.
			highestNewsId = PlayerPrefs.GetInt ("highestNewsId", -1);
			foreach (Social.News n in nuNews)
			{
				if (n.id > highestNewsId)
				{
					highestNewsId = n.id;
				}
			}

			string text = "\n";
			foreach(Social.News n in nuNews)
			{
				text = string.Format ("{0}{1}\n", text, n.Stringify ());
			}

			newsBody.text = text;

			int seenUpTo = PlayerPrefs.GetInt ("highestNewsId", -1);
			int unreadCount = 0;
			foreach (Social.News n in nuNews)
			{
				if (n.id > seenUpTo)
				{
					unreadCount++;
				}
			}
			if (unreadCount > 0)
			{
				newsNotification.SetActive (true);
				notificationCount.text = unreadCount.ToString ();
			}
			else
			{
				newsNotification.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Acts only while the badge is visible; saving the id stops the same items counting as unread
	/// on the next UpdateNews.
	/// </summary>
	public void MarkNewsRead()
	{
		if (newsNotification.activeSelf)
		{
			newsNotification.SetActive (false);

			if (highestNewsId > PlayerPrefs.GetInt ("highestNewsId", -1))
			{
				PlayerPrefs.SetInt ("highestNewsId", highestNewsId);
			}
		}
	}
}
