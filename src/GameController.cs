/*
 * Keeps the player's persistent profile (coins, gems, upgrade levels, match counters, settings and
 * stats) in static fields that Awake loads from PlayerPrefs and that the static mutators write
 * back one value at a time, with a flush to disk on quit, focus loss or pause. The cloud panel
 * flow goes from button press to Social authentication, then to a confirmation prompt whose accept
 * callback is held in cloudPromptAcceptAction, then to StoreSaveState or RestoreSaveState. Each of
 * those sends a WWW request through the AwaitSaveState coroutine and reports the outcome in the
 * message panel. A successful restore overwrites the static fields and their PlayerPrefs entries
 * from the returned record. The class also converts between xp and level using running totals
 * built in Awake, reads friend and lobby invites from deep links, and sends the Escape key to the
 * highest-priority active BackButton.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Text;
using UnityEngine.Networking;
using System.Collections.Generic;
using AppAdvisory.social;

public class GameController : MonoBehaviour
{
	/// <summary>
	/// Awake loads this from the "playerStats" PlayerPrefs string, and uses a new instance with
	/// every counter at zero when nothing parses.
	/// </summary>
	[Serializable]
	public class Stats
	{
		public int onlineFirstPlaces = 0;
		public int onlineSecondPlaces = 0;
		public int onlineThirdPlaces = 0;
		public int onlineKills = 0;
		public int onlineMatches = 0;

		public int offlineEasyWins = 0;
		public int offlineMediumWins = 0;
		public int offlineHardWins = 0;
		public int offlineProWins = 0;
		public int offlineKills = 0;
		public int offlineMatches = 0;
	}

	/// <summary>
	/// Static, so the chosen mode outlives scene loads; it starts as SOLO.
	/// </summary>
	private static GameType _selectedGameType = GameType.SOLO;
	public static GameType SelectedGameType
	{
		get { return _selectedGameType; }
		set { _selectedGameType = value; }
	}

	[SerializeField] private GameObject cloudPrompt;
	[SerializeField] private GameObject cloudMessage;
	[SerializeField] private Text cloudPromptText;
	[SerializeField] private Text cloudMessageText;
	[SerializeField] private BestScoresUI bestScoresUI;

	/// <summary>
	/// On first run Awake stores 1 under each of these ids as a PlayerPrefs key, and picks the
	/// first outfit at random from these shirts and pants.
	/// </summary>
	private string[] defaultUnlockedShirtIds = {"clothing_shirt_001","clothing_shirt_01"};
	private string[] defaultUnlockedPantIds = {"clothing_pants_00","clothing_pants_01"};
	/// <summary>
	/// Pool from which Awake picks defaultHeadId once, the first time no head choice is stored.
	/// </summary>
	private string[] starterHeads = {"male_head_00","male_head_01","male_head_02","male_head_03","female_head_00","female_head_01","female_head_02","female_head_03"};

	/// <summary>
	/// Set by ShowCloudPrompt and run by OnCloudPromptAccept. A later prompt replaces it, and
	/// cancelling leaves it in place without running it.
	/// </summary>
	private Action cloudPromptAcceptAction;

	// The game's backup service: the record of each signed-in account is kept at this URL + its id.
	const string backupUrl = "https://backup.example/saves/";

	/// <summary>
	/// Awake copies this Inspector value into the static below so code without a reference to this
	/// component can read it; the static stays null until Awake runs.
	/// </summary>
	[SerializeField] private Material _arStencilMaterial;
	public static Material arStencilMaterial;

	public void OnBackupUnlockablesPressed()
	{
		SoundManager.PlaySound2D(GameSound.Menu_Forward, 1f);
		AuthenticateForBackup();
	}
	public void OnRestoreUnlockablesPressed()
	{
		SoundManager.PlaySound2D(GameSound.Menu_Forward, 1f);
		AuthenticateForRestore();
	}

	public void AuthenticateForBackup()
	{
		// The result arrives in a callback. Only success moves on to the confirmation prompt, and
		// failure shows an error in the message panel instead.
		Social.localUser.Authenticate(success => {
			if(success)
				OnAuthenticatedForBackup();
			else
				ShowCloudMessage(Localizer.String("gr_212"));
		});
	}

	public void AuthenticateForRestore()
	{
		Social.localUser.Authenticate(success => {
			if(success)
				OnAuthenticatedForRestore();
			else
				ShowCloudMessage(Localizer.String("gr_215"));
		});
	}

	public void OnAuthenticatedForBackup()
	{
		// Only the prompt is shown here. The upload itself starts when the player accepts; backup
		// and restore use the same prompt text and differ only in the stored callback.
		ShowCloudPrompt(Localizer.String("gr_200"), () => {
			StoreSaveState();
		});
	}

	public void OnAuthenticatedForRestore()
	{
		ShowCloudPrompt(Localizer.String("gr_200"), () => {
			RestoreSaveState();
		});
	}

	private void ShowCloudPrompt(string message, Action acceptAction)
	{
		cloudPromptText.text = message;
		cloudPromptAcceptAction = acceptAction;
		cloudPrompt.SetActive(true);
	}

	private void ShowCloudMessage(string message)
	{
		cloudMessageText.text = message;
		cloudMessage.SetActive(true);
	}

	public void OnCloudPromptAccept()
	{
		SoundManager.PlaySound2D(GameSound.Menu_Forward, 1f);

		// Both panels close before the callback runs, so any panel the callback later shows stays
		// visible.
		CloseCloudPanels();

		if(cloudPromptAcceptAction != null)
		{
			cloudPromptAcceptAction();
		}
	}

	public void OnCloudPromptCancel()
	{
		SoundManager.PlaySound2D(GameSound.Menu_Back, 1f);

		CloseCloudPanels();
	}

	private void CloseCloudPanels()
	{
		cloudPrompt.SetActive(false);
		cloudMessage.SetActive(false);
	}

	/// <summary>
	/// Posts the backup record, in the shape DBRestoreResponse reads back, under the account's id.
	/// </summary>
	public void StoreSaveState()
	{
		DBRestoreResponse.ItemData item = new DBRestoreResponse.ItemData();
		// Only ids that Clothing reports as unlocked are sent. On restore, every known id missing
		// from this list is locked.
		item.clothingList = new DBRestoreResponse.ItemData.StringSet { SS = Array.FindAll(PrefabFactory.Instance().ClothingIds(), Clothing.IsIdUnlocked) };
		// The friends string is comma-separated, and RemoveEmptyEntries keeps an empty or
		// trailing-comma string from producing blank ids.
		item.friendsList = new DBRestoreResponse.ItemData.StringSet { SS = PlayerPrefs.GetString("friends").Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries) };
		// Numbers travel as strings in an N field; OnSaveStateRestored parses them back with
		// int.Parse.
		item.ammoLevel = new DBRestoreResponse.ItemData.Integer { N = ammoLevel.ToString() };
		item.armorLevel = new DBRestoreResponse.ItemData.Integer { N = armorLevel.ToString() };
		item.coinMultLevel = new DBRestoreResponse.ItemData.Integer { N = coinMultLevel.ToString() };
		item.speedLevel = new DBRestoreResponse.ItemData.Integer { N = speedLevel.ToString() };
		item.coins = new DBRestoreResponse.ItemData.Integer { N = numCoins.ToString() };
		item.gems = new DBRestoreResponse.ItemData.Integer { N = numGems.ToString() };
		// The xp slot carries the highScore PlayerPrefs value, and restore writes it back to the
		// same key.
		item.xp = new DBRestoreResponse.ItemData.Integer { N = PlayerPrefs.GetInt("highScore").ToString() };
		item.trophyUnlocked = new DBRestoreResponse.ItemData.Integer { N = TrophiesManager.trophyUnlocked.ToString() };
		item.friendId = new DBRestoreResponse.ItemData.String { S = PlayerPrefs.GetString("friendId") };
		string record = JsonUtility.ToJson(new DBRestoreResponse { Item = item });
		// Passing a body makes WWW send a POST to backupUrl followed by the account id.
		// OnSaveStateStored receives the finished request.
		StartCoroutine(AwaitSaveState(new WWW(backupUrl + Social.localUser.id, Encoding.UTF8.GetBytes(record)), OnSaveStateStored));
	}

	public void RestoreSaveState()
	{
		// Without a body WWW sends a GET, to the same URL the backup posts to.
		StartCoroutine(AwaitSaveState(new WWW(backupUrl + Social.localUser.id), OnSaveStateRestored));
	}

	IEnumerator AwaitSaveState(WWW request, Action<WWW> done)
	{
		// Yielding the WWW suspends the coroutine until the request finishes. The callback then
		// gets it whether it succeeded or failed.
		yield return request;
		done(request);
	}

	void OnSaveStateStored(WWW response)
	{
		// Only HTTP 200, as read by Util.GetResponseCode, counts as stored; any other code or a
		// null response shows the error message.
		if(response != null && Util.GetResponseCode(response) == 200)
		{
			SoundManager.PlaySound2D(GameSound.Menu_Results_Regular, 1f);
			ShowCloudMessage(Localizer.String("gr_211"));
		}
		else
		{
			SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
			ShowCloudMessage(Localizer.String("gr_212"));
		}
	}
		
	/// <summary>
	/// Applies a downloaded record field by field. A field is written only when it is present and
	/// non-empty, to both the static copy and PlayerPrefs, so fields missing from the record keep
	/// their local values.
	/// </summary>
	void OnSaveStateRestored(WWW response)
	{
		if(response != null && Util.GetResponseCode(response) == 200)
		{
			if(!string.IsNullOrEmpty(response.text))
			{
				DBRestoreResponse resp = JsonUtility.FromJson<DBRestoreResponse>(response.text);
				if(resp != null)
				{
					// A record with no clothing ids counts as unusable, and nothing from it is
					// applied.
					if(resp.Item != null
						&& resp.Item.clothingList != null
						&& resp.Item.clothingList.SS != null
						&& resp.Item.clothingList.SS.Length > 0)
					{
						if(resp.Item.ammoLevel != null && !string.IsNullOrEmpty(resp.Item.ammoLevel.N))
						{
							ammoLevel = int.Parse(resp.Item.ammoLevel.N);
							PlayerPrefs.SetInt("ammoLevel", ammoLevel);
						}

						if(resp.Item.armorLevel != null && !string.IsNullOrEmpty(resp.Item.armorLevel.N))
						{
							armorLevel = int.Parse(resp.Item.armorLevel.N);
							PlayerPrefs.SetInt("armorLevel", armorLevel);
						}

						if(resp.Item.coinMultLevel != null && !string.IsNullOrEmpty(resp.Item.coinMultLevel.N))
						{
							coinMultLevel = int.Parse(resp.Item.coinMultLevel.N);
							PlayerPrefs.SetInt("coinMultLevel", coinMultLevel);
						}

						if(resp.Item.speedLevel != null && !string.IsNullOrEmpty(resp.Item.speedLevel.N))
						{
							speedLevel = int.Parse(resp.Item.speedLevel.N);
							PlayerPrefs.SetInt("speedLevel", speedLevel);
						}

						if(resp.Item.clothingList != null && resp.Item.clothingList.SS != null)
						{
							// Every known clothing id is made to match the record: listed ids are
							// unlocked and all others are locked, so items unlocked only on this
							// device become locked.
							List<string> clothingIds = new List<string>(resp.Item.clothingList.SS);
							string[] allClothingIds = PrefabFactory.Instance().ClothingIds();
							foreach(string id in allClothingIds)
							{
								if(!string.IsNullOrEmpty(id))
								{
									if(clothingIds.Contains(id))
									{
										Clothing.UnlockId(id);
									}
									else
									{
										Clothing.LockId(id);
									}
								}
							}
						}

						if(resp.Item.friendsList != null && resp.Item.friendsList.SS != null)
						{
							// Friends from the record are only added, never removed, so the local
							// list ends up as the union of both.
							foreach(string id in resp.Item.friendsList.SS)
							{
								NetworkManagerWiz.Instance().AddFriend(id, null);
							}
						}

						if(resp.Item.coins != null && !string.IsNullOrEmpty(resp.Item.coins.N))
						{
							numCoins = int.Parse(resp.Item.coins.N);
							PlayerPrefs.SetInt("numCoins", numCoins);
						}

						if(resp.Item.gems != null && !string.IsNullOrEmpty(resp.Item.gems.N))
						{
							numGems = int.Parse(resp.Item.gems.N);
							PlayerPrefs.SetInt("numGems", numGems);
						}

						if(resp.Item.xp != null && !string.IsNullOrEmpty(resp.Item.xp.N))
						{
							// Only PlayerPrefs is updated here, because this class keeps no static
							// copy of the high score.
							int highScore = int.Parse(resp.Item.xp.N);
							PlayerPrefs.SetInt("highScore", highScore);
						}

						if(resp.Item.trophyUnlocked != null && !string.IsNullOrEmpty(resp.Item.trophyUnlocked.N))
						{
							int trophyUnlocked = int.Parse(resp.Item.trophyUnlocked.N);
							TrophiesManager.trophyUnlocked = trophyUnlocked;
							PlayerPrefs.SetInt("trophyUnlocked", trophyUnlocked);
						}

						if(resp.Item.friendId != null && !string.IsNullOrEmpty(resp.Item.friendId.S))
						{
							PlayerPrefs.SetString("friendId", resp.Item.friendId.S);
						}

						// Refreshes the currency display, and the best-scores panel when it is
						// showing, so restored values appear without reopening either.
						CurrencyUI.Instance().UpdateUI();
					
						if(bestScoresUI != null && bestScoresUI.gameObject.activeSelf)
						{
							bestScoresUI.OnEnable();
						}

						SoundManager.PlaySound2D(GameSound.Menu_Results_Regular, 1f);
						ShowCloudMessage(Localizer.String("gr_213"));
						return;
					}
					else
					{
						SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
						ShowCloudMessage(Localizer.String("gr_214"));
						return;
					}
				}
			}
		}
		// Reached when the request failed, the body was empty or the JSON gave no object.
		SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
		ShowCloudMessage(Localizer.String("gr_215"));
	}

	/// <summary>
	/// Last deep-link URL seen by ParseFriendInvite, so the same link yields a friend invite at
	/// most once per run.
	/// </summary>
	static string lastProcessedUrl = string.Empty;
	public static bool ParseFriendInvite(out string friendId, out string displayName)
	{
		friendId = null;
		displayName = null;
		string url = AndroidDeepLink.GetURL();
		// The text "null" from AndroidDeepLink.GetURL is treated as no link.
		if(!string.Equals(url, "null") && !string.Equals(url, lastProcessedUrl))
		{
			string friendID = AndroidDeepLink.GetValueInString("friendId");
			string playerName = AndroidDeepLink.GetValueInString("displayName");
			// Recorded before the values are checked, so a link with a bad friendId or no name is
			// also skipped on later calls.
			lastProcessedUrl = url;
			if(!string.IsNullOrEmpty(friendID) && !friendID.Equals("null") && !string.IsNullOrEmpty(playerName))
			{
				friendId = friendID;
				displayName = playerName;
				return true;
			}
		}
		return false;
	}

	public static bool ParseLobbyInvite(out string lobbyId)
	{
		lobbyId = null;
		// Unlike ParseFriendInvite, no handled URL is remembered, so the same link returns its
		// lobby id on every call while it is current.
		if(!string.Equals(AndroidDeepLink.GetURL(), "null"))
		{
			string lobbyID = AndroidDeepLink.GetValueInString("lobbyId");
			if(!string.IsNullOrEmpty(lobbyID) && LobbyManager.Instance().IsValidGameLobbyId(lobbyID))
			{
				lobbyId = lobbyID;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The field names Item, SS, N and S become the JSON keys that JsonUtility writes and reads.
	/// Renaming any of them means records stored under the old names no longer fill that field.
	/// </summary>
	[Serializable]
	public class DBRestoreResponse
	{
		[Serializable]
		public class ItemData
		{
			[Serializable]
			public class StringSet
			{
				public string[] SS;
			}
			public StringSet clothingList;
			public StringSet friendsList;

			[Serializable]
			public class Integer
			{
				public string N;
			}
			public Integer ammoLevel;
			public Integer armorLevel;
			public Integer coinMultLevel;
			public Integer speedLevel;
			public Integer coins;
			public Integer gems;
			public Integer xp;
			public Integer trophyUnlocked;
			[Serializable]
			public class String
			{
				public string S;
			}

			public String friendId;
		}
		public ItemData Item;
	}

	public static Difficulty difficulty		= Difficulty.MEDIUM;
	public static bool aimAssist			= true;
	public static bool gameInvites			= true;
	public static bool arMode				= false;
	public static float arTwistAngle		= 0f;

	public static float performanceRating;

	public static string defaultHeadId;
	public static Stats playerStats;
	public static int numCoins;
	public static int numGems;
	public static int speedLevel;
	public static int armorLevel;
	public static int ammoLevel;
	public static int coinMultLevel;
	public static int matchesRun;
	public static int menuTutorialStatus;

	[SerializeField] private GameObject arModeButton;

	/// <summary>
	/// Xp needed to reach each level from the one before it. Entry 0 is 0, so level 0 starts at 0
	/// xp, and the last step of 2000 repeats for every level past the table.
	/// </summary>
	public static int[] levelXpSteps = {0,100,105,115,125,140,165,200,250,325,400,500,650,775,900,1200,1500,2000};
	public static int[] levelXpTotals;

	/// <summary>
	/// Reads levelXpTotals, so this fails before Awake has run. Level 0 starts at 0 xp, level 1 at
	/// 100, level 2 at 205. Above the last total (9450 xp, level 17), for example 13450 xp gives 17
	/// + 4000/2000 = level 19.
	/// </summary>
	public static int XpToLevel(int xp)
	{
		if(xp >= levelXpTotals[levelXpTotals.Length - 1])
		{
			return levelXpTotals.Length - 1 + (xp - levelXpTotals[levelXpTotals.Length - 1])/levelXpSteps[levelXpSteps.Length - 1];
		}
		else
		{
			// Negative xp also ends here and returns level 0 on the first pass.
			for(int lvl=0; lvl<levelXpTotals.Length - 1; lvl++)
			{
				if(xp < levelXpTotals[lvl+1])
				{
					return lvl;
				}
			}
			return 0;
		}
	}

	/// <summary>
	/// Inverse of XpToLevel: level 2 gives 205, level 19 gives 9450 + 2*2000 = 13450. A negative
	/// level throws.
	/// </summary>
	public static int LevelToXp(int level)
	{
		if(level > levelXpTotals.Length - 1)
		{
			return levelXpTotals[levelXpTotals.Length - 1] + (level - (levelXpTotals.Length - 1))*levelXpSteps[levelXpSteps.Length - 1];
		}
		else
		{
			return levelXpTotals[level];
		}
	}

	/// <summary>
	/// Example: 150 xp is level 1, which spans 100 to 205 xp, so the result is 50/105 ≈ 0.48.
	/// InverseLerp keeps the result within 0 to 1.
	/// </summary>
	public static float ProgressToNextLevelNormalized(int xp)
	{
		int currentLevel = XpToLevel(xp);
		int baseXp = LevelToXp(currentLevel);
		int nextXp = LevelToXp(currentLevel + 1);
		return Mathf.InverseLerp(baseXp, nextXp, xp);
	}

	private void Awake()
	{
		arStencilMaterial = _arStencilMaterial;

		aimAssist = PlayerPrefs.GetInt("aimAssist",1) == 1;
		gameInvites = PlayerPrefs.GetInt("gameInvites",1) == 1;

		// Running sums 0, 100, 205, 320 and so on up to 9450. XpToLevel and LevelToXp read these,
		// so they must not be called before this loop has run.
		levelXpTotals = new int[levelXpSteps.Length];
		int totalXp = 0;
		for(int i=0; i<levelXpTotals.Length; i++)
		{
			totalXp += levelXpSteps[i];
			levelXpTotals[i] = totalXp;
		}

		Application.targetFrameRate = 60;
		// Keeps this object, and the statics it fills, alive across scene loads.
		DontDestroyOnLoad(gameObject);

		if (!PlayerPrefs.HasKey ("friendId"))
		{
			// A 32-character hex id made from a new Guid with its dashes removed. It is created
			// once, sent in each backup, and can be replaced by a restore.
			PlayerPrefs.SetString("friendId", Guid.NewGuid().ToString().Replace("-", string.Empty));
		}

		if(!PlayerPrefs.HasKey("defaultHeadId"))
		{
			defaultHeadId = starterHeads[UnityEngine.Random.Range(0, starterHeads.Length)];
			PlayerPrefs.SetString("defaultHeadId", defaultHeadId);
		}
		else
		{
			defaultHeadId = PlayerPrefs.GetString("defaultHeadId");
		}
		
		foreach(string id in defaultUnlockedShirtIds)
		{
			if(!PlayerPrefs.HasKey(id))
			{
				PlayerPrefs.SetInt(id, 1);
			}
		}

		foreach(string id in defaultUnlockedPantIds)
		{
			if(!PlayerPrefs.HasKey(id))
			{
				PlayerPrefs.SetInt(id, 1);
			}
		}

		// The hasBeenDressed key marks that the random first outfit was chosen, so the choice
		// happens only once.
		if(!PlayerPrefs.HasKey("hasBeenDressed"))
		{
			Clothing.SelectClothing(Clothing.Type.SHIRT, defaultUnlockedShirtIds[UnityEngine.Random.Range(0, defaultUnlockedShirtIds.Length)]);
			Clothing.SelectClothing(Clothing.Type.PANTS, defaultUnlockedPantIds[UnityEngine.Random.Range(0, defaultUnlockedPantIds.Length)]);
			PlayerPrefs.SetInt("hasBeenDressed", 1);
		}

		// A first run starts with 40 coins, while the other values default to 0.
		numCoins = PlayerPrefs.GetInt("numCoins", 40);
		numGems = PlayerPrefs.GetInt("numGems");
		speedLevel = PlayerPrefs.GetInt("speedLevel");
		armorLevel = PlayerPrefs.GetInt("armorLevel");
		ammoLevel = PlayerPrefs.GetInt("ammoLevel");
		coinMultLevel = PlayerPrefs.GetInt("coinMultLevel");
		// Levels loaded from PlayerPrefs are clamped to 0..5. Values set later by the Upgrade
		// methods or by a restore are checked only at the next Awake.
		if(speedLevel < 0)
			speedLevel = 0;
		else if(speedLevel > 5)
			speedLevel = 5;
		if(armorLevel < 0)
			armorLevel = 0;
		else if(armorLevel > 5)
			armorLevel = 5;
		if(ammoLevel < 0)
			ammoLevel = 0;
		else if(ammoLevel > 5)
			ammoLevel = 5;
		if(coinMultLevel < 0)
			coinMultLevel = 0;
		else if(coinMultLevel > 5)
			coinMultLevel = 5;

		matchesRun = PlayerPrefs.GetInt("matchesRun");
		menuTutorialStatus = PlayerPrefs.GetInt("menuTutorialStatus");

		// Example: 4096 MB of RAM and 1024 MB of graphics memory give a ramRating of 2867 (4096 −
		// 0.4 × 3072). Four cores at 2000 MHz give a cpuRating of 8000, so performanceRating =
		// 2867 + 0.7 × 5133 ≈ 6460.
		int ramRating = Mathf.RoundToInt(Mathf.Lerp(SystemInfo.systemMemorySize, SystemInfo.graphicsMemorySize, 0.4f));
		int cpuRating = SystemInfo.processorFrequency * SystemInfo.processorCount;
		performanceRating = Mathf.RoundToInt(Mathf.Lerp(ramRating, cpuRating, 0.7f));
		// When no stats are stored and the parse gives no object, a new Stats with zero counters
		// is used.
		Stats s = JsonUtility.FromJson<Stats>(PlayerPrefs.GetString("playerStats", string.Empty));
		if(s == null)
			playerStats = new Stats();
		else
			playerStats = s;
	}

	public static bool ToggleInvites()
	{
		// Flips the setting, stores it as 1 or 0 (the form Awake reads), and returns the new
		// value.
		gameInvites = !gameInvites;
		PlayerPrefs.SetInt("gameInvites", gameInvites ? 1 : 0);
		return gameInvites;
	}

	public static bool ToggleAimAssist()
	{
		aimAssist = !aimAssist;
		PlayerPrefs.SetInt("aimAssist", aimAssist ? 1 : 0);
		return aimAssist;
	}


	public static void SetDoneTutorial()
	{
		PlayerPrefs.SetInt("didTutorial", 1);
	}

	public static bool HasDoneTutorial()
	{
		// Only the key's presence matters, not its value.
		return PlayerPrefs.HasKey("didTutorial");
	}

	public static void IncrementMenuTutorialStatus()
	{
		menuTutorialStatus++;
		PlayerPrefs.SetInt("menuTutorialStatus", menuTutorialStatus);
	}

	void Start()
	{
		if(!PlayerPrefs.HasKey("playerName"))
		{
			PlayerPrefs.SetString("playerName", RandomName());
		}

		if(!ArSupportWrapper.Instance().ArIsSupported())
		{
			DebugWindow.PrintMessage("Disabling AR!", Color.red);
			arModeButton.gameObject.SetActive(false);
		}
		else
		{
			DebugWindow.PrintMessage("Allowing AR!", Color.green);
		}

		LeaderboardManager.LEADERBOARDID = "YOUR_LEADERBOARD_ID";
		PlayerPrefs.Save ();
		// The static flag limits Init to one call per run, even if another GameController starts.
		if (!LeaderboardManager.LEADERBOARD_INIT_IS_INITIALIZED) {
			LeaderboardManager.Init ();
		}
		LeaderboardManager.LEADERBOARD_INIT_IS_INITIALIZED = true;
	}

	public static void GetCoins(int num)
	{
		// A negative num spends coins, and only positive amounts advance coin missions.
		numCoins += num;
		PlayerPrefs.SetInt("numCoins", numCoins);

		if(num > 0)
		{
			MissionsManager.Instance().ProgressMissions(MissionGoal.COINS, num);
		}
	}

	public static void GetGems(int num)
	{
		numGems += num;
		PlayerPrefs.SetInt("numGems", numGems);
	}

	public static void UpgradeSpeed()
	{
		// Stored at once; the 0..5 range is applied only when Awake next loads the value.
		speedLevel++;
		PlayerPrefs.SetInt("speedLevel", speedLevel);
	}

	public static void UpgradeArmor()
	{
		armorLevel++;
		PlayerPrefs.SetInt("armorLevel", armorLevel);
	}

	public static void UpgradeAmmo()
	{
		ammoLevel++;
		PlayerPrefs.SetInt("ammoLevel", ammoLevel);
	}

	public static void UpgradeCoinMult()
	{
		coinMultLevel++;
		PlayerPrefs.SetInt("coinMultLevel", coinMultLevel);
	}

	public static void IncrementMatchRun()
	{
		matchesRun++;
		PlayerPrefs.SetInt("matchesRun", matchesRun);
	}

	public static void Save()
	{
		// The PlayerPrefs.Set calls elsewhere change values in memory; this call writes them to
		// disk.
		PlayerPrefs.Save();
	}

	void OnApplicationQuit()
	{
		Save();
	}

	/// <summary>
	/// Saving on focus loss and on pause also covers mobile cases where the app is suspended and
	/// then ended without OnApplicationQuit.
	/// </summary>
	void OnApplicationFocus(bool hasFocus)
	{
		if(!hasFocus)
		{
			Save();
		}
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus)
		{
			Save();
		}
	}

	void Update()
	{
		// Escape is also the Android back key. The active BackButton with the highest priority is
		// pressed, on equal priority the first one found wins, and nothing happens if none is
		// active.
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			BackButton active = null;
			BackButton[] buttons = FindObjectsOfType<BackButton>();
			foreach(BackButton button in buttons)
			{
				if(button.gameObject.activeInHierarchy)
				{
					if(active == null || button.priority > active.priority)
					{
						active = button;
					}
				}
			}
			if(active != null)
			{
				active.Press();
			}
		}
	}

	/// <summary>
	/// Bot names add the AI player count as two digits (5 gives "05"). Player names add a space and
	/// a random number from 000 to 999.
	/// </summary>
	public static string RandomName(bool bot = false)
	{
		if(bot)
		{
			int botNumber = MatchManager.Instance().NumAiPlayers();
			return string.Format(Localizer.String("gr_169") + botNumber.ToString("D2"));
		}
		else
		{
			return Localizer.String("gr_138") + " " + UnityEngine.Random.Range(0,1000).ToString("D3"); 
		}
	}
}
