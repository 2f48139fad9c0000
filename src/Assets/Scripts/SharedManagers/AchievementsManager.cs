/*
 * Fans achievement calls out to every registered service, in registration order. Services sit in a
 * static list with no removal, so they stay for the session. Registering the same service twice
 * makes it receive each call twice.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementsManager
{
    private static List<IAchievementService> services = new List<IAchievementService>();

    public static void RegisterService(IAchievementService service)
    {
        services.Add(service);
    }

    public static void UnlockAchievement(Achievements achievement)
    {
        Debug.Log("Trying to Unlock:" + achievement);
        // With nothing registered, an unlock is only logged as a warning and then dropped.
        if (services.Count == 0)
        {
            Debug.LogWarning("No achivement service initialized.");
            return;
        }

        foreach (var service in services)
        {
            service.UnlockAchievement(achievement);
        }
    }

    public static void ResetAchievements()
    {
        if (services == null)
        {
            Debug.LogError("No achivement service initialized.");
            return;
        }

        foreach (var service in services)
        {
            service.ResetAchievements();
        }

        Debug.Log("Achievements reset!");
    }

    /// <summary>
    /// The value is passed through unchanged; the log treats it as a percentage.
    /// </summary>
    public static void SetGameProgress(float completionPercent)
    {
        if (services == null)
        {
            Debug.LogError("No achivement service initialized.");
            return;
        }

        foreach (var service in services)
        {
            service.SetGameProgress(completionPercent);
        }
        Debug.Log("Setting game progress to: " + completionPercent + "%");
    }

    public static bool HasUnlockedAchievement(Achievements achievement)
    {
        if (services == null)
        {
            Debug.LogError("No achivement service initialized.");
            return false;
        }

        // Returns true as soon as any service reports the achievement. Returns false if none does
        // or the list is empty.
        foreach (var service in services)
        {
            if (service.HasUnlockedAchievement(achievement))
            {
                return true;
            }
        }
        return false;
    }
}
