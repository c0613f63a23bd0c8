/// <summary>
/// The kinds of match: alone, in pairs or in fours. COUNT stands for "any" where a lobby has no
/// type of its own.
/// </summary>
public enum GameType
{
	SOLO,
	DUO,
	SQUAD,
	COUNT
}
