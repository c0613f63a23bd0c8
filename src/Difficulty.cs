/// <summary>
/// Offline bot difficulty, in increasing order: the code compares values with &lt; and casts the
/// difficulty buttons' indices to it.
/// </summary>
public enum Difficulty
{
	EASY,
	MEDIUM,
	HARD,
	PRO
}
