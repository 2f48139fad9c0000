/*
 * Runs the mines mission. Initialize strips firearms from the cops in test mode, hands explosives
 * to up to three cops, and, when Contract1 was accepted, remembers the enemy that starts dead.
 * Main1 succeeds when both bomb switches are used, and Main2 when every civilian is arrested or
 * gone; whichever completes second ends the game in success. The first alarm puts Main1 under a
 * 10-turn limit. Contract1 succeeds when the dead body reaches the safe zone, or is being carried
 * when the mission ends successfully.
 */
using System;

public class MinesMission : BaseTacticsMissionWithState<MinesMissionState>
{
	private Enemy deadBody;

	private int numBombsPlanted;

	private const string bomb1Id = "BombPlant1";

	private const string bomb2Id = "BombPlant2";

	public override RiptonMapLocations Location => RiptonMapLocations.Mines;

	protected override string TurnLimitTextId => "RemaingTurns";

	public override void Initialize(Battle battle)
	{
		base.Initialize(battle);
		if (battle.IsTestMode)
		{
			for (int i = 0; i < battle.PhaseController.PlayerPhase.UnitsCount; i++)
			{
				Cop cop = battle.PhaseController.PlayerPhase[i] as Cop;
				// Removes every listed gun and ammo type and adds a Taser if one is missing;
				// SetupWeapons then rebuilds the weapons from the changed items.
				cop.Items.RemoveAll((TacticsItem item) => (item.Item == TacticsItems.Glock) || (item.Item == TacticsItems.GlockClip) || (item.Item == TacticsItems.Revolver) || (item.Item == TacticsItems.RevolverClip) || (item.Item == TacticsItems.Rifle) || (item.Item == TacticsItems.RifleBullet) || (item.Item == TacticsItems.Shotgun) || (item.Item == TacticsItems.ShotgunBullet));
				if (!cop.Items.Contains(TacticsItems.Taser))
				{
					cop.Items.Add(TacticsItems.Taser);
				}
				cop.SetupWeapons();
			}
		}
		// Both bounds apply: a squad of two cops gets two explosives, and a squad of five gets
		// three.
		for (int j = 0; j < 3 && j < battle.PhaseController.PlayerPhase.UnitsCount; j++)
		{
			(battle.PhaseController.PlayerPhase[j] as Cop).Items.Add(TacticsItems.Explosives);
		}
		if (!GameManager.State.Tactics.HasAcceptedContract(Contracts.Contract1))
		{
			return;
		}
		// If several enemies start dead, the last one in phase order is kept.
		for (int k = 0; k < battle.PhaseController.EnemyPhase.UnitsCount; k++)
		{
			Enemy enemy = battle.PhaseController.EnemyPhase[k] as Enemy;
			if (enemy.InitiallyDead)
			{
				deadBody = enemy;
			}
		}
	}

	protected override void OnCheckMissionState()
	{
		// Civilians count as handled once arrested or disappeared. With no civilians at all, Main2
		// is marked on the first check.
		bool allCiviliansHandled = true;
		for (int i = 0; i < battle.PhaseController.EnemyPhase.UnitsCount; i++)
		{
			Enemy enemy = battle.PhaseController.EnemyPhase[i] as Enemy;
			if (enemy.Behavior == EnemyBehaviors.Civilian && !enemy.IsArrested && !enemy.Disappeared)
			{
				allCiviliansHandled = false;
				break;
			}
		}
		if (allCiviliansHandled)
		{
			MarkObjectiveSuccessful(ObjectiveTypes.Main2);
			if (GetObjectiveStatus(ObjectiveTypes.Main1) == ObjectiveStates.Successful)
			{
				EndTheGame(success: true);
				return;
			}
		}
		if (deadBody != null && deadBody.IsInSafeZone)
		{
			MarkObjectiveSuccessful(ObjectiveTypes.Contract1);
		}
		base.OnCheckMissionState();
	}

	/// <summary>
	/// Only the first alarm sets the 10 remaining turns and shows the message; later alarms go
	/// straight to callback.
	/// </summary>
	protected override void OnAlarm(Enemy enemy, Action callback)
	{
		if (!base.State.AlarmRaised)
		{
			base.State.AlarmRaised = true;
			battle.PhaseController.SetReminingTurns(10);
			MarkObjectiveAsTimeLimited(ObjectiveTypes.Main1);
			BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("Mine_DispatchMessage1"), callback);
		}
		else
		{
			callback();
		}
	}

	public override void OnSwitchUsed(string switchId, Action callback)
	{
		// Any other switch id is passed straight through.
		if (switchId != "BombPlant1" && switchId != "BombPlant2")
		{
			callback();
			return;
		}
		base.State.NumBombsPlanted++;
		// When the second bomb is planted and Main2 is already done, the game ends here. Otherwise
		// the second plant falls through to the final callback.
		if (base.State.NumBombsPlanted >= 2)
		{
			MarkObjectiveSuccessful(ObjectiveTypes.Main1);
			if (GetObjectiveStatus(ObjectiveTypes.Main2) == ObjectiveStates.Successful)
			{
				EndTheGame(success: true);
				callback();
				return;
			}
		}
		// The first bomb shows a message chosen by which switch was used; for example, BombPlant2
		// first gives message 3.
		if (base.State.NumBombsPlanted == 1)
		{
			if (switchId == "BombPlant1")
			{
				BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("Mine_DispatchMessage2"), callback);
			}
			else
			{
				BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("Mine_DispatchMessage3"), callback);
			}
		}
		else
		{
			callback();
		}
	}

	public override void LoadFromState(TacticsSaveState state)
	{
		base.LoadFromState(state);
	}

	/// <summary>
	/// On success, enemies still standing are killed silently, and a body that is still being
	/// carried counts for Contract1.
	/// </summary>
	protected override void OnMissionEnded()
	{
		if (IsSuccessfull)
		{
			for (int i = 0; i < battle.PhaseController.EnemyPhase.UnitsCount; i++)
			{
				Enemy enemy = battle.PhaseController.EnemyPhase[i] as Enemy;
				if (!enemy.Disappeared && !enemy.IsArrested && !enemy.IsDead)
				{
					enemy.Kill(showMarkers: false);
				}
			}
			if (deadBody != null && deadBody.IsBeingCarried)
			{
				MarkObjectiveSuccessful(ObjectiveTypes.Contract1);
			}
		}
	}
}
