/*
 * Shows one friend in the invite list and sends that friend a lobby invite when its button is
 * pressed, at most once every three seconds per entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameInviteEntry : MonoBehaviour
{
    [SerializeField] Text nameText;
        
    [SerializeField] private GameObject inviteButton;

    private float nextInviteTime = 0;

    NetworkManagerWiz.FriendStatus friendStatus;

    public void Populate(NetworkManagerWiz.FriendStatus status)
    {
        gameObject.SetActive(true);

        friendStatus = status;

        nameText.text = status.displayName;
        // The button shows only for online friends outside any lobby or game and on a matching
        // version. Invite checks the same state again, except the version.
        inviteButton.SetActive(!status.InGameLobby() && !status.Ingame() && status.isOnline && status.VersionMatch());
        nextInviteTime = Time.time;
    }

	public void Invite()
    {
        if(Time.time < nextInviteTime)
        {
            return;
        }
        if(friendStatus != null && !friendStatus.InGameLobby() && !friendStatus.Ingame() && friendStatus.isOnline)
        {
			LobbyManager.Instance().InviteFriend(friendStatus.friendId);
            nextInviteTime = Time.time + 3f;
            GetComponentInParent<GameInvitePanel>().ShowInvite(friendStatus.displayName);
        }
    }
}
