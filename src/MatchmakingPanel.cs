/*
 * Lists the player's friends under section dividers and rebuilds the list whenever
 * NetworkManagerWiz raises onFriendStatusesChanged. The handler is attached only while the panel
 * is enabled. A fresh status update is requested when the panel is enabled, when the app resumes
 * and when it regains focus. RefreshList removes the old rows, sorts the statuses, places each
 * divider above the first friend of its group and clones prototypeEntry for each friend.
 * ViewFriendInfo stores the chosen friend, which RemoveInfoFriend needs before it can act.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MatchmakingPanel : MonoBehaviour 
{
	[SerializeField]
	FriendEntry prototypeEntry;

	[SerializeField]
	Transform contents;

	[SerializeField]
	GameObject divider_lobby;

	[SerializeField]
	GameObject divider_online;

	[SerializeField]
	GameObject divider_ingame;

	[SerializeField]
	GameObject divider_offline;

	[SerializeField]
	GameObject divider_version;

	[SerializeField]
	GameObject friendInfoPanel;

	[SerializeField]
	Text infoFriendNameText;

	[SerializeField]
	Text removeFriendText;

	[SerializeField]
	GameObject removeFriendPanel;

	[SerializeField]
	GameObject defaultText;

	NetworkManagerWiz.FriendStatus infoFriendStatus;

	List<NetworkManagerWiz.FriendStatus> friendStatuses = new List<NetworkManagerWiz.FriendStatus>();

	void Start()
	{
		
	}

	void OnEnable()
	{
		// Subscribing before forcing the update lets the handler receive the result of this
		// request.
		NetworkManagerWiz.onFriendStatusesChanged += RefreshList;
		NetworkManagerWiz.Instance().ForceFriendStatusesUpdate();
	}

	void OnDisable()
	{
		NetworkManagerWiz.onFriendStatusesChanged -= RefreshList;
	}

	void OnApplicationPause(bool pause)
	{
		if (!pause)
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

	public void RefreshList( Dictionary<string, NetworkManagerWiz.FriendStatus> statuses )
	{
		// Don't do anything if we aren't active: possible race condition.
		if (!gameObject.activeSelf) {
			return;
		}

		divider_lobby.SetActive(false);
		divider_online.SetActive(false);
		divider_ingame.SetActive(false);
		divider_offline.SetActive(false);
		divider_version.SetActive(false);

		// Keeps the prototype and the five dividers and destroys every other child; Destroy takes
		// effect at the end of the frame.
		foreach(Transform t in contents)
		{
			if (t == contents
			    || t == prototypeEntry.transform
			    || t == divider_lobby.transform
			    || t == divider_online.transform
			    || t == divider_ingame.transform
			    || t == divider_offline.transform
			    || t == divider_version.transform)
			    continue;
			Destroy(t.gameObject);
		}

		friendStatuses.Clear();
		friendStatuses.AddRange(statuses.Values);
		// Order: version mismatches first, then friends in a game lobby, then online, then not in
		// game before in game, and finally display name with a culture-sensitive comparison.
		friendStatuses.Sort((NetworkManagerWiz.FriendStatus x, NetworkManagerWiz.FriendStatus y) =>
		{
			if (!x.VersionMatch() && y.VersionMatch())
				return -1;
			if (x.VersionMatch() && !y.VersionMatch())
				return 1;
			
			if (x.InGameLobby() && !y.InGameLobby())
				return -1;
			if (!x.InGameLobby() && y.InGameLobby())
				return 1;
			
			if (x.isOnline && !y.isOnline)
				return -1;
			if (!x.isOnline && y.isOnline)
				return 1;
			
			if (!x.Ingame() && y.Ingame())
				return -1;
			if (x.Ingame() && !y.Ingame())
				return 1;

			return String.Compare(x.displayName, y.displayName);
		});


		bool placedLobbyDivider = false;
		bool placedOnlineDivider = false;
		bool placedIngameDivider = false;
		bool placedOfflineDivider = false;
		bool placedVersionDivider = false;

		// Each divider is moved to the end before the current friend's row is appended, so it sits
		// directly above the first row of its group; the flags allow each divider to appear at
		// most once.
		foreach (NetworkManagerWiz.FriendStatus status in friendStatuses)
		{
			if (!placedLobbyDivider && status.isOnline && status.InGameLobby() && status.VersionMatch())
			{
				divider_lobby.SetActive(true);
				divider_lobby.transform.SetAsLastSibling();
				placedLobbyDivider = true;
			}
			else if (!placedOnlineDivider && status.isOnline && !status.Ingame() && !status.InGameLobby() && status.VersionMatch())
			{
				divider_online.SetActive(true);
				divider_online.transform.SetAsLastSibling();
				placedOnlineDivider = true;
			}
			else if (!placedIngameDivider && status.isOnline && status.Ingame() && !status.InGameLobby() && status.VersionMatch())
			{
				divider_ingame.SetActive(true);
				divider_ingame.transform.SetAsLastSibling();
				placedIngameDivider = true;
			}
			else if (!placedOfflineDivider && !status.isOnline && status.VersionMatch())
			{
				divider_offline.SetActive(true);
				divider_offline.transform.SetAsLastSibling();
				placedOfflineDivider = true;
			}
			else if (!placedVersionDivider && !status.VersionMatch())
			{
				divider_version.SetActive(true);
				divider_version.transform.SetAsLastSibling();
				placedVersionDivider = true;
			}

			FriendEntry fe = Instantiate(prototypeEntry.gameObject, contents).GetComponent<FriendEntry>();
			fe.Populate(status);
		}

		// The default text shows only when there are no friends.
		defaultText.SetActive(friendStatuses.Count == 0);
	}

	public void ViewFriendInfo(NetworkManagerWiz.FriendStatus friendStatus)
	{
		infoFriendStatus = friendStatus;

		// A null status is still stored, which makes RemoveInfoFriend do nothing, but the panel is
		// not changed.
		if (infoFriendStatus != null)
		{
			friendInfoPanel.SetActive(true);
			removeFriendPanel.SetActive(false);

			infoFriendNameText.text = infoFriendStatus.displayName;
			// The display name replaces "_placeholder_" in the localized text.
			removeFriendText.text = Localizer.String("gr_265", false, new string[]{ infoFriendStatus.displayName });
		}
	}

	public void RemoveInfoFriend()
	{
		if(infoFriendStatus == null)
			return;

		// The stored status is kept after removal, and the list updates only if
		// onFriendStatusesChanged fires again.
		NetworkManagerWiz.Instance().RemoveFriend(infoFriendStatus.friendId);

		friendInfoPanel.SetActive(false);
	}
}
