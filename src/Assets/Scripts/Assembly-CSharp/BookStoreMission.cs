/*
 * Runs the bookstore mission in two stages, driven by the two State flags. Until a member of enemy
 * group 3 is arrested, losing every living member of that group fails the mission. The first
 * arrest runs ShowBiker, which turns off toggled cell group 1, completes Main1 and reveals the
 * biker and Main2. After that the biker's death fails the mission and his reaching a safe zone
 * wins it, and PreEnemyCoroutine plays the reinforcement cutscene once a player unit reaches cells
 * at or beyond (26, 32).
 */
using System.Collections;
using UnityEngine;

public class BookStoreMission : BaseTacticsMissionWithState<BookStoreMissionState>
{
	/// <summary>
	/// Assigned by the LoadCutscene callback in Initialize; PreEnemyCoroutine and LoadFromState use
	/// it afterwards.
	/// </summary>
	private BaseTacticsCutscene cutscene;
	private readonly string documentId = "Contract1Loot";
	/// <summary>
	/// The enemy found at cell (48, 60), flagged as a mission unit in Initialize.
	/// </summary>
	private Enemy biker;
	public override RiptonMapLocations Location
	{
		get
		{
			return RiptonMapLocations.BookStore;
		}
	}
	protected override bool CaughtLeaderIsWin => false;
	public override void Initialize(Battle battle)
	{
		base.Initialize(battle);
		MarkObjectiveAsHidden(ObjectiveTypes.Main2);
		battle.PhaseController.EnemyPhase.MakeGroupsOpponets(1, 2);
		battle.PhaseController.EnemyPhase.MakeGroupsOpponets(3, 2);
		battle.PhaseController.RaiseAlarmForGroup(2);
		battle.PhaseController.RaiseAlarmForGroup(3);
		battle.CameraController.OverrideLimits(0, 0, 61, 45);
		LoadCutscene("BookStoreCutscene", delegate(BaseTacticsCutscene c)
		{
			cutscene = c;
		});
		biker = battle.Battleground.GetObjectInCell(48, 60) as Enemy;
		biker.IsMissionUnit = true;
	}
	protected override void OnCheckMissionState()
	{
		// An arrested member is not dead, so it still counts as remaining; the mission fails only
		// when every group 3 member has died before any arrest.
		if (!State.InterrogatedGangMember)
		{
			bool gangMemberLeft = false;
			for (int i = 0; i < battle.PhaseController.EnemyPhase.UnitsCount; i++)
			{
				Enemy enemy = battle.PhaseController.EnemyPhase[i] as Enemy;
				if (enemy.GroupId == 3 && !enemy.IsDead)
				{
					if (enemy.IsArrested)
					{
						ShowArrestedEnemyMessage();
					}
					gangMemberLeft = true;
				}
			}
			if (!gangMemberLeft)
			{
				EndTheGame(success: false);
				return;
			}
		}
		if (biker.IsDead)
		{
			EndTheGame(success: false);
		}
		else if (biker.IsInSafeZone)
		{
			MarkObjectiveSuccessful(ObjectiveTypes.Main2);
			EndTheGame(success: true);
		}
		else
		{
			base.OnCheckMissionState();
		}
	}
	private void ShowArrestedEnemyMessage()
	{
		// The flag is set before the coroutine starts, so ShowBiker never starts twice and
		// OnCheckMissionState stops scanning group 3.
		if (!State.InterrogatedGangMember)
		{
			State.InterrogatedGangMember = true;
			StartCoroutine(ShowBiker());
		}
	}
	private IEnumerator ShowBiker()
	{
		// Input stays disabled from the end of the player's current action until one second after
		// the camera returns to a cop.
		yield return new WaitWhile(() => battle.PhaseController.PlayerPhase.AnyUnitExecutingAction);
		battle.CameraController.ClearLimits();
		battle.Battleground.TurnOffToggledCellsAndEdges(1);
		battle.InputManager.DisableInputAndVisualization();
		BaseWindowSingleton<MessageWithPortraitWindow>.Instance.ShowZuevPunk(TextDatabase.Localize("BookstoreFirstArrest_Message"));
		yield return new WaitWhile(() => BaseWindowSingleton<MessageWithPortraitWindow>.AnyIsOpen);
		MarkObjectiveSuccessful(ObjectiveTypes.Main1);
		MarkObjectiveAsVisible(ObjectiveTypes.Main2);
		battle.CameraController.SetTarget(biker.transform, Vector2.zero);
		biker.OverrideVisibility(true);
		yield return new WaitForSeconds(3f);
		Cop selectedUnit = battle.PhaseController.PlayerPhase.SelectedUnit;
		if (selectedUnit == null)
		{
			selectedUnit = (battle.PhaseController.PlayerPhase[0] as Cop);
		}
		battle.CameraController.SetTarget(selectedUnit.transform, Vector2.zero, autoReset: true);
		yield return new WaitForSeconds(1f);
		battle.InputManager.ResumeInputAndVisualization();
	}
	public override IEnumerator PreEnemyCoroutine()
	{
		// Runs only between the first arrest and the reinforcements; a player unit at (30, 40)
		// passes the test below, one at (30, 20) does not.
		if (State.InterrogatedGangMember && !State.ReinforcementsArrived)
		{
			bool okToShowCutscene = false;
			for (int i = 0; i < battle.PhaseController.PlayerPhase.UnitsCount; i++)
			{
				TacticsUnit tacticsUnit = battle.PhaseController.PlayerPhase[i];
				if (tacticsUnit.GridX >= 26 && tacticsUnit.GridY >= 32)
				{
					okToShowCutscene = true;
					break;
				}
			}
			if (okToShowCutscene)
			{
				battle.CameraController.ClearLimits();
				// The flag is set in the cutscene's completion callback, so this runs once;
				// inactive enemies wake after the cutscene.
				yield return cutscene.Play(battle, 0, delegate
				{
					State.ReinforcementsArrived = true;
				});
				battle.PhaseController.EnemyPhase.ActivateInactiveEnemies();
			}
		}
	}
	public override void LoadFromState(TacticsSaveState state)
	{
		base.LoadFromState(state);
		// Cell group 1 follows the Main1 status so a loaded game matches the state ShowBiker
		// leaves behind.
		cutscene.LoadState(battle, 0, State.ReinforcementsArrived);
		if (GetObjectiveStatus(ObjectiveTypes.Main1) == ObjectiveStates.Successful)
		{
			battle.Battleground.TurnOffToggledCellsAndEdges(1);
		}
		else
		{
			battle.Battleground.TurnOnToggledCellsAndEdges(1);
		}
	}
	public override bool OnLootCollected(TacticsLootable loot)
	{
		if (loot.Data.Id == documentId)
		{
			MarkObjectiveSuccessful(ObjectiveTypes.Contract1);
		}
		// Every pickup is accepted; only the document id also completes Contract1.
		return true;
	}
}
