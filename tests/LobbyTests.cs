/*
 * Drives the online lobby, friends, invite and private-game flows end to end against Photon chat
 * and rooms. Each test builds a fresh Game, and most first leave offline mode. Other lobby members
 * are simulated by ChatUser objects. Each has its own ChatClient, which is serviced and publishes
 * a lobby heartbeat at the start of every engine frame, so the game sees them only as frames run.
 * Dispose tears down those users, any room a test added to PhotonCloud, the connection and the
 * static expected-user list, so the next test starts without them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class LobbyTests : IDisposable
{
	/// <summary>
	/// xUnit creates a new instance of the class for each test, so each test gets its own launched
	/// Game.
	/// </summary>
	readonly Game game = new Game();
	/// <summary>
	/// Every simulated member is kept here so Dispose can disconnect it and unhook its frame pump.
	/// </summary>
	readonly List<ChatUser> users = new List<ChatUser>();
	Room added;

	public void Dispose()
	{
		users.ForEach(u => u.Dispose());
		PhotonCloud.RemoveRoom(added);
		PhotonNetwork.Disconnect();
		Engine.Frame();
		// expectedUsers is static and outlives the Game. The leader test expects to find it null,
		// so it is cleared here.
		LobbyManager.ClearExpectedUsers();
	}

	[Fact]
	public void LobbyCreatedChattedAndReadiedIntoAMatch()
	{
		game.Run("NetworkManagerWiz.ExitOfflineMode", "wait 1");
		string screen = game.Run("LobbyManager.CreateDuosLobby", "wait 3", "screen", "GameCodeButton.Copy");
		string code = Regex.Match(screen, "text gameCodeText: (\\S+)").Groups[1].Value;
		Assert.True(LobbyManager.Instance().IsValidGameLobbyId(code));
		Assert.Equal(code, UniClipboard.GetText());

		// Zed's id is all f's, the highest a 32-digit hex id can be, so the local id sorts lower
		// and the local player leads. Capacity 2 matches the duo lobby.
		ChatUser zed = User("ffffffffffffffffffffffffffffffff", "Zed", 2, code);
		Assert.Contains("text text: Zed", game.Run("wait 2", "screen"));
		// The entry field is private, so Wiring reaches it. The sent line must come back masked,
		// both on screen and in what Zed's client receives.
		Wiring.Get<InputField>(Object.FindObjectOfType<GameLobbyMenu>(), "chatEntryInput").text = "well shit happens";
		screen = game.Run("GameLobbyMenu.SendChatMessage", "wait 0.5", "screen");
		Assert.Contains("Players: 2/2", screen);
		Assert.Contains("<color=white><b>" + PlayerPrefs.GetString("playerName") + "</b>: well **** happens</color>", screen);
		Assert.Contains("well **** happens", zed.heard);

		// Zed ready starts the long countdown, this player ready cuts it to 5 s; the lower id leads.
		zed.ready = true;
		// Zed publishes once a second, so 1.5 s lets its ready state arrive before this player
		// readies.
		game.Run("wait 1.5");
		game.Run("LobbyManager.ReadyUnready", "wait 3");
		// Three seconds into the five-second countdown, no room has been made yet.
		Assert.False(PhotonNetwork.inRoom);
		// When the countdown ends, the leader makes the room with Zed as its only expected user
		// and announces the room name on the lobby channel.
		RunIntoLevel("wait 3");
		Assert.Equal(new[] { zed.id }, PhotonNetwork.room.ExpectedUsers);
		Assert.Contains(zed.heard, m => m.Contains("\"gameName\":\"" + PhotonNetwork.room.Name + "\""));
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void FriendAddedListedInvitedAndRemoved()
	{
		game.Run("NetworkManagerWiz.ExitOfflineMode", "wait 1");
		string code = Regex.Match(game.Run("LobbyManager.CreateSquadsLobby", "wait 3", "screen"), "gameCodeText: (\\S+)").Groups[1].Value;
		ChatUser bob = User("b0b0b0b0b0b0b0b0b0b0b0b0b0b0b0b0", "Bob", 4, code);
		game.Run("wait 2");
		// Bob's lobby entry is found by its name text, and its button adds him as a friend,
		// storing his id in PlayerPrefs.
		Object.FindObjectsOfType<GameLobbyPlayerEntry>().Single(e => Wiring.Get<Text>(e, "text").text == "Bob")
			.GetComponentInChildren<Button>().onClick.Invoke();
		Assert.Contains(bob.id, PlayerPrefs.GetString("friends"));
		Assert.Contains("text divider_online: Online", game.Run("wait 0.2", "screen"));
		// The status sent to friends carries the current lobby code as its id.
		Assert.Contains("\"id\":\"" + code + "\"", bob.status);

		// Bob goes: listed offline, and an invite reaches him only once he is back.
		bob.Quit();
		string screen = game.Run("wait 4", "screen");
		Assert.Contains("text divider_offline: Offline", screen);
		Assert.Contains("text nameText: Bob", screen);
		// This first invite goes out while Bob is offline. After he is back, nothing arrives and
		// no confirmation shows, so an invite to an offline friend is neither queued nor
		// confirmed.
		Object.FindObjectOfType<GameLobbyMenu>().transform.Find("inviteButton").GetComponent<Button>().onClick.Invoke();
		game.Run("GameInviteEntry.Invite", "wait 1");
		bob.Back();
		Assert.DoesNotContain("Invite sent", game.Run("wait 1", "screen"));
		Assert.Empty(bob.privates);
		Assert.Contains("text invitedText: Invite sent to Bob", game.Run("GameInviteEntry.Invite", "wait 0.2", "screen"));
		// An invite is a JSON object holding the lobby code and the sender's display name, the
		// same shape Bob sends back below.
		Assert.Equal("{\"id\":\"" + code + "\",\"displayName\":\"" + PlayerPrefs.GetString("playerName") + "\"}", bob.privates.Single());

		// The lobby's back button: the lobby is left and friends see no lobby.
		game.Run("LobbyManager.LeaveGameLobby false", "wait 0.5");
		Assert.Null(Object.FindObjectOfType<GameLobbyMenu>());
		Assert.Contains("\"id\":\"\"", bob.status);

		// Bob's invite to his lobby is offered, and taking it joins that lobby.
		bob.Join("XY3ZWV4");
		bob.client.SendPrivateMessage(PlayerPrefs.GetString("friendId"), "{\"id\":\"XY3ZWV4\",\"displayName\":\"Bob\"}");
		screen = game.Run("wait 1", "screen");
		Assert.Contains("text messageText: Invited you to a lobby", screen);
		screen = game.Run("JoinGamePrompt.Join", "wait 3", "screen");
		Assert.Contains("text gameCodeText: XY3ZWV4", screen);
		Assert.Contains("Players: 2/4", screen);

		// Bob is the only friend, so the remove button acts on his entry, and a confirmation
		// prompt comes before anything changes.
		screen = game.Run("MenusManager.OpenMenu FRIENDS", "FriendEntry.OnPressedRemove", "screen");
		Assert.Contains("text promptText: Remove Bob from your friends?", screen);
		screen = game.Run("MenuFriends.OnPromptYes", "wait 0.2", "screen");
		Assert.DoesNotContain("nameText: Bob", screen);
		Assert.False(NetworkManagerWiz.Instance().IsFriend(bob.id));
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void FriendsListPutsNamedThenCurrentVersionFirst()
	{
		game.Run("NetworkManagerWiz.ExitOfflineMode", "wait 1", "MenusManager.OpenMenu FRIENDS", "wait 1");
		NetworkManagerWiz net = NetworkManagerWiz.Instance();
		string current = net.GameVersion();
		// All online, two on an older version; two have not reported a name yet.
		string[][] friends = { new[] { "b1", "Bob", current }, new[] { "a1", "Amy", "gr0.9" }, new[] { "c1", "", "gr0.9" }, new[] { "d1", "", current } };
		foreach (string[] f in friends)
		{
			net.AddFriend(f[0], f[1]);
		}
		game.Run("wait 1");
		foreach (string[] f in friends)
		{
			// Each status is serialized as it would arrive and fed straight to the chat listener;
			// no real friend is connected.
			NetworkManagerWiz.FriendStatus status = new NetworkManagerWiz.FriendStatus(true, f[0], f[1], f[2], null, false, string.Empty);
			net.OnStatusUpdate(f[0], ChatUserStatus.Online, true, JsonUtility.ToJson(status));
		}
		game.Run("wait 0.5");
		string[] order = Wiring.Get<Transform>(MenuFriends.Instance(), "content").GetComponentsInChildren<FriendEntry>()
			.Select(e => Wiring.Get<NetworkManagerWiz.FriendStatus>(e, "friendStatus").friendId).ToArray();
		// A name outranks the version: Amy, on the old version, comes before the unnamed d1 on the
		// current one. Within each group the current version leads, as Bob before Amy and d1
		// before c1.
		Assert.Equal(new[] { "b1", "a1", "d1", "c1" }, order);
	}

	[Fact]
	public void NamedPrivateGameLaunched()
	{
		game.Run("NetworkManagerWiz.ExitOfflineMode", "wait 1");
		// The create prompt sits inactive under the first menu. The search therefore includes
		// inactive children, and the prompt is switched on by hand.
		CreateGamePrompt prompt = MenusManager.Instance().menus[0].menuObj.GetComponentsInChildren<CreateGamePrompt>(true).Single();
		prompt.gameObject.SetActive(true);
		prompt.SetGameName("my shit game");
		Wiring.Get<Toggle>(prompt, "publicPrivateToggle").isOn = false;
		// Spaces become underscores, the word is masked and a number from 100 to 999 is appended.
		// The exact name is therefore captured from the prompt rather than predicted.
		string name = Regex.Match(Wiring.Get<Text>(prompt, "promptText").text, "^Launch game \"<color=#35FAD8FF>(my_\\*\\*\\*\\*_game[1-9][0-9][0-9])</color>\"\\?$").Groups[1].Value;
		Assert.NotEmpty(name);
		Assert.True(Wiring.Get<GameObject>(prompt, "privateGameMessage").activeSelf);
		RunIntoLevel("press launchButton", "wait 1");
		Assert.False(prompt.gameObject.activeSelf);
		Assert.Equal(name, PhotonNetwork.room.Name);
		// With the toggle off, the room is created hidden from room lists.
		Assert.False(PhotonNetwork.room.IsVisible);
	}

	[Fact]
	public void LobbyIdsAndTheCodePanel()
	{
		LobbyManager lobbies = LobbyManager.Instance();
		Assert.All(Enumerable.Range(0, 50).Select(i => lobbies.CreateGameLobbyId()), id => Assert.True(lobbies.IsValidGameLobbyId(id)));
		Assert.True(lobbies.IsValidGameLobbyId("AB2CDE9"));
		// The rejected cases show the shape of a code: exactly seven characters, upper case, a
		// digit in third place, and no 1 or O. Null is rejected too.
		Assert.DoesNotContain(new[] { "AB2CDE", "AB2CDE9X", "AB1CDE9", "ABXCDE9", "AO2CDE9", "ab2cde9", null }, lobbies.IsValidGameLobbyId);
		// The filter upper-cases letters and returns the null character for each character it
		// refuses. Traced: 'a' to 'A', '2' kept, 'O', '1' and '-' refused, 'z' to 'Z'.
		Assert.Equal("A2\0\0\0Z", new string("a2O1-z".Select(lobbies.FilterGameLobbyIdInput).ToArray()));

		game.Run("MenusManager.OpenMatchmakingMenu");
		GameCodePanel panel = Object.FindObjectOfType<GameCodePanel>();
		GameObject cover = Wiring.Get<GameObject>(panel, "buttonCover");
		InputField input = Wiring.Get<InputField>(panel, "input");
		// Assigning the text runs the field's validation, so lower-case input is stored
		// upper-cased. A complete valid code hides the button cover, and a partial one shows it.
		input.text = "ab2cde9";
		Assert.Equal("AB2CDE9", input.text);
		Assert.False(cover.activeSelf);
		input.text = "ab2cd";
		Assert.True(cover.activeSelf);
		UniClipboard.SetText("AB1CDE9");
		// Pasting an invalid code leaves the field unchanged; pasting a valid one replaces it.
		game.Run("GameCodePanel.Paste");
		Assert.Equal("AB2CD", input.text);
		UniClipboard.SetText("XY3ZWV4");
		game.Run("GameCodePanel.Paste");
		Assert.Equal("XY3ZWV4", input.text);
		Assert.False(cover.activeSelf);
	}

	[Fact]
	public void UpdateMessageRoundTripAndCountdowns()
	{
		// No chat client is passed. ProcessUpdateMessage and Service are called by hand, with the
		// local friend id "m".
		LobbyManager.GameLobby lobby = new LobbyManager.GameLobby("AB2CDE9", GameType.DUO, null) { friendId = "m", connecting = false };
		lobby.ProcessUpdateMessage(Message("a", "Ann", true, 4, GameType.SQUAD, true));
		Assert.Equal("Ann", lobby.players["a"].name);
		Assert.Equal(new[] { "h", "", "", "", "" }, lobby.players["a"].clothingIds);
		Assert.Equal(4, lobby.capacity);
		Assert.Equal(GameType.SQUAD, lobby.gameType);
		Assert.True(lobby.botsOnly);
		// A later message changes botsOnly only when it says it sets it, and COUNT keeps the type.
		lobby.ProcessUpdateMessage(Message("m", "Me", true));
		Assert.True(lobby.botsOnly);
		Assert.Equal(GameType.SQUAD, lobby.gameType);

		// Everyone present ready: 5 s; one ready and one not: 30 s.
		lobby.Service();
		Assert.Equal(5f, lobby.matchmakingCountdown);
		lobby.ProcessUpdateMessage(Message("a", "Ann", false));
		lobby.ProcessUpdateMessage(Message("m", "Me", false));
		lobby.Service();
		// With no one ready, Service stops matchmaking instead of counting down.
		Assert.False(lobby.matchmaking);
		lobby.ProcessUpdateMessage(Message("a", "Ann", true));
		lobby.Service();
		Assert.Equal(30f, lobby.matchmakingCountdown);
	}

	[Fact]
	public void OnlyTheLowestIdLeadsAndTheOthersFollowItsRoom()
	{
		game.Run("NetworkManagerWiz.ExitOfflineMode", "wait 1");
		// "a" sorts before the local "m", so Ann leads. While joining, Service must neither make a
		// room nor set expected users.
		LobbyManager.GameLobby lobby = new LobbyManager.GameLobby("AB2CDE9", GameType.DUO, null) { friendId = "m", connecting = false };
		lobby.ProcessUpdateMessage(Message("m", "Me", true, 2));
		lobby.ProcessUpdateMessage(Message("a", "Ann", true, 2));
		lobby.joining = true;
		lobby.Service();
		game.Run("wait 1");
		Assert.Null(LobbyManager.expectedUsers);
		Assert.False(PhotonNetwork.inRoom);

		// A level 0 room named as Ann's is registered, and it is stored in added so Dispose
		// removes it.
		added = PhotonCloud.AddRoom("anns room", new RoomOptions { MaxPlayers = 20, CustomRoomProperties = new Hashtable { { "level", 0 } } }, 1);
		LobbyManager.LobbyUpdateMessage follow = Message("a", "Ann", true, 2);
		follow.gameName = "anns room";
		// Ann's heartbeat now names her room, and the follower joins it instead of making one.
		lobby.ProcessUpdateMessage(follow);
		game.Run("wait 1");
		Assert.Equal("anns room", PhotonNetwork.room.Name);
	}

	// An update message as another member sends it and this client reads it.
	static LobbyManager.LobbyUpdateMessage Message(string id, string name, bool ready, int capacity = 4, GameType type = GameType.COUNT, bool setBotsOnly = false, string lobby = "AB2CDE9")
	{
		// botsOnly copies setBotsOnly, so a message that does not set the flag also carries false.
		LobbyManager.LobbyUpdateMessage m = new LobbyManager.LobbyUpdateMessage { id = lobby, capacity = capacity, gameType = type, setBotsOnly = setBotsOnly, botsOnly = setBotsOnly };
		m.playerInfo = new LobbyManager.PlayerInfo { id = id, name = name, ready = ready, clothingIds = new[] { "h", "", "", "", "" } };
		// The JSON round trip yields the message as a receiver deserializes it, keeping only what
		// JsonUtility serializes.
		return JsonUtility.FromJson<LobbyManager.LobbyUpdateMessage>(JsonUtility.ToJson(m));
	}

	ChatUser User(string id, string name, int capacity, string lobby)
	{
		users.Add(new ChatUser(id, name, capacity, lobby));
		return users.Last();
	}

	// Runs the commands into a room whose level is then asked for: its scene loaded, or (not yet built) logged as asked.
	void RunIntoLevel(params string[] commands)
	{
		// Console output is captured, so a load of a scene that is not built still shows in the
		// log. The finally block restores the console even if a command throws.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { game.Run(commands); } finally { Console.SetOut(console); }
		// The scene is the room's level property plus one: level 0 maps to battleMap1.
		string scene = "battleMap" + ((int)PhotonNetwork.room.CustomProperties["level"] + 1);
		Assert.True(SceneManager.GetActiveScene().name == scene || log.ToString().Contains("'" + scene + "'"), scene);
	}

	// A second player of the lobby in this process: its own chat client, heard messages and a heartbeat.
	class ChatUser : IChatClientListener
	{
		public string id, name, lobby, status = string.Empty;
		public ChatClient client;
		public List<string> heard = new List<string>(), privates = new List<string>();
		public bool ready;
		int capacity;
		/// <summary>
		/// Game time of the next heartbeat. It starts at 0, so the first Pump publishes at once.
		/// </summary>
		float next;

		public ChatUser(string id, string name, int capacity, string lobby)
		{
			this.id = id;
			this.name = name;
			this.capacity = capacity;
			client = new ChatClient(this);
			Back();
			Join(lobby);
			// Pump runs at the start of every engine frame until Dispose unhooks it.
			Engine.FrameStart += Pump;
		}

		public void Join(string lobby)
		{
			this.lobby = lobby;
			// Subscribing to the code's channel is how this user joins a lobby, and its heartbeats
			// go there.
			client.Subscribe(new[] { lobby });
		}

		// Connected again, with the local player as a friend, so its statuses come.
		public void Back()
		{
			// The client authenticates with the user's own id and is serviced once. Adding the
			// local friendId makes the local player's statuses reach OnStatusUpdate.
			client.Connect("", "", new ExitGames.Client.Photon.Chat.AuthenticationValues(id));
			client.Service();
			client.AddFriends(new[] { PlayerPrefs.GetString("friendId") });
		}

		void Pump()
		{
			client.Service();
			// A null lobby, set by Quit, stops the heartbeat while the client keeps being
			// serviced.
			if (lobby != null && Time.time >= next)
			{
				next = Time.time + 1f;
				// Ready and capacity are read from the fields each time, so setting ready takes
				// effect at the next heartbeat.
				client.PublishMessage(lobby, JsonUtility.ToJson(Message(id, name, ready, capacity, GameType.COUNT, false, lobby)));
			}
		}

		public void Quit()
		{
			// Clearing lobby first keeps Pump from publishing on a disconnected client.
			lobby = null;
			client.Disconnect();
		}

		public void Dispose()
		{
			Quit();
			Engine.FrameStart -= Pump;
		}

		public void OnGetMessages(string c, string[] senders, object[] messages) { heard.AddRange(messages.Cast<string>()); }
		public void OnPrivateMessage(string sender, object message, string c) { privates.Add((string)message); }
		/// <summary>
		/// A status update without a message keeps the previous status.
		/// </summary>
		public void OnStatusUpdate(string user, int s, bool gotMessage, object message) { status = gotMessage ? (string)message : status; }
		public void DebugReturn(DebugLevel level, string message) { }
		public void OnDisconnected() { }
		public void OnConnected() { }
		public void OnChatStateChange(ChatState state) { }
		public void OnSubscribed(string[] c, bool[] results) { }
		public void OnUnsubscribed(string[] c) { }
	}
}
