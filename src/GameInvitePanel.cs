/*
 * Lists the player's friends for lobby invites, rebuilding the rows from a prototype entry
 * whenever NetworkManagerWiz reports new friend statuses. An update is requested on enable and
 * whenever the app resumes or regains focus. Rows fall into four groups: in my lobby, invitable,
 * not invitable, and version mismatch. Each group is headed by its divider. A confirmation line
 * appears after each invite and then fades out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameInvitePanel : MonoBehaviour
{
    [SerializeField] private Transform contents;
    [SerializeField] private GameInviteEntry prototypeEntry;
    [SerializeField] private GameObject divider_joined, divider_available, divider_unavailable, divider_version;
    [SerializeField] private Text invitedText;

    /// <summary>
    /// Fully transparent white; the confirmation text counts as hidden when its color equals this.
    /// </summary>
    private Color clearText = new Color(1f, 1f, 1f, 0f);

    private List<NetworkManagerWiz.FriendStatus> friendStatuses = new List<NetworkManagerWiz.FriendStatus>();

    private void Start()
    {
        invitedText.text = string.Empty;
        invitedText.color = clearText;
    }

    private void Update()
    {
        if(invitedText.color != clearText)
        {
            // Each frame moves a 2·deltaTime share of the remaining distance, so at 60 fps alpha
            // drops about 3% per frame and is near 13% after one second.
            invitedText.color = Color.Lerp(invitedText.color, clearText, 2f * Time.deltaTime);
        }
    }

    void OnEnable()
    {
        // Subscribing before forcing the update lets the resulting change reach RefreshList.
        NetworkManagerWiz.onFriendStatusesChanged += RefreshList;
        NetworkManagerWiz.Instance().ForceFriendStatusesUpdate();
    }

    void OnDisable()
    {
        // Unsubscribing keeps the static event from calling a disabled or destroyed panel.
        NetworkManagerWiz.onFriendStatusesChanged -= RefreshList;
    }

    void OnApplicationPause(bool pause)
    {
        if(!pause)
        {
            NetworkManagerWiz.Instance().ForceFriendStatusesUpdate();
        }
    }

    void OnApplicationFocus(bool focus)
    {
        if(focus)
        {
			NetworkManagerWiz.Instance().ForceFriendStatusesUpdate();
        }
    }

    public void RefreshList(Dictionary<string, NetworkManagerWiz.FriendStatus> statuses)
    {
        // Statuses that arrive while the panel is hidden are ignored; the next OnEnable requests a
        // fresh set.
        if(!gameObject.activeSelf)
            return;

        divider_joined.SetActive(false);
        divider_available.SetActive(false);
        divider_unavailable.SetActive(false);
        divider_version.SetActive(false);

        // Removes the old rows but keeps the prototype and the dividers. Destroy is deferred to
        // the end of the frame, so removing children while looping over them is allowed.
        foreach(Transform t in contents)
        {
            if(t == contents || t == prototypeEntry.transform || t == divider_available.transform || t == divider_unavailable.transform || t == divider_joined.transform || t == divider_version.transform)
                continue;
            Destroy(t.gameObject);
        }

        friendStatuses.Clear();
        friendStatuses.AddRange(statuses.Values);
        // Orders rows as friends in my lobby first, then friends on a matching version, then those
        // who can be invited, with ties broken by display name.
        friendStatuses.Sort(delegate(NetworkManagerWiz.FriendStatus x, NetworkManagerWiz.FriendStatus y){
            if(LobbyManager.Instance().InMyLobby(x) && !LobbyManager.Instance().InMyLobby(y))
            {
                return -1;
            }
            else if(!LobbyManager.Instance().InMyLobby(x) && LobbyManager.Instance().InMyLobby(y))
            {
                return 1;
            }
            else
            {
                if(x.VersionMatch() && !y.VersionMatch())
                {
                    return -1;
                }
                else if(!x.VersionMatch() && y.VersionMatch())
                {
                    return 1;
                }
                else
                {
                    if(x.CanBeInvited() && !y.CanBeInvited())
                    {
                        return -1;
                    }
                    else if(!x.CanBeInvited() && y.CanBeInvited())
                    {
                        return 1;
                    }
                    else
                    {
                        return string.Compare(x.displayName, y.displayName);
                    }
                }
            }
        });

        bool haveJoined = false, haveAvailable = false, haveUnavailable = false, haveVersion = false;

		// Because the list is sorted, the first row of each group turns on that group's divider
		// and moves it to the end, just before the row is created, so it sits above the group.
		foreach(NetworkManagerWiz.FriendStatus status in friendStatuses)
		{
            if(!haveJoined && LobbyManager.Instance().InMyLobby(status))
            {
                divider_joined.SetActive(true);
                divider_joined.transform.SetAsLastSibling();
                haveJoined = true;
            }
            else if(!haveAvailable && !LobbyManager.Instance().InMyLobby(status) && status.CanBeInvited() && status.VersionMatch())
            {
                divider_available.SetActive(true);
                divider_available.transform.SetAsLastSibling();
                haveAvailable = true;
            }
            else if(!haveUnavailable && !LobbyManager.Instance().InMyLobby(status) && !status.CanBeInvited() && status.VersionMatch())
            {
                divider_unavailable.SetActive(true);
                divider_unavailable.transform.SetAsLastSibling();
                haveUnavailable = true;
            }
            else if(!haveVersion && !LobbyManager.Instance().InMyLobby(status) && !status.VersionMatch())
            {
                divider_version.SetActive(true);
                divider_version.transform.SetAsLastSibling();
                haveVersion = true;
            }

			// The clone becomes the last child of contents, and Populate activates it, so the
			// prototype itself can stay inactive.
			GameInviteEntry entry = Instantiate(prototypeEntry.gameObject, contents).GetComponent<GameInviteEntry>();
			entry.Populate(status);
		}
    }

    public void ShowInvite(string name)
    {
        // Shows the invited friend's name at full opacity; Update then fades it out.
        invitedText.text = Localizer.String("gr_305", false, new string[] { name });
        invitedText.color = Color.white;
    }
}
