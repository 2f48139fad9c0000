/*
 * Runs the construction site mission: defuse the bombs within the turn limit, save the hostage,
 * and optionally recover intact explosives for a contract. OnCheckMissionState tracks bombs, shows
 * two one-time dispatch messages and ends the mission on the hostage's fate; explosives credit is
 * checked on each pass and again when the mission ends.
 */
using UnityEngine;

public class ConstructionSiteMission : BaseTacticsMissionWithState<ConstructionSiteMissionState>
{
	private TacticsLootBox explosivesLootBox;

	private const string ExplosivesLootId = "LOOT_EXPLOSIVES";

	public override RiptonMapLocations Location
	{
		get
		{
			return RiptonMapLocations.ConstructionSite;
		}
	}

	/// <summary>
	/// Hostage and bomb outcomes are decided in OnCheckMissionState below.
	/// </summary>
	protected override bool HostagesMustKeptAlive => false;

	protected override string TurnLimitTextId => "RemaingTurns";

	protected override bool DeactivatedBombsIsWin => false;

	public override void Initialize(Battle battle)
	{
		base.Initialize(battle);
		// Names the first hostage after the kidnapped cop only when the mission database has one.
		if (MissionDatabase.Instance[RiptonMapLocations.ConstructionSite].KidnappedCop != null)
		{
			battle.Battleground.Hostages[0].KidnappedCopName = MissionDatabase.Instance[RiptonMapLocations.ConstructionSite].KidnappedCop.FullName;
		}
		MarkObjectiveAsTimeLimited(ObjectiveTypes.Main1);
		foreach (TacticsLootBox lootBox in battle.Battleground.LootBoxes)
		{
			if (lootBox.Data.LootId == "LOOT_EXPLOSIVES")
			{
				explosivesLootBox = lootBox;
				break;
			}
		}
	}

	public override void LoadFromState(TacticsSaveState state)
	{
		base.LoadFromState(state);
	}

	protected override void OnCheckMissionState()
	{
		base.OnCheckMissionState();
		// Clearing all bombs completes Main1 and lifts the turn limit; this repeats on every
		// check.
		if (battle.Battleground.ActiveBombs == 0)
		{
			MarkObjectiveSuccessful(ObjectiveTypes.Main1);
			battle.PhaseController.RemoveTurnLimits();
		}
		// Shown once, when bombs remain and two or fewer turns are left.
		if (battle.Battleground.ActiveBombs > 0 && battle.PhaseController.TurnsLeft <= 2 && !State.BombMessage)
		{
			BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("ConstructionSite_DispatchMessage1"));
			State.BombMessage = true;
		}
		if (battle.Battleground.ActiveBombs == 1 && !State.BombMessage2)
		{
			BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("ConstructionSite_DispatchMessage2"));
			State.BombMessage2 = true;
		}
		// explosivesLootBox stays null when no box has the explosives id, and this check is then
		// skipped.
		if (explosivesLootBox != null && explosivesLootBox.IsDamaged)
		{
			MarkObjectiveFailed(ObjectiveTypes.Contract1);
		}
		if (battle.Battleground.Hostages[0].IsSaved)
		{
			MarkObjectiveSuccessful(ObjectiveTypes.Main2);
			EndTheGame(success: true);
		}
		else if (battle.Battleground.HostagesKilled > 0)
		{
			MarkObjectiveFailed(ObjectiveTypes.Main2);
			EndTheGame(success: false);
		}
		else
		{
			CheckExplosives();
		}
	}

	protected override void OnMissionEnded()
	{
		CheckExplosives();
	}

	private void CheckExplosives()
	{
		// The id is removed from collected loot as Contract1 is credited, so a later call finds
		// nothing more to credit.
		if (battle.PhaseController.PlayerPhase.CollectedLoot.Contains("LOOT_EXPLOSIVES"))
		{
			battle.PhaseController.PlayerPhase.CollectedLoot.Remove("LOOT_EXPLOSIVES");
			MarkObjectiveSuccessful(ObjectiveTypes.Contract1);
		}
	}
}
