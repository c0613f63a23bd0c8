/*
 * Fills one friend row from a friend status and routes its buttons. Join asks the lobby manager
 * for the friend's lobby, while ViewInfo and OnPressedRemove go to an enclosing MatchmakingPanel
 * or MenuFriends, which must be ancestors of this row.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendEntry : MonoBehaviour 
{
	[SerializeField]
	Text nameText;

	[SerializeField]
	GameObject joinButton;

	[SerializeField]
	Text infoText;

	[SerializeField]
	Text buttonText;

	NetworkManagerWiz.FriendStatus friendStatus;

	public void Populate(NetworkManagerWiz.FriendStatus status)
	{
		gameObject.SetActive(true);
		friendStatus = status;
		nameText.text = status.displayName;
		if(status.Ingame())
		{
			infoText.gameObject.SetActive(true);
			if(status.playersLeft > 0)
			{
				infoText.text = Localizer.String("gr_286", false, new string[]{status.playersLeft.ToString()});
			}
			else 
			{
				infoText.text = string.Empty;
			}
		}
		else
		{
			infoText.gameObject.SetActive(false);
		}

		// A lobby status overrides the in-game text. The join button is only changed here, so for
		// any other status it keeps its previous state.
		if(status.InGameLobby())
		{
			if(status.gameLobbyInfo.inviteOnly || status.gameLobbyInfo.occupancy >= status.gameLobbyInfo.capacity) 
			{
				joinButton.SetActive(false);
				infoText.gameObject.SetActive(true);
				infoText.text = Localizer.String("gr_289", true);
			}
			else
			{
				joinButton.SetActive(true);
				infoText.gameObject.SetActive(false);
				buttonText.text = Localizer.String("gr_288", true);
			}
		}
	}

	public void Join()
	{
		if(friendStatus != null && friendStatus.InGameLobby())
		{
			// A full lobby is refused here even when the join button is showing.
			if(friendStatus.gameLobbyInfo.occupancy < friendStatus.gameLobbyInfo.capacity)
			{
				LobbyManager.Instance().TryGameLobby(friendStatus.gameLobbyInfo.id);
			}
		}
	}

	public void ViewInfo()
	{
		GetComponentInParent<MatchmakingPanel>().ViewFriendInfo(friendStatus);
	}

	public void OnPressedRemove()
	{
		GetComponentInParent<MenuFriends>().PromptRemoveFriend(friendStatus);
	}
}
