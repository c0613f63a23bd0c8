/*
 * Decides which join offers reach the screen and in what order, one at a time, through one of
 * three JoinGamePrompt children chosen by displayMode. Offers come in two ways.
 * OnReceivedRoomListUpdate queues rooms that are new since the previous list. DoFriendPrompt
 * queues a friend's room or lobby invite. Update shows at most one offer per frame, friend offers
 * first, and only while nothing is showing. The prompting flag stays set until a prompt calls
 * DonePrompting. A single instance lives across scene loads and is reached through Instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class JoinGamePromptController : Photon.PunBehaviour
{
    public enum DisplayMode { BOTTOM, START, DEATH, OFF };
    /// <summary>
    /// OFF stops Update from showing anything; lastDisplayMode keeps one earlier mode for
    /// RestoreDisplayMode.
    /// </summary>
    DisplayMode displayMode;
    DisplayMode lastDisplayMode;

    delegate void RoomAction(RoomInfo roomInfo);

    [SerializeField] private JoinGamePrompt startPrompt;
    [SerializeField] private JoinGamePrompt deathPrompt;
    [SerializeField] private JoinGamePrompt bottomPrompt;

    private List<RoomInfo> roomList;
    private Queue<PromptInfo> queuedPrompts = new Queue<PromptInfo>();
    private Queue<PromptInfo> queuedFriendPrompts = new Queue<PromptInfo>();
    /// <summary>
    /// Holds up to 10 "room:friendId" keys, so the same friend in the same room is not offered
    /// twice while the key stays in the queue.
    /// </summary>
    private Queue<string> recentlyQueuedRooms = new Queue<string>();
    /// <summary>
    /// True while a prompt is on screen; set from Prompt's result and cleared only by
    /// DonePrompting.
    /// </summary>
    private bool prompting;

    public class PromptInfo
    {
        public float timestamp;
        public RoomInfo roomInfo;
        public bool created, friend;
        public string friendDisplayName;
        public string lobbyId;

        public PromptInfo(RoomInfo info, float time, bool created, bool friend, string friendDisplayName, string lobbyId = null)
        {
            this.timestamp = time;
            this.roomInfo = info;
            this.created = created;
            this.friend = friend;
            this.friendDisplayName = friendDisplayName;
            this.lobbyId = lobbyId;
        }

        /// <summary>
        /// An offer with a lobbyId never expires. A room offer expires once the room is gone,
        /// closed or full, or 10 seconds after it was queued: one queued at 100 is dropped at
        /// Time.time 110.
        /// </summary>
        public bool Expired()
        {
            if (!string.IsNullOrEmpty(this.lobbyId))
            {
                return false;
            }
            if (this.roomInfo == null)
            {
                return true;
            }
            return this.roomInfo.removedFromList || !this.roomInfo.IsOpen || this.roomInfo.PlayerCount == this.roomInfo.MaxPlayers || Time.time >= this.timestamp + 10f;
        }
    }
    
    static JoinGamePromptController _instance;

    public static JoinGamePromptController Instance()
    {
        return _instance;
    }
    
    void Awake()
    {
        // Survives scene loads, and the latest Awake replaces the static instance.
        DontDestroyOnLoad(gameObject);
        _instance = this;
    }            
    
    /// <summary>
    /// Does nothing outside a Photon lobby. An invite clears all three prompts and is queued with
    /// no room. A friend's room is looked up for up to 5 seconds and then queued only if that room
    /// is not already in the friend queue and its key is not recent.
    /// </summary>
    public void DoFriendPrompt(NetworkManagerWiz.FriendStatus friendStatus, string lobbyId = null)
    {
        if (!PhotonNetwork.insideLobby)
        {
            return;
        }
        if (!string.IsNullOrEmpty(lobbyId))
        {
            startPrompt.Clear();
            deathPrompt.Clear();
            bottomPrompt.Clear();
            queuedFriendPrompts.Enqueue(new PromptInfo(null, Time.time, false, true, friendStatus.displayName, lobbyId));
        }
        else
        {
            StartCoroutine(
                FindRoomThen(
                    friendStatus.roomName,
                    (roomInfo) =>
                    {
                        // Removes any prompt still showing this friend's room before a new offer
                        // for it is queued.
                        KillFriendPrompt(friendStatus);
                        foreach (PromptInfo prompt in this.queuedFriendPrompts)
                        {
                            if (prompt != null && prompt.roomInfo != null && roomInfo != null && string.Equals(prompt.roomInfo.Name, roomInfo.Name))
                            {
                                return;
                                
                            }
                        }
                        string rfid = string.Format("{0}:{1}", roomInfo.Name, friendStatus.friendId);
                        if (!recentlyQueuedRooms.Contains(rfid))
                        {
                            recentlyQueuedRooms.Enqueue(rfid);
                            if (recentlyQueuedRooms.Count > 10)
                            {
                                recentlyQueuedRooms.Dequeue();
                            }
                            queuedFriendPrompts.Enqueue(
                                new PromptInfo(roomInfo, Time.time, string.Equals((string)roomInfo.CustomProperties["creatorFriendId"],friendStatus.friendId), true, friendStatus.displayName));
                        }
                    },
                    5f));
        }
    }
    
    public void KillFriendPrompt(NetworkManagerWiz.FriendStatus friendStatus)
    {
        startPrompt.Clear(friendStatus.roomName);
        deathPrompt.Clear(friendStatus.roomName);
        bottomPrompt.Clear(friendStatus.roomName);
    }

    /// <summary>
    /// Searches the Photon room list once a second until the timeout. It calls roomAction on the
    /// first room whose name matches and ends silently if none does.
    /// </summary>
    private IEnumerator FindRoomThen(string roomName, RoomAction roomAction, float timeout)
    {
        float until = Time.time + timeout;
        while (Time.time < until)
        {
            RoomInfo[] rooms = PhotonNetwork.GetRoomList();
            for (int i = 0; i < rooms.Length; ++i)
            {
                RoomInfo room = rooms[i];
                if (string.Equals(room.Name, roomName))
                {
                    roomAction(room);
                    yield break;
                }
            }
            yield return new WaitForSeconds(1);
        }
    }
    
    public override void OnReceivedRoomListUpdate()
    {
        if (!ServerSideSettings.CurrentSettings().doJoinPrompts || !GameController.gameInvites)
            return;

        // The first update only records the list as a baseline, so rooms already listed are never
        // offered.
        if (roomList == null)
        {
            roomList = new List<RoomInfo>(PhotonNetwork.GetRoomList());
            return;
        }

        foreach (RoomInfo info in PhotonNetwork.GetRoomList())
        {
            if (info == null)
                continue;
            if (!roomList.Contains(info))
            {
                // Rooms whose creator is a friend are not queued here; a room already in
                // queuedPrompts is not queued twice.
                string creatorFriendId = (string)info.CustomProperties["creatorFriendId"];
                if (!string.IsNullOrEmpty(creatorFriendId) && NetworkManagerWiz.Instance().IsFriend(creatorFriendId))
                    continue;

                bool doQueue = true;
                foreach (PromptInfo prompt in queuedPrompts)
                {
                    if (string.Equals(prompt.roomInfo.Name, info.Name))
                    {
                        doQueue = false;
                        break;
                    }
                }
                if (doQueue)
                {
                    this.queuedPrompts.Enqueue(new PromptInfo(info, Time.time, true, false, string.Empty));
                }
            }
        }
        // The snapshot is replaced after every pass, so each room is compared only with the list
        // from the previous update.
        roomList = new List<RoomInfo>(PhotonNetwork.GetRoomList());
    }

    void Update()
    {
        // Waits while a prompt is showing, no offer is queued, the mode is OFF, the client is not
        // in a lobby, or the game is offline.
        if (prompting || (queuedPrompts.Count <= 0 && queuedFriendPrompts.Count <= 0) || displayMode == DisplayMode.OFF)
            return;

        if (PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby)
            return;

        if (NetworkManagerWiz.IsInOfflineMode())
            return;

        if (queuedFriendPrompts.Count > 0)
        {
            // An offer that has expired is dequeued and dropped. If Prompt refuses one, prompting
            // stays false and the next frame tries the next offer.
            PromptInfo promptInfo = queuedFriendPrompts.Dequeue();
            if (promptInfo != null && !promptInfo.Expired())
            {
                prompting = Prompt(promptInfo);
            }
        }
        else if (queuedPrompts.Count > 0)
        {
            PromptInfo promptInfo = queuedPrompts.Dequeue();
            if (promptInfo != null && !promptInfo.Expired())
            {
                prompting = Prompt(promptInfo);
            }
        }
    }

    /// <summary>
    /// Returns false when the offer is skipped, so the next queued offer is tried.
    /// </summary>
    bool Prompt(PromptInfo promptInfo)
    {
        // Skips invisible rooms and room offers that have no room. It also skips the player's own
        // room, found by matching the "creator" property with PhotonNetwork.playerName.
        if (promptInfo == null || promptInfo.Expired() ||
            ((promptInfo.roomInfo != null && !promptInfo.roomInfo.IsVisible) || string.IsNullOrEmpty(promptInfo.lobbyId) && promptInfo.roomInfo == null))
        {
            return false;
        }
        if (promptInfo.roomInfo != null && promptInfo.roomInfo.CustomProperties != null && string.Equals(PhotonNetwork.playerName, (string)promptInfo.roomInfo.CustomProperties["creator"]))
        {
            return false;
        }
        switch (displayMode)
        {
            case DisplayMode.START:
                startPrompt.Prompt(promptInfo);
                break;
            case DisplayMode.DEATH:
                deathPrompt.Prompt(promptInfo);
                break;
            case DisplayMode.BOTTOM:
                bottomPrompt.Prompt(promptInfo);
                break;
            default:
                break;
        }
        return true;
    }

    public void DonePrompting()
    {
        prompting = false;
    }

    /// <summary>
    /// Clears all three prompts before switching, so whatever is showing leaves and the controller
    /// is released.
    /// </summary>
    public void SwitchDisplayMode(DisplayMode displayMode)
    {
        lastDisplayMode = this.displayMode;
        startPrompt.Clear();
        deathPrompt.Clear();
        bottomPrompt.Clear();
        this.displayMode = displayMode;
    }

    public void RestoreDisplayMode()
    {
        // Goes back only one step; a second Restore keeps the same mode.
        displayMode = lastDisplayMode;
    }
}
