/// <summary>
/// The limits for drawing one kind of mission: its goal, whether it may only be global, the range
/// of its goal amount over all play and within one match, and its weight in the draw.
/// </summary>
public class MissionConstraint
{
	public MissionGoal goal;
	public bool globalScopeOnly;
	public int minGlobalGoal;
	public int maxGlobalGoal;
	public int minRunGoal;
	public int maxRunGoal;
	public int weight;

	public MissionConstraint(MissionGoal goal, bool globalScopeOnly, int minGlobalGoal, int maxGlobalGoal, int minRunGoal, int maxRunGoal, int weight)
	{
		this.goal = goal;
		this.globalScopeOnly = globalScopeOnly;
		this.minGlobalGoal = minGlobalGoal;
		this.maxGlobalGoal = maxGlobalGoal;
		this.minRunGoal = minRunGoal;
		this.maxRunGoal = maxRunGoal;
		this.weight = weight;
	}
}
