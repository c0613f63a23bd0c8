/// <summary>
/// What the ground is made of where a character steps; it picks the footstep sounds.
/// </summary>
public enum SurfaceType
{
	Grass,
	Snow,
	Sand,
	Tile,
	Wood,
	Stone,
	Marsh,
	Dock,
	Ice,
	Metal,
	CARPET
}
