/*
 * Runs the mall mission. Initialize finds the fire-alarm switch, loads the reinforcement cutscene
 * and gives every cop explosives. It also raises the alarm for group 1 from the start when the
 * Contract1 cop group was chosen. Switch use sets flags in MallMissionState: the fire alarm opens
 * the combination doors and tours the camera over them, the guard alarm suppresses reinforcements,
 * and the bomb switch lets cops leave through the safe zone. Each mission-state check turns
 * collected loot into contract objectives, shows one-time messages the first time the fire alarm
 * or drug doors come into view, and ends the mission in success once the bomb is planted and every
 * able cop is in the safe zone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MallMission : BaseTacticsMissionWithState<MallMissionState>
{
	/// <summary>
	/// Turn on which reinforcements arrive. Initialize adds 8 on any difficulty but Hard, so the
	/// default 1 becomes turn 9 on those difficulties and stays turn 1 on Hard.
	/// </summary>
	[SerializeField]
	private int ReinforcementTurn = 1;

	private SwitchData fireAlarmSwitch;

	private BaseTacticsCutscene reinforcementCutscene;

	/// <summary>
	/// Grid edge indices of the doors that the fire alarm opens; CameraFocusOnDoorsRecursive visits
	/// them in this order.
	/// </summary>
	private int[] CombinationDoorsIndices = new int[6]
	{
		7249,
		6469,
		6443,
		6144,
		8929,
		10259
	};

	/// <summary>
	/// True when the Contract1 cop group is deployed; it then skips the turn-3 dispatch message and
	/// enables the group 1 cleared message.
	/// </summary>
	private bool copsInMainEntry;

	/// <summary>
	/// Edge indices of the two drug doors; seeing either edge triggers the drug door message, and
	/// both doors get outlined.
	/// </summary>
	private const int DrugDoor1 = 3232;

	private const int DrugDoor2 = 3222;

	public override RiptonMapLocations Location => RiptonMapLocations.Mall;

	private const string penicilinLootId = "MALL_PENICILLIN";

	private const string firryColaLootId = "MALL_FIRRYCOLA";

	public override void Initialize(Battle battle)
	{
		base.Initialize(battle);
		// Only the first switch with this id is kept.
		foreach (SwitchData @switch in battle.StartData.SwitchList)
		{
			if (@switch.Id == "FireAlarmSwitch")
			{
				fireAlarmSwitch = @switch;
				break;
			}
		}
		// The cutscene is stored through the callback and later played by PreEnemyCoroutine.
		LoadCutscene("MallCutscene1", delegate(BaseTacticsCutscene c)
		{
			reinforcementCutscene = c;
		});
		foreach (TacticsUnit cop in battle.Battleground.Cops)
		{
			(cop as Cop).Items.Add(TacticsItems.Explosives);
		}
		copsInMainEntry = false;
		// The first Contract1 entry is enough: it marks the cops as starting at the main entry and
		// puts group 1 on alarm immediately.
		foreach (Contracts copGroup in GameManager.State.Tactics.CopGroups)
		{
			if (copGroup == Contracts.Contract1)
			{
				copsInMainEntry = true;
				battle.PhaseController.RaiseAlarmForGroup(1);
				break;
			}
		}
		if (GameManager.State.Difficulty != GameDifficulties.Hard)
		{
			ReinforcementTurn += 8;
		}
	}

	/// <summary>
	/// The branches are exclusive. If ReinforcementTurn were also 3 and the cops are not at the
	/// main entry, only the turn-3 message shows.
	/// </summary>
	public override void OnPlayerTurnStarted()
	{
		if (!copsInMainEntry && battle.PhaseController.TurnNumber == 3)
		{
			BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("DDM_DispatchMessage12"));
		}
		else if (battle.PhaseController.TurnNumber == ReinforcementTurn && !base.State.GuardAlarmUsed)
		{
			BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("DDM_DispatchMessage3"));
		}
	}

	/// <summary>
	/// Only the three ids below are handled, and only those branches invoke callback.
	/// </summary>
	public override void OnSwitchUsed(string switchId, Action callback)
	{
		if (switchId == "FireAlarmSwitch")
		{
			base.State.FireAlarmUsed = true;
			// Only guards with group id 2 are made cautious.
			foreach (TacticsUnit enemy in battle.Battleground.Enemies)
			{
				Enemy guard = enemy as Enemy;
				if (guard.GroupId == 2)
				{
					guard.PutInCautiousState();
				}
			}
			int[] combinationDoorsIndices = CombinationDoorsIndices;
			for (int i = 0; i < combinationDoorsIndices.Length; i++)
			{
				int index = combinationDoorsIndices[i];
				// Doors that are already open are skipped, but the camera tour still visits all
				// six edges.
				if (battle.grid.Edges[index] == EdgeTypes.DoorClosed)
				{
					EdgePosition edgeByIndex = battle.grid.GetEdgeByIndex(index);
					battle.Battleground.OpenDoorOrWindow(index, edgeByIndex.X, edgeByIndex.Y);
				}
			}
			// The alarm loops during the camera tour and fades out only when the tour ends, and
			// only then is the switch callback run.
			AudioSource alarm = SoundEffectManager.PlaySound("MallAlarm");
			alarm.loop = true;
			CameraFocusOnDoorsRecursive(0, delegate
			{
				SoundEffectManager.FadeOut(alarm);
				callback?.Invoke();
			});
		}
		else if (switchId == "GuardAlarm")
		{
			// This flag blocks both the reinforcement warning and the reinforcement cutscene.
			base.State.GuardAlarmUsed = true;
			callback();
		}
		else if (switchId == "BombMall")
		{
			base.State.BombPlanted = true;
			// Planting the bomb opens the safe-zone exit, and CheckSafeZone can then end the
			// mission.
			battle.Battleground.AnyCopCanExitThroughSafeZone = true;
			BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("DDM_DispatchMessage5"));
			callback();
		}
	}

	/// <summary>
	/// The recursion advances through camera completion callbacks rather than direct calls. Indices
	/// 0 to 5 each target a temporary object at a door edge, and index 6 returns the camera to the
	/// selected unit and then runs callback.
	/// </summary>
	public void CameraFocusOnDoorsRecursive(int index, Action callback)
	{
		if (index < CombinationDoorsIndices.Length)
		{
			GameObject tempGamObject = new GameObject();
			EdgePosition edgeByIndex = battle.grid.GetEdgeByIndex(CombinationDoorsIndices[index]);
			tempGamObject.transform.position = CellData.GetCellWorldPos3D(edgeByIndex.X, edgeByIndex.Y);
			battle.CameraController.SetTarget(tempGamObject.transform, Vector2.zero, autoReset: true, delegate
			{
				int nextIndex = index + 1;
				index = nextIndex;
				CameraFocusOnDoorsRecursive(nextIndex, callback);
				// The temporary target is destroyed only after the next target has been set.
				UnityEngine.Object.Destroy(tempGamObject);
			});
		}
		else
		{
			battle.CameraController.SetTarget(battle.PhaseController.PlayerPhase.SelectedUnit.transform, Vector2.zero, autoReset: true, callback);
		}
	}

	/// <summary>
	/// Maps these two loot ids to contract objectives and always returns true.
	/// </summary>
	public override bool OnLootCollected(TacticsLootable loot)
	{
		if (loot.Data.Id == "Contract2VHS")
		{
			MarkObjectiveSuccessful(ObjectiveTypes.Contract2);
		}
		if (loot.Data.Id == "Contract3Jewelery")
		{
			MarkObjectiveSuccessful(ObjectiveTypes.Contract4);
		}
		return true;
	}

	/// <summary>
	/// Loot and safe-zone checks come first, and CheckSafeZone may end the game before the messages
	/// below are evaluated.
	/// </summary>
	protected override void OnCheckMissionState()
	{
		CheckPenicillin();
		CheckFirryColla();
		CheckSafeZone();
		// Shown once, when the cops started at the main entry and group 1 has no active enemies
		// left.
		if (copsInMainEntry && !base.State.Group1MessageShown && battle.PhaseController.EnemyPhase.GetNumActiveEnemiesInGroup(1) == 0)
		{
			BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("DDM_DispatchMessage1"));
			base.State.Group1MessageShown = true;
		}
		CheckFireAlarmVisibility();
		CheckDrugDoorsVisibility();
		base.OnCheckMissionState();
	}

	public override IEnumerator PreEnemyCoroutine()
	{
		// ReinforcementsArrived limits this to one run, and only on exactly ReinforcementTurn. The
		// cutscene plays before wave 0 of the inactive enemies is activated.
		if (!base.State.GuardAlarmUsed && !base.State.ReinforcementsArrived && battle.PhaseController.TurnNumber == ReinforcementTurn)
		{
			base.State.ReinforcementsArrived = true;
			yield return reinforcementCutscene.Play(battle, 0);
			battle.PhaseController.EnemyPhase.ActivateInactiveEnemies(0);
		}
	}

	/// <summary>
	/// Fires once, when either drug door edge is visible. Input stays disabled until the message is
	/// closed, which clears both outlines, resumes input and resets the camera after a one-second
	/// delay on the first door.
	/// </summary>
	private void CheckDrugDoorsVisibility()
	{
		if (base.State.DrugDoorMessageShown || (!battle.Battleground.IsEdgeVisible(DrugDoor1) && !battle.Battleground.IsEdgeVisible(DrugDoor2)))
		{
			return;
		}
		base.State.DrugDoorMessageShown = true;
		battle.InputManager.DisableInputAndVisualization();
		GameObject doorOnEdge = battle.Battleground.GetDoorOnEdge(DrugDoor1);
		GameObject doorOnEdge2 = battle.Battleground.GetDoorOnEdge(DrugDoor2);
		OutlineEffect outline = OutlineEffectManager.SetOutline(doorOnEdge);
		OutlineEffect outline2 = OutlineEffectManager.SetOutline(doorOnEdge2);
		battle.CameraController.SetTarget(doorOnEdge.transform, Vector2.zero, autoReset: false, delegate
		{
			CoroutineScheduler.Invoke(delegate
			{
				BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("DDM_DispatchMessage4"), delegate
				{
					outline.ClearOutline();
					outline2.ClearOutline();
					battle.InputManager.ResumeInputAndVisualization();
					battle.CameraController.ResetTarget();
				});
			}, 1f);
		});
	}

	/// <summary>
	/// Uses the same one-time pattern as the drug doors, but is triggered by the fire-alarm switch
	/// cell becoming visible.
	/// </summary>
	private void CheckFireAlarmVisibility()
	{
		if (base.State.FireAlarmMessageShown)
		{
			return;
		}
		if (battle.Battleground.IsObjectVisible(fireAlarmSwitch.X, fireAlarmSwitch.Y))
		{
			battle.InputManager.DisableInputAndVisualization();
			base.State.FireAlarmMessageShown = true;
			OutlineEffect outline = OutlineEffectManager.SetOutline(fireAlarmSwitch.SwitchObject);
			battle.CameraController.SetTarget(fireAlarmSwitch.SwitchObject.transform, Vector2.zero, autoReset: false, delegate
			{
				CoroutineScheduler.Invoke(delegate
				{
					BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("DDM_DispatchMessage2"), delegate
					{
						outline.ClearOutline();
						battle.InputManager.ResumeInputAndVisualization();
						battle.CameraController.ResetTarget();
					});
				}, 1f);
			});
		}
	}

	/// <summary>
	/// The loot checks run again here, so loot collected after the last state check still completes
	/// its contract.
	/// </summary>
	protected override void OnMissionEnded()
	{
		CheckPenicillin();
		CheckFirryColla();
		base.OnMissionEnded();
	}

	/// <summary>
	/// The loot id is removed once it is counted, so later checks do not mark the objective again.
	/// </summary>
	private void CheckPenicillin()
	{
		if (battle.PhaseController.PlayerPhase.CollectedLoot.Contains("MALL_PENICILLIN"))
		{
			battle.PhaseController.PlayerPhase.CollectedLoot.Remove("MALL_PENICILLIN");
			MarkObjectiveSuccessful(ObjectiveTypes.Contract1);
		}
	}

	private void CheckFirryColla()
	{
		if (battle.PhaseController.PlayerPhase.CollectedLoot.Contains("MALL_FIRRYCOLA"))
		{
			battle.PhaseController.PlayerPhase.CollectedLoot.Remove("MALL_FIRRYCOLA");
			MarkObjectiveSuccessful(ObjectiveTypes.Contract3);
		}
	}

	/// <summary>
	/// Requires a planted bomb, at least one cop not dead or badly hurt, and all able cops in the
	/// safe zone. Any cop left outside who has not disappeared is then killed silently before the
	/// win.
	/// </summary>
	private void CheckSafeZone()
	{
		if (base.State.BombPlanted && !battle.PhaseController.PlayerPhase.AllCopsAreDeadOrBadlyHurt && battle.PhaseController.PlayerPhase.AllAbleCopsAreInSafeZone)
		{
			MarkObjectiveSuccessful(ObjectiveTypes.Main1);
			foreach (Cop cop in battle.Battleground.Cops)
			{
				if (!cop.IsDead && !cop.IsInSafeZone && !cop.Disappeared)
				{
					cop.Kill(showMarkers: false);
				}
			}
			EndTheGame(success: true);
		}
	}
}
