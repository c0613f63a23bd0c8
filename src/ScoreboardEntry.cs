/// <summary>
/// One player's line on the match scoreboard. A human is known by its PhotonPlayer with an
/// aiPhotonViewId below 0; a bot by its own view id, with the master client as its player. The
/// entry stays after the player is out, so the final results can still read the kills.
/// </summary>
public class ScoreboardEntry
{
	public PhotonPlayer player;
	public int aiPhotonViewId = -1;
	public int score;
	public int kills;
	public int deaths;
	public int team = -1;

	/// <summary>
	/// Set once the player has died or left; only entries still in play count as remaining.
	/// </summary>
	public bool eliminated;

	public ScoreboardEntry(PhotonPlayer player, int aiPhotonViewId)
	{
		this.player = player;
		this.aiPhotonViewId = aiPhotonViewId;
	}

	/// <summary>
	/// Bots match on their view id alone, since the master that owns them can change; humans match
	/// on their player.
	/// </summary>
	public bool IsFor(PhotonPlayer player, int aiPhotonViewId)
	{
		if (aiPhotonViewId >= 0 || this.aiPhotonViewId >= 0)
		{
			return aiPhotonViewId == this.aiPhotonViewId;
		}
		return player == this.player;
	}
}
