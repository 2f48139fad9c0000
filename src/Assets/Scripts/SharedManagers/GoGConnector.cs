/*
 * Implements the achievement service with members that do nothing, with HasUnlockedAchievement
 * always answering false. It also exposes static connection and overlay flags that only this class
 * can set.
 */
using UnityEngine;

public class GoGConnector : MonoBehaviour, IAchievementService
{
    void IAchievementService.UnlockAchievement(Achievements achievement) { }
    void IAchievementService.ResetAchievements() { }
    void IAchievementService.SetGameProgress(float completionPercent) { }
    bool IAchievementService.HasUnlockedAchievement(Achievements achievement)
    {
        return false;
    }

    public static bool IsConnected { get; private set; }

    public static bool OverlayVisible { get; private set; }
}
