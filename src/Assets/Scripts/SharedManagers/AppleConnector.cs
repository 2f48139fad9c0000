/*
 * At Start, sends a launch analytics event when a macOS player is a Mac App Store build. Its
 * achievement service members do nothing and report every achievement as locked.
 */
using UnityEngine;

public class AppleConnector : MonoBehaviour, IAchievementService
{
    void Start()
    {
        if (Application.platform == RuntimePlatform.OSXPlayer && BuildInfo.Instance.MacAppStore)
        {
            MyAnalytics.CustomEvent("MacAppStore_Launch");
        }
    }

    #region IAchievementService
    void IAchievementService.ResetAchievements() { }
    void IAchievementService.UnlockAchievement(Achievements achievement) { }
    void IAchievementService.SetGameProgress(float completionPercent) { }
    bool IAchievementService.HasUnlockedAchievement(Achievements achievement)
    {
        return false;
    }
    #endregion
}
