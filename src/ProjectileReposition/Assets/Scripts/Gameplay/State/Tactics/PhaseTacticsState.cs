/*
 * Per-phase battle snapshot: turn counters and limit, alarm status for everyone or by group
 * number, gathered loot ids and items, cop and enemy states, sniper cooldown, and flags for
 * postpone use and enemy pinpointing.
 */
using System.Collections.Generic;

public class PhaseTacticsState
{
    public int PhaseNumber { get; set; }
    public int TurnNumber { get; set; }
    public int MaxTurnsCount { get; set; }
    public bool AlarmIsRaisedForAll { get; set; }
    public List<int> AlarmedGroups { get; set; } = new List<int>();
    public List<string> CollectedLoot { get; set; } = new List<string>();
    public List<TacticsItems> CollectedItems { get; set; } = new List<TacticsItems>();
    public List<CopTacticsState> Cops { get; set; } = new List<CopTacticsState>();
    public List<EnemyTacticsState> Enemies { get; set; } = new List<EnemyTacticsState>();
    public int SniperCooldownTurns { get; set; }
    public bool PostponeUsed { get; set; }
    public bool PinpointingEnemies { get; set; }
}
