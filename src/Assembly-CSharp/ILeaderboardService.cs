/*
 * Leaderboard service contract with an initialized flag and a score reset; uploads are answered
 * through a bool callback and reads through LeaderboardItem arrays.
 */
using System;

public interface ILeaderboardService
{
    bool IsInitialized { get; }

    void UploadScore(Leaderboards leaderboard, int score, int[] scoreDetails, Action<bool> callback);

    void ResetScores();

    void GetScores(Leaderboards leaderboard, int count, Action<LeaderboardItem[]> callback);
}
