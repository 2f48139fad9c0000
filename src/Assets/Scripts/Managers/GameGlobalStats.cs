/*
 * Serializable holder of three integer stats with no behaviour.
 */
using System;

[Serializable]
public class GameGlobalStats
{
    public int BestCop { get; set; }
    public int MissionsCompleted { get; set; }
    public int StreetCred { get; set; }
}
