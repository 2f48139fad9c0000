/*
 * Runs the estate mission. Initialize finds the mission actors and loads two reinforcement
 * cutscenes through callbacks that set fields used later. OnCheckMissionState, OnLootCollected and
 * OnCivilianUncovered turn game events into objective results. PreEnemyCoroutine plays the hostage
 * and reinforcement cutscenes before the enemy phase. Progress is kept in EstateMissionState, and
 * LoadFromState uses it to restore the boat, the special safe zone and the cutscene flags.
 * UpdateMissionSuccess wins the mission once the leader has been caught and the documents
 * collected; the mission is lost if the leader dies before being caught.
 */
using System;
using System.Collections;
using UnityEngine;

public class EstateMission : BaseTacticsMissionWithState<EstateMissionState>
{
	/// <summary>
	/// Turn on which PreEnemyCoroutine plays the second reinforcement cutscene, activates inactive
	/// enemy group 2 and shows the second dispatch message.
	/// </summary>
	[SerializeField] public int CrazyGuysTurn = 5;
	/// <summary>
	/// Turn for the first reinforcement cutscene. OnCheckMissionState shows the dispatch warning
	/// five turns earlier, which is turn 32 with the default value of 37.
	/// </summary>
	[SerializeField] public int CutsceneTurn = 37;

	/// <summary>
	/// Loot id that completes Main1. The last line of OnLootCollected also tests loot ids against
	/// this string.
	/// </summary>
	private readonly string documentIds = "DOCUMENTS1";
	private const string harmonicaLootId = "LOOT_HARMONICA";
	private const string contract1EvidenceLootId = "LOOT_EVIDENCE";

	[SerializeField]
	private EstateBoatCutscene Boat;

	[SerializeField]
	private EstateHostageCutscene HostageCutscene;

	/// <summary>
	/// Civilian standing at grid cell (85, 75), looked up only when Contract2 has been accepted.
	/// While it is null, the Contract2 checks and the hostage cutscene are skipped.
	/// </summary>
	private Civilian constructionHostage;
	/// <summary>
	/// Hostage whose Id is "Contract4". If several hostages match, the last one in the list is
	/// kept.
	/// </summary>
	private Hostage contract4Hostage;

	private TacticsCutscene reinforcementCutscene;
	private TacticsCutscene reinforcementCutscene2;

	public override RiptonMapLocations Location
	{
		get { return RiptonMapLocations.Estate; }
	}

	/// <summary>
	/// Returning false means catching the leader does not end the mission. Here a catch only marks
	/// Main2, and UpdateMissionSuccess also requires the documents.
	/// </summary>
	protected override bool CaughtLeaderIsWin
	{
		get { return false; }
	}

	public override void Initialize(Battle battle)
	{
		base.Initialize(battle);

		// Both callbacks cast the loaded cutscene to TacticsCutscene and store it;
		// PreEnemyCoroutine and LoadFromState use these fields.
		LoadCutscene("Level3Cutscene", c => reinforcementCutscene = c as TacticsCutscene);
		LoadCutscene("Level3Cutscene2", c => reinforcementCutscene2 = c as TacticsCutscene);

		if (GameManager.State.Tactics.HasAcceptedContract(Contracts.Contract2))
		{
			foreach (Civilian civilian in battle.Battleground.Civilians)
			{
				if (civilian.GridX == 85 && civilian.GridY == 75)
				{
					constructionHostage = civilian;
					break;
				}
			}

			if (constructionHostage != null)
			{
				HostageCutscene.Initialize(battle, constructionHostage);
			}
		}

		foreach (Hostage hostage in battle.Battleground.Hostages)
		{
			if (hostage.Id == "Contract4")
			{
				contract4Hostage = hostage;
			}
		}

		// Calls MakeGroupsOpponets once for each group index from 0 to 99, each time paired with
		// 100.
		for (int a = 0; a < 100; a++)
		{
			battle.PhaseController.EnemyPhase.MakeGroupsOpponets(100, a);
		}

		Boat.Initialize(battle);

		GiveContractItem(Contracts.Contract1, TacticsItems.Key);
	}


	public override void OnGameStart()
	{
		DoZoomOutTutorial(null);
	}

	public override void OnPlayerTurnStarted()
	{
		// The boat leaves at most once: only when its contract was accepted and group 15 is
		// alarmed. BoatLeft is set first so later turns skip this block, and input stays disabled
		// until the leave animation calls back.
		if (Boat.AcceptedContract && !State.BoatLeft && battle.PhaseController.AlarmedGroups.Contains(15))
		{
			State.BoatLeft = true;
			battle.InputManager.DisableInputAndVisualization();
			
			Boat.PlayBoatLeave(() =>
			{
				battle.InputManager.ResumeInputAndVisualization();
			});
		}
	}

	/// <summary>
	/// The tutorial is shown once per saved settings, because the flag is saved before the window
	/// opens. When it was already shown, the callback runs at once. A gamepad on Switch gets its
	/// own picture id but uses the shared controller text id.
	/// </summary>
	private void DoZoomOutTutorial(Action callback)
	{
		if (GameSettings.Current.Tutorial.ZoomTutorial)
		{
			if (callback != null)
				callback();

			return;
		}

		GameSettings.Current.Tutorial.ZoomTutorial = true;
		GameSettings.Current.Save();

		if (InputManager.UsingGamepad)
		{
			if (Application.platform == RuntimePlatform.Switch)
			{
				BaseWindowSingleton<TutorialWithPictureWindow>.Instance.ShowSingle("Tutorial_ZoomOutControllerSwitch", "Tutorial_ZoomOutController", callback);
			}
			else
			{
				BaseWindowSingleton<TutorialWithPictureWindow>.Instance.ShowSingle("Tutorial_ZoomOutController", "Tutorial_ZoomOutController", callback);
			}
		}
		else
		{
			BaseWindowSingleton<TutorialWithPictureWindow>.Instance.ShowSingle("Tutorial_ZoomOutPC", "Tutorial_ZoomOutPC", callback);
		}
	}

	public override bool IsMissionObject(GameObject obj)
	{
		return obj == Boat.gameObject || obj == HostageCutscene.gameObject;
	}

	private void UpdateTrunkUnlock()
	{
		if (State.TrunkKeyCollected)
		{
			var trunkLootable = battle.Battleground.GetLootableById("123111");
			if (trunkLootable != null) trunkLootable.IsActive = true;
		}
	}

	protected override void OnCheckMissionState()
	{
		base.OnCheckMissionState();

		// The test is equality, so the warning only appears if the check runs on exactly that
		// turn; the flag stops it repeating within that turn.
		if (battle.PhaseController.TurnNumber == CutsceneTurn - 5 && !State.ReinforcementWarningShown)
		{
			State.ReinforcementWarningShown = true;
			BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("Estate_DispatchMessage1"), null);
		}

		// After the leader is caught, GotMrRed stops these checks, so a later death no longer
		// loses the mission.
		if (!State.GotMrRed)
		{
			Enemy target = battle.PhaseController.EnemyPhase.Leader;
			if (target.IsDead)
			{
				EndTheGame(false);
				return;
			}
			else
			{
				// On Hard the leader counts as caught only once in a safe zone; on other
				// difficulties being arrested is enough.
				bool Caught = GameManager.State.Difficulty == GameDifficulties.Hard ? target.IsInSafeZone : target.IsArrested;
				if ( Caught)
				{
					State.GotMrRed = true;
					MarkObjectiveSuccessful(ObjectiveTypes.Main2);
					UpdateMissionSuccess();
				}
			}
		}

		// Contract2 is judged only while its status is still NoteCompleted, so a result is marked
		// once and then left alone.
		if (constructionHostage != null && GetObjectiveStatus(ObjectiveTypes.Contract2) == ObjectiveStates.NoteCompleted)
		{
			// Records the first pickup; after it, PreEnemyCoroutine no longer offers the hostage
			// cutscene.
			if (!State.PickedUpHostage && constructionHostage.IsBeingCarried)
			{
				State.PickedUpHostage = true;
			}

			if (constructionHostage.IsDead)
			{
				MarkObjectiveFailed(ObjectiveTypes.Contract2);
			}
			else if (constructionHostage.IsInSafeZone)
			{
				MarkObjectiveSuccessful(ObjectiveTypes.Contract2);
			}
		}

		if (contract4Hostage != null && contract4Hostage.IsSaved)
		{
			MarkObjectiveSuccessful(ObjectiveTypes.Contract4);
		}
	}

	/// <summary>
	/// Returns false for the three contract loot ids. Any other id falls through to the substring
	/// test at the end; the documents id also falls through after marking Main1.
	/// </summary>
	public override bool OnLootCollected(TacticsLootable loot)
	{
		if (loot.Data.Id == this.documentIds)
		{
			State.GotDocuments = true;

			MarkObjectiveSuccessful(ObjectiveTypes.Main1);
			UpdateMissionSuccess();
		}

		if (loot.Data.Id == "Estate_Contract5Loot")
		{
			MarkObjectiveSuccessful(ObjectiveTypes.Contract5);
            return false;
        }

		if (loot.Data.Id == harmonicaLootId)
		{
			MarkObjectiveSuccessful(ObjectiveTypes.Contract3);
			return false;
		}

		if (loot.Data.Id == contract1EvidenceLootId)
		{
			MarkObjectiveSuccessful(ObjectiveTypes.Contract1);
			return false;
		}

		// This calls string.Contains on the documentIds value, so the result is false for any id
		// that appears inside "DOCUMENTS1", including that id itself.
		return !documentIds.Contains(loot.Data.Id);
    }

	public override IEnumerator PreEnemyCoroutine()
	{
		// The hostage cutscene needs a hostage who is still alive and not yet picked up, plus
		// either group 16 alarmed or the alarm raised for everyone.
		if (constructionHostage != null && !State.PickedUpHostage && !constructionHostage.IsDead)
		{
			if (battle.PhaseController.AlarmedGroups.Contains(16) || battle.PhaseController.AlarmIsRaisedForAll)
			{
				State.HostageCutscenePlayed = true;
				yield return HostageCutscene.Play();
			}
		}

		if (battle.PhaseController.TurnNumber == CutsceneTurn)
		{
			// During playback, the cutscene event activates inactive group 0; group 1 is activated
			// only after the cutscene finishes.
			reinforcementCutscene.OnCutsceneEvent = e => battle.PhaseController.EnemyPhase.ActivateInactiveEnemies(0);
			yield return reinforcementCutscene.Play(battle, 0, () => State.CutscenePlayed = true);

			battle.PhaseController.EnemyPhase.ActivateInactiveEnemies(1);
		}

		if (battle.PhaseController.TurnNumber == CrazyGuysTurn)
		{
			yield return reinforcementCutscene2.Play(battle, 0, () => State.Cutscene2Played = true);

			// The newly activated group 2 enemies are made visible at once, so the player sees
			// them arrive.
			foreach (Enemy enemy in battle.PhaseController.EnemyPhase.ActivateInactiveEnemies(2))
			{
				enemy.OverrideVisibility(true);
			}

			yield return new WaitForSeconds(1f);

			BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("Estate_DispatchMessage2"), null);

			// Holds the coroutine until every dispatch window is closed, so the enemy phase starts
			// only after the message has been read.
			yield return new WaitWhile(() => BaseWindowSingleton<DispatchMessageWindow>.AnyIsOpen);
		}
	}

	/// <summary>
	/// Only the first uncovered civilian counts; the flag makes every later call return at once.
	/// </summary>
	public override void OnCivilianUncovered(Civilian civilian)
	{
		if (State.OpenedDentistClue)
			return;

		State.OpenedDentistClue = true;
		MarkObjectiveSuccessful(ObjectiveTypes.Contract1);

		ShortNotesPanel.instance.ScheduleNote("Found some loot");
		battle.PhaseController.PlayerPhase.CollectedLoot.Add("Some loot");
	}

	public override void LoadFromState(TacticsSaveState state)
	{
		base.LoadFromState(state);
		Boat.LoadState(State.BoatLeft);

		// The special safe zone can be used only while the boat is still there and its contract
		// was accepted.
		battle.Battleground.CanUseSpecialSafeZone = !State.BoatLeft && Boat.AcceptedContract;

		reinforcementCutscene.LoadState(battle, 0, State.CutscenePlayed);
		HostageCutscene.LoadState(battle, -1, State.HostageCutscenePlayed);
		reinforcementCutscene2.LoadState(battle, -1, State.Cutscene2Played);
	}

	private void UpdateMissionSuccess()
	{
		if (State.GotMrRed && State.GotDocuments)
		{
			EndTheGame(true);
		}
	}
}

/// <summary>
/// Mission flags saved with the game and read back by LoadFromState; each is set once and never
/// cleared by the mission.
/// </summary>
public class EstateMissionState : BaseTacticsMissionState
{
	public bool BoatLeft { get; set; }
	public bool GotMrRed { get; set; }
	public bool GotDocuments { get; set; }
	public bool OpenedDentistClue { get; set; }
	public bool TrunkKeyCollected { get; set; }
	public bool CutscenePlayed { get; set; }
	public bool Cutscene2Played { get; set; }
	public bool PickedUpHostage { get; set; }
	public bool HostageCutscenePlayed { get; set; }
	public bool ReinforcementWarningShown { get; set; }
}
