/// <summary>
/// Leaderboard identifiers, with a single entry, RebelYellTurnsSurvived, at 0.
/// </summary>
public enum Leaderboards
{
    RebelYellTurnsSurvived
}
