/// <summary>
/// One leaderboard row: user name, player flag, rank, score and an array of detail values.
/// </summary>
public struct LeaderboardItem
{
    public string UserName;
    public bool IsPlayer;
    public int Rank;
    public int Score;
    public int[] Details;
}
