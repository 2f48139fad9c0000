/*
 * Runs the snowy photo studio mission, which starts with the alarm raised for everyone and wins
 * when all enemies are caught. Each enemy phase, PreEnemyCoroutine plays the first cutscene whose
 * flag is unset and activates the matching wave, so waves 0, 1 and 2 arrive on the first three
 * enemy phases. LoadFromState restores each cutscene from its flag, and a one-time message appears
 * once two or more player units are dead.
 */
using System.Collections;

public class PhotoStudioSnowyMission : BaseTacticsMissionWithState<PhotoStudioSnowyMissionState>
{
	/// <summary>
	/// Slot i holds the cutscene for reinforcement wave i.
	/// </summary>
	private BaseTacticsCutscene[] reinforcementCutscenes = new BaseTacticsCutscene[3];

	public override RiptonMapLocations Location => RiptonMapLocations.PhotoStudioSnowy;

	protected override bool WinIfAllEnemiesCaught => true;

	public override void Initialize(Battle battle)
	{
		base.Initialize(battle);
		battle.PhaseController.RaiseAlarmForAll();
		LoadCutscene("PhotoStudioSnowyCutscene1", delegate(BaseTacticsCutscene c)
		{
			reinforcementCutscenes[0] = c;
		});
		LoadCutscene("PhotoStudioSnowyCutscene2", delegate(BaseTacticsCutscene c)
		{
			reinforcementCutscenes[1] = c;
		});
		LoadCutscene("PhotoStudioSnowyCutscene3", delegate(BaseTacticsCutscene c)
		{
			reinforcementCutscenes[2] = c;
		});
	}

	public override void LoadFromState(TacticsSaveState state)
	{
		base.LoadFromState(state);
		reinforcementCutscenes[0].LoadState(battle, 0, base.State.Reinforcemet1Arrived);
		reinforcementCutscenes[1].LoadState(battle, 1, base.State.Reinforcemet2Arrived);
		reinforcementCutscenes[2].LoadState(battle, 2, base.State.Reinforcemet3Arrived);
	}

	protected override void OnCheckMissionState()
	{
		// Shown once, when at least two player units are dead.
		if (!base.State.MassacarMessageShown && battle.PhaseController.PlayerPhase.NumDead >= 2)
		{
			base.State.MassacarMessageShown = true;
			BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("PhotoStudioSnowy_DispatchMessage1"));
		}
		base.OnCheckMissionState();
	}

	public override IEnumerator PreEnemyCoroutine()
	{
		// Each flag is set before its cutscene plays, and yield break limits each call to one
		// wave.
		if (!base.State.Reinforcemet1Arrived)
		{
			base.State.Reinforcemet1Arrived = true;
			yield return reinforcementCutscenes[0].Play(battle, 0);
			battle.PhaseController.EnemyPhase.ActivateInactiveEnemies(0);
			yield break;
		}
		if (!base.State.Reinforcemet2Arrived)
		{
			base.State.Reinforcemet2Arrived = true;
			yield return reinforcementCutscenes[1].Play(battle, 1);
			battle.PhaseController.EnemyPhase.ActivateInactiveEnemies(1);
			yield break;
		}
		if (!base.State.Reinforcemet3Arrived)
		{
			base.State.Reinforcemet3Arrived = true;
			yield return reinforcementCutscenes[2].Play(battle, 2);
			battle.PhaseController.EnemyPhase.ActivateInactiveEnemies(2);
		}
	}
}
