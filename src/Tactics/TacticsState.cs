/*
 * Holds the state of one tactics mission: location, deployed cops, objectives, loot, save points
 * and rewards. A mission typically goes through InitializeMission (clear, then main and optional
 * objectives from MissionDatabase), then AddContract or RemoveContract and AddCop, then
 * StartMission to set the timer and save points, then AddNewSaveSlot for each save, and finally
 * FinishTheMission, which hands results to GameManager.State and clears. Cops, CopGroups and
 * CopSlots are parallel lists that must stay index-aligned. After loading, OnDeserialization
 * relinks each cop to its database record.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class TacticsState
{
	const int MaxSaveSlots = 10;


	// Serialized vars
	public RiptonMapLocations Location { get; set; }
	public bool IsHordeMode { get; set; }
	public string Id { get; set; }
	public float Time { get; set; }

	public List<Employee> Cops { get; private set; } = new List<Employee>();
	public List<Contracts> CopGroups { get; set; } = new List<Contracts>();
	public List<int> CopSlots { get; set; } = new List<int>();

	/// <summary>
	/// Only FinalMission, Railways and Mines lack a sniper; every other location, including None,
	/// reports true.
	/// </summary>
	public bool HasSniper
	{
		get { return Location != RiptonMapLocations.FinalMission && Location != RiptonMapLocations.Railways && Location != RiptonMapLocations.Mines; }
	}

	public int CiviliansKilled { get; set; }

	public List<ObjectiveState> Objectives { get; set; } = new List<ObjectiveState>();
	
	public bool IsFinished { get; set; }
	public bool MissionSuccessful { get; set; }
	public List<string> CollectedLoot { get; set; } = new List<string>(); 
	public List<TacticsItems> CollectedItems { get; set; } = new List<TacticsItems>(); 

	public int SavePoints { get; set; }
	[XmlIgnore]
	public TacticsSaveState SecretSave { get; set; }

	public int MoneyReward { get; set; }
	public int StreetCred { get; set; }

	public bool KilledTheLookoutGuyWithoutReason { get; set; }


	// Functions
	public void OnDeserialization()
	{
		foreach (Employee cop in Cops)
		{
			cop.OnDeserialization();
		}
	}

	public void InitializeMission(RiptonMapLocations location)
	{
		// Clearing first keeps leftover cops, objectives and rewards from an earlier mission out
		// of the new one.
		Clear();

		Location = location;
		Id = location.ToString();

		MissionData data = MissionDatabase.Instance[this.Id];
		Objectives.Add(new ObjectiveState() { Id = this.Id, Objective = ObjectiveTypes.Main1 });
		if (data.MainObjectiveCount == 2) {
			Objectives.Add(new ObjectiveState() { Id = this.Id, Objective = ObjectiveTypes.Main2 });
		}
		if (data.HasOptionalObjective) {
			Objectives.Add(new ObjectiveState() { Id = this.Id, Objective = ObjectiveTypes.Optional });
		}
	}

	public void RestartMission()
	{
		IsFinished = MissionSuccessful = false;

		StartMission();
	}

	public void StartMission()
	{
		// StartMission reads Objectives, so contracts must be added before it runs.
		Time = 0;
		GameSaveManager.GameSave.ClearTacticsSlots();

		// in easy mode, SP are unlimited
		if (GameManager.State.Difficulty == GameDifficulties.Easy)
			SavePoints = -1;
		else {
			// Carried-over points plus 3, plus 2 per accepted contract on Normal or 1 per contract
			// otherwise. For example, 1 carried over with 2 contracts gives 1+3+4=8 on Normal and
			// 1+3+2=6 on harder settings.
			if(GameManager.State.Difficulty == GameDifficulties.Normal)
				SavePoints = GameManager.State.SavePoints + 3 + ObjectiveStateExtensions.NumAcceptedContracts(Objectives) * 2;
			else
				SavePoints = GameManager.State.SavePoints + 3 + ObjectiveStateExtensions.NumAcceptedContracts(Objectives);
		}
	}

	public void AddCop(Employee cop, Contracts group)
	{
		// Removing first ensures a cop appears at most once, even when moved to another group.
		RemoveCops(cop);

		Cops.Add(cop);
		CopGroups.Add(group);

		// The slot is the zero-based count of cops already in the same group. With groups [A, B]
		// and a new A, the loop sees A twice, so the slot is 1.
		int slot = -1;
		for (int i = 0; i < CopGroups.Count; i++)
		{
			if (CopGroups[i] == group)
				++slot;
		}
		CopSlots.Add(slot);
	}

	public void RemoveCops(Employee cop)
	{
		if (Cops.Contains(cop) == false)
			return;

		for (int i = 0; i < Cops.Count; i++)
		{
			if (Cops[i] == cop)
			{
				Cops.RemoveAt(i);
				CopGroups.RemoveAt(i);
				break;
			}
		}

		// Removing a cop shifts later cops in the same group down, so every slot is recomputed.
		// For example, [A0, A1, A2] with the first removed becomes [A0, A1].
		CopSlots.Clear();
		for (int i = 0; i < Cops.Count; i++)
		{
			int slot = -1;
			Contracts group = CopGroups[i];
			for (int j = 0; j <= i; j++)
			{
				if (CopGroups[j] == group)
					++slot;
			}
			CopSlots.Add(slot);
		}
	}

	public void RemoveAllCops()
	{
		Cops.Clear();
		CopSlots.Clear();
		CopGroups.Clear();
	}

	public void Clear()
	{
		Location = RiptonMapLocations.None;
		IsHordeMode = false;
		Id = "";
		Time = 0;

		Cops.Clear();
		CopGroups.Clear();
		CopSlots.Clear();
		IsFinished = false;
		MissionSuccessful = false;
		Objectives.Clear();
		CiviliansKilled = 0;
		CollectedLoot.Clear();
		CollectedItems.Clear();
		SavePoints = 0;

		SecretSave = null;

		MoneyReward = 0;
		StreetCred = 0;

		KilledTheLookoutGuyWithoutReason = false;
	}

	public void InitializeWithAllContracts(RiptonMapLocations location)
	{
		InitializeMission(location);

		MissionData data = MissionDatabase.Instance[location.ToString()];
		// Assumes contract values run 1..Count in order; with two contracts this adds objectives
		// for values 1 and 2 after the main ones.
		for (int i = 0; i < data.Contracts.Count; i++)
		{
			ObjectiveState ob = new ObjectiveState();
			ob.Id = Id;
			ob.Objective = ((Contracts)(i + 1)).GetObjective();
			Objectives.Add(ob);
		}
	}

	public void AddContract(Contracts contract)
	{
		ObjectiveState ob = new ObjectiveState();
		ob.Id = Id;
		ob.Objective = contract.GetObjective();
		Objectives.Add(ob);
	}

	public void RemoveContract(Contracts contract)
	{
		for (int i = 0; i < Objectives.Count; i++)
		{
			if (Objectives[i].Contract == contract)
			{
				// Only the first matching objective is removed.
				Objectives.RemoveAt(i);
				break;
			}
		}
	}

	public bool HasAcceptedContract(Contracts contract)
	{
		// Default counts as always accepted, so it needs no objective entry.
		if (contract == Contracts.Default)
			return true;

		for (int i = 0; i < Objectives.Count; i++)
		{
			if (Objectives[i].Contract == contract)
				return true;
		}

		return false;
	}

	public TacticsSaveState AddNewSaveSlot()
	{
		if (GameManager.State.HasUnlimitedSavePoints == false)
			SavePoints--;

		TacticsSaveState slot = new TacticsSaveState();

		// Returns an empty slot with only a timestamp; the caller fills it from the battle.
		slot.TimeTicks = DateTime.Now.ToFileTimeUtc();

		return slot;
	}


	public void FinishTheMission()
	{
		// Heal cops if they came from safe train                
		if (Location == RiptonMapLocations.CharacterSelect)
		{
			for (int i = 0; i < Cops.Count; i++)
			{
				Cops[i].Items.Clear();
				Cops[i].Injured = false;
			}
		}
				
		GameManager.State.Employees.BringInTacticsCops(Cops);
		GameManager.State.CompleteAMission(Location);

		GameManager.State.Inventory.Items.AddRange(CollectedItems);

		// Update save points
		if (GameManager.State.Difficulty != GameDifficulties.Easy && Location != RiptonMapLocations.CharacterSelect)
			GameManager.State.SavePoints = SavePoints;

		GameManager.State.Stats.OnMissionFinished();
		// Clear runs last, since every step above still reads this mission's values.
		Clear();
	}
}
