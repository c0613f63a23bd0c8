using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using UnityEngine;
using UnityEngine.SceneManagement;

using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Persistent owner of the Photon connection and of the chat client. It switches between online play
/// and the local offline mode, turns a joined room into a loaded level, keeps the friends list with
/// the statuses the chat reports, and hands the other chat callbacks to the LobbyManager.
/// </summary>
public class NetworkManagerWiz : Photon.PunBehaviour, IChatClientListener
{
	/// <summary>
	/// What is known of one friend. The same shape is published as this player's own chat status, so
	/// friends read name, version, room, party lobby and players left from it.
	/// </summary>
	[Serializable]
	public class FriendStatus
	{
		public bool isOnline;

		public string friendId;

		public string displayName;

		public string roomName;

		public string gameVersion;

		public LobbyManager.GameLobbyInfo gameLobbyInfo;

		public int playersLeft;

		public FriendStatus()
		{
		}

		/// <summary>
		/// As PUN's friend info, the room name only counts while isInRoom is set; otherwise it is
		/// stored empty.
		/// </summary>
		public FriendStatus(bool isOnline, string friendId, string displayName, string gameVersion, LobbyManager.GameLobbyInfo gameLobbyInfo, bool isInRoom, string roomName)
		{
			this.isOnline = isOnline;
			this.friendId = friendId;
			this.displayName = displayName;
			this.gameVersion = gameVersion;
			this.gameLobbyInfo = gameLobbyInfo;
			this.roomName = isInRoom && roomName != null ? roomName : string.Empty;
		}

		public bool Ingame()
		{
			return isOnline && !string.IsNullOrEmpty(roomName);
		}

		/// <summary>
		/// Checks the lobby id, not just the object, because a status read back from JSON always
		/// carries a lobby entry, empty when the friend is in none.
		/// </summary>
		public bool InGameLobby()
		{
			return isOnline && gameLobbyInfo != null && !string.IsNullOrEmpty(gameLobbyInfo.id);
		}

		/// <summary>
		/// An offline friend, or one whose version is not known yet, counts as matching.
		/// </summary>
		public bool VersionMatch()
		{
			return !isOnline || string.IsNullOrEmpty(gameVersion) || string.Equals(gameVersion, NetworkManagerWiz.Instance().GameVersion());
		}

		/// <summary>
		/// Online and neither in a match nor in a party lobby; the version is checked separately.
		/// </summary>
		public bool CanBeInvited()
		{
			return isOnline && !Ingame() && !InGameLobby();
		}
	}

	/// <summary>
	/// Custom room properties. The lobby lists creator, creatorFriendId, gameType and platform, which
	/// the join offers and random matchmaking read; level and settings are read once in the room.
	/// </summary>
	private const string creatorKey = "creator";
	private const string creatorFriendIdKey = "creatorFriendId";
	private const string gameTypeKey = "gameType";
	private const string levelKey = "level";
	private const string settingsKey = "settings";
	private const string platformKey = "platform";

#if UNITY_IOS
	private const string platform = "ios";
#else
	private const string platform = "android";
#endif

	/// <summary>
	/// Friend ids are kept comma separated under "friends"; each friend's last known status is kept
	/// as JSON under "friendStatus:{id}", the key MenuFriends also writes.
	/// </summary>
	private const string friendsKey = "friends";
	private const string friendStatusKeyFormat = "friendStatus:{0}";
	private const string unknownName = "unknown";

	/// <summary>
	/// Photon's error code for joining a room that does not exist.
	/// </summary>
	private const int gameDoesNotExist = 32758;

	private const float connectTimeout = 15f;
	private const float statusRefreshPeriod = 5f;

	private static NetworkManagerWiz instance;

	private static bool offline;

	public static event Action<Dictionary<string, FriendStatus>> onFriendStatusesChanged;

	[SerializeField]
	private string chatAppId = string.Empty;

	public LobbyManager lobbyManager;

	private ChatClient chatClient;

	private List<string> gameLobbyChannels = new List<string>();

	private Dictionary<string, FriendStatus> friendStatuses = new Dictionary<string, FriendStatus>();

	private LobbyManager.GameLobbyInfo myGameLobbyInfo;

	private int myPlayersLeft;

	private float nextStatusRefresh;

	private bool splitPlay;

	/// <summary>
	/// The request waiting for Photon to be ready (in the lobby online, out of any room offline).
	/// </summary>
	private Action pendingAction;

	private int connectAttempt;

	private bool expectingDisconnect;

	private bool goingOffline;

	/// <summary>
	/// True while PUN is offline only for the tutorial; leaving the tutorial room goes back online.
	/// </summary>
	private bool tutorialOffline;

	private bool overlayForConnection;

	private bool loadingLevel;

	private LobbyManager.GameLobby requestLobby;

	private bool requestFriendGame;

	private bool requestCreateIfMissing;

	private string requestRoomName;

	public static NetworkManagerWiz Instance()
	{
		return instance;
	}

	public static bool IsInOfflineMode()
	{
		return offline;
	}

	void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
		PhotonNetwork.autoJoinLobby = true;
		LoadFriends();
	}

	void OnEnable()
	{
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	void OnDisable()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}

	/// <summary>
	/// Chat is connected even in offline mode, so friends' statuses keep coming; the LobbyManager
	/// drops invites itself while offline.
	/// </summary>
	void Start()
	{
		if (!offline)
		{
			Connect();
		}
		Connect_Chat();
	}

	/// <summary>
	/// Services the chat client and, while in an online room, republishes the status when the
	/// number of players left changes.
	/// </summary>
	void Update()
	{
		if (chatClient != null)
		{
			chatClient.Service();
		}
		if (PhotonNetwork.inRoom && !PhotonNetwork.offlineMode && Time.time >= nextStatusRefresh)
		{
			nextStatusRefresh = Time.time + statusRefreshPeriod;
			int playersLeft = PlayersLeft();
			if (playersLeft != myPlayersLeft)
			{
				myPlayersLeft = playersLeft;
				PublishStatus();
			}
		}
	}

	/// <summary>
	/// "gr" and the app version, e.g. "gr1.09"; callers strip the "gr" to compare versions as
	/// numbers.
	/// </summary>
	public string GameVersion()
	{
		return "gr" + Application.version;
	}

	/// <summary>
	/// With split play on, random matchmaking only finds rooms made on the same platform.
	/// </summary>
	public void SplitPlay(bool split)
	{
		splitPlay = split;
	}

	#region Connection

	/// <summary>
	/// False enters the app's offline mode, where matches are local PUN offline rooms against bots.
	/// True takes PUN offline for one tutorial only, and leaving its room goes back online.
	/// </summary>
	public void EnterOfflineMode(bool forTutorial)
	{
		if (forTutorial)
		{
			tutorialOffline = !offline;
		}
		else
		{
			if (!offline)
			{
				pendingAction = null;
			}
			offline = true;
			tutorialOffline = false;
		}
		if (PhotonNetwork.offlineMode || goingOffline)
		{
			return;
		}
		ClientState state = PhotonNetwork.connectionStateDetailed;
		if (state == ClientState.PeerCreated || state == ClientState.Disconnected)
		{
			PhotonNetwork.offlineMode = true;
		}
		else
		{
			// PUN only goes offline once disconnected, so OnDisconnectedFromPhoton finishes the switch.
			goingOffline = true;
			expectingDisconnect = true;
			PhotonNetwork.Disconnect();
		}
	}

	public void ExitOfflineMode()
	{
		bool wasOffline = offline || tutorialOffline || goingOffline || PhotonNetwork.offlineMode;
		offline = false;
		tutorialOffline = false;
		goingOffline = false;
		if (wasOffline)
		{
			pendingAction = null;
			PhotonNetwork.offlineMode = false;
		}
		Connect();
	}

	/// <summary>
	/// Connects with the player's name and friend id and joins the lobby. Does nothing in offline
	/// mode or while already connected or connecting.
	/// </summary>
	public void Connect()
	{
		if (offline || PhotonNetwork.offlineMode)
		{
			return;
		}
		ApplyIdentity();
		ClientState state = PhotonNetwork.connectionStateDetailed;
		if (state == ClientState.PeerCreated || state == ClientState.Disconnected)
		{
			PhotonNetwork.autoJoinLobby = true;
			PhotonNetwork.ConnectUsingSettings(GameVersion());
		}
	}

	public void Disconnect()
	{
		ClientState state = PhotonNetwork.connectionStateDetailed;
		if (PhotonNetwork.offlineMode || state == ClientState.PeerCreated || state == ClientState.Disconnected)
		{
			return;
		}
		expectingDisconnect = true;
		PhotonNetwork.Disconnect();
	}

	public override void OnConnectedToMaster()
	{
		RunPending();
	}

	/// <summary>
	/// Runs a request that waited for the lobby; with none waiting, closes the overlay that was
	/// shown only for the connection.
	/// </summary>
	public override void OnJoinedLobby()
	{
		RunPending();
		if (pendingAction == null && overlayForConnection)
		{
			overlayForConnection = false;
			ConnectionOverlay.Instance().HideAll();
		}
	}

	/// <summary>
	/// A disconnect this class asked for is quiet (and finishes going offline); any other drops the
	/// waiting request and shows the connectivity prompt, whose button reconnects.
	/// </summary>
	public override void OnDisconnectedFromPhoton()
	{
		if (expectingDisconnect)
		{
			expectingDisconnect = false;
			if (goingOffline)
			{
				goingOffline = false;
				if (offline || tutorialOffline)
				{
					PhotonNetwork.offlineMode = true;
				}
			}
			return;
		}
		if (offline || PhotonNetwork.offlineMode)
		{
			return;
		}
		FailConnection();
	}

	private void ApplyIdentity()
	{
		PhotonNetwork.playerName = PlayerPrefs.GetString("playerName");
		PhotonNetwork.AuthValues = new AuthenticationValues(PlayerPrefs.GetString("friendId"));
	}

	private bool ReadyForRequest()
	{
		if (PhotonNetwork.offlineMode)
		{
			return !PhotonNetwork.inRoom;
		}
		if (offline || tutorialOffline || goingOffline)
		{
			return false;
		}
		return PhotonNetwork.insideLobby || PhotonNetwork.connectionStateDetailed == ClientState.ConnectedToMaster;
	}

	/// <summary>
	/// Runs the request at once when Photon is ready; otherwise keeps it (replacing any older one)
	/// and gets ready: offline by going offline or leaving the local room, online by leaving the
	/// room or connecting, with the connecting prompt up until the lobby is reached.
	/// </summary>
	private void WhenReady(Action action)
	{
		pendingAction = action;
		if (ReadyForRequest())
		{
			RunPending();
			return;
		}
		if (offline || tutorialOffline)
		{
			if (!PhotonNetwork.offlineMode)
			{
				EnterOfflineMode(!offline);
			}
			else if (PhotonNetwork.inRoom)
			{
				PhotonNetwork.LeaveRoom();
			}
			return;
		}
		overlayForConnection = true;
		ConnectionOverlay.Instance().ShowConnectingPrompt();
		if (PhotonNetwork.inRoom)
		{
			PhotonNetwork.LeaveRoom();
		}
		else
		{
			Connect();
		}
		connectAttempt++;
		StartCoroutine(WaitForConnection(connectAttempt));
	}

	private void RunPending()
	{
		if (pendingAction == null || !ReadyForRequest())
		{
			return;
		}
		Action action = pendingAction;
		pendingAction = null;
		connectAttempt++;
		action();
	}

	private IEnumerator WaitForConnection(int attempt)
	{
		yield return new WaitForSeconds(connectTimeout);
		if (attempt == connectAttempt && pendingAction != null)
		{
			FailConnection();
		}
	}

	private void FailConnection()
	{
		pendingAction = null;
		connectAttempt++;
		LeaveRequestLobby();
		overlayForConnection = true;
		ConnectionOverlay.Instance().ShowConnectivityPrompt();
		PublishStatus();
	}

	#endregion

	#region Rooms

	/// <summary>
	/// Joins a random open room of the selected game type, passing the expected party members, and
	/// creates one when none fits. Offline it creates the local room at once. True skips matchmaking
	/// and creates a private game.
	/// </summary>
	public void JoinRandomGame(bool privateGame, MatchmakingMode mode = MatchmakingMode.FillRoom, LobbyManager.GameLobby lobby = null)
	{
		if (privateGame)
		{
			CreateGame(true, lobby);
			return;
		}
		WhenReady(delegate
		{
			PrepareRequest(lobby, false);
			if (PhotonNetwork.offlineMode)
			{
				CreateRoom(null, true, (Level)LevelManager.HostLevel(), GameController.SelectedGameType);
				return;
			}
			Hashtable expectedProperties = new Hashtable();
			expectedProperties[gameTypeKey] = (int)GameController.SelectedGameType;
			if (splitPlay)
			{
				expectedProperties[platformKey] = platform;
			}
			ConnectionOverlay.Instance().ShowConnectingPrompt();
			PhotonNetwork.JoinRandomRoom(expectedProperties, 0, mode, TypedLobby.Default, null, LobbyManager.expectedUsers);
		});
	}

	/// <summary>
	/// Creates a room on the next map in turn; a private one is left out of the lobby list and
	/// random matchmaking. A custom game passes its name for the room.
	/// </summary>
	public void CreateGame(bool privateGame, LobbyManager.GameLobby lobby, string roomName = null)
	{
		WhenReady(delegate
		{
			PrepareRequest(lobby, false);
			CreateRoom(roomName, privateGame, (Level)LevelManager.HostLevel(), GameController.SelectedGameType);
		});
	}

	/// <summary>
	/// Joins the named room. With createIfMissing a room that does not exist is created under that
	/// name; any other failure shows the join-failed prompt, the friend version for a friend's game.
	/// </summary>
	public void JoinGame(string roomName, bool createIfMissing, bool friendGame, LobbyManager.GameLobby lobby = null)
	{
		WhenReady(delegate
		{
			PrepareRequest(lobby, friendGame);
			requestRoomName = roomName;
			requestCreateIfMissing = createIfMissing;
			if (string.IsNullOrEmpty(roomName) || PhotonNetwork.offlineMode)
			{
				JoinFailed(gameDoesNotExist);
				return;
			}
			ConnectionOverlay.Instance().ShowConnectingPrompt();
			PhotonNetwork.JoinRoom(roomName, LobbyManager.expectedUsers);
		});
	}

	/// <summary>
	/// Plays the tutorial in a local offline room. False goes back online when the tutorial's room is
	/// left; true stays in the app's offline mode afterwards.
	/// </summary>
	public void DoTutorial(bool stayOffline)
	{
		pendingAction = null;
		EnterOfflineMode(!stayOffline);
		WhenReady(delegate
		{
			PrepareRequest(null, false);
			CreateRoom(null, true, Level.TUTORIAL, GameType.SOLO);
		});
	}

	/// <summary>
	/// A party lobby's game type becomes the selected one, so matchmaking and the room use it.
	/// </summary>
	private void PrepareRequest(LobbyManager.GameLobby lobby, bool friendGame)
	{
		requestLobby = lobby;
		requestFriendGame = friendGame;
		requestCreateIfMissing = false;
		requestRoomName = null;
		overlayForConnection = false;
		ApplyIdentity();
		if (lobby != null && lobby.gameType != GameType.COUNT)
		{
			GameController.SelectedGameType = lobby.gameType;
		}
	}

	private void CreateRoom(string roomName, bool privateGame, Level level, GameType gameType)
	{
		RoomOptions options = new RoomOptions();
		int maxPlayers = level == Level.TUTORIAL ? 1 : ServerSideSettings.CurrentSettings().MaxPlayers((int)level, gameType);
		options.MaxPlayers = (byte)Mathf.Clamp(maxPlayers, 1, 255);
		options.IsOpen = true;
		options.IsVisible = !privateGame;
		options.PublishUserId = true;
		options.CustomRoomProperties = new Hashtable();
		options.CustomRoomProperties[creatorKey] = PhotonNetwork.playerName;
		options.CustomRoomProperties[creatorFriendIdKey] = PlayerPrefs.GetString("friendId");
		options.CustomRoomProperties[gameTypeKey] = (int)gameType;
		options.CustomRoomProperties[levelKey] = (int)level;
		options.CustomRoomProperties[platformKey] = platform;
		options.CustomRoomProperties[settingsKey] = JsonUtility.ToJson(ServerSideSettings.settings ?? new ServerSideSettings.Settings());
		options.CustomRoomPropertiesForLobby = new string[] { creatorKey, creatorFriendIdKey, gameTypeKey, platformKey };
		if (!PhotonNetwork.offlineMode)
		{
			ConnectionOverlay.Instance().ShowConnectingPrompt();
		}
		PhotonNetwork.CreateRoom(roomName, options, TypedLobby.Default, LobbyManager.expectedUsers);
	}

	public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
	{
		CreateRoom(null, false, (Level)LevelManager.HostLevel(), GameController.SelectedGameType);
	}

	public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		int code = ErrorCode(codeAndMsg);
		if (requestCreateIfMissing && code == gameDoesNotExist && !string.IsNullOrEmpty(requestRoomName))
		{
			requestCreateIfMissing = false;
			CreateRoom(requestRoomName, false, (Level)LevelManager.HostLevel(), GameController.SelectedGameType);
			return;
		}
		JoinFailed(code);
	}

	public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
	{
		JoinFailed(ErrorCode(codeAndMsg));
	}

	private static int ErrorCode(object[] codeAndMsg)
	{
		return codeAndMsg != null && codeAndMsg.Length > 0 && codeAndMsg[0] != null ? Convert.ToInt32(codeAndMsg[0]) : 0;
	}

	/// <summary>
	/// A party whose join failed is left, since its lobby stays in the joining state for good.
	/// </summary>
	private void JoinFailed(int code)
	{
		if (requestFriendGame)
		{
			ConnectionOverlay.Instance().ShowJoinFriendFailPrompt();
		}
		else
		{
			ConnectionOverlay.Instance().ShowJoinFailPrompt(code);
		}
		LeaveRequestLobby();
	}

	private void LeaveRequestLobby()
	{
		if (requestLobby != null && lobbyManager != null)
		{
			LobbyManager.SetOnJoinedGameAction(null);
			lobbyManager.LeaveGameLobby(false);
		}
		requestLobby = null;
	}

	/// <summary>
	/// Takes the room's settings and game type, then loads its level behind the loading prompt with
	/// the menus closed. A room without a level goes through LevelManager back to the start menu.
	/// </summary>
	public override void OnJoinedRoom()
	{
		Room room = PhotonNetwork.room;
		// A request still waiting is dropped, so it does not fire when this match's room is left.
		pendingAction = null;
		connectAttempt++;
		requestLobby = null;
		overlayForConnection = false;
		string settingsJson = room.CustomProperties[settingsKey] as string;
		if (!string.IsNullOrEmpty(settingsJson))
		{
			ServerSideSettings.ParseRoomSettings(settingsJson);
		}
		else
		{
			ServerSideSettings.roomSettings = ServerSideSettings.settings;
		}
		object gameType = room.CustomProperties[gameTypeKey];
		if (gameType is int)
		{
			GameController.SelectedGameType = (GameType)(int)gameType;
		}
		object levelValue = room.CustomProperties[levelKey];
		Level level = levelValue is int ? (Level)(int)levelValue : Level.COUNT;
		myPlayersLeft = PlayersLeft();
		nextStatusRefresh = Time.time + statusRefreshPeriod;
		PublishStatus();
		if (level < Level.COUNT)
		{
			loadingLevel = true;
			ConnectionOverlay.Instance().ShowLoadingPrompt();
			MenusManager.Instance().CloseAllMenus();
		}
		LevelManager.LoadLevel(level);
	}

	/// <summary>
	/// Leaving the tutorial's room goes back online; offline, a request that waited for the room to
	/// be left runs now.
	/// </summary>
	public override void OnLeftRoom()
	{
		myPlayersLeft = 0;
		if (tutorialOffline && !offline)
		{
			tutorialOffline = false;
			PhotonNetwork.offlineMode = false;
			Connect();
		}
		PublishStatus();
		if (PhotonNetwork.offlineMode)
		{
			RunPending();
		}
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (loadingLevel)
		{
			loadingLevel = false;
			ConnectionOverlay.Instance().HideAll();
		}
	}

	private int PlayersLeft()
	{
		if (!PhotonNetwork.inRoom)
		{
			return 0;
		}
		MatchManager matchManager = MatchManager.Instance();
		if (matchManager != null)
		{
			return matchManager.RemainingPlayers();
		}
		return PhotonNetwork.room.PlayerCount;
	}

	#endregion

	#region Chat

	/// <summary>
	/// Connects the chat as the player's friend id; does nothing while connected or connecting.
	/// </summary>
	public void Connect_Chat()
	{
		if (chatClient == null)
		{
			chatClient = new ChatClient(this);
		}
		if (chatClient.State == ChatState.Uninitialized || chatClient.State == ChatState.Disconnected)
		{
			chatClient.Connect(chatAppId, GameVersion(), new ExitGames.Client.Photon.Chat.AuthenticationValues(PlayerPrefs.GetString("friendId")));
		}
	}

	public bool CanChat()
	{
		return chatClient != null && chatClient.CanChat;
	}

	/// <summary>
	/// Subscribes to the lobby's channel; OnSubscribed then reaches the LobbyManager with the id.
	/// </summary>
	public void JoinGameLobby(string id)
	{
		if (string.IsNullOrEmpty(id) || !CanChat())
		{
			return;
		}
		if (!gameLobbyChannels.Contains(id))
		{
			gameLobbyChannels.Add(id);
		}
		chatClient.Subscribe(new string[] { id });
	}

	public void LeaveAllGameLobbies()
	{
		if (gameLobbyChannels.Count == 0)
		{
			return;
		}
		if (CanChat())
		{
			chatClient.Unsubscribe(gameLobbyChannels.ToArray());
		}
		gameLobbyChannels.Clear();
	}

	/// <summary>
	/// Also called from the LobbyManager's background thread while the app is paused.
	/// </summary>
	public bool PublishMessage(string channel, string message)
	{
		ChatClient client = chatClient;
		return client != null && client.PublishMessage(channel, message);
	}

	public bool SendPrivateMessage(string userId, string message)
	{
		return chatClient != null && chatClient.SendPrivateMessage(userId, message);
	}

	/// <summary>
	/// Sets the party lobby shown to friends (null once it is left) and publishes the status.
	/// </summary>
	public void UpdateStatus(LobbyManager.GameLobbyInfo gameLobbyInfo)
	{
		myGameLobbyInfo = gameLobbyInfo;
		PublishStatus();
	}

	/// <summary>
	/// Publishes this player's FriendStatus as JSON with the chat status: Playing in an online room,
	/// Online otherwise. Offline rooms are not shown to friends.
	/// </summary>
	private void PublishStatus()
	{
		if (!CanChat())
		{
			return;
		}
		bool inOnlineRoom = PhotonNetwork.inRoom && !PhotonNetwork.offlineMode;
		FriendStatus status = new FriendStatus(true, PlayerPrefs.GetString("friendId"), PlayerPrefs.GetString("playerName"), GameVersion(), myGameLobbyInfo, inOnlineRoom, inOnlineRoom ? PhotonNetwork.room.Name : null);
		status.playersLeft = inOnlineRoom ? myPlayersLeft : 0;
		chatClient.SetOnlineStatus(inOnlineRoom ? ChatUserStatus.Playing : ChatUserStatus.Online, JsonUtility.ToJson(status));
	}

	public void DebugReturn(DebugLevel level, string message)
	{
		if (level == DebugLevel.ERROR)
		{
			Debug.LogError(message);
		}
		else if (level == DebugLevel.WARNING)
		{
			Debug.LogWarning(message);
		}
		if (lobbyManager != null)
		{
			lobbyManager.DebugReturn(level, message);
		}
	}

	public void OnChatStateChange(ChatState state)
	{
		if (lobbyManager != null)
		{
			lobbyManager.OnChatStateChange(state);
		}
	}

	/// <summary>
	/// Registers the friends with the chat, whose statuses then arrive in OnStatusUpdate, and
	/// publishes this player's own status.
	/// </summary>
	public void OnConnected()
	{
		gameLobbyChannels.Clear();
		if (friendStatuses.Count > 0)
		{
			chatClient.AddFriends(new List<string>(friendStatuses.Keys).ToArray());
		}
		PublishStatus();
		if (lobbyManager != null)
		{
			lobbyManager.OnConnected();
		}
	}

	/// <summary>
	/// Without the chat nothing is known of the friends, so all of them show offline.
	/// </summary>
	public void OnDisconnected()
	{
		gameLobbyChannels.Clear();
		foreach (FriendStatus status in friendStatuses.Values)
		{
			SetOffline(status);
		}
		FireFriendStatusesChanged();
		if (lobbyManager != null)
		{
			lobbyManager.OnDisconnected();
		}
	}

	public void OnGetMessages(string channelName, string[] senders, object[] messages)
	{
		if (lobbyManager != null)
		{
			lobbyManager.OnGetMessages(channelName, senders, messages);
		}
	}

	public void OnPrivateMessage(string sender, object message, string channelName)
	{
		if (lobbyManager != null)
		{
			lobbyManager.OnPrivateMessage(sender, message, channelName);
		}
	}

	public void OnSubscribed(string[] channels, bool[] results)
	{
		if (lobbyManager != null)
		{
			lobbyManager.OnSubscribed(channels, results);
		}
	}

	public void OnUnsubscribed(string[] channels)
	{
		if (lobbyManager != null)
		{
			lobbyManager.OnUnsubscribed(channels);
		}
	}

	/// <summary>
	/// Updates the friend from the chat status and its published FriendStatus, keeps the name it
	/// reports, and offers to join when the friend enters a room (withdrawing the offer for the room
	/// the friend left).
	/// </summary>
	public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
	{
		FriendStatus friendStatus;
		if (!string.IsNullOrEmpty(user) && friendStatuses.TryGetValue(user, out friendStatus))
		{
			string oldRoomName = friendStatus.Ingame() ? friendStatus.roomName : string.Empty;
			friendStatus.isOnline = status != ChatUserStatus.Offline && status != ChatUserStatus.Invisible;
			if (gotMessage && message is string)
			{
				FriendStatus published = null;
				try
				{
					published = JsonUtility.FromJson<FriendStatus>((string)message);
				}
				catch (ArgumentException)
				{
				}
				if (published != null)
				{
					if (!string.IsNullOrEmpty(published.displayName))
					{
						friendStatus.displayName = published.displayName;
					}
					friendStatus.gameVersion = published.gameVersion;
					friendStatus.roomName = published.roomName ?? string.Empty;
					friendStatus.gameLobbyInfo = published.gameLobbyInfo;
					friendStatus.playersLeft = published.playersLeft;
				}
			}
			if (!friendStatus.isOnline)
			{
				SetOffline(friendStatus);
			}
			SaveFriendStatus(friendStatus);
			string newRoomName = friendStatus.Ingame() ? friendStatus.roomName : string.Empty;
			JoinGamePromptController prompts = JoinGamePromptController.Instance();
			if (prompts != null && !string.Equals(oldRoomName, newRoomName))
			{
				if (!string.IsNullOrEmpty(oldRoomName))
				{
					FriendStatus left = new FriendStatus(friendStatus.isOnline, friendStatus.friendId, friendStatus.displayName, friendStatus.gameVersion, friendStatus.gameLobbyInfo, true, oldRoomName);
					prompts.KillFriendPrompt(left);
				}
				bool inMyRoom = PhotonNetwork.inRoom && PhotonNetwork.room != null && string.Equals(PhotonNetwork.room.Name, newRoomName);
				if (!string.IsNullOrEmpty(newRoomName) && !inMyRoom)
				{
					prompts.DoFriendPrompt(friendStatus);
				}
			}
			FireFriendStatusesChanged();
		}
		if (lobbyManager != null)
		{
			lobbyManager.OnStatusUpdate(user, status, gotMessage, message);
		}
	}

	#endregion

	#region Friends

	/// <summary>
	/// Adds the friend (never the player itself) and asks the chat for its status. Without a name
	/// the one stored under "friendStatus:{id}" is used, or "unknown" until the friend reports one.
	/// </summary>
	public void AddFriend(string friendId, string displayName)
	{
		if (string.IsNullOrEmpty(friendId) || string.Equals(friendId, PlayerPrefs.GetString("friendId")))
		{
			return;
		}
		FriendStatus storedStatus = StoredStatus(friendId);
		FriendStatus status;
		if (!friendStatuses.TryGetValue(friendId, out status))
		{
			status = storedStatus;
			friendStatuses[friendId] = status;
			SaveFriendList();
			if (CanChat())
			{
				chatClient.AddFriends(new string[] { friendId });
			}
		}
		if (string.IsNullOrEmpty(displayName))
		{
			displayName = storedStatus.displayName;
		}
		if (!string.IsNullOrEmpty(displayName) && !string.Equals(displayName, unknownName))
		{
			status.displayName = displayName;
		}
		SaveFriendStatus(status);
		FireFriendStatusesChanged();
	}

	public void RemoveFriend(string friendId)
	{
		if (string.IsNullOrEmpty(friendId) || !friendStatuses.Remove(friendId))
		{
			return;
		}
		PlayerPrefs.DeleteKey(string.Format(friendStatusKeyFormat, friendId));
		SaveFriendList();
		if (CanChat())
		{
			chatClient.RemoveFriends(new string[] { friendId });
		}
		FireFriendStatusesChanged();
	}

	public bool IsFriend(string friendId)
	{
		return !string.IsNullOrEmpty(friendId) && friendStatuses.ContainsKey(friendId);
	}

	/// <summary>
	/// Statuses arrive from the chat as they change, so this reconnects the chat if needed and
	/// hands out the current ones at once.
	/// </summary>
	public void ForceFriendStatusesUpdate()
	{
		if (!CanChat())
		{
			Connect_Chat();
		}
		FireFriendStatusesChanged();
	}

	private void FireFriendStatusesChanged()
	{
		if (onFriendStatusesChanged != null)
		{
			onFriendStatusesChanged(new Dictionary<string, FriendStatus>(friendStatuses));
		}
		if (MenuFriends.Instance() != null)
		{
			MenuFriends.Instance().Populate(new List<FriendStatus>(friendStatuses.Values));
		}
	}

	private void LoadFriends()
	{
		friendStatuses.Clear();
		foreach (string id in PlayerPrefs.GetString(friendsKey, string.Empty).Split(','))
		{
			if (!string.IsNullOrEmpty(id) && !friendStatuses.ContainsKey(id))
			{
				friendStatuses[id] = StoredStatus(id);
			}
		}
	}

	/// <summary>
	/// The friend's stored status, offline until the chat says otherwise.
	/// </summary>
	private FriendStatus StoredStatus(string friendId)
	{
		FriendStatus status = null;
		string json = PlayerPrefs.GetString(string.Format(friendStatusKeyFormat, friendId), string.Empty);
		if (!string.IsNullOrEmpty(json))
		{
			try
			{
				status = JsonUtility.FromJson<FriendStatus>(json);
			}
			catch (ArgumentException)
			{
				status = null;
			}
		}
		if (status == null)
		{
			status = new FriendStatus(false, friendId, unknownName, null, null, false, string.Empty);
		}
		status.friendId = friendId;
		if (string.IsNullOrEmpty(status.displayName))
		{
			status.displayName = unknownName;
		}
		SetOffline(status);
		return status;
	}

	private static void SetOffline(FriendStatus status)
	{
		status.isOnline = false;
		status.roomName = string.Empty;
		status.gameLobbyInfo = null;
		status.playersLeft = 0;
	}

	private void SaveFriendList()
	{
		PlayerPrefs.SetString(friendsKey, string.Join(",", new List<string>(friendStatuses.Keys).ToArray()));
	}

	private void SaveFriendStatus(FriendStatus status)
	{
		PlayerPrefs.SetString(string.Format(friendStatusKeyFormat, status.friendId), JsonUtility.ToJson(status));
	}

	#endregion
}
