/*
 * Drives the game lobby screen. A lobby source calls the listener and state methods, and each call
 * rebuilds or toggles parts of the UI. OnGameLobbyStateChanged rebuilds the player list from
 * cloned prototype rows and refreshes the counts, the ready state and the mode label. The
 * connecting, failed and matchmaking callbacks switch between a full cover and a partial cover
 * over the lobby. Chat leaves through SendChatMessage after bad-word filtering and returns through
 * OnGameLobbyChatMessage as rich-text rows, published to the lobby id stored by the last state
 * update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Crosstales.BadWord;

public class GameLobbyMenu : MonoBehaviour, IGameLobbyListener {
    [SerializeField] private Image readyButtonImage;
    [SerializeField] private Text readyButtonText;
    [SerializeField] private GameObject readyButton;
    [SerializeField] private Color readyButtonOffColor = Color.red;
    [SerializeField] private Color readyButtonOnColor = Color.green;
    [SerializeField] private GameLobbyPlayerEntry prototypeEntry;
    [SerializeField] private Transform contents;
    [SerializeField] private Text occupancyText;
    [SerializeField] private Text readyText;
    [SerializeField] private Text gameCodeText;
    [SerializeField] private GameObject fullMessageCover;
    [SerializeField] private Text fullMessageText;
    [SerializeField] private GameObject partialMessageCover;
    [SerializeField] private Text partialMessageText;
    [SerializeField] private GameObject matchmakingMenu;
    [SerializeField] private Text chatEntryProto;
    [SerializeField] private InputField chatEntryInput;
    [SerializeField] private Transform chatContent;
    [SerializeField] private ScrollRect chatScroll;
    [SerializeField] private GameObject inviteOnlyCheck;
    [SerializeField] private GameObject botsOnlyCheck;
    [SerializeField] private GameObject inviteButton;
    [SerializeField] private Text gameTypeText;

    /// <summary>
    /// Set on each state update; it is shown as the game code and reused as the channel chat is
    /// published to.
    /// </summary>
    private string gameLobbyId;
    private string myFriendId;
	/// <summary>
	/// Word-list sources passed to the bad-word filter when a chat message is sent.
	/// </summary>
	private string[] badWordSources = { "english", "_global", "iana" };
    
	void Start() {
        myFriendId = PlayerPrefs.GetString("friendId");
        readyButtonText.text = Localizer.String("gr_280", true);
        readyButton.SetActive(false);
        // Rejects '<' and '>' as they are typed, since returning '\0' drops the character. Players
        // therefore cannot add their own rich-text tags to chat rows, which are formatted with <b>
        // and <color> tags.
        chatEntryInput.onValidateInput += delegate (string input, int charIndex, char addedChar)
        {
            return addedChar != '<' && addedChar != '>' ? addedChar : '\0';
        };
    }

    void OnEnable() {
        gameTypeText.text = readyText.text = occupancyText.text = string.Empty;
    }

    void OnDisable() {
        // Clears cloned player rows and chat rows when the menu hides. The prototypes stay as
        // children and are skipped so they can be cloned again. Destroy is deferred to the end of
        // the frame, so removing rows here does not disturb this loop.
        foreach (Transform entryTransform in contents) {
            if (entryTransform == contents || entryTransform == prototypeEntry.transform)
                continue;
            Destroy(entryTransform.gameObject);
        }

        foreach (Transform entryTransform in chatContent) {
            if (entryTransform == chatContent || entryTransform == chatEntryProto.transform)
                continue;
            Destroy(entryTransform.gameObject);
        }
    }

    #region IGameLobbyListener
    public void OnGameLobbyShow() {
        matchmakingMenu.SetActive(true);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Resets the ready button to its off colour and hides it, so the next lobby starts from the
    /// not-ready look; the matchmaking menu is closed only when quitting.
    /// </summary>
    public void OnGameLobbyHide(bool quitMatchmaking = false) {
        if (quitMatchmaking)
            matchmakingMenu.SetActive(false);
        gameObject.SetActive(false);
        readyButtonImage.color = readyButtonOffColor;
        readyButtonText.text = Localizer.String("gr_280", true);
        readyButton.SetActive(false);
    }

    public void OnGameLobbyConnecting() {
        partialMessageCover.SetActive(false);
        fullMessageCover.SetActive(true);
        fullMessageText.text = string.Format("{0}...", Localizer.String("gr_38", false));
    }

    public void OnGameLobbyConnected() {
        partialMessageCover.SetActive(false);
        fullMessageCover.SetActive(false);
        fullMessageText.text = string.Empty;
    }

    /// <summary>
    /// Hides the ready button and shows the message on the full cover, which stays up until a later
    /// connected or matchmaking call hides it.
    /// </summary>
    public void OnGameLobbyFailed(string msg) {
        readyButton.SetActive(false);
        partialMessageCover.SetActive(false);
        fullMessageCover.SetActive(true);
        fullMessageText.text = msg;
    }
    #endregion

    public void OnGameLobbyStateChanged(LobbyManager.GameLobby gameLobby) {
        gameLobbyId = gameLobby.id;
        gameCodeText.text = gameLobbyId;

        // The ready button appears only once the lobby is no longer connecting, and its colour
        // follows the local ready flag.
        readyButton.SetActive(!gameLobby.connecting);
        if (gameLobby.ready) {
            readyButtonImage.color = readyButtonOnColor;
            readyButtonText.text = Localizer.String("gr_280", true);
        } else {
            readyButtonImage.color = readyButtonOffColor;
            readyButtonText.text = Localizer.String("gr_280", true);
        }

        inviteOnlyCheck.SetActive(gameLobby.inviteOnly);
        botsOnlyCheck.SetActive(gameLobby.botsOnly);

        // While joining, only the id, the ready button and the option checks update; the player
        // list and counts keep their previous contents.
        if (gameLobby.joining)
            return;

        List<LobbyManager.PlayerInfo> players = new List<LobbyManager.PlayerInfo>(gameLobby.players.Values);
        // Puts the local player first and sorts the rest by id. With ids "b", "me", "a" and
        // myFriendId "me", the rows come out "me", "a", "b".
        players.Sort(delegate(LobbyManager.PlayerInfo p1, LobbyManager.PlayerInfo p2) {
			if (string.Equals(p1.id, myFriendId)) return -1;
            else if (string.Equals(p2.id, myFriendId)) return 1;
            else return string.Compare(p1.id, p2.id);
        });

        // Old rows are removed before the new clones are added, and the prototype itself stays in
        // place.
        foreach (Transform entryTransform in contents) {
            if (entryTransform == contents || entryTransform == prototypeEntry.transform)
                continue;
            Destroy(entryTransform.gameObject);
        }

        int readyCount = 0;
        foreach (LobbyManager.PlayerInfo player in players) {
            if (player.ready)
                readyCount++;

            GameLobbyPlayerEntry view = Instantiate(prototypeEntry.gameObject, contents).GetComponent<GameLobbyPlayerEntry>();
            view.Populate(player);

        }
        // Counts are shown against capacity, so 3 players in a 4-seat lobby give "3/4"; the ready
        // count comes from the loop above.
        occupancyText.text = Localizer.String("gr_281", false, 
            string.Format("{0}/{1}", gameLobby.players.Count, gameLobby.capacity));
        readyText.text = Localizer.String("gr_282", false,
                    string.Format("{0}/{1}", readyCount, gameLobby.capacity));
        switch (gameLobby.gameType) {
            case GameType.SOLO:
                gameTypeText.text = Localizer.String("gr_310", true); break;
            case GameType.DUO:
                gameTypeText.text = Localizer.String("gr_311", true); break;
            case GameType.SQUAD:
                gameTypeText.text = Localizer.String("gr_312", true); break;
            default:
                gameTypeText.text = string.Empty;
                break;
        }
        // Invites are offered only while a seat is free.
        inviteButton.SetActive(gameLobby.players.Count < gameLobby.capacity);
    }

    /// <summary>
    /// Picks the cover from the lobby flags in priority order: joining, then matchmaking with or
    /// without a countdown, otherwise no cover.
    /// </summary>
    public void OnGameLobbyMatchmakingChanged(LobbyManager.GameLobby gameLobby) {
        if (gameLobby == null)
            return;

        if (gameLobby.joining) {
            fullMessageCover.SetActive(false);
            partialMessageCover.SetActive(true);
            partialMessageText.text = Localizer.String("gr_301", true);
        } else if (gameLobby.matchmaking) {
            if (gameLobby.matchmakingCountdown > 0) {
                fullMessageCover.SetActive(false);
                partialMessageCover.SetActive(true);
                // The countdown is rounded up to whole seconds, so 2.3 seconds left shows as 3 and
                // 0.2 shows as 1.
                partialMessageText.text = Localizer.String("gr_285", true, ((int)Mathf.Ceil(gameLobby.matchmakingCountdown)).ToString());
            } else {
                fullMessageCover.SetActive(false);
                partialMessageCover.SetActive(true);
                partialMessageText.text = string.Empty;
            }
        } else {
            fullMessageCover.SetActive(false);
            partialMessageCover.SetActive(false);
            partialMessageText.text = string.Empty;
        }
    }

    public void CopyGameLobbyCodeToClipboard() {

    }

    public void SendGameLobbyInvite() {

    }

    private void FinishedInvite(VoxelBusters.NativePlugins.eShareResult _result) {

    }

    public void SendChatMessage() {
        // Empty input sends nothing. Otherwise the text is filtered through the bad-word sources,
        // published to the current lobby id and cleared from the input.
        if (string.IsNullOrEmpty(chatEntryInput.text))
        {
            return;
        } else
        {
            string message = MultiManager.ReplaceAll(chatEntryInput.text, ManagerMask.BadWord, badWordSources);
            NetworkManagerWiz.Instance().PublishMessage(gameLobbyId, message);
            chatEntryInput.text = string.Empty;
        }      
    }

    public void OnGameLobbyChatMessage(string sender, string message, bool highlight) {
        // Clones the chat prototype and enables it. Highlighted messages are wrapped in a white
        // colour tag, and the sender name is always bold.
        Text messageText = Instantiate(chatEntryProto, chatContent).GetComponent<Text>();
        messageText.text = string.Format("{0}<b>{1}</b>: {2}{3}",
            highlight ? "<color=white>" : string.Empty,
            sender,
            message,
            highlight ? "</color>" : string.Empty);
        messageText.gameObject.SetActive(true);

        StartCoroutine(SnapChatToBottom());
    }

    /// <summary>
    /// Scrolls to the newest message, since a normalized position of 0 is the bottom. It is set
    /// only after three end-of-frame waits, so the content has had frames to grow with the new row.
    /// </summary>
    IEnumerator SnapChatToBottom() {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        chatScroll.verticalNormalizedPosition = 0;
    }
}
