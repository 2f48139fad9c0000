/*
 * Forwards score uploads, resets and score queries to one registered leaderboard service. It also
 * packs int score details into bytes and back. Without a service, each call logs an error and any
 * callback still runs, with false or null, so callers are not left waiting.
 */
using System;
using UnityEngine;

public class LeaderboardsManager
{
    private static ILeaderboardService service;

    public static bool IsSupported
    {
        get { return service != null && service.IsInitialized; }
    }

    // Number of int details No score should need more than this.
    public const int DetailsCount = 3;

    public static void RegisterService(ILeaderboardService newService)
    {
        service = newService;
    }

    /// <summary>
    /// The upload log is written right after the call is handed off, whatever the service later
    /// reports.
    /// </summary>
    public static void UploadScore(Leaderboards leaderboard, int score, int[] details = null, Action<bool> callback = null)
    {
        if (service == null)
        {
            Debug.LogError("No leaderboard service initialized.");
            if (callback != null)
                callback(false);
            return;
        }
        service.UploadScore(leaderboard, score, details, callback);
        Debug.LogFormat("Uploaded score: {0} to leaderbord: {1}", score, leaderboard);
    }

    public static void ResetScores()
    {
        if (service == null)
        {
            Debug.LogError("No leaderboard service initialized.");
            return;
        }
        service.ResetScores();
        Debug.Log("Reset all leaderboard scores.");
    }

    public static void GetScores(Leaderboards leaderboard, int count, Action<LeaderboardItem[]> callback)
    {
        if (service == null)
        {
            Debug.LogError("No leaderboard service initialized.");
            if (callback != null)
                callback(null);
            return;
        }
        service.GetScores(leaderboard, count, callback);
    }

    /// <summary>
    /// Each int takes four bytes in the machine's byte order via BitConverter, so details [1, 2]
    /// become 8 bytes. Null stays null.
    /// </summary>
    public static byte[] DetailsToBytes(int[] scoreDetails)
    {
        if (scoreDetails == null)
        {
            return null;
        }

        byte[] bytes = new byte[scoreDetails.Length * 4];
        for (int i = 0; i < scoreDetails.Length; i++)
        {
            var b = BitConverter.GetBytes(scoreDetails[i]);
            for (int j = 0; j < 4; j++)
            {
                bytes[i * 4 + j] = b[j];
            }
        }
        return bytes;
    }

    public static int[] BytesToDetails(byte[] bytes, uint count = 12)
    {
        if (bytes == null)
        {
            return null;
        }

        // count is a byte count, truncated to whole ints: the default 12 gives 3 details and 10
        // gives 2. If bytes is shorter than that, ToInt32 throws.
        int[] details = new int[count / 4];
        for (int i = 0; i < details.Length; i++)
        {
            details[i] = BitConverter.ToInt32(bytes, i * 4);
        }
        return details;
    }
}
