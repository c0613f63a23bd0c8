/// <summary>
/// Whether a mission's goal counts over all play (GLOBAL) or must be reached within one match (MATCH).
/// </summary>
public enum MissionScope
{
	GLOBAL,
	MATCH
}
