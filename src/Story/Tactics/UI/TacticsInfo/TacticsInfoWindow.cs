/*
 * Fills the tactics info window from the current battle and the mission data found by the current
 * tactics id. The data flows into the title, the note buttons, the main and optional objective
 * rows, and one row per contract objective. Each fixed pool of UI slots is shown up to the number
 * of entries and hidden beyond it. Show must run before ShowObjectives, because ShowObjectives
 * reuses the mission data that Show loads.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TacticsInfoWindow : BaseWindowSingleton<TacticsInfoWindow>
{
    [SerializeField] private TextMeshProUGUI Title = null;
    [SerializeField] private GameObject NotesTitle = null;
    [SerializeField] private TacticsNoteItem[] Notes = null;
    [SerializeField] private ObjectiveItem[] PrimaryObjectives = null;
    [SerializeField] private GameObject OptionalObjectiveRoot = null;
    [SerializeField] private ObjectiveItem OptionalObjective = null;
    [SerializeField] private GameObject ContractsTitle = null;
    [SerializeField] private TacticsInfoContractItem[] Contracts = null;
    
    private Battle battle = null;
    [NonSerialized] private MissionData missionData;

    public void Show(Battle battle)
    {
        InputManager.CurrentMapCategory = InputMapCategories.Default;
        this.battle = battle;
        // ShowObjectives later reads this value, so it stays null until Show has run once.
        missionData = MissionDatabase.Instance[GameManager.State.Tactics.Id];

        Open();

        Title.text = missionData.Title;

        var hasNotes = false;
        for (var i = 0; i < Notes.Length; i++)
        {
            // Slots past the battle's note count are hidden, and the notes header appears only
            // when at least one note slot is filled.
            if(i < battle.Notes.Count)
            {
                Notes[i].gameObject.SetActive(true);
                Notes[i].Initialize(battle.Notes[i]);
                hasNotes = true;
            }
            else
            {
                Notes[i].gameObject.SetActive(false);
            }
        }

        NotesTitle.SetActive(hasNotes);            

        var contracts = new List<ObjectiveState>();
        foreach(var objective in battle.Mission.Objectives)
        {
            // Objectives with the Default contract are ordinary objectives, so only the others
            // count as contracts and get a contract row.
            if(objective.Contract == global::Contracts.Default)
                continue;

            contracts.Add(objective);
        }
        
        ContractsTitle.SetActive(contracts.Count > 0);
        
        for (var i = 0; i < PrimaryObjectives.Length; i++)
        {
            // Slot i stays visible only while i is below MainObjectiveCount; a count of 1 shows
            // slot 0 alone.
            PrimaryObjectives[i].gameObject.SetActive(i < missionData.MainObjectiveCount);
        }

        // Slot 0 is always bound to Main1, and slot 1 is bound to Main2 only when the mission has
        // exactly two main objectives.
        PrimaryObjectives[0].Objective = battle.Mission.Objectives.GetObjective(ObjectiveTypes.Main1);
        PrimaryObjectives[0].UpdateFromObjective();

        if (missionData.MainObjectiveCount == 2)
        {
            PrimaryObjectives[1].Objective = battle.Mission.Objectives.GetObjective(ObjectiveTypes.Main2);
            PrimaryObjectives[1].UpdateFromObjective();
        }
        
        OptionalObjectiveRoot.SetActive(missionData.HasOptionalObjective);
        if (missionData.HasOptionalObjective)
        {
            OptionalObjective.Objective = battle.Mission.Objectives.GetObjective(ObjectiveTypes.Optional);
            OptionalObjective.UpdateFromObjective();
        }

        for (var i = 0; i < Contracts.Length; i++)
        {
            if (i < contracts.Count)
            {
                Contracts[i].gameObject.SetActive(true);
                // The contract's enum value minus one indexes the mission's contract list, so a
                // contract with value 2 reads missionData.Contracts[1]. Contracts beyond the
                // number of UI slots get no row.
                Contracts[i].Initialize(battle, missionData.Contracts[(int)contracts[i].Contract-1]);
            }
            else
            {
                Contracts[i].gameObject.SetActive(false);
            }
        }

    }

    public void ShowObjectives()
    {
        BriefingObjectivesWindow.Instance.Show(missionData);
    }
}
