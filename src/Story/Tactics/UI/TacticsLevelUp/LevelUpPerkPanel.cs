/// <summary>
/// Level-up panel whose choices are TacticsLevelUpPerk items carrying TacticsSkills values.
/// </summary>
public class LevelUpPerkPanel : LevelUpPanel<TacticsLevelUpPerk, TacticsSkills>
{
}
