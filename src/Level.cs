/// <summary>
/// The playable maps, MAP1..MAP4 being 0..3 (LevelManager picks one with Random.Range(0, 4)),
/// then the tutorial map.
/// </summary>
public enum Level
{
	MAP1,
	MAP2,
	MAP3,
	MAP4,
	TUTORIAL,
	COUNT
}
