using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs one match in a battle map scene, from the joined room to the results. Start creates the
/// local player; the master spawns the loot, fills the empty seats with bots during the countdown
/// (UIManager shows it), sorts everyone into teams for duo and squad matches and, when the
/// countdown ends, closes the room and spawns everybody. The scoreboard keeps one
/// entry per player; deaths and leavers take players out of it, and UIManager decides from it when
/// the last player or team is left. EndMatch then leaves the room, clears the match away and opens
/// the results.
/// </summary>
public class MatchManager : Photon.PunBehaviour
{
	/// <summary>
	/// Why a player scores, sent as an int with ReportKill.
	/// </summary>
	public enum ScoreReason
	{
		KILL
	}

	/// <summary>
	/// The room property naming the match's GameType; without it the type chosen in the menu is
	/// used.
	/// </summary>
	public const string gameTypeProperty = "gameType";

	private const int killPoints = 1;

	/// <summary>
	/// Bots are spread over this share of the countdown, so all of them are in before it ends.
	/// </summary>
	private const float botFillShare = 0.8f;

	private const float lootRecoveryPeriod = 5f;

	/// <summary>
	/// True while the match being played is the practice match; set by each MatchManager's Awake.
	/// </summary>
	public static bool isInTutorial;

	private static MatchManager instance;

	public GameType gameType = GameType.SOLO;

	protected int totalPlayers;
	protected bool matchStarted;

	private Level level = Level.MAP1;
	private int totalTeams;
	private bool gameEnded;
	private float fillStartTime;
	private float fillLength;
	private float nextLootRecovery;
	private byte keepAliveId;

	private List<NetworkedPlayer> networkedPlayers = new List<NetworkedPlayer>();
	private List<AIPlayer> aiPlayers = new List<AIPlayer>();
	private List<ScoreboardEntry> scoreboard = new List<ScoreboardEntry>();
	private List<KeyValuePair<NetworkedPlayer, ScoreboardEntry>> playerEntries = new List<KeyValuePair<NetworkedPlayer, ScoreboardEntry>>();
	private List<NetworkedPlayer> teamed = new List<NetworkedPlayer>();
	private List<int> takenSeats = new List<int>();
	private List<string> party = new List<string>();
	private Dictionary<string, int> keptSeats = new Dictionary<string, int>();

	/// <summary>
	/// The last match's manager. It is kept after its scene is gone, so players destroyed later and
	/// the results screen still reach it.
	/// </summary>
	public static MatchManager Instance()
	{
		return instance;
	}

	/// <summary>
	/// The countdown before a match: offline matches wait less than online ones.
	/// </summary>
	public static float StartTimerLength()
	{
		ServerSideSettings.Settings settings = ServerSideSettings.CurrentSettings();
		return NetworkManagerWiz.IsInOfflineMode() ? settings.offlineMatchmakingLength : settings.onlineMatchmakingLength;
	}

	protected virtual void Awake()
	{
		instance = this;
		isInTutorial = this is TutorialManager;
	}

	protected virtual void Start()
	{
		level = SceneLevel();
		FootstepZone.level = level;

		if (MissionsManager.Instance() != null)
		{
			MissionsManager.Instance().SetupRun();
		}

		StartCoroutine(RunMatch());
	}

	/// <summary>
	/// The level may be loaded a moment before the room is joined, so everything that needs the room
	/// waits for it.
	/// </summary>
	private IEnumerator RunMatch()
	{
		while (!PhotonNetwork.inRoom)
		{
			yield return null;
		}

		gameType = isInTutorial ? GameType.SOLO : RoomGameType();

		Arena.Current().Initialize();

		// The practice match drops its own loot step by step.
		if (PhotonNetwork.isMasterClient && !isInTutorial)
		{
			SpawnLoot();
		}

		float length = StartTimerLength();
		fillStartTime = Time.time;
		fillLength = length;
		yield return StartCoroutine(StartMatch(length, length));
	}

	private static Level SceneLevel()
	{
		string sceneName = SceneManager.GetActiveScene().name;
		for (int i = 0; i < (int)Level.TUTORIAL; i++)
		{
			if (sceneName == "battleMap" + (i + 1))
			{
				return (Level)i;
			}
		}
		return isInTutorial ? Level.TUTORIAL : Level.MAP1;
	}

	private static GameType RoomGameType()
	{
		if (PhotonNetwork.room != null)
		{
			object value = PhotonNetwork.room.CustomProperties[gameTypeProperty];
			if (value is GameType)
			{
				return (GameType)value;
			}
			if (value is int)
			{
				return (GameType)(int)value;
			}
			if (value is byte)
			{
				return (GameType)(byte)value;
			}
		}
		return GameController.SelectedGameType;
	}

	private void SpawnLoot()
	{
		Arena arena = Arena.Current();
		int area = 0;
		while (arena.SpawnAreaLoot(area))
		{
			area++;
		}
		for (int i = 0; i < ServerSideSettings.CurrentSettings().extra_numDrops; i++)
		{
			arena.SpawnExtraLoot();
		}
	}

	/// <summary>
	/// Counts down waitTime seconds out of a countdown of totalTime (the timer shows the share
	/// left). Then the master closes the room, brings the bots up to their number, spawns everyone
	/// and starts the match; other clients start when their own player spawns.
	/// </summary>
	protected virtual IEnumerator StartMatch(float waitTime, float totalTime)
	{
		float endTime = Time.time + waitTime;
		while (Time.time < endTime)
		{
			if (UIManager.Instance() != null)
			{
				UIManager.Instance().UpdateCountdownTimer(endTime - Time.time, totalTime);
			}
			yield return new WaitForEndOfFrame();
		}

		if (!PhotonNetwork.isMasterClient)
		{
			yield break;
		}

		CloseRoom();

		int missing = BotTarget() - aiPlayers.Count;
		if (missing > 0)
		{
			CreateAIs(missing, false);
			// New bots must run their Start (which leaves them unspawned) before they spawn.
			yield return null;
		}
		AssignMissingTeams();

		totalPlayers = RemainingPlayers();
		totalTeams = RemainingTeams();
		matchStarted = true;

		SpawnUnspawned();

		if (ServerSideSettings.CurrentSettings().forceSpawns)
		{
			StartCoroutine(ForceSpawns());
		}
	}

	/// <summary>
	/// Sends DoSpawn to every player that has not spawned or died: humans to their owner, bots to
	/// the master that runs them.
	/// </summary>
	private void SpawnUnspawned()
	{
		foreach (NetworkedPlayer player in networkedPlayers.ToArray())
		{
			if (player == null || player.photonView == null || player.hasSpawned || player.isDead)
			{
				continue;
			}
			player.photonView.RPC("DoSpawn", (player is AIPlayer) ? PhotonNetwork.masterClient : player.photonView.owner);
		}
	}

	/// <summary>
	/// A DoSpawn can be lost on the way, so it is sent again a few times to whoever has not spawned
	/// yet.
	/// </summary>
	private IEnumerator ForceSpawns()
	{
		for (int i = 0; i < 3; i++)
		{
			yield return new WaitForSeconds(2f);
			SpawnUnspawned();
		}
	}

	/// <summary>
	/// The master's tick: during the countdown it brings in the bots a few at a time, as if they
	/// were players joining; during the match it repairs loot whose setup never arrived. Team seats
	/// are handed out to anyone still without one.
	/// </summary>
	protected virtual void Update()
	{
		if (gameEnded || !PhotonNetwork.inRoom || !PhotonNetwork.isMasterClient)
		{
			return;
		}

		AssignMissingTeams();

		if (!matchStarted)
		{
			if (fillLength > 0f)
			{
				float share = Mathf.InverseLerp(fillStartTime, fillStartTime + fillLength * botFillShare, Time.time);
				if (aiPlayers.Count < Mathf.CeilToInt(BotTarget() * share))
				{
					CreateAIs(1, false);
				}
			}
		}
		else if (ServerSideSettings.CurrentSettings().lootSetupRecovery && Time.time >= nextLootRecovery)
		{
			nextLootRecovery = Time.time + lootRecoveryPeriod;
			foreach (WorldPickup pickup in FindObjectsOfType<WorldPickup>())
			{
				if (!pickup.IsSetUp())
				{
					pickup.RecoverSetup();
				}
			}
		}
	}

	/// <summary>
	/// The seats the humans leave free, up to the level's bot limit.
	/// </summary>
	private int BotTarget()
	{
		ServerSideSettings.Settings settings = ServerSideSettings.CurrentSettings();
		int humans = (PhotonNetwork.room != null) ? PhotonNetwork.room.PlayerCount : 1;
		return Mathf.Clamp(settings.MaxPlayers((int)level, gameType) - humans, 0, settings.MaxAiPlayers((int)level));
	}

	/// <summary>
	/// Creates bots (master only). With spawnNow they spawn on the next frame, once their Start has
	/// run; otherwise they wait for a DoSpawn.
	/// </summary>
	protected void CreateAIs(int count, bool spawnNow)
	{
		List<NetworkedPlayer> created = new List<NetworkedPlayer>();
		for (int i = 0; i < count; i++)
		{
			AIPlayer ai = AIPlayer.Create() as AIPlayer;
			if (ai == null)
			{
				break;
			}
			// Listed at once, so the next bot's name takes the next number.
			if (!ContainsReference(aiPlayers, ai))
			{
				aiPlayers.Add(ai);
			}
			if (TeamSize() > 1)
			{
				AssignTeamSeat(ai);
			}
			created.Add(ai);
		}

		if (spawnNow && created.Count > 0)
		{
			StartCoroutine(SpawnNextFrame(created));
		}
	}

	private IEnumerator SpawnNextFrame(List<NetworkedPlayer> players)
	{
		yield return null;
		foreach (NetworkedPlayer player in players)
		{
			if (player != null && player.photonView != null)
			{
				player.photonView.RPC("DoSpawn", PhotonNetwork.masterClient);
			}
		}
	}

	protected Vector3 NormalizedPositionToWalkablePosition(Vector2 normalizedPosition, out Vector2 normalizedWalkablePosition)
	{
		return Arena.Current().NormalizedPositionToWalkablePosition(normalizedPosition, out normalizedWalkablePosition);
	}

	#region Teams

	private int TeamSize()
	{
		switch (gameType)
		{
			case GameType.DUO:
				return 2;
			case GameType.SQUAD:
				return 4;
			default:
				return 1;
		}
	}

	/// <summary>
	/// Seats are handed out in order, humans before bots, and each team fills up before the next.
	/// </summary>
	private void AssignMissingTeams()
	{
		if (TeamSize() <= 1)
		{
			return;
		}
		foreach (NetworkedPlayer player in networkedPlayers.ToArray())
		{
			if (player != null && !(player is AIPlayer) && !player.HasTeam())
			{
				AssignTeamSeat(player);
			}
		}
		foreach (NetworkedPlayer player in networkedPlayers.ToArray())
		{
			if (player != null && player is AIPlayer && !player.HasTeam())
			{
				AssignTeamSeat(player);
			}
		}
	}

	private void AssignTeamSeat(NetworkedPlayer player)
	{
		if (ContainsReference(teamed, player) || player.photonView == null)
		{
			return;
		}
		teamed.Add(player);

		int team = TakeSeat(player) / TeamSize();

		player.photonView.RPC("AssignTeam", PhotonTargets.AllBuffered, team);

		ScoreboardEntry entry = FindOrAddEntry(PlayerOf(player), player.AiPhotonViewId());
		photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, entry.score, PlayerOf(player), player.AiPhotonViewId(), entry.kills, entry.deaths, team);
	}

	/// <summary>
	/// A party's members (the room's expected users, and the master when it was alone in the room
	/// with them: it brought them) keep seats side by side from the first free team when the first
	/// of them is seated; a party larger than a team fills teams in order. Everyone else takes the
	/// first seat that is neither taken nor kept.
	/// </summary>
	private int TakeSeat(NetworkedPlayer player)
	{
		foreach (string expected in PhotonNetwork.room.ExpectedUsers)
		{
			if (party.Count == 0 && PhotonNetwork.room.PlayerCount == 1)
			{
				party.Add(PhotonNetwork.player.UserId);
			}
			if (!party.Contains(expected))
			{
				party.Add(expected);
			}
		}

		string userId = (player is AIPlayer) ? null : PlayerOf(player).UserId;
		if (userId != null && party.Contains(userId) && !keptSeats.ContainsKey(userId))
		{
			List<string> unseated = party.FindAll(id => !keptSeats.ContainsKey(id));
			int start = 0;
			while (!SeatsFree(start, unseated.Count))
			{
				start += TeamSize();
			}
			for (int i = 0; i < unseated.Count; i++)
			{
				keptSeats[unseated[i]] = start + i;
			}
		}

		int seat = 0;
		if (userId == null || !keptSeats.TryGetValue(userId, out seat))
		{
			while (!SeatsFree(seat, 1))
			{
				seat++;
			}
		}
		takenSeats.Add(seat);
		return seat;
	}

	private bool SeatsFree(int start, int count)
	{
		for (int seat = start; seat < start + count; seat++)
		{
			if (takenSeats.Contains(seat) || keptSeats.ContainsValue(seat))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A bot that has a human teammate lands next to that human (master only).
	/// </summary>
	public void PlaceAINearHumanTeammate(NetworkedPlayer ai)
	{
		if (!PhotonNetwork.isMasterClient || ai == null || !ai.HasTeam())
		{
			return;
		}
		foreach (NetworkedPlayer player in networkedPlayers)
		{
			if (player != null && !(player is AIPlayer) && player.IsTeammate(ai) && player.nextSpawnPosition != Vector3.zero)
			{
				ai.SetSpawnPosition(WalkablePositionNear(player.nextSpawnPosition));
				return;
			}
		}
	}

	/// <summary>
	/// A human picked a new landing spot: the bots of its team that have not landed yet follow it
	/// (master only).
	/// </summary>
	public void InformAIsOfSpawnChange(NetworkedPlayer human)
	{
		if (!PhotonNetwork.isMasterClient || human == null || !human.HasTeam())
		{
			return;
		}
		foreach (AIPlayer ai in aiPlayers)
		{
			if (ai != null && !ai.hasSpawned && ai.IsTeammate(human))
			{
				ai.SetSpawnPosition(WalkablePositionNear(human.nextSpawnPosition));
			}
		}
	}

	private static Vector3 WalkablePositionNear(Vector3 center)
	{
		Vector3 around = center + Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward * Random.Range(1.5f, 3f);
		NavMeshHit hit;
		if (NavMesh.SamplePosition(around, out hit, 5f, NavMesh.AllAreas))
		{
			return hit.position;
		}
		return center;
	}

	/// <summary>
	/// The living teammates of a player, without the player itself.
	/// </summary>
	private List<NetworkedPlayer> Teammates(NetworkedPlayer player)
	{
		List<NetworkedPlayer> teammates = new List<NetworkedPlayer>();
		foreach (NetworkedPlayer other in networkedPlayers)
		{
			if (other != null && other != player && other.IsAlive() && other.IsTeammate(player))
			{
				teammates.Add(other);
			}
		}
		return teammates;
	}

	/// <summary>
	/// The other bots of a bot's team, or null outside teams.
	/// </summary>
	public List<AIPlayer> AITeammates(AIPlayer ai)
	{
		if (ai == null || !ai.HasTeam())
		{
			return null;
		}
		List<AIPlayer> teammates = new List<AIPlayer>();
		foreach (AIPlayer other in aiPlayers)
		{
			if (other != null && other != ai && other.IsTeammate(ai))
			{
				teammates.Add(other);
			}
		}
		return teammates;
	}

	/// <summary>
	/// A bot picked a target: its teammates are told, so they can join the attack.
	/// </summary>
	[PunRPC]
	protected void ReportTarget(int aiViewId, int targetViewId)
	{
		if (!PhotonNetwork.isMasterClient)
		{
			return;
		}
		NetworkedPlayer ai = PlayerFromViewId(aiViewId);
		NetworkedPlayer target = PlayerFromViewId(targetViewId);
		if (ai == null || target == null)
		{
			return;
		}
		foreach (NetworkedPlayer teammate in Teammates(ai))
		{
			teammate.InformOfAttackingTeammate(target);
		}
	}

	/// <summary>
	/// A player was hit: its teammates are told who attacked.
	/// </summary>
	[PunRPC]
	protected void ReportHit(int victimViewId, int hitterViewId)
	{
		if (!PhotonNetwork.isMasterClient)
		{
			return;
		}
		NetworkedPlayer victim = PlayerFromViewId(victimViewId);
		NetworkedPlayer hitter = PlayerFromViewId(hitterViewId);
		if (victim == null || hitter == null)
		{
			return;
		}
		foreach (NetworkedPlayer teammate in Teammates(victim))
		{
			teammate.InformOfAttackedTeammate(hitter);
		}
	}

	/// <summary>
	/// Once every member of the local player's team is dead, the team's place is the number of
	/// other teams still in plus one, and the match ends shortly after.
	/// </summary>
	public void WaitForTeamToDie(List<NetworkedPlayer> team)
	{
		StartCoroutine(WaitForTeamToDieRoutine(team));
	}

	private IEnumerator WaitForTeamToDieRoutine(List<NetworkedPlayer> team)
	{
		while (!gameEnded)
		{
			bool anyAlive = false;
			foreach (NetworkedPlayer member in team)
			{
				if (member != null && !member.isDead)
				{
					anyAlive = true;
					break;
				}
			}

			if (!anyAlive)
			{
				MenuMatchOverMP.Instance().Populate(OtherTeamsRemaining() + 1, Totalteams());
				yield return new WaitForSeconds(3f);
				EndMatch();
				yield break;
			}

			yield return new WaitForSeconds(0.5f);
		}
	}

	#endregion

	#region Players

	public void AddNetworkedPlayer(NetworkedPlayer player)
	{
		if (player == null)
		{
			return;
		}
		if (!ContainsReference(networkedPlayers, player))
		{
			networkedPlayers.Add(player);
		}
		AIPlayer ai = player as AIPlayer;
		if (ai != null && !ContainsReference(aiPlayers, ai))
		{
			aiPlayers.Add(ai);
		}

		ScoreboardEntry entry = FindOrAddEntry(PlayerOf(player), player.AiPhotonViewId());
		if (player.HasTeam())
		{
			entry.team = player.teamId;
		}
		if (EntryOf(player) == null)
		{
			playerEntries.Add(new KeyValuePair<NetworkedPlayer, ScoreboardEntry>(player, entry));
		}

		RefreshPlayerList();
	}

	/// <summary>
	/// A player that died or left is out of the match; its scoreboard entry stays for the results.
	/// Also reached from a player's OnDestroy, after this scene may be gone.
	/// </summary>
	public void RemoveNetworkedPlayer(NetworkedPlayer player)
	{
		networkedPlayers.RemoveAll(p => ReferenceEquals(p, player));

		ScoreboardEntry entry = EntryOf(player);
		if (entry != null && !entry.eliminated)
		{
			entry.eliminated = true;
			RefreshPlayerList();
		}
	}

	public virtual void OnAILeft(AIPlayer aiPlayer)
	{
		aiPlayers.RemoveAll(a => ReferenceEquals(a, aiPlayer));
		teamed.RemoveAll(p => ReferenceEquals(p, aiPlayer));
	}

	public IEnumerable<NetworkedPlayer> NetworkedPlayers()
	{
		return networkedPlayers;
	}

	public int NumAiPlayers()
	{
		return aiPlayers.Count;
	}

	/// <summary>
	/// The nearest living player that is neither the bot nor one of its teammates.
	/// </summary>
	public NetworkedPlayer GetNearestEnemy(AIPlayer ai)
	{
		NetworkedPlayer nearest = null;
		float nearestSqrDistance = float.PositiveInfinity;
		foreach (NetworkedPlayer player in networkedPlayers)
		{
			if (player == null || player == ai || !player.IsAlive() || player.IsTeammate(ai))
			{
				continue;
			}
			float sqrDistance = Vector3.SqrMagnitude(player.transform.position - ai.transform.position);
			if (sqrDistance < nearestSqrDistance)
			{
				nearest = player;
				nearestSqrDistance = sqrDistance;
			}
		}
		return nearest;
	}

	private static PhotonPlayer PlayerOf(NetworkedPlayer player)
	{
		return (player.AiPhotonViewId() >= 0) ? PhotonNetwork.masterClient : player.photonView.owner;
	}

	private static NetworkedPlayer PlayerFromViewId(int viewId)
	{
		PhotonView view = PhotonView.Find(viewId);
		if (view == null)
		{
			return null;
		}
		NetworkedPlayer player;
		if (NetworkedPlayer.TryGetFromPhotonView(view, out player) && player != null)
		{
			return player;
		}
		return view.GetComponent<NetworkedPlayer>();
	}

	/// <summary>
	/// The name shown for a player in the kill feed.
	/// </summary>
	private string NameOf(PhotonPlayer player, int aiPhotonViewId)
	{
		NetworkedPlayer found = null;
		if (aiPhotonViewId >= 0)
		{
			found = PlayerFromViewId(aiPhotonViewId);
		}
		else
		{
			foreach (NetworkedPlayer np in networkedPlayers)
			{
				if (np != null && !(np is AIPlayer) && np.photonView != null && np.photonView.owner == player)
				{
					found = np;
					break;
				}
			}
		}
		if (found != null)
		{
			return found.name;
		}
		return (player != null) ? player.NickName : string.Empty;
	}

	private static bool ContainsReference<T>(List<T> list, T item) where T : class
	{
		return list.Exists(x => ReferenceEquals(x, item));
	}

	#endregion

	#region Scoreboard

	private ScoreboardEntry FindEntry(PhotonPlayer player, int aiPhotonViewId)
	{
		return scoreboard.Find(e => e.IsFor(player, aiPhotonViewId));
	}

	private ScoreboardEntry FindOrAddEntry(PhotonPlayer player, int aiPhotonViewId)
	{
		ScoreboardEntry entry = FindEntry(player, aiPhotonViewId);
		if (entry == null)
		{
			entry = new ScoreboardEntry(player, aiPhotonViewId);
			scoreboard.Add(entry);
		}
		return entry;
	}

	private ScoreboardEntry EntryOf(NetworkedPlayer player)
	{
		foreach (KeyValuePair<NetworkedPlayer, ScoreboardEntry> pair in playerEntries)
		{
			if (ReferenceEquals(pair.Key, player))
			{
				return pair.Value;
			}
		}
		return null;
	}

	/// <summary>
	/// Sets a player's scoreboard line, adding it if it is new.
	/// </summary>
	[PunRPC]
	protected void UpdateMatchScoreboard(int score, PhotonPlayer player, int aiPhotonViewId, int kills, int deaths, int team)
	{
		ScoreboardEntry entry = FindOrAddEntry(player, aiPhotonViewId);
		entry.player = player;
		entry.score = score;
		entry.kills = kills;
		entry.deaths = deaths;
		entry.team = team;
		RefreshPlayerList();
	}

	/// <summary>
	/// Sent to everyone when a shot kills: the killer scores, the victim is out, the kill feed shows
	/// it, and a kill by the local human counts for its missions.
	/// </summary>
	[PunRPC]
	protected void ReportKill(PhotonPlayer killer, int killerAiPhotonViewId, PhotonPlayer victim, int victimAiPhotonViewId, int reason)
	{
		ScoreboardEntry victimEntry = FindOrAddEntry(victim, victimAiPhotonViewId);
		ScoreboardEntry killerEntry = FindEntry(killer, killerAiPhotonViewId);
		if (killerEntry != null && killerEntry != victimEntry && (ScoreReason)reason == ScoreReason.KILL)
		{
			killerEntry.kills++;
			killerEntry.score += killPoints;
		}
		victimEntry.deaths++;

		if (UIManager.Instance() != null)
		{
			UIManager.Instance().ReportKill(NameOf(killer, killerAiPhotonViewId), NameOf(victim, victimAiPhotonViewId));
		}

		if (killer == PhotonNetwork.player && killerAiPhotonViewId < 0 && MissionsManager.Instance() != null)
		{
			MissionsManager.Instance().KilledPlayer(victim, victimAiPhotonViewId);
		}

		Eliminate(victimEntry);
	}

	/// <summary>
	/// Sent to everyone when the zone kills a player.
	/// </summary>
	[PunRPC]
	protected void ReportBoundsDeath(PhotonPlayer victim, int victimAiPhotonViewId)
	{
		ScoreboardEntry victimEntry = FindOrAddEntry(victim, victimAiPhotonViewId);
		victimEntry.deaths++;

		if (UIManager.Instance() != null)
		{
			UIManager.Instance().ReportBoundsDeath(NameOf(victim, victimAiPhotonViewId));
		}

		Eliminate(victimEntry);
	}

	private void Eliminate(ScoreboardEntry entry)
	{
		if (!entry.eliminated)
		{
			entry.eliminated = true;
			RefreshPlayerList();
		}
	}

	/// <summary>
	/// Hands the players still in to the HUD, which also ends the match once one player or team is
	/// left.
	/// </summary>
	private void RefreshPlayerList()
	{
		if (!gameEnded && UIManager.Instance() != null)
		{
			UIManager.Instance().RefreshPlayerList(ScoresList());
		}
	}

	/// <summary>
	/// The entries of the players still in the match.
	/// </summary>
	public List<ScoreboardEntry> ScoresList()
	{
		return scoreboard.FindAll(e => !e.eliminated);
	}

	public bool MyScore(out ScoreboardEntry entry)
	{
		entry = FindEntry(PhotonNetwork.player, -1);
		return entry != null;
	}

	/// <summary>
	/// Players still in, which is also the place of a player dying now.
	/// </summary>
	public int RemainingPlayers()
	{
		return ScoresList().Count;
	}

	public int TotalPlayers()
	{
		return (matchStarted && totalPlayers > 0) ? totalPlayers : RemainingPlayers();
	}

	public int RemainingTeams()
	{
		List<int> teams = new List<int>();
		foreach (ScoreboardEntry entry in ScoresList())
		{
			if (entry.team >= 0 && !teams.Contains(entry.team))
			{
				teams.Add(entry.team);
			}
		}
		return teams.Count;
	}

	/// <summary>
	/// Teams still in besides the local player's, whether or not its last entry is already out.
	/// </summary>
	private int OtherTeamsRemaining()
	{
		List<int> teams = new List<int>();
		foreach (ScoreboardEntry entry in ScoresList())
		{
			if (entry.team >= 0 && entry.team != NetworkedPlayer.myTeam && !teams.Contains(entry.team))
			{
				teams.Add(entry.team);
			}
		}
		return teams.Count;
	}

	public int Totalteams()
	{
		return (matchStarted && totalTeams > 0) ? totalTeams : RemainingTeams();
	}

	#endregion

	#region Match state

	public bool MatchStarted()
	{
		return matchStarted;
	}

	/// <summary>
	/// On clients the match counts as started once their own player spawns.
	/// </summary>
	public void ForceMatchStarted()
	{
		if (matchStarted)
		{
			return;
		}
		matchStarted = true;
		if (totalPlayers <= 0)
		{
			totalPlayers = RemainingPlayers();
		}
		if (totalTeams <= 0)
		{
			totalTeams = RemainingTeams();
		}
	}

	public bool GameHasEnded()
	{
		return gameEnded;
	}

	/// <summary>
	/// No one can join any more, and the room no longer shows in the lobby (master only).
	/// </summary>
	public void CloseRoom()
	{
		if (PhotonNetwork.isMasterClient && PhotonNetwork.room != null)
		{
			PhotonNetwork.room.IsOpen = false;
			PhotonNetwork.room.IsVisible = false;
		}
	}

	/// <summary>
	/// Ends the match once: the results are filled in if nothing did so yet, the room is left, the
	/// match is cleared away and the results menu opens over the empty scene.
	/// </summary>
	public virtual void EndMatch()
	{
		if (gameEnded)
		{
			return;
		}

		if (MenuMatchOverMP.Instance() != null)
		{
			if (gameType == GameType.SOLO)
			{
				MenuMatchOverMP.Instance().Populate(RemainingPlayers(), TotalPlayers());
			}
			else
			{
				MenuMatchOverMP.Instance().Populate(RemainingTeams(), Totalteams());
			}
		}

		gameEnded = true;
		StopAllCoroutines();
		StopKeepAlive();

		if (GameCamera.Instance() != null)
		{
			GameCamera.Instance().gameObject.GetComponent<GameCamera>().TearDown();
		}

		LeaveMatch();

		if (MenuMatchOverMP.Instance() != null)
		{
			MenuMatchOverMP.Instance().OpenMenu();
		}
	}

	/// <summary>
	/// Leaving during the countdown: back to the start menu without results.
	/// </summary>
	public void LeaveEarly()
	{
		if (gameEnded)
		{
			return;
		}
		gameEnded = true;
		StopAllCoroutines();
		StopKeepAlive();

		LeaveMatch();

		MenusManager.Instance().OpenMenu(MenuType.START);
	}

	private void LeaveMatch()
	{
		if (PhotonNetwork.inRoom)
		{
			PhotonNetwork.LeaveRoom();
		}
		CleanUp();
		Application.LoadLevel("Empty");
	}

	/// <summary>
	/// Clears what a match leaves behind before the next one: the players (kept across scene
	/// loads), the pooled objects, the statics that point at this match, and the scoreboard.
	/// </summary>
	public void CleanUp()
	{
		foreach (NetworkedPlayer player in FindObjectsOfType<NetworkedPlayer>())
		{
			Destroy(player.gameObject);
		}

		if (ObjectPoolManager.Instance != null)
		{
			ObjectPoolManager.Instance.Purge();
		}

		NetworkedPlayer.myPlayer = null;
		NetworkedPlayer.myTeam = -1;
		NetworkedPlayer.observerPlayer = null;
		NetworkedPlayer.observerTransform = null;
		NetworkedPlayer.leaderPhotonPlayer = null;
		NetworkedPlayer.leaderAiPhotonViewId = -2;
		PlayerIndicators.myPlayer = null;
		isInTutorial = false;

		networkedPlayers.Clear();
		aiPlayers.Clear();
		teamed.Clear();
		playerEntries.Clear();
		scoreboard.Clear();
	}

	#endregion

	#region Background

	/// <summary>
	/// While the app is in the background the connection is kept alive from a background thread,
	/// if the settings ask for it.
	/// </summary>
	protected virtual void OnApplicationPause(bool pause)
	{
		KeepAlive(pause);
	}

	protected virtual void OnApplicationFocus(bool focus)
	{
		KeepAlive(!focus);
	}

	private void KeepAlive(bool inBackground)
	{
		StopKeepAlive();
		if (inBackground && !gameEnded && PhotonNetwork.inRoom && ServerSideSettings.CurrentSettings().networkKeepAlive)
		{
			keepAliveId = SupportClass.StartBackgroundCalls(SendKeepAlive, 1000, "MatchManager keep alive");
		}
	}

	private bool SendKeepAlive()
	{
		PhotonNetwork.SendOutgoingCommands();
		return true;
	}

	private void StopKeepAlive()
	{
		if (keepAliveId != 0)
		{
			SupportClass.StopBackgroundCalls(keepAliveId);
			keepAliveId = 0;
		}
	}

	void OnDestroy()
	{
		StopKeepAlive();
	}

	#endregion
}
