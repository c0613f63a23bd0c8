/*
 * Drives the in-match heads-up display of a Photon networked match. Awake stores the component in
 * a static singleton, and other code reaches it through Instance() to update weapon and clothing
 * slots, ammo, health and grenade counts, kill reports and messages. After the local player dies,
 * it spectates teammates: it cycles among the living ones and re-checks every second in Update.
 * During the pre-match countdown it animates a progress bar, a map zoom and clouds. Once the match
 * has started, RefreshPlayerList detects the last player or team standing, fills the match-over
 * menu and ends the match after a delay, the same end path the quit button takes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;

public class UIManager : Photon.PunBehaviour {

	/// <summary>
	/// Holds the Time.time of Awake or of the last call to UpdateCountdownTimer whose time was
	/// below the previous one; being static, it is shared by all instances and outlives scene
	/// loads.
	/// </summary>
	public static float lastMatchmakingChange = 0f;

	[SerializeField]
	CanvasGroup spectateGroup;
	[SerializeField]
	Text spectateText;
	[SerializeField]
	GameObject[] spectateButtons;

	[SerializeField]
	GameObject gameplayUI;
	[SerializeField]
	GameObject connectionFailureObj;
	[SerializeField]
	GameObject badPingObj;

	[SerializeField]
	Text playerCountRemaining;

	[SerializeField]
	Image xpBarFill;
	[SerializeField]
	Text nextLevelText;
	[SerializeField]
	Animator xpBarAnimator;

	[SerializeField]
	Text killReportProto;

	[SerializeField]
	GameObject startPanel;
	[SerializeField]
	Image startProgressBar;
	[SerializeField]
	RectTransform mapScale;
	[SerializeField]
	RectTransform clouds;
	[SerializeField]
	AnimationCurve progressCurve;

	[SerializeField]
	GameObject onlineLoadingMessage;
	[SerializeField]
	GameObject offlineLoadingMessage;

	int xpLevel = 0;

	[SerializeField]
	CanvasGroup screenCover;

	const float killReportDuration = 2f;
	const float killReportSpacing = 40f;
	const float killReportSpeed = 10f;


	[SerializeField]
	WeaponSlot pistolSlot;
	[SerializeField]
	WeaponSlot smgSlot;
	[SerializeField]
	WeaponSlot shotgunSlot;
	[SerializeField]
	WeaponSlot rifleSlot;

	[SerializeField]
	ClothingSlot headSlot;
	[SerializeField]
	ClothingSlot faceSlot;
	[SerializeField]
	ClothingSlot bodySlot;
	[SerializeField]
	ClothingSlot legSlot;
	[SerializeField]
	ClothingSlot footSlot;

	[SerializeField]
	HealthSlot healthSlot;
	[SerializeField]
	GrenadeSlot grenadeSlot;

	[SerializeField]
	GameObject pistolHighlight;
	[SerializeField]
	GameObject smgHighlight;
	[SerializeField]
	GameObject shotgunHighlight;
	[SerializeField]
	GameObject rifleHighlight;

	[SerializeField]
	ClothingSlot backpackSlot;

	[SerializeField]
	DeathMessageQueue deathMessageQueue;

	[SerializeField]
	Text healthText;
	[SerializeField]
	Text grenadeText;

	[SerializeField]
	MessageQueue messageQueue;

	[SerializeField]
	Animator miniMapAnimator;
	[SerializeField]
	CanvasGroup gameplayGroup;

	/// <summary>
	/// Assigned in Awake, so Instance() returns null until a UIManager has woken, and returns the
	/// most recent one if several exist.
	/// </summary>
	static UIManager instance;

	public static UIManager Instance() {
		return instance;
	}

	public void HideTeamSpawn(int index) {
		SpawnSelector.Instance.HideMarker(index);
	}

	public void ShowTeamSpawn(int index, Vector3 position, string playerName) {
		// An index past the end of teammateIconColors gets grey, the same fallback
		// PopulateTeammateUI uses.
		SpawnSelector.Instance.SetMarker(index, position, (index >= teammateIconColors.Length) ? Color.grey : teammateIconColors[index], playerName);
	}

	/// <summary>
	/// The player being watched; spectateMates is the list handed to Spectate(List), stored by
	/// reference, and nextButtonCheck throttles Update's re-check to once per second.
	/// </summary>
	NetworkedPlayer curSpectateMate;
	List<NetworkedPlayer> spectateMates;
	float nextButtonCheck;
	/// <summary>
	/// Requires Spectate(List) to have set spectateMates. Rebuilds the living list, finds the
	/// current target and steps back one with wrap-around; with three living and the current at
	/// index 0 it picks index 2. If the current target is null or dead, i = 0 matches at once and
	/// the last living teammate is chosen. With nobody alive, or a living target absent from the
	/// list, nothing changes.
	/// </summary>
	public void SpectatePrev() {
		livingTeammates.Clear();
		for (int i = 0; i < spectateMates.Count; i++) {
			if (spectateMates[i] != null && spectateMates[i].IsAlive()) {
				livingTeammates.Add(spectateMates[i]);
			}
		}
		for (int i = 0; i < livingTeammates.Count; i++) {
			if (curSpectateMate == null || !curSpectateMate.IsAlive() || livingTeammates[i] == curSpectateMate) {
				Spectate(livingTeammates[(i - 1 + livingTeammates.Count) % livingTeammates.Count]);
				break;
			}
		}
	}
	/// <summary>
	/// Mirror of SpectatePrev stepping forward: with three living and the current at index 2, (2 +
	/// 1) % 3 picks index 0. A null or dead current target matches at i = 0 and yields index 1 % n,
	/// which is the second living teammate, or the only one when n is 1.
	/// </summary>
	public void SpectateNext() {
		livingTeammates.Clear();
		for (int i = 0; i < spectateMates.Count; i++) {
			if (spectateMates[i] != null && spectateMates[i].IsAlive()) {
				livingTeammates.Add(spectateMates[i]);
			}
		}
		for (int i = 0; i < livingTeammates.Count; i++) {
			if (curSpectateMate == null || !curSpectateMate.IsAlive() || livingTeammates[i] == curSpectateMate) {
				Spectate(livingTeammates[(i + 1) % livingTeammates.Count]);
				break;
			}
		}
	}

	/// <summary>
	/// Hides the gameplay HUD and watches the first living teammate in list order. If none is
	/// alive, the list is still stored and the spectate panel stays hidden until a later Spectate
	/// call.
	/// </summary>
	public void Spectate(List<NetworkedPlayer> teammates) {
		gameplayGroup.alpha = 0f;
		gameplayGroup.gameObject.SetActive(false);

		spectateMates = teammates;
		for (int i = 0; i < teammates.Count; i++) {
			if (teammates[i] != null && teammates[i].IsAlive()) {
				Spectate(teammates[i]);
				break;
			}
		}
	}

	/// <summary>
	/// A null player is ignored. AI players get a MarkSpectated RPC sent to every client. This
	/// method only hides the cycle buttons when one or no teammate is alive; re-showing them is
	/// left to Update.
	/// </summary>
	public void Spectate(NetworkedPlayer player) {
		if (player == null) {
			return;
		}

		if (player is AIPlayer && player.photonView != null) {
			player.photonView.RPC("MarkSpectated", PhotonTargets.All, new object[0]);
		}

		curSpectateMate = player;
		FollowPlayer.Instance().SetPlayer(player);
		NetworkedPlayer.SetObserver(player);

		spectateGroup.alpha = 1f;
		spectateGroup.gameObject.SetActive(true);

		int alive = 0;
		foreach (NetworkedPlayer np in spectateMates) {
			if (np != null && np.IsAlive()) { alive++; }
		}
		if (alive <= 1) {
			for (int i = 0; i < spectateButtons.Length; i++) {
				spectateButtons[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// At most once per second, shows the cycle buttons only when at least two teammates live, and
	/// moves off a dead or destroyed target through SpectateNext as long as someone is still alive.
	/// </summary>
	void Update() {
		if (spectateMates != null && Time.time > nextButtonCheck) {
			int alive = 0;
			foreach (NetworkedPlayer np in spectateMates) {
				if (np != null && np.IsAlive()) { alive++; }
			}
			if (alive <= 1) {
				for (int i = 0; i < spectateButtons.Length; i++) {
					spectateButtons[i].SetActive(false);
				}
			} else {
				for (int i = 0; i < spectateButtons.Length; i++) {
					spectateButtons[i].SetActive(true);
				}
			}

			if (curSpectateMate == null || !curSpectateMate.IsAlive()) {
				if (alive > 0) {
					SpectateNext();
				}
			}
			nextButtonCheck = Time.time + 1f;
		}
	}

	[HideInInspector]
	Color teammateNameColor = new Color32(204, 255, 255, 255);
	[HideInInspector]
	Color teammateDeadColor = Color.grey;

	[SerializeField]
	Color [] teammateIconColors;

	/// <summary>
	/// Scratch list cleared and refilled by SpectatePrev and SpectateNext on every call.
	/// </summary>
	List<NetworkedPlayer> livingTeammates = new List<NetworkedPlayer>();

	/// <summary>
	/// Does nothing in solo matches. Teammate i gets health-bar number i + 1 and colour i, with
	/// grey past the end of the colour array; the local player's colour also goes to the main spawn
	/// marker. Each non-null teammate must carry a HealthBar in its children.
	/// </summary>
	public void PopulateTeammateUI(List<NetworkedPlayer> teammates) {
		if (MatchManager.Instance().gameType == GameType.SOLO) {
			return;
		}

		if (TeammateList.Instance != null) {
			TeammateList.Instance.Populate(teammates, teammateIconColors, teammateNameColor, teammateDeadColor);
		}
		for( int i = 0; i < teammates.Count; i++ ) {
			if (teammates[i] != null) {
				teammates[i].GetComponentInChildren<HealthBar>().MarkAsTeamMember(i + 1, (i >= teammateIconColors.Length) ? Color.grey : teammateIconColors[i]);

				if (teammates[i] == NetworkedPlayer.myPlayer) {
					SpawnSelector.Instance.SetMainMarkerColor((i >= teammateIconColors.Length) ? Color.grey : teammateIconColors[i], NetworkedPlayer.myPlayer.name);
				}

				EdgeMarkerController.Instance.SetUp(teammates[i], i, (i >= teammateIconColors.Length) ? Color.grey : teammateIconColors[i]);
			}
		}

		MiniMap.Instance().SetTeammates( teammates, teammateIconColors );
	}

	public void ShowHideMiniMap() {
		SoundManager.PlaySound2D(GameSound.Menu_Switch);
	}

	public void ShowGameplayUI() {
		gameplayUI.SetActive( true );
	}

	public void HideGameplayUI() {
		gameplayUI.SetActive( false );
	}

	/// <summary>
	/// The failure message is skipped inside the tutorial, but the match ends after five seconds in
	/// every case.
	/// </summary>
	public void OnConnectionFail() {
		if (TutorialManager.Current() == null) {
			connectionFailureObj.SetActive( true );
		}
		StartCoroutine( WaitThenQuit(5f) );
	}

	IEnumerator WaitThenQuit( float waitTime ) {
		yield return new WaitForSeconds( waitTime );
		MatchManager.Instance().EndMatch();
	}

	/// <summary>
	/// Shown only while the local player has spawned and ping exceeds 350; a ping of exactly 350
	/// hides it.
	/// </summary>
	public void ShowHidePingWarning( int ping ) {
		if (badPingObj == null || TutorialManager.Current() != null) {
			return;
		}

		if (NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.hasSpawned && ping > 350 ) {
			badPingObj.SetActive( true );
		} else {
			badPingObj.SetActive( false );
		}
	}

	float lastTime = 0f;
	/// <summary>
	/// lastTime and lastMatchmakingChange update before the null guards, so the timestamp advances
	/// even without the panel references. With p = 1 - time/totalTime, fill is progressCurve(p),
	/// map scale runs 0.5 to 1.1 by fill, and the cloud offset runs 0 to 300 by p. For example,
	/// time 30 of 60 gives p = 0.5 and clouds at (-150, 150); with a linear curve the scale is 0.8.
	/// A totalTime of zero or less jumps to the finished state.
	/// </summary>
	public void UpdateCountdownTimer(float time, float totalTime) {
		if (time < lastTime) {
			lastMatchmakingChange = Time.time;
		}
		lastTime = time;
		if (startProgressBar == null) {
			return;
		}

		if (mapScale == null) {
			return;
		}

		if (clouds == null) {
			return;
		}

		if (totalTime <= 0f) {
			startProgressBar.fillAmount = 1f;
			mapScale.localScale = new Vector3(1.1f, 1.1f, 1.1f);
			clouds.anchoredPosition = new Vector2(-550f, 550f);
		} else {
			startProgressBar.fillAmount = progressCurve.Evaluate(1f - (time / totalTime));

			float scale = Mathf.Lerp(0.5f, 1.1f, startProgressBar.fillAmount);
			float offset = Mathf.Lerp(0f, 300f, (1f - (time / totalTime)));
			mapScale.localScale = new Vector3(scale, scale, scale);
			clouds.localPosition = new Vector2(-1f * offset, offset);
		}
	}

	/// <summary>
	/// Resets the visuals to their starting values (empty bar, scale 0.5, clouds at the origin), so
	/// a later countdown starts from the beginning.
	/// </summary>
	public void HideStartPanel() {
		if (startPanel == null) {
			return;
		}

		startPanel.gameObject.SetActive(false);
		SoundManager.StopMenuMusic();

		if (startProgressBar != null) {
			startProgressBar.fillAmount = 0f;
		}

		if (mapScale != null) {
			mapScale.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		}

		if (clouds != null) {
			clouds.anchoredPosition = new Vector2(0f, 0f);
		}
	}
	/// <summary>
	/// Sets the singleton and shows the start panel before any other component's Start can query
	/// Instance().
	/// </summary>
	void Awake() {
		lastMatchmakingChange = Time.time;
		instance = this;
		startPanel.SetActive( true );
	}

	void Start() {
		// Needs a GameObject tagged UICamera with a Camera in its children, which then renders
		// this canvas.
		Camera uiCamera = GameObject.FindGameObjectWithTag( "UICamera" ).GetComponentInChildren<Camera>();
		Canvas canvas = GetComponentInChildren<Canvas>();
		canvas.worldCamera = uiCamera;

		SoundManager.PlayWindLoop();
		xpLevel = 0;

		// Exactly one of the two loading messages stays active, chosen by offline mode.
		if (NetworkManagerWiz.IsInOfflineMode()) {
			onlineLoadingMessage.SetActive(false);
		} else {
			offlineLoadingMessage.SetActive(false);
		}
	}

	int lastSeconds = -1;
	bool first = true;

	public void ChangeLevelText() {
		nextLevelText.text = xpLevel.ToString();
	}
	List<int> remainingTeams = new List<int>();
	bool endingGame;
	/// <summary>
	/// Once the match has started, the shown count is clamped to TotalPlayers; 52 entries with a
	/// maximum of 50 display 50. Before the start both values take scores.Count, so every joined
	/// player is counted. The count is shown through the localized gr_53 string.
	/// </summary>
	public void RefreshPlayerList( List<ScoreboardEntry> scores ) {
		int maxPlayers = MatchManager.Instance().TotalPlayers();
		int maxTeams = MatchManager.Instance().Totalteams();

		int scoreCount = scores.Count;
		if (scoreCount > maxPlayers) {
			scoreCount = maxPlayers;
		}
		if (!MatchManager.Instance().MatchStarted()) {
			maxPlayers = scores.Count;
			scoreCount = scores.Count;
		}

		string previousText = playerCountRemaining.text;
		playerCountRemaining.text = Localizer.String("gr_53", true, scoreCount.ToString());

		if (MatchManager.Instance().MatchStarted()) {
			if (MatchManager.Instance().gameType == GameType.SOLO) {
				// Zero entries and a single entry owned by another player both count as a loss.
				if (MatchManager.Instance().MatchStarted() && scoreCount <= 1 && !endingGame) {
					if (scores.Count == 1) {
						ScoreboardEntry onlyOne = scores[0];
						if (onlyOne.player == PhotonNetwork.player) {
							// In a solo match, a win (1) needs the last entry to belong to the local
							// player and to have no AI view id (a negative value). If an AI is
							// what remains on the local client, the result is a loss (2).
							if (scores[0].aiPhotonViewId < 0) {
								MenuMatchOverMP.Instance().Populate(1, maxPlayers);
							} else {
								MenuMatchOverMP.Instance().Populate(2, maxPlayers);
							}
						} else {
							MenuMatchOverMP.Instance().Populate(2, maxPlayers);
						}
					} else {
						MenuMatchOverMP.Instance().Populate(2, maxPlayers);
					}

					// If MatchManager already reports the game ended, endingGame stays false, so a
					// later call can populate the menu again.
					if (!MatchManager.Instance().GameHasEnded()) {
						endingGame = true;
						StartCoroutine(WaitThenEndGame(3f));
					}
				}
			} else {
				// Collects the distinct non-negative team numbers still present; entries with a
				// negative team are ignored.
				remainingTeams.Clear();
				foreach (ScoreboardEntry se in scores) {
					if (se.team >= 0 && !remainingTeams.Contains(se.team)) {
						remainingTeams.Add(se.team);
					}
				}

				// With zero teams left this also ends the match, as a loss for the local player.
				// RefreshPlayerList can run again while the delay is waiting; endingGame keeps the
				// results and the end coroutine to the first call.
				if (remainingTeams.Count <= 1 && !endingGame) {
					// A win needs the local team to be non-negative and among those still present.
					if (NetworkedPlayer.myTeam >= 0 && remainingTeams.Contains(NetworkedPlayer.myTeam)) {
						MenuMatchOverMP.Instance().Populate(1, maxTeams);
					} else {
						MenuMatchOverMP.Instance().Populate(2, maxTeams);
					}

					if (!MatchManager.Instance().GameHasEnded()) {
						endingGame = true;
						StartCoroutine(WaitThenEndGame(3f));
					}
				}
			}
		}
	}

	IEnumerator WaitThenEndMatch( float waitTime ) {
		yield return new WaitForSeconds( waitTime );
		MatchManager.Instance().EndMatch();
	}
	[PunRPC]
	public void ReportKill( string killerName, string killeeName ) {
		deathMessageQueue.Enqueue(killerName, killeeName);
	}

	[PunRPC]
	public void ReportBoundsDeath( string playerName ) {
		deathMessageQueue.EnqueueBoundsDeath(playerName);
	}

	/// <summary>
	/// Plain holder pairing a Photon player with an AI view id.
	/// </summary>
	public class TopDog {
		public PhotonPlayer photonPlayer;
		public int aiPhotonViewId;
	};

	NetworkedPlayer topDogPlayer;
	PhotonPlayer topDogOwner;
	int topDogAiPhotonViewId;
	/// <summary>
	/// Before the start this just leaves; in the tutorial it quits the tutorial. Otherwise it
	/// covers the screen and fills the match-over menu with the current remaining player or team
	/// count, where RefreshPlayerList passes 1 or 2. It then kills a still-living local player with
	/// a Die RPC to all clients and ends the match after two seconds.
	/// </summary>
	public void EndGameButtonClicked() {
		if (!MatchManager.Instance().MatchStarted()) {
			MatchManager.Instance().LeaveEarly();
			return;
		}
		
		if (TutorialManager.Current() != null) {
			TutorialManager.Current().QuitTutorial(false);
			return;
		}

		CoverScreen();
		if (MatchManager.Instance().gameType == GameType.SOLO) {
			MenuMatchOverMP.Instance().Populate(MatchManager.Instance().RemainingPlayers(), MatchManager.Instance().TotalPlayers());
		} else {
			MenuMatchOverMP.Instance().Populate(MatchManager.Instance().RemainingTeams(), MatchManager.Instance().Totalteams());
		}
		if (NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.IsAlive()) {
			NetworkedPlayer.myPlayer.photonView.RPC("Die", PhotonTargets.All, Vector3.up, 0f);
		}
		StartCoroutine(WaitThenEndGame(2f));
	}

	IEnumerator WaitThenEndGame(float waitTime) {
		// The HUD is hidden at once; only EndMatch waits for the delay.
		UIManager.Instance().HideGameplayUI();
		yield return new WaitForSeconds(waitTime);
		MatchManager.Instance().EndMatch();
	}

	CameraShake cameraShake;
	/// <summary>
	/// Skipped in AR mode. The CameraShake lookup happens only once if found; when absent it is
	/// retried on every call and the shake is dropped.
	/// </summary>
	public void ShakeCamera(float strength, float duration) {
		if (GameController.arMode) {
			return;
		}

		if (cameraShake == null) {
			cameraShake = GetComponent<CameraShake>();
		}

		if (cameraShake != null) {
			cameraShake.Shake( strength, duration );
		}
	}

	public void CoverScreen() {
		StartCoroutine( coverScreen() );
	}
	/// <summary>
	/// Each frame moves alpha a fraction 2 × deltaTime of the remaining gap toward 1, so it eases
	/// in; at 60 fps that is about 3.3% of the gap per frame.
	/// </summary>
	IEnumerator coverScreen() {
		screenCover.gameObject.SetActive(true);
		while ( screenCover.alpha != 1f ) {
			screenCover.alpha = Mathf.Lerp(screenCover.alpha, 1f, 2f * Time.deltaTime);
			yield return new WaitForEndOfFrame();
		}
	}

	public void UncoverScreen() {
		StartCoroutine(KeepScreenUncovered(1f));
	}

	/// <summary>
	/// For one second, deactivates the cover on every frame it is found active, so a cover switched
	/// on during that window is turned off again. Its alpha is left as it was.
	/// </summary>
	IEnumerator KeepScreenUncovered(float duration) {
		float endTime = Time.time + duration;

		while (Time.time < endTime) {
			if (screenCover.gameObject.activeSelf) {
				screenCover.gameObject.SetActive(false);
			}
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// The int comes from a UI button and is cast to Gun.Type; it does nothing while there is no
	/// local player.
	/// </summary>
	public void GunButtonPressed( int gunType ) {
		if (NetworkedPlayer.myPlayer != null) {
			NetworkedPlayer.myPlayer.SwitchToGun( (Gun.Type)gunType );
		}
	}

	/// <summary>
	/// A type outside the four cases updates no slot and leaves the goal at EQUIP_PISTOL. Mission
	/// credit is given only for a newly carried weapon that is not the default descriptor.
	/// Equipping goes through GunButtonPressed, just like a button press.
	/// </summary>
	public void DidGetWeapon( Gun.GunDescriptor withDescriptor, bool alreadyCarrying, bool equip ) {
		MissionGoal whichGoal = MissionGoal.EQUIP_PISTOL;
		switch (withDescriptor.type) {
			case Gun.Type.PISTOL:
			pistolSlot.Populate( withDescriptor, alreadyCarrying );
			whichGoal = MissionGoal.EQUIP_PISTOL;
			break;
			case Gun.Type.SMG:
			smgSlot.Populate( withDescriptor, alreadyCarrying );
			whichGoal = MissionGoal.EQUIP_SMG;
			break;
			case Gun.Type.SHOTGUN:
			shotgunSlot.Populate( withDescriptor, alreadyCarrying );
			whichGoal = MissionGoal.EQUIP_SHOTGUN;
			break;
			case Gun.Type.RIFLE:
			rifleSlot.Populate( withDescriptor, alreadyCarrying );
			whichGoal = MissionGoal.EQUIP_RIFLE;
			break;
		}

		if (!alreadyCarrying && withDescriptor != Gun.DefaultDescriptor()) {
			MissionsManager.Instance().EquippedItem(whichGoal, withDescriptor.rarity, withDescriptor.worldCounterpartId);
		}

		if (equip) {
			GunButtonPressed((int)withDescriptor.type);
		}
	}

	/// <summary>
	/// Unlike weapons, every call credits the mission, and an unmatched type falls back to
	/// EQUIP_FEET.
	/// </summary>
	public void DidGetClothing( Clothing.ClothingComboDescriptor withDescriptor ) {
		MissionGoal whichGoal = MissionGoal.EQUIP_FEET;
		switch (withDescriptor.type) {
			case Clothing.Type.HEAD_ARMOR:
			headSlot.Populate( withDescriptor );
			whichGoal = MissionGoal.EQUIP_HEAD;
			break;
			case Clothing.Type.MASK:
			faceSlot.Populate( withDescriptor );
			whichGoal = MissionGoal.EQUIP_FACE;
			break;
			case Clothing.Type.BODY_ARMOR:
			bodySlot.Populate( withDescriptor );
			whichGoal = MissionGoal.EQUIP_CHEST;
			break;
			case Clothing.Type.LEG_ARMOR:
			legSlot.Populate( withDescriptor );
			whichGoal = MissionGoal.EQUIP_LEGS;
			break;
			case Clothing.Type.SHOES:
			footSlot.Populate( withDescriptor );
			whichGoal = MissionGoal.EQUIP_FEET;
			break;
			case Clothing.Type.BACKPACK:
			backpackSlot.Populate( withDescriptor );
			whichGoal = MissionGoal.EQUIP_BACKPACK;
			break;
		}
		MissionsManager.Instance().EquippedItem(whichGoal, withDescriptor.rarity, withDescriptor.worldCounterpartId);
	}

	public void DidChangeHealthPickups( int count ) {
		healthSlot.Populate( count );
	}

	public void DidChangeGrenadePickups( int count ) {
		grenadeSlot.Populate( count );
	}

	/// <summary>
	/// Clears all four highlights first, so at most one stays on; any other type leaves none lit.
	/// </summary>
	public void HighlightWeapon(Gun.Type ofType) {
		pistolHighlight.SetActive(false);
		smgHighlight.SetActive(false);
		shotgunHighlight.SetActive(false);
		rifleHighlight.SetActive(false);
		switch(ofType) {
			case Gun.Type.PISTOL:
			pistolHighlight.SetActive(true);
			break;
			case Gun.Type.SMG:
			smgHighlight.SetActive(true);
			break;
			case Gun.Type.SHOTGUN:
			shotgunHighlight.SetActive(true);
			break;
			case Gun.Type.RIFLE:
			rifleHighlight.SetActive(true);
			break;
		}
	}

	#region Pickup Comparison
	public void SetClothingComparison(Clothing.Type ofType, ClothingPickup forPickup) {
		switch (ofType) {
		case Clothing.Type.HEAD_ARMOR:
			headSlot.SetComparison(forPickup);
			break;
		case Clothing.Type.MASK:
			faceSlot.SetComparison(forPickup);
			break;
		case Clothing.Type.BODY_ARMOR:
			bodySlot.SetComparison(forPickup);
			break;
		case Clothing.Type.LEG_ARMOR:
			legSlot.SetComparison(forPickup);
			break;
		case Clothing.Type.SHOES:
			footSlot.SetComparison(forPickup);
			break;
		case Clothing.Type.BACKPACK:
			backpackSlot.SetComparison(forPickup);
			break;
		}
	}

	public void SetWeaponComparison(Gun.Type ofType, GunPickup forPickup) {
		switch( ofType ) {
		case Gun.Type.PISTOL:
			pistolSlot.SetComparison(forPickup);
			break;
		case Gun.Type.SMG:
			smgSlot.SetComparison(forPickup);
			break;
		case Gun.Type.SHOTGUN:
			shotgunSlot.SetComparison(forPickup);
			break;
		case Gun.Type.RIFLE:
			rifleSlot.SetComparison(forPickup);
			break;
		}
	}

	public void SetHealthPickupComparison(HealthPickup forPickup) {
		healthSlot.SetComparison(forPickup);
	}

	public void SetGrenadePickupComparison(GrenadePickup forPickup) {
		grenadeSlot.SetComparison(forPickup);
	}
	#endregion

	public void UpdateHealthPacks(int amount, int capacity) {
		// Shown as amount/capacity, for example 3/5.
		healthText.text = string.Format("{0}/{1}", amount, capacity);
	}

	public void UpdateGrenades(int amount, int capacity) {
		grenadeText.text = string.Format("{0}/{1}", amount, capacity);
	}

	/// <summary>
	/// Pistol has no case here or in the ammo methods below, so pistol ammo events change no slot.
	/// </summary>
	public void UpdateAmmo(Gun.Type type, int ammo, int capacity, int bonusCapacity) {
		switch (type) {
			case Gun.Type.SMG:
			smgSlot.UpdateAmmo(ammo, capacity, bonusCapacity);
			break;
			case Gun.Type.SHOTGUN:
			shotgunSlot.UpdateAmmo( ammo, capacity, bonusCapacity );
			break;
			case Gun.Type.RIFLE:
			rifleSlot.UpdateAmmo( ammo, capacity, bonusCapacity );
			break;
		}
	}

	/// <summary>
	/// Each matched type plays its own pickup sound before its slot reacts.
	/// </summary>
	public void DidGetAmmo(Gun.Type ammoType) {
		switch (ammoType) {
			case Gun.Type.SMG:
			SoundManager.PlaySound2D( GameSound.Gameplay_Pickup_SMG );
			smgSlot.GotAmmo();
			break;
			case Gun.Type.SHOTGUN:
			SoundManager.PlaySound2D(GameSound.Gameplay_Pickup_SHOTGUN);
			shotgunSlot.GotAmmo();
			break;
			case Gun.Type.RIFLE:
			SoundManager.PlaySound2D(GameSound.Gameplay_Pickup_RIFLE);
			rifleSlot.GotAmmo();
			break;
		}
	}

	public void DidDenyAmmo(Gun.Type ammoType) {
		switch (ammoType) {
			case Gun.Type.SMG:
			smgSlot.DeniedAmmo();
			break;
			case Gun.Type.SHOTGUN:
			shotgunSlot.DeniedAmmo();
			break;
			case Gun.Type.RIFLE:
			rifleSlot.DeniedAmmo();
			break;
		}
	}

	public void DidDryFire(Gun.Type ammoType) {
		switch( ammoType ) {
			case Gun.Type.SMG:
			smgSlot.DryFired();
			break;
			case Gun.Type.SHOTGUN:
			shotgunSlot.DryFired();
			break;
			case Gun.Type.RIFLE:
			rifleSlot.DryFired();
			break;
		}
	}

	public void ShowMiniMap() {
		// Fires the Press trigger when an animator is assigned.
		if (miniMapAnimator != null) {
			miniMapAnimator.SetTrigger("Press");
		}
	}

	[PunRPC]
	protected void PostMessage( string messageId, string replacementText, float messageDuration ) {
		messageQueue.Enqueue( Localizer.String( messageId, false, replacementText ), messageDuration );
	}
}
