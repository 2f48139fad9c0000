/*
 * Level-up panel whose choices are TacticsLevelUpStats items carrying Characteristics values.
 */
using UnityEngine;

public class LevelUpStatsPanel : LevelUpPanel<TacticsLevelUpStats, Characteristics>
{
}
