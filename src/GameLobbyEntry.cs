/*
 * Shows one game lobby as the player name followed by the id and occupancy/capacity, and asks
 * LobbyManager to join that lobby when pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameLobbyEntry : MonoBehaviour
{
    [SerializeField] UnityEngine.UI.Text text;

    string gameLobbyId;

    public void Populate(LobbyManager.GameLobbyInfo gameLobbyInfo)
    {
        text.text = string.Format("{0} ({1} {2}/{3})", gameLobbyInfo.playerName, gameLobbyInfo.id, gameLobbyInfo.occupancy, gameLobbyInfo.capacity);
        gameLobbyId = gameLobbyInfo.id;
        gameObject.SetActive(true);
    }

    public void Join()
    {
        // Join is ignored until Populate has stored a lobby id.
        if(!string.IsNullOrEmpty(gameLobbyId))
            LobbyManager.Instance().TryGameLobby(gameLobbyId, true, GameType.COUNT);
    }
}
