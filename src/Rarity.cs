/// <summary>
/// Item rarity, in increasing order. COUNT stands for "none chosen: roll one".
/// </summary>
public enum Rarity
{
	COMMON,
	UNCOMMON,
	RARE,
	COUNT
}
