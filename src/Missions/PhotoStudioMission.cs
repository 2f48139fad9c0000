/*
 * Runs the photo studio mission, where reinforcements are scheduled by the alarm. The first alarm
 * sets ReinforcementTurn three turns ahead. On that turn PreEnemyCoroutine plays the cutscene, and
 * waves 0, 1 and 2 of inactive enemies activate on three consecutive turns. Catching every enemy
 * wins, and inactive enemies count toward that only once the alarm is raised.
 */
using System;
using System.Collections;

public class PhotoStudioMission : BaseTacticsMissionWithState<PhotoStudioMissionState>
{
	public override RiptonMapLocations Location => RiptonMapLocations.PhotoStudio;

	protected override bool CountInactiveEnemies => battle.PhaseController.AlarmIsRaised;

	protected override bool WinIfAllEnemiesCaught => true;

	private BaseTacticsCutscene cutscene;

	public override void Initialize(Battle battle)
	{
		base.Initialize(battle);
		// -1 means no reinforcements are scheduled, and PreEnemyCoroutine stops early.
		base.State.ReinforcementTurn = -1;
		LoadCutscene("PhotostudioCutscene", delegate(BaseTacticsCutscene c)
		{
			cutscene = c;
		});
	}

	public override IEnumerator PreEnemyCoroutine()
	{
		if (battle.PhaseController.TurnNumber == base.State.ReinforcementTurn)
		{
			yield return cutscene.Play(battle, 0, delegate
			{
				base.State.CutscenePlayed = true;
			});
		}
		if (base.State.ReinforcementTurn == -1)
		{
			yield break;
		}
		// For example, an alarm on turn 4 sets turn 7; turns 7, 8 and 9 give waves 0, 1 and 2, and
		// turn 10 gives 3, which activates nothing.
		int waveNumber = battle.PhaseController.TurnNumber - base.State.ReinforcementTurn;
		if (waveNumber >= 0 && waveNumber < 3)
		{
			battle.PhaseController.EnemyPhase.ActivateInactiveEnemies(waveNumber);
		}
	}

	public override void LoadFromState(TacticsSaveState state)
	{
		base.LoadFromState(state);
		// Restores the cutscene according to whether it had already played.
		cutscene.LoadState(battle, 0, base.State.CutscenePlayed);
	}

	protected override void OnAlarm(Enemy enemy, Action callback)
	{
		// Later alarms keep the first schedule.
		if (base.State.ReinforcementTurn == -1)
		{
			base.State.ReinforcementTurn = battle.PhaseController.TurnNumber + 3;
		}
		DoAlarmMessage(callback);
	}

	private void DoAlarmMessage(Action callback)
	{
		if (!base.State.AlarmMessageShown)
		{
			base.State.AlarmMessageShown = true;
			BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("PhotoStudio_DispatchMessage1"), callback);
		}
		else
		{
			callback();
		}
	}
}
