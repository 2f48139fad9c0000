/*
 * Achievement service whose members do nothing, reporting every achievement as locked.
 */
using UnityEngine;

public class PS4AchievementsService : IAchievementService
{
    void IAchievementService.ResetAchievements()
    {
    }

    void IAchievementService.SetGameProgress(float completionPercent)
    {
    }

    void IAchievementService.UnlockAchievement(Achievements achievement)
    {
    }

    bool IAchievementService.HasUnlockedAchievement(Achievements achievement)
    {
        return false;
    }
}
