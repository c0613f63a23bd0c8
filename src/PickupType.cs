/// <summary>
/// What a legacy Pickup gives when used; sent as an int with the ApplyPickup RPC.
/// </summary>
public enum PickupType
{
	HEALTH,
	AMMO,
	GRENADE
}
