/// <summary>
/// Told by a LobbyManager.GameLobby what it learns from its chat channel: full state snapshots,
/// matchmaking progress and chat lines.
/// </summary>
public interface IGameLobbyListener
{
	void OnGameLobbyStateChanged(LobbyManager.GameLobby gameLobby);

	void OnGameLobbyMatchmakingChanged(LobbyManager.GameLobby gameLobby);

	/// <summary>
	/// highlight is set for lines from this player.
	/// </summary>
	void OnGameLobbyChatMessage(string sender, string message, bool highlight);
}
