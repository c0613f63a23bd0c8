/*
 * Shows one join offer on screen, styled by offer kind, and acts on the player's answer.
 * JoinGamePromptController calls Prompt with a queued PromptInfo. That offer stays in promptInfo
 * until the next call, and each Prompt call starts a seven-second timer. Clear and End both reset
 * the timer and tell the parent controller it may show the next offer. Join clears the prompt
 * first and then either hands off to the death menu, opens a lobby, or joins the room.
 */
using UnityEngine;
using UnityEngine.UI;

public class JoinGamePrompt : MonoBehaviour
{
    [SerializeField] private MenuMatchOverMP deathMenu;
    [SerializeField] private Animator animator;
    [SerializeField] private Text playerName;
    [SerializeField] private Text messageText;
    [SerializeField] private GameObject[] hideObjs;
    [SerializeField] private Image buttonImage;
    [SerializeField] private Image iconImage;

    /// <summary>
    /// The last offer shown, kept after the prompt leaves the screen so that Join and
    /// Clear(roomName) can read it.
    /// </summary>
    private JoinGamePromptController.PromptInfo promptInfo;
    /// <summary>
    /// Positive infinity means no timeout is running; Update compares Time.time against it.
    /// </summary>
    private float timeout = float.PositiveInfinity;

    /// <summary>
    /// Three palettes of text, button, icon and outline colours, given as 0–255 channel values
    /// divided by 255: the plain set for non-friend offers, _friend for friend rooms and _invite
    /// for lobby invites.
    /// </summary>
    private static Color textColor = new Color(167f / 255f, 120f / 255f, 120f / 255f);
    private static Color buttonColor = new Color(255f / 255f, 83f / 255f, 49f / 255f);
    private static Color iconColor = new Color(255f / 255f, 114f / 255f, 85f / 255f);
    private static Color outlineColor = new Color(108f / 255f, 0f, 0f);


    private static Color textColor_friend = new Color(120f / 255f, 167f / 255f, 155f / 255f);
    private static Color buttonColor_friend = new Color(39f / 255f, 203f / 255f, 121f / 255f);
    private static Color iconColor_friend = new Color(85f / 255f, 255f / 255f, 213f / 255f);
    private static Color outlineColor_friend = new Color(0f, 108f / 255f, 81f / 255f);

    private static Color textColor_invite= new Color(167f / 255f, 163f / 255f, 120f / 255f);
    private static Color buttonColor_invite= new Color(255f / 255f, 224f / 255f, 49f / 255f);
    private static Color iconColor_invite= new Color(227f / 255f, 215f / 255f, 117f / 255f);
    private static Color outlineColor_invite= new Color(108f / 255f, 91f / 255f, 0f);


    void Start()
    {
    
    }

    /// <summary>
    /// Chooses the palette by kind: a non-friend offer shows the room's "creator" property as the
    /// name, a friend offer with a lobbyId is an invite, and any other friend offer is a friend's
    /// room. For a friend's room, created picks between two texts.
    /// </summary>
    public void Prompt(JoinGamePromptController.PromptInfo info)
    {
        promptInfo = info;
        if (!info.friend)
        {
            messageText.text = Localizer.String("gr_162");
            messageText.color = textColor;
            messageText.GetComponent<Outline>().effectColor = outlineColor;
            buttonImage.color = buttonColor;
            iconImage.color = iconColor;
            playerName.text = (string)info.roomInfo.CustomProperties["creator"];
        }
        else if (!string.IsNullOrEmpty(info.lobbyId))
        {
            messageText.text = Localizer.String("gr_287");
            messageText.color = textColor_invite;
            messageText.GetComponent<Outline>().effectColor = outlineColor_invite;
            buttonImage.color = buttonColor_invite;
            iconImage.color = iconColor_invite;
            playerName.text = info.friendDisplayName;
        }
        else
        {
            if (info.created)
            {
                messageText.text = Localizer.String("gr_162");
            }
            else
            {
                messageText.text = Localizer.String("gr_263");
            }
            messageText.color = textColor_friend;
            messageText.GetComponent<Outline>().effectColor = outlineColor_friend;
            buttonImage.color = buttonColor_friend;
            iconImage.color = iconColor_friend;
            playerName.text = info.friendDisplayName;
        }
        // Starts the on-screen animation, then sets the deadline, so an offer shown at Time.time
        // 20 times out at 27.
        animator.SetTrigger("NewGame");
        timeout = Time.time + 7f;
    }

    /// <summary>
    /// Clears only when the shown offer is for this room and still on screen, so a friend leaving
    /// one room does not remove an unrelated offer.
    /// </summary>
    public void Clear(string roomName)
    {
        if (promptInfo != null && promptInfo.roomInfo != null && string.Equals(promptInfo.roomInfo.Name, roomName) &&
            (animator.GetCurrentAnimatorStateInfo(0).IsName("SideMessage_SlideOn") ||
            animator.GetCurrentAnimatorStateInfo(0).IsName("BottomMessage_SlideOn")))
        {
            Clear();
        }
    }

    public void Clear()
    {
        // QuickClear plays even if nothing is showing, and the controller is released in every
        // case.
        animator.SetTrigger("QuickClear");
        timeout = float.PositiveInfinity;
        GetComponentInParent<JoinGamePromptController>().DonePrompting();
    }

    /// <summary>
    /// Ends the prompt without firing any animation trigger; it only resets the timer and releases
    /// the controller.
    /// </summary>
    public void End()
    {
        timeout = float.PositiveInfinity;
        GetComponentInParent<JoinGamePromptController>().DonePrompting();
    }

    void Update()
    {
        // On timeout the slide-out Reset fires only while a SlideOn state is playing, but the
        // timer is disarmed either way.
        if (Time.time >= timeout)
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("SideMessage_SlideOn") ||
                animator.GetCurrentAnimatorStateInfo(0).IsName("BottomMessage_SlideOn"))
            {
                animator.SetTrigger("Reset");
            }
            timeout = float.PositiveInfinity;
        }
    }
    
    /// <summary>
    /// Slides the prompt away without resetting the timer or calling DonePrompting.
    /// </summary>
    public void Dismiss()
    {
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("SideMessage_SlideOn") ||
            animator.GetCurrentAnimatorStateInfo(0).IsName("BottomMessage_SlideOn"))
        {
            animator.SetTrigger("Reset");
        }
    }

    public void Join()
    {
        // Clear runs before the hide loop and the join, so the controller is already free before
        // the scene or menu changes.
        Clear();
        foreach (GameObject obj in hideObjs)
        {
            obj.SetActive(false);
        }
        // When a death menu is set, it runs the join through PlayAgain; otherwise a lobby invite
        // goes to LobbyManager, and a room offer plays a sound and joins by name, passing an empty
        // name when there is no room.
        if (deathMenu != null)
        {
            deathMenu.PlayAgain(promptInfo == null || promptInfo.roomInfo == null ? null : promptInfo.roomInfo.name, promptInfo.friend);
        }
        else
        {
            if (!string.IsNullOrEmpty(promptInfo.lobbyId))
            {
                LobbyManager.Instance().TryGameLobby(promptInfo.lobbyId, true, GameType.COUNT);
            }
            else
            {
                SoundManager.PlaySound2D(GameSound.Menu_TitleSound, 1f);
                NetworkManagerWiz.Instance().JoinGame(promptInfo == null || promptInfo.roomInfo == null ? string.Empty : promptInfo.roomInfo.name, false, promptInfo.friend);
            }
        }
    }
}
