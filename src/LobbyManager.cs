/*
 * Keeps one party lobby on a chat channel named by a generated seven-character id, and moves its
 * members together into a game room. Each client's GameLobby publishes a JSON LobbyUpdateMessage
 * about itself every second. OnGetMessages feeds received messages into ProcessUpdateMessage,
 * which rebuilds the player table and ready state, while Update drives GameLobby.Service to cull
 * silent players and count down to matchmaking. TryGameLobby waits for chat, then
 * CreateOrJoinGameLobby subscribes and validates for two seconds before the lobby stops
 * connecting. While the app is paused, a background thread keeps publishing for up to 30 seconds.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public class LobbyManager : Photon.PunBehaviour, IChatClientListener
{
    /// <summary>
    /// Polled by PeriodicCheck; returning false stops the check without running its success action.
    /// </summary>
    public delegate bool Check();

    /// <summary>
    /// Receives a subscribed channel name and returns true only when it is the awaited lobby, which
    /// lets OnSubscribed drop the callback.
    /// </summary>
    public delegate bool onJoinedGameLobbyDelegate(string s);

    /// <summary>
    /// Wire format published by SendUpdateMessage and parsed by OnGetMessages through JsonUtility;
    /// one message describes one sender.
    /// </summary>
    [Serializable]
    public class LobbyUpdateMessage
    {
        /// <summary>
        /// Lobby id, which is also the chat channel name; ProcessUpdateMessage ignores messages
        /// whose id differs from its own.
        /// </summary>
        public string id;

        public LobbyManager.PlayerInfo playerInfo;

        public int capacity;

        /// <summary>
        /// Non-empty only in the message sent from the join action run in OnJoinedRoom; it tells
        /// every other member which room to join.
        /// </summary>
        public string gameName;

        /// <summary>
        /// When false, a receiver applies inviteOnly only to its first received message; when true,
        /// the value always overrides. setBotsOnly and botsOnly work the same way.
        /// </summary>
        public bool setInviteOnly;

        public bool inviteOnly;

        public bool setBotsOnly;

        public bool botsOnly;

        /// <summary>
        /// COUNT means no game type, and receivers keep their current type for it.
        /// </summary>
        public GameType gameType = GameType.COUNT;
    }

    /// <summary>
    /// One member's state as published, and as stored in GameLobby.players keyed by id.
    /// </summary>
    [Serializable]
    public class PlayerInfo
    {
        public string id;

        public string name;

        public string headId;

        public string[] clothingIds;

        public bool ready;

        public bool away;

        /// <summary>
        /// Set in the message from Leave, so receivers delete the entry instead of adding it.
        /// </summary>
        public bool remove;

        /// <summary>
        /// Private and not marked for serialization, so JsonUtility neither writes nor reads it;
        /// receivers set it through Touch.
        /// </summary>
        private float lastTouched;

        public void Touch()
        {
            this.lastTouched = Time.time;
        }

        /// <summary>
        /// A player expires after more than 3 seconds without Touch, which at one update per second
        /// is roughly three missed updates.
        /// </summary>
        public bool Expired()
        {
            return Time.time - this.lastTouched > 3f;
        }
    }

    /// <summary>
    /// Summary passed to NetworkManagerWiz.UpdateStatus and carried on friend statuses; InMyLobby
    /// compares its id with the current lobby's.
    /// </summary>
    [Serializable]
    public class GameLobbyInfo
    {
        public string playerName;

        public string id;

        public int capacity;

        public int occupancy;

        public GameType gameType;

        public bool inviteOnly;

        public bool botsOnly;

        public GameLobbyInfo(string playerName, string id, GameType gameType, int capacity, int occupancy, bool inviteOnly, bool botsOnly)
        {
            this.playerName = playerName;
            this.id = id;
            this.gameType = gameType;
            this.capacity = capacity;
            this.occupancy = occupancy;
            this.inviteOnly = inviteOnly;
            this.botsOnly = botsOnly;
        }
    }

    /// <summary>
    /// Private-message payload built by InviteFriend; OnPrivateMessage parses it back and hands it
    /// to ProcessInvite.
    /// </summary>
    [Serializable]
    public class GameLobbyInvite
    {
        public string id;

        public string displayName;
    }

    /// <summary>
    /// Local view of one lobby: this client's own flags, the table of members' reports and the
    /// matchmaking countdown. connecting stays true until CreateOrJoinGameLobby's two-second check
    /// succeeds. Until then Service sends no heartbeats, culls nobody, and no menu state callbacks
    /// fire.
    /// </summary>
    public class GameLobby
    {
        public string id;

        public GameType gameType;

        public int capacity;

        public bool ready;

        public bool away;

        public bool connecting;

        /// <summary>
        /// True when at least one present member is ready; recomputed in ProcessUpdateMessage.
        /// </summary>
        public bool matchmaking;

        /// <summary>
        /// True when no present (not away) member is unready; it selects the 5-second instead of
        /// the 30-second countdown.
        /// </summary>
        public bool fastMatchmake;

        public float matchmakingCountdown;

        /// <summary>
        /// Turns true when the countdown reaches zero, and triggers the one-time join step in
        /// Service.
        /// </summary>
        public bool joining;

        public bool inviteOnly;

        public bool botsOnly;

        /// <summary>
        /// This client's own id, read from PlayerPrefs; used as its player key and to recognise its
        /// own messages.
        /// </summary>
        public string friendId;

        public string headId;

        public string[] clothingIds;

        public Dictionary<string, LobbyManager.PlayerInfo> players = new Dictionary<string, LobbyManager.PlayerInfo>();

        /// <summary>
        /// A single message object reused by every SendUpdateMessage call and overwritten field by
        /// field.
        /// </summary>
        private LobbyManager.LobbyUpdateMessage status = new LobbyManager.LobbyUpdateMessage();

        private IGameLobbyListener gameLobbyMenu;

        /// <summary>
        /// False until the first received message, which is then accepted even without
        /// setInviteOnly.
        /// </summary>
        private bool inviteOnlySet;

        private bool botsOnlySet;

        /// <summary>
        /// Time.time after which Service sends the next heartbeat update.
        /// </summary>
        private float nextPeriodicUpdate;

        private float nextPlayerCull;

        private const float updatePeriod = 1f;

        private const float cullPeriod = 1f;

        /// <summary>
        /// Values from the previous Service call, used to detect when matchmaking starts or stops
        /// and when joining first turns true.
        /// </summary>
        private bool wasMatchmaking;

        private bool wasJoining;

        /// <summary>
        /// Capacity is 2 for DUO, 4 for SQUAD, and anything else comes from ServerSideSettings;
        /// received messages may replace it later.
        /// </summary>
        public GameLobby(string id, GameType gameType, IGameLobbyListener gameLobbyMenu)
        {
            this.id = id;
            this.connecting = true;
            this.gameType = gameType;
            if (gameType == GameType.DUO)
            {
                this.capacity = 2;
            }
            else if (gameType != GameType.SQUAD)
            {
                this.capacity = ServerSideSettings.CurrentSettings().MaxGameLobbyCapacity();
            }
            else
            {
                this.capacity = 4;
            }
            this.gameLobbyMenu = gameLobbyMenu;
        }

        public bool IsFull()
        {
            return this.players.Count >= this.capacity;
        }

        /// <summary>
        /// Applies one member's report. A report with a gameName from anyone but this client makes
        /// it join that game, and nothing else is updated. Otherwise the sender is removed, added,
        /// or replaced when ready or away changed; any other report only refreshes its timestamp.
        /// matchmaking and fastMatchmake are then recomputed from all players. On any change the
        /// status is pushed, and the menu is told unless the lobby is still connecting.
        /// </summary>
        public void ProcessUpdateMessage(LobbyManager.LobbyUpdateMessage msg)
        {
            if (!string.Equals(this.id, msg.id))
            {
                return;
            }
            if (!string.IsNullOrEmpty(msg.gameName) && !string.Equals(msg.playerInfo.id, this.friendId))
            {
                NetworkManagerWiz.Instance().JoinGame(msg.gameName, false, true, this);
                return;
            }
            bool changed = false;
            if (msg.playerInfo.remove)
            {
                if (this.players.ContainsKey(msg.playerInfo.id))
                {
                    this.players.Remove(msg.playerInfo.id);
                }
                // A remove counts as a change even if the id was not present.
                changed = true;
            }
            else
            {
                if (this.capacity != msg.capacity)
                {
                    this.capacity = msg.capacity;
                    changed = true;
                }
                if (!this.players.ContainsKey(msg.playerInfo.id))
                {
                    msg.playerInfo.Touch();
                    this.players.Add(msg.playerInfo.id, msg.playerInfo);
                    changed = true;
                }
                else
                {
                    LobbyManager.PlayerInfo playerInfo = this.players[msg.playerInfo.id];
                    if (playerInfo.ready != msg.playerInfo.ready || playerInfo.away != msg.playerInfo.away)
                    {
                        msg.playerInfo.Touch();
                        this.players[msg.playerInfo.id] = msg.playerInfo;
                        changed = true;
                    }
                    else
                    {
                        // For an unchanged report, keep the stored object and only refresh its
                        // timestamp so CullPlayers keeps it.
                        this.players[msg.playerInfo.id].Touch();
                    }
                }
            }
            // Example: A ready, B unready, C away gives anyReady true and fastMatchmake false, so
            // a 30-second countdown; once B is ready, both are true and the countdown drops to 5
            // seconds. The loop stops early once both answers are known.
            bool anyReady = false;
            this.fastMatchmake = true;
            foreach (LobbyManager.PlayerInfo current in this.players.Values)
            {
                if (current.ready && !current.away)
                {
                    anyReady = true;
                }
                else if (!current.ready && !current.away)
                {
                    this.fastMatchmake = false;
                }
                if (anyReady && !this.fastMatchmake)
                {
                    break;
                }
            }
            // No matchmaking while the table is empty or the lobby is still connecting.
            if (this.players.Count == 0 || this.connecting)
            {
                anyReady = false;
            }
            this.matchmaking = anyReady;
            // The first received message sets inviteOnly unconditionally; later ones change it
            // only when the sender toggled it, so ordinary heartbeats cannot flip it back.
            if (msg.setInviteOnly || !this.inviteOnlySet)
            {
                this.inviteOnly = msg.inviteOnly;
                changed = true;
                this.inviteOnlySet = true;
            }
            if (msg.setBotsOnly || !this.botsOnlySet)
            {
                this.botsOnly = msg.botsOnly;
                changed = true;
                this.botsOnlySet = true;
            }
            if (msg.gameType != GameType.COUNT && msg.gameType != this.gameType)
            {
                this.gameType = msg.gameType;
                changed = true;
            }
            if (changed)
            {
                // playerName is null for this client's own status.
                NetworkManagerWiz.Instance().UpdateStatus(new LobbyManager.GameLobbyInfo(null, this.id, this.gameType, this.capacity, this.players.Count, this.inviteOnly, this.botsOnly));
                if (this.gameLobbyMenu != null && !this.connecting)
                {
                    this.gameLobbyMenu.OnGameLobbyStateChanged(this);
                }
            }
        }

        public void ForceLobbyStateChanged()
        {
            if (this.gameLobbyMenu != null && !this.connecting)
            {
                this.gameLobbyMenu.OnGameLobbyStateChanged(this);
            }
        }

        /// <summary>
        /// Only text from a sender present in players is shown, under that player's name, and
        /// fromSelf marks this client's own messages. Messages from unknown or nameless senders are
        /// dropped.
        /// </summary>
        public void ProcessChatMessage(string sender, string msg)
        {
            if (this.gameLobbyMenu == null)
            {
                return;
            }
            string playerName = null;
            bool fromSelf = false;
            foreach (LobbyManager.PlayerInfo current in this.players.Values)
            {
                if (string.Equals(current.id, sender))
                {
                    playerName = current.name;
                    if (string.Equals(current.id, this.friendId))
                    {
                        fromSelf = true;
                    }
                    break;
                }
            }
            if (!string.IsNullOrEmpty(playerName))
            {
                this.gameLobbyMenu.OnGameLobbyChatMessage(playerName, msg, fromSelf);
            }
        }

        /// <summary>
        /// Called every frame from Update. After connecting, it sends a heartbeat and culls once
        /// per second, then advances the matchmaking countdown. Once joining turns true, the
        /// following call runs the join step exactly once.
        /// </summary>
        public void Service()
        {
            if (!this.connecting && Time.time > this.nextPeriodicUpdate)
            {
                this.SendUpdateMessage(false, null, false, false);
            }
            if (!this.connecting && Time.time > this.nextPlayerCull)
            {
                this.CullPlayers();
            }
            if (!this.joining)
            {
                if (this.matchmaking)
                {
                    if (!this.wasMatchmaking)
                    {
                        // The countdown starts at 5 s when every present member is ready,
                        // otherwise at 30 s.
                        this.matchmakingCountdown = ((!this.fastMatchmake) ? 30f : 5f);
                    }
                    else
                    {
                        // Clamping lets a switch to fast matchmaking cut a running 30-second
                        // countdown down to 5; it never raises the countdown again.
                        this.matchmakingCountdown = Mathf.Min(this.matchmakingCountdown, (!this.fastMatchmake) ? 30f : 5f);
                        this.matchmakingCountdown = Mathf.Max(0f, this.matchmakingCountdown - Time.deltaTime);
                    }
                    if (this.matchmakingCountdown == 0f)
                    {
                        this.joining = true;
                    }
                    if (this.gameLobbyMenu != null)
                    {
                        this.gameLobbyMenu.OnGameLobbyMatchmakingChanged(this);
                    }
                    // Returning here leaves wasJoining false, so the next call enters the join
                    // branch below.
                    if (this.joining)
                    {
                        return;
                    }
                }
                else if (this.wasMatchmaking && this.gameLobbyMenu != null)
                {
                    this.gameLobbyMenu.OnGameLobbyMatchmakingChanged(this);
                }
                this.wasMatchmaking = this.matchmaking;
            }
            else if (!this.wasJoining)
            {
                // lowerId stays friendId only when no key sorts before this client's id, so only
                // the member with the lowest id creates or finds the room; the others wait for its
                // gameName report. Example: with keys B, D and F and self D, B sorts lower,
                // lowerId becomes B, and D does nothing.
                string lowerId = this.friendId;
                List<string> otherIds = new List<string>();
                foreach (string current in this.players.Keys)
                {
                    if (string.Compare(this.friendId, current) > 0)
                    {
                        lowerId = current;
                    }
                    if (!string.Equals(this.friendId, current))
                    {
                        otherIds.Add(current);
                    }
                }
                if (string.Equals(lowerId, this.friendId))
                {
                    // The other members' ids and a one-shot action are stored statically.
                    // OnJoinedRoom runs the action, which publishes the room name so the others
                    // follow, then clears the expected users.
                    LobbyManager.SetExpectedUsers(otherIds.ToArray());
                    LobbyManager.SetOnJoinedGameAction(delegate
                    {
                        this.SendUpdateMessage(false, PhotonNetwork.room.Name, false, false);
                    });
                    if (this.botsOnly)
                    {
                        NetworkManagerWiz.Instance().CreateGame(true, this);
                    }
                    else
                    {
                        NetworkManagerWiz.Instance().JoinRandomGame(false, MatchmakingMode.SerialMatching, this);
                    }
                }
            }
            this.wasJoining = this.joining;
        }

        /// <summary>
        /// Sets this client's flags and publishes them at once, returning PublishMessage's result;
        /// Away and Back below work the same way, and both also clear ready.
        /// </summary>
        public bool Ready(bool ready)
        {
            this.ready = ready;
            return this.SendUpdateMessage(false, null, false, false);
        }

        public bool Away()
        {
            this.away = true;
            this.ready = false;
            return this.SendUpdateMessage(false, null, false, false);
        }

        public bool Back()
        {
            this.away = false;
            this.ready = false;
            return this.SendUpdateMessage(false, null, false, false);
        }

        /// <summary>
        /// Publishes a remove report so other members drop this client at once instead of waiting
        /// for the 3-second expiry.
        /// </summary>
        public void Leave()
        {
            this.SendUpdateMessage(true, null, false, false);
        }

        /// <summary>
        /// Removes at most one expired player per call, the first one found, so several players
        /// going silent together are removed over several one-second periods. A removal pushes the
        /// status and notifies the menu unless the lobby is connecting.
        /// </summary>
        private void CullPlayers()
        {
            string expiredId = string.Empty;
            foreach (KeyValuePair<string, LobbyManager.PlayerInfo> current in this.players)
            {
                if (current.Key != null && current.Value.Expired())
                {
                    expiredId = current.Key;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(expiredId))
            {
                this.players.Remove(expiredId);
                NetworkManagerWiz.Instance().UpdateStatus(new LobbyManager.GameLobbyInfo(null, this.id, this.gameType, this.capacity, this.players.Count, this.inviteOnly, this.botsOnly));
                if (this.gameLobbyMenu != null && !this.connecting)
                {
                    this.gameLobbyMenu.OnGameLobbyStateChanged(this);
                }
            }
            this.nextPlayerCull = Time.time + cullPeriod;
        }

        /// <summary>
        /// Fills the reused status with this client's current state and publishes it as JSON on the
        /// lobby's channel id. remove, gameName and the set flags apply only to this message,
        /// because every call rewrites them.
        /// </summary>
        public bool SendUpdateMessage(bool remove = false, string gameName = null, bool setInviteOnly = false, bool setBotsOnly = false)
        {
            this.status.gameName = gameName;
            this.status.gameType = this.gameType;
            this.status.id = this.id;
            this.status.capacity = this.capacity;
            if (this.status.playerInfo == null)
            {
                this.status.playerInfo = new LobbyManager.PlayerInfo();
            }
            this.status.playerInfo.id = this.friendId;
            this.status.playerInfo.name = PhotonNetwork.player.NickName;
            this.status.playerInfo.headId = this.headId;
            this.status.playerInfo.clothingIds = this.clothingIds;
            this.status.playerInfo.ready = this.ready;
            this.status.playerInfo.away = this.away;
            this.status.playerInfo.remove = remove;
            this.status.setInviteOnly = setInviteOnly;
            this.status.setBotsOnly = setBotsOnly;
            this.status.inviteOnly = this.inviteOnly;
            this.status.botsOnly = this.botsOnly;
            // Time.time is read only on the thread recorded as mainThread; DoBackgroundUpdate
            // calls this method from the background sender thread.
            if (Thread.CurrentThread == LobbyManager.mainThread)
            {
                this.nextPeriodicUpdate = Time.time + updatePeriod;
            }
            return NetworkManagerWiz.Instance().PublishMessage(this.id, JsonUtility.ToJson(this.status));
        }

        /// <summary>
        /// Both toggles publish with their set flag true so receivers apply the new value.
        /// </summary>
        public void ToggleInviteOnly()
        {
            this.inviteOnly = !this.inviteOnly;
            this.SendUpdateMessage(false, null, true, false);
        }

        public void ToggleBotsOnly()
        {
            this.botsOnly = !this.botsOnly;
            this.SendUpdateMessage(false, null, false, true);
        }
    }

    /// <summary>
    /// Set in Start; Instance() returns null before that.
    /// </summary>
    private static LobbyManager _instance;

    /// <summary>
    /// One-shot action set by the lowest-id member's join step and run by ConsumeOnJoinedGameAction
    /// from OnJoinedRoom.
    /// </summary>
    private static Action onJoinedGameAction;

    public static string[] expectedUsers;

    [SerializeField]
    private GameLobbyMenu gameLobbyMenu;

    /// <summary>
    /// Null when not in a lobby; each public method that uses it checks for null first.
    /// </summary>
    private LobbyManager.GameLobby currentGameLobby;

    /// <summary>
    /// Pending CreateOrJoinGameLobby call, run by whichever comes first, OnConnected or the
    /// 2-second timeout in TryGameLobby. Both null it after running, so it runs at most once.
    /// </summary>
    private Action onConnected;

    /// <summary>
    /// Lobby id and type remembered when a room is joined from a lobby, used by TryRejoin and
    /// cleared when TryGameLobby starts.
    /// </summary>
    private string gameLobbyToRejoin;

    private GameType gameLobbyToRejoinType = GameType.COUNT;

    /// <summary>
    /// Awaited-subscription callback installed by CreateOrJoinGameLobby and consumed by
    /// OnSubscribed.
    /// </summary>
    private LobbyManager.onJoinedGameLobbyDelegate onJoinedGameLobby;

    private const string idLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ";

    private const string idNumbers = "23456789";

    /// <summary>
    /// Ids have seven characters, with digits at positions 2 and 6 and letters elsewhere.
    /// </summary>
    private const int idLength = 7;

    /// <summary>
    /// Delayed WaitThenLeave started by OnJoinedRoom; OnLeftRoom kills it and leaves at once.
    /// </summary>
    private Job leaveJob;

    /// <summary>
    /// Set by DoBackgroundUpdate after 30 s in the background. On resume it suppresses Back and
    /// triggers OnDisconnected, which shows the timeout text and clears it.
    /// </summary>
    private bool timedOut;

    /// <summary>
    /// Measures time since the app was paused; reset on every pause change.
    /// </summary>
    private static Stopwatch timerToStopUpdatesInBackground;

    /// <summary>
    /// Id returned by SupportClass.StartBackgroundCalls; 0 means no background sender is running.
    /// </summary>
    private byte backgroundUpdateThreadId;

    /// <summary>
    /// Recorded in OnApplicationPause, which Unity calls on the main thread.
    /// </summary>
    private static Thread mainThread;

    public static LobbyManager Instance()
    {
        return LobbyManager._instance;
    }

    /// <summary>
    /// Persists across scene loads and registers itself as the singleton and with
    /// NetworkManagerWiz.
    /// </summary>
    private void Start()
    {
        UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
        NetworkManagerWiz.Instance().lobbyManager = this;
        LobbyManager._instance = this;
    }

    private void Update()
    {
        if (this.currentGameLobby != null)
        {
            this.currentGameLobby.Service();
        }
    }

    /// <summary>
    /// True only for an online friend whose reported lobby id equals the current lobby's.
    /// </summary>
    public bool InMyLobby(NetworkManagerWiz.FriendStatus friendStatus)
    {
        return this.currentGameLobby != null && friendStatus != null && friendStatus.gameLobbyInfo != null && friendStatus.isOnline && string.Equals(this.currentGameLobby.id, friendStatus.gameLobbyInfo.id);
    }

    public static void SetOnJoinedGameAction(Action action)
    {
        LobbyManager.onJoinedGameAction = action;
    }

    /// <summary>
    /// Runs the pending action at most once, then clears it even if none was set.
    /// </summary>
    public static void ConsumeOnJoinedGameAction()
    {
        if (LobbyManager.onJoinedGameAction != null)
        {
            LobbyManager.onJoinedGameAction();
        }
        LobbyManager.onJoinedGameAction = null;
    }

    public static void SetExpectedUsers(string[] expectedUsers)
    {
        LobbyManager.expectedUsers = expectedUsers;
    }

    public static void ClearExpectedUsers()
    {
        LobbyManager.expectedUsers = null;
    }

    /// <summary>
    /// Does nothing unless OnJoinedRoom remembered a lobby.
    /// </summary>
    public void TryRejoin()
    {
        if (!string.IsNullOrEmpty(this.gameLobbyToRejoin))
        {
            this.TryGameLobby(this.gameLobbyToRejoin, false, this.gameLobbyToRejoinType);
        }
    }

    public void CreateSolosLobby()
    {
        this.TryGameLobby(null, false, GameType.SOLO);
    }

    public void CreateDuosLobby()
    {
        this.TryGameLobby(null, false, GameType.DUO);
    }

    public void CreateSquadsLobby()
    {
        this.TryGameLobby(null, false, GameType.SQUAD);
    }

    /// <summary>
    /// Allowed only from the START menu, or from CHARACTER after switching to START; any other menu
    /// ignores the request. It shows the lobby menu in connecting state and defers
    /// CreateOrJoinGameLobby until chat can be used. If chat is still unavailable 2 seconds after
    /// Connect_Chat, the request fails. A null id creates a new lobby.
    /// </summary>
    public void TryGameLobby(string id = null, bool leaveIfEmpty = false, GameType gameType = GameType.COUNT)
    {
        switch (MenusManager.Instance().GetCurMenuType())
        {
            case MenuType.START:
                break;
            case MenuType.CHARACTER:
                MenusManager.Instance().OpenMenu(MenuType.START);
                break;
            default:
                return;
        }
        this.gameLobbyToRejoin = null;
        this.gameLobbyMenu.OnGameLobbyShow();
        this.gameLobbyMenu.OnGameLobbyConnecting();
        this.gameLobbyMenu.OnGameLobbyMatchmakingChanged(null);
        this.onConnected = delegate
        {
            this.CreateOrJoinGameLobby(id, leaveIfEmpty, gameType);
        };
        if (NetworkManagerWiz.Instance().CanChat())
        {
            this.onConnected();
            this.onConnected = null;
        }
        else
        {
            NetworkManagerWiz.Instance().Connect_Chat();
            base.StartCoroutine(this.Timeout(2f, delegate
            {
                // OnConnected may already have run and cleared onConnected, in which case this
                // only confirms the connection.
                if (NetworkManagerWiz.Instance().CanChat())
                {
                    if (this.onConnected != null)
                    {
                        this.onConnected();
                    }
                    this.onConnected = null;
                }
                else
                {
                    this.onConnected = null;
                    this.gameLobbyMenu.OnGameLobbyFailed(Localizer.String("gr_297"));
                }
            }));
        }
    }

    /// <summary>
    /// Publishes a removal before dropping the lobby, then leaves all lobby channels, hides the
    /// menu and clears the published status. andMatchmaking is only passed on to the menu.
    /// </summary>
    public void LeaveGameLobby(bool andMatchmaking)
    {
        LobbyManager.ClearExpectedUsers();
        if (this.currentGameLobby != null)
        {
            this.currentGameLobby.Leave();
        }
        this.currentGameLobby = null;
        NetworkManagerWiz.Instance().LeaveAllGameLobbies();
        this.gameLobbyMenu.OnGameLobbyHide(andMatchmaking);
        NetworkManagerWiz.Instance().UpdateStatus(null);
    }

    public void ReadyUnready()
    {
        if (this.currentGameLobby != null)
        {
            this.currentGameLobby.Ready(!this.currentGameLobby.ready);
        }
    }

    public void ToggleInviteOnly()
    {
        if (this.currentGameLobby != null)
        {
            this.currentGameLobby.ToggleInviteOnly();
        }
    }

    public void ToggleBotsOnly()
    {
        if (this.currentGameLobby != null)
        {
            this.currentGameLobby.ToggleBotsOnly();
        }
    }

    /// <summary>
    /// Runs action once after waitTime seconds; used for the chat-connect deadline.
    /// </summary>
    private IEnumerator Timeout(float waitTime, Action action)
    {
        yield return new WaitForSeconds(waitTime);
        if (action != null)
        {
            action();
        }
    }

    /// <summary>
    /// Calls check at once and then every period until totalTime has passed, stopping silently on
    /// the first false. If check passes once more at the end, success runs. With 2 and 0.5, checks
    /// run near 0, 0.5, 1, 1.5 and 2 seconds.
    /// </summary>
    private IEnumerator PeriodicCheck(float totalTime, float period, LobbyManager.Check check, Action success)
    {
        float endTime = Time.time + totalTime;
        while (Time.time < endTime)
        {
            if (check == null || !check())
            {
                yield break;
            }
            yield return new WaitForSeconds(period);
        }
        if (check != null && check() && success != null)
        {
            success();
        }
    }

    /// <summary>
    /// Leaves any lobby channels, installs the subscription callback and asks to join the channel
    /// id. When OnSubscribed reports that id, the callback builds the GameLobby from saved player
    /// preferences. It then spends 2 seconds collecting reports while connecting, and a vanished or
    /// full lobby fails at once.
    /// </summary>
    public void CreateOrJoinGameLobby(string id, bool leaveIfEmpty, GameType gameType = GameType.COUNT)
    {
        if (string.IsNullOrEmpty(id))
        {
            id = this.CreateGameLobbyId();
        }
        NetworkManagerWiz.Instance().LeaveAllGameLobbies();
        this.onJoinedGameLobby = delegate(string lobbyId)
        {
            if (string.Equals(lobbyId, id))
            {
                this.currentGameLobby = new LobbyManager.GameLobby(lobbyId, gameType, this.gameLobbyMenu);
                this.currentGameLobby.friendId = PlayerPrefs.GetString("friendId");
                this.currentGameLobby.headId = PlayerPrefs.GetString("selectedHead");
                this.currentGameLobby.clothingIds = new string[]
                {
                    PlayerPrefs.GetString("selectedClothing_Head", string.Empty),
                    PlayerPrefs.GetString("selectedClothing_Face", string.Empty),
                    PlayerPrefs.GetString("selectedClothing_Torso", string.Empty),
                    PlayerPrefs.GetString("selectedClothing_Legs", string.Empty),
                    PlayerPrefs.GetString("selectedClothing_Feet", string.Empty)
                };
                base.StartCoroutine(this.PeriodicCheck(2f, 0.5f, delegate
                {
                    // Fullness is measured against the reports received so far, so a lobby already
                    // holding capacity members rejects this client.
                    if (this.currentGameLobby == null || this.currentGameLobby.IsFull())
                    {
                        NetworkManagerWiz.Instance().LeaveAllGameLobbies();
                        GameController.SelectedGameType = GameType.SOLO;
                        this.currentGameLobby = null;
                        this.gameLobbyMenu.OnGameLobbyFailed(Localizer.String("gr_298"));
                        return false;
                    }
                    return true;
                }, delegate
                {
                    if (this.currentGameLobby != null)
                    {
                        // An empty lobby after 2 seconds fails only when leaveIfEmpty was
                        // requested; otherwise this client stays as its first member.
                        if (leaveIfEmpty && this.currentGameLobby.players.Count == 0)
                        {
                            NetworkManagerWiz.Instance().LeaveAllGameLobbies();
                            this.currentGameLobby = null;
                            GameController.SelectedGameType = GameType.SOLO;
                            this.gameLobbyMenu.OnGameLobbyFailed(Localizer.String("gr_299"));
                        }
                        else
                        {
                            this.gameLobbyMenu.OnGameLobbyConnected();
                            GameController.SelectedGameType = this.currentGameLobby.gameType;
                            // Clearing connecting enables heartbeats, culling and menu updates;
                            // Ready(false) publishes this client's first report.
                            this.currentGameLobby.connecting = false;
                            this.currentGameLobby.Ready(false);
                        }
                    }
                    else
                    {
                        NetworkManagerWiz.Instance().LeaveAllGameLobbies();
                    }
                }));
                return true;
            }
            return false;
        };
        NetworkManagerWiz.Instance().JoinGameLobby(id);
    }

    /// <summary>
    /// Example shape: KQ7MRT4. The layout allows 24^5 * 8^2 = 509,607,936 different ids.
    /// </summary>
    public string CreateGameLobbyId()
    {
        string id = string.Empty;
        for (int i = 0; i < idLength; i++)
        {
            if (i == 2 || i == 6)
            {
                id += idNumbers[UnityEngine.Random.Range(0, idNumbers.Length)];
            }
            else
            {
                id += idLetters[UnityEngine.Random.Range(0, idLetters.Length)];
            }
        }
        return id;
    }

    /// <summary>
    /// Maps a typed character to its id form: letters are upper-cased and kept only if in
    /// idLetters, allowed digits pass through, and anything else becomes '\0'. Example: 'k' gives
    /// 'K', while 'o' and '1' give '\0'.
    /// </summary>
    public char FilterGameLobbyIdInput(char inputChar)
    {
        if (idLetters.Contains(char.ToUpper(inputChar).ToString()))
        {
            return char.ToUpper(inputChar);
        }
        if (idNumbers.Contains(inputChar.ToString()))
        {
            return inputChar;
        }
        return '\0';
    }

    /// <summary>
    /// Checks the same layout as CreateGameLobbyId; lowercase letters are rejected here, unlike in
    /// FilterGameLobbyIdInput, which upper-cases them.
    /// </summary>
    public bool IsValidGameLobbyId(string id)
    {
        if (string.IsNullOrEmpty(id) || id.Length != idLength)
        {
            return false;
        }
        for (int i = 0; i < idLength; i++)
        {
            if (i == 2 || i == 6)
            {
                if (!idNumbers.Contains(id[i].ToString()))
                {
                    return false;
                }
            }
            else if (!idLetters.Contains(id[i].ToString()))
            {
                return false;
            }
        }
        return true;
    }

    public bool InviteOnly()
    {
        return this.currentGameLobby != null && this.currentGameLobby.inviteOnly;
    }

    /// <summary>
    /// Sends the lobby id and the saved player name as a JSON private message; the receiver's
    /// OnPrivateMessage turns it into a join prompt.
    /// </summary>
    public void InviteFriend(string friendId)
    {
        if (this.currentGameLobby != null)
        {
            LobbyManager.GameLobbyInvite gameLobbyInvite = new LobbyManager.GameLobbyInvite();
            gameLobbyInvite.id = this.currentGameLobby.id;
            gameLobbyInvite.displayName = PlayerPrefs.GetString("playerName");
            NetworkManagerWiz.Instance().SendPrivateMessage(friendId, JsonUtility.ToJson(gameLobbyInvite));
        }
    }

    /// <summary>
    /// Runs the one-shot join action, remembers the lobby for TryRejoin, clears the expected users,
    /// and schedules leaving the lobby 5 seconds later.
    /// </summary>
    public override void OnJoinedRoom()
    {
        LobbyManager.ConsumeOnJoinedGameAction();
        if (this.currentGameLobby != null)
        {
            this.gameLobbyToRejoin = this.currentGameLobby.id;
            this.gameLobbyToRejoinType = this.currentGameLobby.gameType;
        }
        else
        {
            this.gameLobbyToRejoin = null;
        }
        this.leaveJob = new Job(this.WaitThenLeave(5f), true);
        LobbyManager.ClearExpectedUsers();
    }

    /// <summary>
    /// Leaving the room cancels the delayed leave and leaves the lobby at once.
    /// </summary>
    public override void OnLeftRoom()
    {
        if (this.leaveJob != null)
        {
            this.leaveJob.Kill();
        }
        this.leaveJob = null;
        this.LeaveGameLobby(true);
    }

    private IEnumerator WaitThenLeave(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        this.LeaveGameLobby(true);
    }

    /// <summary>
    /// Invites are ignored while already in a lobby. The prompt gets a status with game type COUNT
    /// and zero capacity and occupancy, because the invite carries only an id and a display name.
    /// </summary>
    private void ProcessInvite(LobbyManager.GameLobbyInvite invite)
    {
        if (this.currentGameLobby == null)
        {
            NetworkManagerWiz.FriendStatus status = new NetworkManagerWiz.FriendStatus(true, null, invite.displayName, null, null, false, string.Empty);
            status.gameLobbyInfo = new LobbyManager.GameLobbyInfo(invite.displayName, invite.id, GameType.COUNT, 0, 0, false, false);
            JoinGamePromptController.Instance().DoFriendPrompt(status, invite.id);
        }
    }

    public void DebugReturn(DebugLevel debugLevel, string message)
    {
    }

    public void OnChatStateChange(ChatState state)
    {
    }

    /// <summary>
    /// Every private message is tried as an invite; parse or cast failures are swallowed and the
    /// message is dropped.
    /// </summary>
    public void OnPrivateMessage(string sender, object message, string channelName)
    {
        if (NetworkManagerWiz.IsInOfflineMode() || PhotonNetwork.offlineMode)
        {
            return;
        }
        try
        {
            LobbyManager.GameLobbyInvite gameLobbyInvite = JsonUtility.FromJson<LobbyManager.GameLobbyInvite>((string)message);
            if (gameLobbyInvite != null)
            {
                this.ProcessInvite(gameLobbyInvite);
            }
        }
        catch
        {
        }
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
    }

    public void OnConnected()
    {
        if (this.onConnected != null)
        {
            this.onConnected();
        }
        this.onConnected = null;
    }

    /// <summary>
    /// Also reached from OnApplicationPause after a background timeout; timedOut picks which
    /// failure text is shown.
    /// </summary>
    public void OnDisconnected()
    {
        if (this.currentGameLobby != null)
        {
            this.currentGameLobby.Leave();
        }
        this.currentGameLobby = null;
        NetworkManagerWiz.Instance().LeaveAllGameLobbies();
        this.gameLobbyMenu.OnGameLobbyFailed(Localizer.String((!this.timedOut) ? "gr_297" : "gr_300"));
        this.timedOut = false;
    }

    /// <summary>
    /// Offers each successfully subscribed channel to the pending callback, and the first one it
    /// accepts clears it. results is indexed in step with channels.
    /// </summary>
    public void OnSubscribed(string[] channels, bool[] results)
    {
        for (int i = 0; i < channels.Length; i++)
        {
            if (results[i] && this.onJoinedGameLobby != null && this.onJoinedGameLobby(channels[i]))
            {
                this.onJoinedGameLobby = null;
                break;
            }
        }
    }

    /// <summary>
    /// Drops the current lobby if its channel is among those unsubscribed.
    /// </summary>
    public void OnUnsubscribed(string[] channels)
    {
        if (this.currentGameLobby != null)
        {
            foreach (string channel in channels)
            {
                if (string.Equals(channel, this.currentGameLobby.id))
                {
                    this.currentGameLobby = null;
                }
            }
        }
    }

    /// <summary>
    /// Only messages on the current lobby's channel are handled. Each is first parsed as a
    /// LobbyUpdateMessage, and text that does not parse, such as plain chat, goes to
    /// ProcessChatMessage instead.
    /// </summary>
    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        if (this.currentGameLobby != null && string.Equals(channelName, this.currentGameLobby.id))
        {
            LobbyManager.LobbyUpdateMessage lobbyUpdateMessage = null;
            for (int i = 0; i < senders.Length; i++)
            {
                try
                {
                    lobbyUpdateMessage = JsonUtility.FromJson<LobbyManager.LobbyUpdateMessage>((string)messages[i]);
                }
                catch
                {
                    lobbyUpdateMessage = null;
                }
                if (lobbyUpdateMessage != null)
                {
                    this.currentGameLobby.ProcessUpdateMessage(lobbyUpdateMessage);
                }
                else
                {
                    this.currentGameLobby.ProcessChatMessage(senders[i], (string)messages[i]);
                }
                lobbyUpdateMessage = null;
            }
        }
    }

    /// <summary>
    /// Marks this client away on pause, and back on resume unless the background sender timed out.
    /// Each call resets the stopwatch, runs it only while paused, and replaces any background
    /// sender. Pausing starts a sender that calls DoBackgroundUpdate every 1000 ms, and resuming
    /// after a timeout ends in OnDisconnected.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        LobbyManager.mainThread = Thread.CurrentThread;
        if (this.currentGameLobby != null)
        {
            if (pause)
            {
                this.currentGameLobby.Away();
            }
            else if (!this.timedOut)
            {
                this.currentGameLobby.Back();
            }
        }
        if (LobbyManager.timerToStopUpdatesInBackground == null)
        {
            LobbyManager.timerToStopUpdatesInBackground = new Stopwatch();
        }
        LobbyManager.timerToStopUpdatesInBackground.Reset();
        if (pause)
        {
            LobbyManager.timerToStopUpdatesInBackground.Start();
        }
        else
        {
            LobbyManager.timerToStopUpdatesInBackground.Stop();
        }
        if (this.backgroundUpdateThreadId != 0)
        {
            SupportClass.StopBackgroundCalls(this.backgroundUpdateThreadId);
            this.backgroundUpdateThreadId = 0;
        }
        if (pause)
        {
            this.backgroundUpdateThreadId = SupportClass.StartBackgroundCalls(new Func<bool>(this.DoBackgroundUpdate), 1000, "LobbyManager Update Thread");
            this.timedOut = false;
        }
        else if (this.timedOut)
        {
            this.OnDisconnected();
        }
    }

    /// <summary>
    /// Keeps publishing heartbeats while paused for under 30000 ms; after that it sets timedOut and
    /// returns false, which ends SupportClass's background calls. Example: during a 45 s pause
    /// about 30 heartbeats are sent and the rest is silent, so the other members expire this player
    /// 3 s later.
    /// </summary>
    private bool DoBackgroundUpdate()
    {
        if (LobbyManager.timerToStopUpdatesInBackground != null && this.currentGameLobby != null)
        {
            if (LobbyManager.timerToStopUpdatesInBackground.ElapsedMilliseconds < 30000L)
            {
                return this.currentGameLobby.SendUpdateMessage(false, null, false, false);
            }
            this.timedOut = true;
        }
        return false;
    }

    public void ForceLobbyStateChanged()
    {
        if (this.currentGameLobby != null)
        {
            this.currentGameLobby.ForceLobbyStateChanged();
        }
    }

    /// <summary>
    /// Losing focus is treated as a pause, so a focus change and a pause may each run the full
    /// pause handling.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        this.OnApplicationPause(!focus);
    }
}
