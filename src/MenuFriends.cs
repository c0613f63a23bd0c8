/*
 * Friends list menu. Populate sorts the friend statuses it receives and rebuilds one entry per
 * friend from a hidden prototype, while add and remove requests go through a single yes/no prompt.
 * An add request made while the menu is hidden is kept and shown the next time the menu opens.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuFriends : Menu
{
    [SerializeField]
    private GameObject prompt;

    [SerializeField]
    private Text promptText;

    [SerializeField]
    private GameObject instructionsText;

    private static MenuFriends menuFriends;

    [SerializeField]
    private Transform content;

    [SerializeField]
    private FriendEntry protoEntry;

    /// <summary>
    /// An add request waiting for the menu to open; cleared once its prompt is shown.
    /// </summary>
    private NetworkManagerWiz.FriendStatus friendToPromptStatus = null;

    /// <summary>
    /// Callbacks for the prompt now showing; a new Prompt replaces both, and a yes or no answer
    /// clears both.
    /// </summary>
    private System.Action promptYesAction = null;
    private System.Action promptNoAction = null;

    private void Awake()
    {
        base.Awake();

        menuFriends = this;

        // The prototype is hidden so only its active clones show, and so Populate's clearing of
        // active entries skips it.
        protoEntry.gameObject.SetActive(false);
    }

    public static MenuFriends Instance()
    {
        return menuFriends;
    }

    public override void OpenMenu()
    {
        base.OpenMenu();
        JoinGamePromptController.Instance().SwitchDisplayMode(JoinGamePromptController.DisplayMode.BOTTOM);
        // Asks NetworkManagerWiz for fresh statuses; the list itself is rebuilt when Populate is
        // called.
        NetworkManagerWiz.Instance().ForceFriendStatusesUpdate();


        if (friendToPromptStatus != null)
        {
            PromptAddFriend(friendToPromptStatus);
        }
    }

    public override void CloseMenu()
    {
        base.CloseMenu();
    }

    public void Populate(List<NetworkManagerWiz.FriendStatus> statusList)
    {
        // A hidden menu leaves its entries as they are.
        if (!menuObj.activeSelf)
        {
            return;
        }

        // Sort order: online before offline, then known names before ones named unknown, then the
        // current game version first, then other versions by string comparison, then display name.
        // Example: two online friends, Bo and Al, on the current version sort as Al, Bo, and an
        // offline friend goes after both.
        statusList.Sort(delegate (NetworkManagerWiz.FriendStatus s1, NetworkManagerWiz.FriendStatus s2)
        {
            if (s1.isOnline && !s2.isOnline)
            {
                return -1;
            }
            else if (!s1.isOnline && s2.isOnline)
            {
                return 1;
            }
            else if (string.Equals(s1.displayName, "unknown") && !string.Equals(s2.displayName, "unknown"))
            {
                return 1;
            }
            else if (string.Equals(s2.displayName, "unknown") && !string.Equals(s1.displayName, "unknown"))
            {
                return -1;
            }
            else if (string.Equals(s1.gameVersion, NetworkManagerWiz.Instance().GameVersion())
                && !string.Equals(s2.gameVersion, NetworkManagerWiz.Instance().GameVersion()))
            {
                return -1;
            }
            else if (!string.Equals(s1.gameVersion, NetworkManagerWiz.Instance().GameVersion())
                && string.Equals(s2.gameVersion, NetworkManagerWiz.Instance().GameVersion()))
            {
                return 1;
            }
            else if (string.Compare(s1.gameVersion, s2.gameVersion) < 0)
            {
                return -1;
            }
            else if (string.Compare(s1.gameVersion, s2.gameVersion) > 0)
            {
                return 1;
            }
            return string.Compare(s1.displayName, s2.displayName);
        });

        // The instructions appear only when there are no friends.
        instructionsText.SetActive(statusList.Count == 0);

        // Only active entries are found, so an inactive prototype is not destroyed; Destroy takes
        // effect at the end of the frame.
        foreach (FriendEntry entry in GetComponentsInChildren<FriendEntry>(false))
        {
            Destroy(entry.gameObject);
        }

        foreach (NetworkManagerWiz.FriendStatus s in statusList)
        {
            FriendEntry e = Instantiate(protoEntry, content);
            e.gameObject.SetActive(true);
            e.Populate(s);
        }
    }

    public void PromptRemoveFriend(NetworkManagerWiz.FriendStatus friendStatus)
    {
        if (friendStatus == null)
        {
            return;
        }

        Prompt(Localizer.String("gr_265", false, friendStatus.displayName), delegate ()
        {
            // Yes removes the friend by id; No does nothing.
            NetworkManagerWiz.Instance().RemoveFriend(friendStatus.friendId);
        },
        delegate ()
        {
        });
    }

    public void PromptAddFriend(NetworkManagerWiz.FriendStatus friendStatus)
    {
        if (friendStatus == null)
        {
            return;
        }

        // When the menu is hidden, the request is kept for OpenMenu and replaces any earlier one.
        if (!menuObj.activeSelf)
        {
            friendToPromptStatus = friendStatus;
            return;
        }
        friendToPromptStatus = null;

        Prompt(Localizer.String("gr_266", false, friendStatus.displayName), delegate ()
        {
            // Yes stores the friend's status as JSON in PlayerPrefs under a key built from the
            // friend id, then sends the friend request.
            string playerPrefsKey = string.Format("friendStatus:{0}", friendStatus.friendId);
            PlayerPrefs.SetString(playerPrefsKey, JsonUtility.ToJson(friendStatus));
            NetworkManagerWiz.Instance().AddFriend(friendStatus.friendId, null);
        },
        delegate ()
        {
        });
    }

    private void Prompt(string message, System.Action onYes, System.Action onNo)
    {
        promptText.text = message;

        promptYesAction = onYes;
        promptNoAction = onNo;

        prompt.SetActive(true);
    }

    public void OnPromptYes()
    {
        // The prompt hides before the callback runs, and both callbacks are cleared afterwards, so
        // a second press does nothing.
        prompt.SetActive(false);
        if (promptYesAction != null)
        {
            promptYesAction.Invoke();
        }
        promptYesAction = null;
        promptNoAction = null;
    }

    public void OnPromptNo()
    {
        prompt.SetActive(false);
        if (promptNoAction != null)
        {
            promptNoAction.Invoke();
        }
        promptYesAction = null;
        promptNoAction = null;
    }
}
