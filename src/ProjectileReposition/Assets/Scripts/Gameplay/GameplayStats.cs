/// <summary>
/// Keeps campaign-wide counters and sticky flags, and unlocks achievements from them. Each event
/// handler bumps its counter and unlocks once a threshold is reached. OnMissionSuccessful picks
/// achievements by the current tactics location. OnMissionFinished updates the flags, then checks
/// the final-mission and cop-count achievements. Both mission handlers read
/// GameManager.State.Tactics, so it must describe the mission being reported when they are called.
/// </summary>
public class GameplayStats
{
    /// <summary>
    /// Sticky flag set by OnMissionFinished when a mission ends with fewer completed contracts than
    /// its data defines. Nothing here clears it, and it blocks PublicServant and the final-mission
    /// JackPot.
    /// </summary>
    public bool MissedAContract { get; set; }
    /// <summary>
    /// Sticky flag set once any finished mission ends with more than three cops. It blocks
    /// ThreeMusketeers.
    /// </summary>
    public bool CompletedMissionWithMoreThan3 { get; set; }
    public int WoundedInLeg { get; set; }
    public int ArrestedCriminals { get; set; }
    public int ShowAndAweCount { get; set; }

    public void OnWoundedCriminalInLeg()
    {
        WoundedInLeg++;
        // The check runs on every call, so once the count reaches 20, each further wound calls
        // UnlockAchievement again.
        if (WoundedInLeg >= 20)
            AchievementsManager.UnlockAchievement(Achievements.T800);
    }

    public void OnArrestedCriminal()
    {
        ArrestedCriminals++;
        // The 101st arrest is the first call that passes this check.
        if (ArrestedCriminals >= 101)
            AchievementsManager.UnlockAchievement(Achievements.Arrest101);
    }

    public void OnShockAndAweUsed()
    {
        ShowAndAweCount++;
        // The third use is the first to unlock. Later uses keep calling UnlockAchievement.
        if (ShowAndAweCount >= 3)
            AchievementsManager.UnlockAchievement(Achievements.UltimateArgument);
    }

    public void OnMissionSuccessful(Battle battle, bool allCopsIntact)
    {
        // Horde missions grant no location achievements at all.
        if (battle.Mission.IsHordeMode)
            return;

        switch (GameManager.State.Tactics.Location)
        {
            case RiptonMapLocations.Bank:
                if (allCopsIntact)
                    AchievementsManager.UnlockAchievement(Achievements.SafeInvestment);
                break;
            case RiptonMapLocations.PhotoStudio:
                AchievementsManager.UnlockAchievement(Achievements.AShotOfJustice);
                // Reads GameManager.State.Tactics.StreetCred, and any value above zero unlocks
                // PhotoEnthusiast. The snowy studio case repeats the same check.
                if (GameManager.State.Tactics.StreetCred > 0)
                    AchievementsManager.UnlockAchievement(Achievements.PhotoEnthusiast);
                break;
            case RiptonMapLocations.PhotoStudioSnowy:
                AchievementsManager.UnlockAchievement(Achievements.ProtectorOfTheLens);
                if (GameManager.State.Tactics.StreetCred > 0)
                    AchievementsManager.UnlockAchievement(Achievements.PhotoEnthusiast);
                break;
            case RiptonMapLocations.Railways:
                AchievementsManager.UnlockAchievement(Achievements.RedLight);
                break;
            case RiptonMapLocations.Estate:
                AchievementsManager.UnlockAchievement(Achievements.BloodInTheSandbox);

                // GetObjective returns null when this mission has no Contract5 objective, hence
                // the null test before IsSuccessful.
                var oc5 = battle.Mission.Objectives.GetObjective(ObjectiveTypes.Contract5);
                if (oc5 != null && oc5.IsSuccessful)
                    AchievementsManager.UnlockAchievement(Achievements.JackPot);
                break;
            case RiptonMapLocations.BigRift:
                AchievementsManager.UnlockAchievement(Achievements.MadeInAbyssSeason2);
                break;
            case RiptonMapLocations.Airport:
                AchievementsManager.UnlockAchievement(Achievements.NonFlyingWeather);
                break;
            case RiptonMapLocations.BookStore:
                AchievementsManager.UnlockAchievement(Achievements.TemptedByNeptune);
                break;
            case RiptonMapLocations.ConstructionSite:
                AchievementsManager.UnlockAchievement(Achievements.HorseWhisperer);
                break;
            case RiptonMapLocations.Mines:
                AchievementsManager.UnlockAchievement(Achievements.BuryTheHatchet);
                break;
            case RiptonMapLocations.Mall:
                AchievementsManager.UnlockAchievement(Achievements.TheFinalSale);
                break;
            case RiptonMapLocations.TrailerPark:
                AchievementsManager.UnlockAchievement(Achievements.ForWhomTheBellTolls);
                break;
            case RiptonMapLocations.Casino:
                AchievementsManager.UnlockAchievement(Achievements.HopelessGambler);
                break;
            case RiptonMapLocations.FinalMission:
                AchievementsManager.UnlockAchievement(Achievements.ACureForMadness);
                break;
        }
    }

    public void OnMissionFinished()
    {
        // Example: the mission data lists 3 contracts and 2 are completed. Since 2 < 3,
        // MissedAContract becomes true and stays true for the rest of the campaign.
        var numContracts = MissionDatabase.Instance[GameManager.State.Tactics.Id].Contracts.Count;
        if (GameManager.State.Tactics.Objectives.NumCompletedContracts() < numContracts)
            MissedAContract = true;

        // The flag is updated above first, so a contract missed in the final mission itself also
        // blocks these unlocks.
        if (GameManager.State.Tactics.Location == RiptonMapLocations.FinalMission && !MissedAContract)
        {
            AchievementsManager.UnlockAchievement(Achievements.PublicServant);
            AchievementsManager.UnlockAchievement(Achievements.JackPot);
        }

        if (GameManager.State.Tactics.Cops.Count > 3)
            CompletedMissionWithMoreThan3 = true;

        // Requires that every finished mission, this one included, ended with three cops or fewer.
        if (GameManager.State.Tactics.Location == RiptonMapLocations.FinalMission && !CompletedMissionWithMoreThan3)
            AchievementsManager.UnlockAchievement(Achievements.ThreeMusketeers);

        // Fires for any finished mission with exactly one cop left, not only the final one.
        if (GameManager.State.Tactics.Cops.Count == 1)
            AchievementsManager.UnlockAchievement(Achievements.LastManStanding);
    }
}
