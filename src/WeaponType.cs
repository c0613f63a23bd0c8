/// <summary>
/// The kind of weapon a player fights with, sent to late joiners as an int.
/// </summary>
public enum WeaponType
{
	GUN,
	MELEE
}
