/*
 * Enumerates mission locations and special scenes, and maps each location to its sprite, title,
 * scene name, unlocked successors and calendar day. GetAvailableLocations encodes the campaign
 * order: the last completed mission decides which missions open next, with photo studio missions
 * skipped. Sprite and scene lookups use the member's name, so its spelling is part of its asset
 * keys.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Values are explicit and not in declaration order. Members without a value continue from Clifton,
/// so CharacterSelect is 15 and GunShop is 23.
/// </summary>
public enum RiptonMapLocations
{
    None = -1,

    Bank = 0,
    Railways = 2,
    ConstructionSite = 7,
    Airport = 5,
    BigRift = 4,
    Mines = 8,
    Estate = 3,
    PhotoStudio = 1,
    BookStore = 6,
    PhotoStudioSnowy = 13,
    Mall = 9,
    TrailerPark = 10,
    Casino = 11,
    FinalMission = 12,
    Clifton = 14,
    CharacterSelect,
    HubTutorial,
    TutorialIntro,
    Zone,
    Special,
    BonusMission,
    Base,
    Testing,
    GunShop
}

public static class RiptonMapLocationsExtensions
{
    public static Sprite GetImage(this RiptonMapLocations location)
    {
        return GameAssetBundleManager.Load<Sprite>(AssetCategory.Locations, location.ToString());
    }

    public static string GetTitle(this RiptonMapLocations location)
    {
        return MissionDatabase.Instance[location].LocationText;
    }

    /// <summary>
    /// The scene name is the member name, so Mines loads the scene "Mines".
    /// </summary>
    public static string GetSceneName(this RiptonMapLocations location)
    {
        return location.ToString();
    }

    /// <summary>
    /// Returns only the missions opened by the latest relevant completion, not every open mission.
    /// An empty history yields just Bank.
    /// </summary>
    public static List<RiptonMapLocations> GetAvailableLocations(this List<RiptonMapLocations> completedMissions)
    {
        List<RiptonMapLocations> newLocations = new List<RiptonMapLocations>();

        if (completedMissions.Count == 0)
        {
            newLocations.Add(RiptonMapLocations.Bank);
            return newLocations;
        }

        RiptonMapLocations lastLocation = completedMissions.LastItem();
        // Photo studio missions do not advance the chain, so the mission before them decides.
        // Example: [Bank, Railways, PhotoStudio] resolves to Railways and yields only Estate,
        // since PhotoStudio is already completed.
        if (lastLocation == RiptonMapLocations.PhotoStudio || lastLocation == RiptonMapLocations.PhotoStudioSnowy)
        {
            lastLocation = completedMissions[completedMissions.Count - 2];
        }

        switch (lastLocation)
        {
            case RiptonMapLocations.Bank:
                newLocations.Add(RiptonMapLocations.Railways);
                break;
            case RiptonMapLocations.Railways:
                newLocations.Add(RiptonMapLocations.Estate);
                if (!completedMissions.Contains(RiptonMapLocations.PhotoStudio))
                {
                    newLocations.Add(RiptonMapLocations.PhotoStudio);
                }
                break;
            case RiptonMapLocations.Estate:
                newLocations.Add(RiptonMapLocations.BigRift);
                newLocations.Add(RiptonMapLocations.BookStore);
                break;
            case RiptonMapLocations.BigRift:
                newLocations.Add(RiptonMapLocations.Airport);
                break;
            case RiptonMapLocations.Airport:
                newLocations.Add(RiptonMapLocations.Mines);
                break;
            case RiptonMapLocations.BookStore:
                newLocations.Add(RiptonMapLocations.ConstructionSite);
                break;
            case RiptonMapLocations.ConstructionSite:
                newLocations.Add(RiptonMapLocations.Mines);
                break;
            case RiptonMapLocations.Mines:
                newLocations.Add(RiptonMapLocations.Mall);
                // The snowy studio opens only when the first studio was completed and the snowy
                // one was not.
                if (completedMissions.Contains(RiptonMapLocations.PhotoStudio) && !completedMissions.Contains(RiptonMapLocations.PhotoStudioSnowy))
                {
                    newLocations.Add(RiptonMapLocations.PhotoStudioSnowy);
                }
                break;
            case RiptonMapLocations.Mall:
                newLocations.Add(RiptonMapLocations.TrailerPark);
                break;
            case RiptonMapLocations.TrailerPark:
                newLocations.Add(RiptonMapLocations.Casino);
                break;
            case RiptonMapLocations.Casino:
                newLocations.Add(RiptonMapLocations.FinalMission);
                break;
            // FinalMission, and any location without a case, unlocks nothing and returns an empty
            // list.
            case RiptonMapLocations.FinalMission:
                break;
        }

        return newLocations;
    }

    /// <summary>
    /// Campaign day for each mission. Estate and PhotoStudio share day 2, and Mall and
    /// PhotoStudioSnowy share day 6. Bank and every non-mission entry return 0.
    /// </summary>
    public static int GetCalendarDay(this RiptonMapLocations location)
    {
        switch (location)
        {
            case RiptonMapLocations.Railways:
                return 1;

            case RiptonMapLocations.Estate:
            case RiptonMapLocations.PhotoStudio:
                return 2;

            case RiptonMapLocations.BigRift:
            case RiptonMapLocations.BookStore:
                return 3;

            case RiptonMapLocations.Airport:
            case RiptonMapLocations.ConstructionSite:
                return 4;

            case RiptonMapLocations.Mines:
                return 5;

            case RiptonMapLocations.Mall:
            case RiptonMapLocations.PhotoStudioSnowy:
                return 6;

            case RiptonMapLocations.TrailerPark:
                return 7;

            case RiptonMapLocations.Casino:
                return 8;

            case RiptonMapLocations.FinalMission:
                return 9;
        }

        return 0;
    }
}
