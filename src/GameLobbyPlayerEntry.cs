/*
 * Fills one lobby player row from a PlayerInfo and keeps that info, so the row's add-friend action
 * knows whom to add.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameLobbyPlayerEntry : MonoBehaviour {
    [SerializeField] private Text text;
    [SerializeField] private GameObject checkMark;
    [SerializeField] private GameObject addFriendButton;

    private LobbyManager.PlayerInfo playerInfo;

    public void Populate(LobbyManager.PlayerInfo playerInfo) {
        this.playerInfo = playerInfo;
        text.text = string.Format("{0}{1}", playerInfo.name, playerInfo.away ? " (away)" : string.Empty);
        checkMark.SetActive(playerInfo.ready);
        // Add-friend is offered only for other players who are not already friends; the local
        // player is recognised by the saved friendId.
        addFriendButton.SetActive(!string.Equals(playerInfo.id, PlayerPrefs.GetString("friendId")) && !NetworkManagerWiz.Instance().IsFriend(playerInfo.id));
        gameObject.SetActive(true);
    }

    public void AddFriend() {
        // Does nothing if the row was never populated.
        if (playerInfo == null)
            return;

        NetworkManagerWiz.Instance().AddFriend(playerInfo.id, playerInfo.name);
    }
}
