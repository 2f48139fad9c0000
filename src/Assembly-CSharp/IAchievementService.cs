/// <summary>
/// Contract for unlocking, resetting and querying achievements, and for reporting completion as a
/// float percentage.
/// </summary>
public interface IAchievementService
{
    void UnlockAchievement(Achievements achievement);

    void ResetAchievements();

    void SetGameProgress(float completionPercent);

    bool HasUnlockedAchievement(Achievements achievement);
}
