/// <summary>
/// What was killed in a kill report: another player, or one of the bot kinds, which the report
/// shows simply as "AI".
/// </summary>
public enum KillType
{
	Player,
	BasicAI,
	WorstAI,
	HardAI
}
