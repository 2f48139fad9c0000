/*
 * Root of the saved campaign. It owns inventory, employees, tactics state, shop and stats, plus
 * the money, street cred, point and day counters. A new game calls InitilizeNewGame to store the
 * difficulty and starting points, then GiveInitialMoeny, which reads that stored Difficulty. After
 * loading, OnDeserialization pushes the saved influencer id back into InfluencerDatabase and lets
 * employees and tactics restore themselves. CompleteAMission records a location, moves the
 * calendar day forward and refreshes inventory and shop for that day.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

[Serializable]
public class GameState
{
    public Inventory Inventory { get; set; } = new Inventory();
    public List<string> Loot { get; set; } = new List<string>();
    public EmployeeCollection Employees { get; set; } = new EmployeeCollection();
    public Sniper Sniper { get; set; } = new Sniper();
    public int ProgressPointIndex { get; set; }
    public TacticsState Tactics { get; set; } = new TacticsState();
    public List<RiptonMapLocations> CompletedMissions { get; set; } = new List<RiptonMapLocations>();
    public GameMessages Messasge { get; set; } = new GameMessages();
    public Shop Shop { get; set; } = new Shop();
    public GameplayStats Stats { get; set; } = new GameplayStats();
    public int Money { get; set; }
    public int StreetCred { get; set; }
    public int MoneyShareStreetCredChange { get; set; }
    public int RebelPoints { get; set; }
    public int SavePoints { get; set; }
    public bool UnlimitedSavePointsEnabled { get; set; }
    /// <summary>
    /// Easy difficulty always counts as unlimited, whatever UnlimitedSavePointsEnabled holds.
    /// </summary>
    public bool HasUnlimitedSavePoints => UnlimitedSavePointsEnabled || Difficulty == GameDifficulties.Easy;
    public int Day { get; set; }
    public GameDifficulties Difficulty { get; set; }
    public string InfluencerId { get; set; }

    public void InitilizeNewGame(GameDifficulties difficulty)
    {
        // Captures the global influencer id so that OnDeserialization can restore it into
        // InfluencerDatabase after a load.
        InfluencerId = InfluencerDatabase.InfluencerId;

        Difficulty = difficulty;

        switch (difficulty)
        {
            case GameDifficulties.Easy:
                RebelPoints = GameParametersDatabase.Instance.InitialRebelPointsAssistedMode;
                StreetCred = GameParametersDatabase.Instance.InitialStreetCredAssistedMode;
                break;

            case GameDifficulties.Normal:
                RebelPoints = GameParametersDatabase.Instance.InitialRebelPoints;
                StreetCred = GameParametersDatabase.Instance.InitialStreetCred;
                break;

            case GameDifficulties.Hard:
                RebelPoints = GameParametersDatabase.Instance.InitialRebelPointsHardMode;
                StreetCred = GameParametersDatabase.Instance.InitialStreetCredHardMode;
                break;

            default:
                // Difficulty was already assigned above, so the message shows the rejected value.
                throw new Exception("Invalid difficulty: " + Difficulty);
        }

        Employees.InitializeNewGame();
    }

    /// <summary>
    /// Reads Difficulty, so it must run after InitilizeNewGame. It overwrites Money rather than
    /// adding to it.
    /// </summary>
    public void GiveInitialMoeny()
    {
        switch (Difficulty)
        {
            case GameDifficulties.Easy:
                Money = GameParametersDatabase.Instance.InitialMoneyInBankAssistedMode;
                break;

            case GameDifficulties.Normal:
                Money = GameParametersDatabase.Instance.InitialMoneyInBank;
                break;

            case GameDifficulties.Hard:
                Money = GameParametersDatabase.Instance.InitialMoneyInBankHardMode;
                break;

            default:
                throw new Exception("Invalid difficulty: " + Difficulty);
        }
    }

    public void OnDeserialization()
    {
        // Need to set the influencer id
        InfluencerDatabase.InfluencerId = InfluencerId;

        // Runs after the influencer id is restored, so Employees and Tactics see it during their
        // own restore.
        Employees.OnDeserialization();
        Tactics.OnDeserialization();
    }

    public void CompleteAMission(RiptonMapLocations location)
    {
        CompletedMissions.Add(location);
        // The new Day is the calendar day of the first available location. If none are available,
        // Day keeps its previous value.
        var available = CompletedMissions.GetAvailableLocations();

        if (available.Count > 0)
            Day = available[0].GetCalendarDay();

        // Day Change
        if (Day == 1)
        {
            // Runs on every completion that leaves Day at 1.
            Inventory.InitializeDayOne(Difficulty);
        }

        // Shop returns early when InitializedDay already equals this day, so repeated calls on one
        // day add nothing.
        Shop.InitializeForDay(Day, Difficulty);
    }

    public void EarnMoney(int amount)
    {
        Money += amount;
    }

    public void SpendMoney(int amount)
    {
        // No bounds check here, so Money can drop below zero.
        Money -= amount;
    }
}
