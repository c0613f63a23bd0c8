/*
 * Tests online play against PhotonCloud and PhotonNetwork. GoOnline switches the start menu to
 * online mode and waits for the lobby. OthersRoom registers rooms as though other players held
 * them. game.Run then presses buttons, touches the screen and waits, and private fields are read
 * through Wiring.Get. The constructor seeds UnityEngine.Random with a fixed value so every run
 * draws the same numbers. Dispose removes the rooms this test added, disconnects and steps one
 * frame, so the next test starts offline. WaitWhile polls one second at a time and fails if its
 * condition still holds at the limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Online play through the Photon cloud stand-in: connecting, matchmaking, teams and spectating.
/// </summary>
public class OnlineTests : IDisposable
{
	readonly Game game;
	/// <summary>
	/// Every room OthersRoom adds goes in here, so Dispose can remove it from the cloud even after
	/// a failed assertion.
	/// </summary>
	readonly List<Room> rooms = new List<Room>();

	public OnlineTests()
	{
		Random.InitState(7);
		game = new Game();
	}

	public void Dispose()
	{
		rooms.ForEach(PhotonCloud.RemoveRoom);
		PhotonNetwork.Disconnect();
		Engine.Frame();
	}

	// The player switches the start menu to online play.
	void GoOnline()
	{
		// The first wait lets the menu load; the last one lets the connection reach the lobby
		// before the assertion.
		game.Run("wait 3", "hide OfflineMode", "show OnlineMode", "wait 1");
		Assert.True(PhotonNetwork.insideLobby);
	}

	// A room that other players hold, listed as the game lists its own rooms.
	Room OthersRoom(string name, GameType type, int players, string creatorFriendId = "", string creator = "someone")
	{
		// These are the properties the game's own rooms carry; only the four keys listed for the
		// lobby appear in room listings, while "level" is visible only inside the room.
		Hashtable properties = new Hashtable { { "gameType", (int)type }, { "level", 1 }, { "platform", "android" }, { "creator", creator }, { "creatorFriendId", creatorFriendId } };
		// players is how many players the room already holds when it is added.
		rooms.Add(PhotonCloud.AddRoom(name, new RoomOptions { MaxPlayers = 16, CustomRoomProperties = properties, CustomRoomPropertiesForLobby = new[] { "creator", "creatorFriendId", "gameType", "platform" } }, players));
		return rooms.Last();
	}

	static string Scene()
	{
		return SceneManager.GetActiveScene().name;
	}

	void WaitWhile(Func<bool> condition, int seconds)
	{
		// The loop stops early once the condition turns false; the assertion after it makes a
		// timeout fail the test.
		for (int i = 0; i < seconds && condition(); i++)
		{
			game.Run("wait 1");
		}
		Assert.False(condition());
	}

	[Fact]
	public void SquadMatchTeamsUpSpectatesATeammateAfterDeathAndSavesOnlineStats()
	{
		GoOnline();
		// Mode 2 is squad, as the gameType check below confirms.
		game.Run("TutBut.OnPressed false", "GameModeSelect.SelectGameMode 2", "wait 1");
		Room room = PhotonNetwork.room;
		int level = (int)room.CustomProperties["level"];
		// Scene names count from 1, so level 0 is battleMap1.
		Assert.Equal("battleMap" + (level + 1), Scene());
		Assert.Equal(PhotonNetwork.playerName, room.CustomProperties["creator"]);
		Assert.Equal(PlayerPrefs.GetString("friendId"), room.CustomProperties["creatorFriendId"]);
		Assert.Equal((int)GameType.SQUAD, room.CustomProperties["gameType"]);
		Assert.Equal(JsonUtility.ToJson(ServerSideSettings.settings), room.CustomProperties["settings"]);
		Assert.Equal(ServerSideSettings.CurrentSettings().MaxPlayers(level, GameType.SQUAD), room.MaxPlayers);

		// Landing in a corner puts the idle player outside the zone.
		game.Run("touch start 95 515", "touch up 95 515", "wait 25");
		NetworkedPlayer me = NetworkedPlayer.myPlayer;
		// Every team, the local player's included, has exactly four members.
		Assert.All(Object.FindObjectsOfType<NetworkedPlayer>().GroupBy(p => p.teamId), team => Assert.Equal(4, team.Count()));
		List<NetworkedPlayer> mates = Wiring.Get<List<NetworkedPlayer>>(me, "teammates");
		Assert.Equal(4, mates.Count);
		string screen = game.Run("screen");
		// The trailing newline stops a name from matching a longer name it is a prefix of.
		mates.ForEach(m => Assert.Contains("text playerName: " + m.name + "\n", screen));

		// The idle player outside the zone is expected to die within 300 seconds.
		WaitWhile(me.IsAlive, 300);
		screen = game.Run("wait 4", "screen");
		NetworkedPlayer watched = NetworkedPlayer.observerPlayer;
		Assert.Contains(watched, mates);
		Assert.True(watched.IsAlive());
		Assert.Contains("panel: Spectate", screen);
		// The number shown is the teammate's position in the teammates list, counted from 1.
		int number = mates.IndexOf(watched) + 1;
		Assert.Contains("text playerName: " + watched.name + "\ntext number: " + number + "\ntext spectatingIcon: SPECTATING\n", screen);
		// Only one line on the whole screen may carry the spectating label.
		Assert.Single(screen.Split('\n'), l => l == "text spectatingIcon: SPECTATING");
		// SpectateNext is only checked when another living teammate exists to switch to.
		if (mates.Count(m => m.IsAlive()) > 1)
		{
			game.Run("UIManager.SpectateNext");
			Assert.NotEqual(watched, NetworkedPlayer.observerPlayer);
			Assert.Contains(NetworkedPlayer.observerPlayer, mates);
		}

		// The match is over once the scene becomes Empty, which must happen within 400 seconds.
		WaitWhile(() => Scene() != "Empty", 400);
		screen = game.Run("wait 1", "screen");
		Assert.Contains("panel: MenuMatchOverMP", screen);
		// Substring(20) drops the 20 characters of "text rankValueText: ", and the rest splits on
		// '/' into the place and the total, e.g. "2/4" gives "2" and "4".
		string[] rank = screen.Split('\n').First(l => l.StartsWith("text rankValueText: ")).Substring(20).Split('/');
		Assert.Equal("4", rank[1]);
		GameController.Stats stats = JsonUtility.FromJson<GameController.Stats>(PlayerPrefs.GetString("playerStats"));
		Assert.Equal(1, stats.onlineMatches);
		Assert.Equal(0, stats.offlineMatches);
		// Only the counter for the place reached may be 1; for place "2" just onlineSecondPlaces
		// is 1, and for a place below third all three stay 0.
		Assert.Equal(new[] { rank[0] == "1", rank[0] == "2", rank[0] == "3" }, new[] { stats.onlineFirstPlaces == 1, stats.onlineSecondPlaces == 1, stats.onlineThirdPlaces == 1 });
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void RandomJoinTakesAnOpenRoomOfTheSelectedTypeElseCreatesOne()
	{
		GoOnline();
		// An open squad room with 3 players, which a duo search must not take.
		OthersRoom("squad room", GameType.SQUAD, 3);
		game.Run("TutBut.OnPressed false", "GameModeSelect.SelectGameMode 1", "wait 1");
		string mine = PhotonNetwork.room.Name;
		// With no open duo room, the game creates its own.
		Assert.NotEqual("squad room", mine);
		Assert.Equal((int)GameType.DUO, PhotonNetwork.room.CustomProperties["gameType"]);

		// Left during the countdown, the empty room closes; the next pick of squads joins the open one.
		game.Run("UIManager.EndGameButtonClicked", "wait 2");
		Assert.True(PhotonNetwork.insideLobby);
		// The room the player left no longer appears in the lobby list.
		Assert.DoesNotContain(PhotonNetwork.GetRoomList(), r => r.Name == mine);
		game.Run("TutBut.OnPressed false", "GameModeSelect.SelectGameMode 2", "wait 1");
		Assert.Equal("squad room", PhotonNetwork.room.Name);
		// The 3 players already in the room plus the local player make 4.
		Assert.Equal(4, PhotonNetwork.room.PlayerCount);
		// OthersRoom gives every room level 1, so the match loads battleMap2.
		Assert.Equal("battleMap2", Scene());
		Assert.Equal(GameType.SQUAD, MatchManager.Instance().gameType);
	}

	[Fact]
	public void JoiningAMissingRoomShowsTheJoinFailedPromptOnTheMenu()
	{
		GoOnline();
		// The last two arguments are booleans; with the second set to false, the failure shows the
		// generic text with the error code.
		string screen = game.Run("NetworkManagerWiz.JoinGame nosuchroom false false", "wait 1", "screen");
		Assert.Contains("menu: START", screen);
		Assert.Contains("panel: joinFailPrompt", screen);
		Assert.DoesNotContain("panel: connectingPrompt", screen);
		Assert.Contains("text joinFailText: Could not join the match (error 32758).", screen);
		Assert.True(PhotonNetwork.insideLobby);

		// The prompt is closed before the second attempt, whose last argument true switches to the
		// friend's-match text.
		game.Run("ConnectionOverlay.OnJoinFailPromptClosed");
		Assert.Contains("text joinFailText: Could not join your friend's match.", game.Run("NetworkManagerWiz.JoinGame nosuchroom false true", "wait 1", "screen"));
		Assert.Equal("Menu", Scene());
	}

	[Fact]
	public void BotsLandNextToTheirHumanTeammateAndFollowItsNewSpot()
	{
		GoOnline();
		// Mode 1 is duo; the first touch sets the local player's landing spot and the long wait
		// gives the bots time to pick theirs.
		game.Run("TutBut.OnPressed false", "GameModeSelect.SelectGameMode 1", "wait 1", "touch start 300 700", "touch up 300 700", "wait 17");
		NetworkedPlayer me = NetworkedPlayer.myPlayer;
		AIPlayer[] bots = Object.FindObjectsOfType<AIPlayer>();
		AIPlayer mate = bots.Single(b => b.IsTeammate(me));
		Assert.Contains("text nameText: " + mate.name + "\n", game.Run("screen"));
		// The bot teammate's landing spot lies 1.4 to 3.1 units from the player's, while at least
		// one other bot lands more than 10 units away.
		Assert.InRange(Vector3.Distance(mate.nextSpawnPosition, me.nextSpawnPosition), 1.4f, 3.1f);
		Assert.Contains(bots, b => Vector3.Distance(b.nextSpawnPosition, me.nextSpawnPosition) > 10f);

		// A second touch moves the player's spot, and the teammate's spot moves with it.
		game.Run("touch start 800 1300", "touch up 800 1300");
		Assert.InRange(Vector3.Distance(mate.nextSpawnPosition, me.nextSpawnPosition), 1.4f, 3.1f);
		// Polls in tenths of a second, at most 10 seconds in all, until the teammate has spawned.
		for (int i = 0; i < 100 && !mate.hasSpawned; i++)
		{
			game.Run("wait 0.1");
		}
		Assert.InRange(Vector3.Distance(mate.transform.position, me.transform.position), 1.4f, 3.5f);
		// In duo, every team has two members.
		Assert.All(Object.FindObjectsOfType<NetworkedPlayer>().GroupBy(p => p.teamId), team => Assert.Equal(2, team.Count()));
	}

	[Fact]
	public void ADuoPartysFriendWhoArrivesAfterABotIsSeatedOnTheLeadersTeam()
	{
		GoOnline();
		// The party expects a friend whose user id is "friend", matching the player created below.
		LobbyManager.SetExpectedUsers(new[] { "friend" });
		game.Run("TutBut.OnPressed false", "GameModeSelect.SelectGameMode 1", "wait 2");
		NetworkedPlayer me = NetworkedPlayer.myPlayer;
		AIPlayer bot = Object.FindObjectsOfType<AIPlayer>().First();

		// The friend's player arrives, owned by a second player of the room.
		PhotonPlayer friend = (PhotonPlayer)Activator.CreateInstance(typeof(PhotonPlayer), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { 2 }, null);
		typeof(PhotonPlayer).GetProperty("UserId").SetValue(friend, "friend");
		// The non-public Spawn creates the prefab owned by actor 2, as if that player had joined.
		GameObject arrived = (GameObject)typeof(PhotonNetwork).GetMethod("Spawn", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { "Prefabs/NetworkedPlayer", Vector3.zero, Quaternion.identity, 2, null });
		game.Run("wait 1");
		Assert.Equal(me.teamId, arrived.GetComponent<NetworkedPlayer>().teamId);
		// The friend takes the leader's team, while the bot that was there first is on another
		// team.
		Assert.NotEqual(me.teamId, bot.teamId);
	}

	[Fact]
	public void ALostConnectionIsPromptedAndTheButtonReconnects()
	{
		GoOnline();
		// An 85-player room makes the online count checked at the end larger than this client
		// alone.
		OthersRoom("busy", GameType.SOLO, 85);
		// Disconnecting while in the lobby should raise the connectivity prompt on the next frame.
		PhotonNetwork.Disconnect();
		string screen = game.Run("wait 1", "screen");
		Assert.Contains("panel: connectivityPrompt", screen);
		// The cloud answers on the press's frame, so the connecting prompt is up only until then.
		Object.FindObjectOfType<PhotonConnectButton>().GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.Contains("panel: connectingPrompt", game.Run("screen"));
		screen = game.Run("wait 1", "screen");
		Assert.DoesNotContain("panel: connectivityPrompt", screen);
		Assert.DoesNotContain("panel: connectingPrompt", screen);
		Assert.True(PhotonNetwork.insideLobby);

		// 86 players on the cloud, shown 20 up.
		Assert.Contains("text text: 106 PLAYERS ONLINE", game.Run("wait 20", "screen"));
	}

	[Fact]
	public void AFriendsNewRoomIsOfferedAndJoined()
	{
		GoOnline();
		const string bob = "b0b0b0b0b0b0b0b0b0b0b0b0b0b0b0b0";
		// Bob must be a friend before his room and status arrive, or no offer is shown.
		NetworkManagerWiz.Instance().AddFriend(bob, "Bob");
		// The room names Bob's id as its creatorFriendId, which ties it to Bob.
		OthersRoom("bobs room", GameType.SQUAD, 1, bob);
		game.Run("wait 1");
		// Bob's chat status says he is in his room.
		NetworkManagerWiz.FriendStatus status = new NetworkManagerWiz.FriendStatus(true, bob, "Bob", NetworkManagerWiz.Instance().GameVersion(), null, true, "bobs room");
		// The status is passed as JSON, the form OnStatusUpdate reads.
		NetworkManagerWiz.Instance().OnStatusUpdate(bob, ExitGames.Client.Photon.Chat.ChatUserStatus.Playing, true, JsonUtility.ToJson(status));
		string screen = game.Run("wait 1.5", "screen");
		Assert.Contains("text playerName: Bob", screen);
		Assert.Contains("text messageText: Started a new match", screen);

		game.Run("JoinGamePrompt.Join", "wait 1");
		Assert.Equal("bobs room", PhotonNetwork.room.Name);
		// The room has level 1, so joining it loads battleMap2.
		Assert.Equal("battleMap2", Scene());
	}

	[Fact]
	public void AfterDeathsTheTeamHudShowsTheLivingAsLiving()
	{
		GoOnline();
		game.Run("TutBut.OnPressed false", "GameModeSelect.SelectGameMode 2", "wait 1", "touch start 540 960", "touch up 540 960", "wait 20");
		NetworkedPlayer me = NetworkedPlayer.myPlayer;
		List<NetworkedPlayer> mates = Wiring.Get<List<NetworkedPlayer>>(me, "teammates");
		AIPlayer enemy = Object.FindObjectsOfType<AIPlayer>().First(b => b.IsAlive() && !b.IsTeammate(me));
		// Each kill sends HitCheck to the master client with the enemy bot named through its view
		// ids.
		Action<NetworkedPlayer> kill = p => p.photonView.RPC("HitCheck", PhotonNetwork.masterClient, 5f, p.transform.position, Vector3.forward, enemy.photonView.viewID, enemy.AiPhotonViewId(), 0.0, PhotonNetwork.time);

		// A teammate dies; its entry, filled again with a living teammate, shows that one's number.
		NetworkedPlayer fallen = mates[1];
		kill(fallen);
		// Entry 1 is the HUD slot that shows mates[1].
		TeammateListEntry entry = Wiring.Get<TeammateListEntry[]>(TeammateList.Instance, "entries")[1];
		game.Run("wait 0.5");
		Assert.True(Wiring.Get<GameObject>(entry, "skullIcon").activeSelf);
		// Reordering the list puts the living mates[2] into entry 1, which must then show its
		// number in place of the skull.
		UIManager.Instance().PopulateTeammateUI(new List<NetworkedPlayer> { mates[0], mates[2], mates[3], fallen });
		game.Run("wait 0.5");
		Assert.True(mates[2].IsAlive());
		Assert.True(Wiring.Get<GameObject>(entry, "number").activeSelf);
		Assert.False(Wiring.Get<GameObject>(entry, "skullIcon").activeSelf);

		// The local player dies as an enemy's bar is hidden; that living enemy's bar shows again.
		HealthBar bar = enemy.GetComponentInChildren<HealthBar>();
		kill(me);
		// The bar is hidden in the same frame as the local player's death.
		bar.Hide();
		game.Run("wait 1");
		Assert.True(me.isDead);
		Assert.True(enemy.IsAlive());
		// Full alpha means the living enemy's bar is visible again.
		Assert.Equal(1f, Wiring.Get<CanvasGroup>(bar, "canvasGroup").alpha);
	}

	[Fact]
	public void AnOfferSkippedForTheirOwnRoomOrTimedOutMakesWayForTheNextNewRoom()
	{
		GoOnline();
		// A new room whose creator has this player's name is not offered; the next new room is.
		OthersRoom("same name room", GameType.SOLO, 1, "", PhotonNetwork.playerName);
		Assert.DoesNotContain("text messageText:", game.Run("wait 1", "screen"));
		OthersRoom("new room", GameType.SOLO, 1);
		string screen = game.Run("wait 1", "screen");
		Assert.Contains("text messageText: Started a new match", screen);
		Assert.Contains("text playerName: someone", screen);

		// The offer slides off after its time, and the next new room is offered.
		game.Run("wait 8");
		OthersRoom("newer room", GameType.SOLO, 1);
		game.Run("wait 1");
		// Reads the prompt currently shown and checks the room it offers.
		JoinGamePrompt shown = Wiring.Get<JoinGamePrompt>(JoinGamePromptController.Instance(), "startPrompt");
		Assert.Equal("newer room", Wiring.Get<JoinGamePromptController.PromptInfo>(shown, "promptInfo").roomInfo.Name);
	}
}
