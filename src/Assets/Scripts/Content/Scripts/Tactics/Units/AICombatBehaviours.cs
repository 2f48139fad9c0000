/// <summary>
/// The combat behaviours a tactics unit's AI can be set to.
/// </summary>
public enum AICombatBehaviours
{
	Passive,
	Careful,
	Offensive,
	DontFight
}
