// Stand-in for the platform's online services (achievements, leaderboards, rich presence): a host that can't be
// had here. It implements the game's service interfaces, so it is built with the host (not with the other
// stand-ins, which the game is built against), and keeps what the game sends it, for this machine's user.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

public class PlatformServices : IAchievementService, ILeaderboardService, IPresenceService
{
	private readonly HashSet<Achievements> unlocked = new HashSet<Achievements>();
	private readonly List<(Leaderboards leaderboard, int score, int[] details)> scores = new List<(Leaderboards, int, int[])>();

	public float GameProgress { get; private set; }

	// The presence shown to the player's friends: the scene the game was in at its last update.
	public string Presence { get; private set; }

	public void UnlockAchievement(Achievements achievement) => unlocked.Add(achievement);

	public void ResetAchievements() => unlocked.Clear();

	public void SetGameProgress(float completionPercent) => GameProgress = completionPercent;

	public bool HasUnlockedAchievement(Achievements achievement) => unlocked.Contains(achievement);

	public bool IsInitialized => true;

	public void UploadScore(Leaderboards leaderboard, int score, int[] scoreDetails, Action<bool> callback)
	{
		scores.Add((leaderboard, score, scoreDetails == null ? null : (int[])scoreDetails.Clone()));
		callback?.Invoke(true);
	}

	public void ResetScores() => scores.Clear();

	// The best count scores of the leaderboard, highest first; every score here is the player's.
	public void GetScores(Leaderboards leaderboard, int count, Action<LeaderboardItem[]> callback)
	{
		LeaderboardItem[] items = scores.Where(s => s.leaderboard == leaderboard).OrderByDescending(s => s.score).Take(count)
			.Select((s, i) => new LeaderboardItem { UserName = Environment.UserName, IsPlayer = true, Rank = i + 1, Score = s.score, Details = s.details })
			.ToArray();
		callback?.Invoke(items);
	}

	public void UpdatePresence() => Presence = SceneManager.GetActiveScene().name;
}
