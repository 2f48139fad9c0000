/*
 * Plays train cutscenes through Animator triggers. Each Play method stores a completion in the
 * callback field; OnAnimationEnded runs it once, clears it, releases the camera, stops the shake
 * and restores room visuals. While playingTrain is set, LateUpdate applies TrainCameraShake every
 * frame. The train stop completion continues in TrainStopCoroutine, which reveals the map,
 * activates enemies, scripts two shooters, waits for civilians to flee and then calls the caller
 * back. Initialize must supply battle before anything else runs.
 */
using System;
using System.Collections;
using UnityEngine;

public class RailwayCutscene : BaseTacticsCutscene
{
	[SerializeField]
	private AudioSource StopSound;

	[SerializeField]
	private AudioSource MissSound;

	[SerializeField]
	private Vector3 TrainCameraShake = Vector3.zero;

	private Battle battle;

	private bool playingTrain;

	/// <summary>
	/// Completion for the running animation, run and cleared by OnAnimationEnded.
	/// </summary>
	private Action callback;

	public void Initialize(Battle battle)
	{
		this.battle = battle;
	}

	public void PlayTrainStop(Action callback)
	{
		StopSound.outputAudioMixerGroup = SoundEffectManager.FXAudioChannel;
		StopSound.Play();
		Animator.SetTrigger("PlayTrainStop");
		SetCameraToCutscene(battle);
		playingTrain = true;
		BaseTacticsCutscene.Playing = true;
		OverrideRooms();
		// The caller's callback runs only after TrainStopCoroutine finishes, and Playing stays
		// true until then.
		this.callback = delegate
		{
			playingTrain = false;
			StartCoroutine(TrainStopCoroutine(callback));
		};
	}

	private IEnumerator TrainStopCoroutine(Action callback)
	{
		battle.Battleground.TurnOffToggledCellsAndEdges();
		battle.Battleground.FogOfWar.UpdateFogOfWarEverywhere();
		battle.CameraController.ClearLimits();
		battle.PhaseController.EnemyPhase.ActivateInactiveEnemies();
		battle.PhaseController.RaiseAlarmForGroup(3);
		foreach (Enemy enemy in battle.Battleground.Enemies)
		{
			if (enemy.Behavior != EnemyBehaviors.Civilian)
			{
				enemy.SetToAlerted();
			}
		}
		// Scripted shooters stand at fixed cells (40,48) and (43,48) and move to (40,46) and
		// (42,46). Each stays forced visible until its gunshot animation completes.
		Enemy firstShooter = battle.Battleground.GetObjectInCell(40, 48) as Enemy;
		firstShooter.OverrideVisibility(true);
		firstShooter.ActionPoints = 2;
		yield return firstShooter.MoveToPositionSimple(40, 46);
		firstShooter.PlayGunshotAnimation(delegate
		{
			firstShooter.OverrideVisibility(null);
		});
		Enemy secondShooter = battle.Battleground.GetObjectInCell(43, 48) as Enemy;
		secondShooter.OverrideVisibility(true);
		secondShooter.ActionPoints = 2;
		yield return secondShooter.MoveToPositionSimple(42, 46);
		secondShooter.PlayGunshotAnimation(delegate
		{
			secondShooter.OverrideVisibility(null);
		});
		yield return new WaitForSeconds(1f);
		bool cameraTargetSet = false;
		// Civilians able to run (active, conscious, not frozen, torso unhurt, legs fine) start
		// escaping. The camera follows the first one found, and their own coroutines are stopped
		// first.
		for (int i = 0; i < battle.PhaseController.EnemyPhase.UnitsCount; i++)
		{
			Enemy civilian = battle.PhaseController.EnemyPhase[i] as Enemy;
			if (civilian.IsActiveOnGround && civilian.IsConscious && civilian.FreezeTurns <= 0 && civilian.Injury != InjuryBodyParts.Torso && civilian.LegsIsAlright && civilian.Behavior == EnemyBehaviors.Civilian)
			{
				if (!cameraTargetSet)
				{
					cameraTargetSet = true;
					battle.CameraController.SetTarget(civilian.transform, Vector2.zero, autoReset: false);
				}
				civilian.OverrideVisibility(true);
				civilian.StopAllCoroutines();
				StartCoroutine(civilian.EscapeCoroutine());
			}
		}
		// The filter is checked again here, and the cutscene waits until each civilian still
		// passing it has disappeared.
		for (int j = 0; j < battle.PhaseController.EnemyPhase.UnitsCount; j++)
		{
			Enemy civilian = battle.PhaseController.EnemyPhase[j] as Enemy;
			if (civilian.IsActiveOnGround && civilian.IsConscious && civilian.FreezeTurns <= 0 && civilian.Injury != InjuryBodyParts.Torso && civilian.LegsIsAlright && civilian.Behavior == EnemyBehaviors.Civilian)
			{
				while (!civilian.Disappeared)
				{
					yield return null;
				}
			}
		}
		battle.CameraController.ResetTarget();
		BaseTacticsCutscene.Playing = false;
		callback();
	}

	public void PlayTrainMiss(Action callback)
	{
		MissSound.outputAudioMixerGroup = SoundEffectManager.FXAudioChannel;
		MissSound.Play();
		playingTrain = true;
		BaseTacticsCutscene.Playing = true;
		OverrideRooms();
		// Unlike the train stop, this completion clears Playing as soon as the animation ends.
		this.callback = delegate
		{
			playingTrain = false;
			BaseTacticsCutscene.Playing = false;
			callback?.Invoke();
		};
		base.gameObject.SetActive(value: true);
		SetCameraToCutscene(battle);
		Animator.SetTrigger("PlayTrainMiss");
	}

	public void PlayEnemyEscape(Action callback)
	{
		BaseTacticsCutscene.Playing = true;
		// At the end of the animation, wave 1 of the inactive enemies is activated. No rooms are
		// overridden and no shake is set.
		this.callback = delegate
		{
			battle.PhaseController.EnemyPhase.ActivateInactiveEnemies(1);
			BaseTacticsCutscene.Playing = false;
			callback?.Invoke();
		};
		base.gameObject.SetActive(value: true);
		SetCameraToCutscene(battle);
		Animator.SetTrigger("PlayEscape");
	}

	/// <summary>
	/// Jumps straight to the train's end state, cancelling sounds and running coroutines. Toggled
	/// cells and edges are turned off, as in the train stop, while HideTrain turns them back on.
	/// </summary>
	public void PutTrainOnStation()
	{
		StopSound.Stop();
		MissSound.Stop();
		StopAllCoroutines();
		battle.Battleground.TurnOffToggledCellsAndEdges();
		base.gameObject.SetActive(value: true);
		Animator.SetTrigger("TrainOnStation");
		playingTrain = false;
		BaseTacticsCutscene.Playing = false;
	}

	public void HideTrain()
	{
		StopSound.Stop();
		MissSound.Stop();
		StopAllCoroutines();
		battle.Battleground.TurnOnToggledCellsAndEdges();
		base.gameObject.SetActive(value: true);
		Animator.SetTrigger("HideTrain");
		playingTrain = false;
		BaseTacticsCutscene.Playing = false;
	}

	public void ShowRedLights()
	{
		Animator.SetTrigger("RedLights");
	}

	public override void OnAnimationEnded()
	{
		ReleaseCamera(battle);
		callback?.Invoke();
		// Cleared after the call, so a repeated end event does not run the completion twice.
		callback = null;
		battle.CameraController.ShakePower = Vector3.zero;
		playingTrain = false;
		ResetRooms();
	}

	private void LateUpdate()
	{
		if (playingTrain)
		{
			battle.CameraController.ShakePower = TrainCameraShake;
		}
	}

	/// <summary>
	/// Fixed room ids 11 to 14, which ResetRooms restores when the animation ends.
	/// </summary>
	private void OverrideRooms()
	{
		battle.Battleground.OverrideRoomVisuals(11);
		battle.Battleground.OverrideRoomVisuals(12);
		battle.Battleground.OverrideRoomVisuals(13);
		battle.Battleground.OverrideRoomVisuals(14);
	}

	private void ResetRooms()
	{
		battle.Battleground.ResetRoomVisuals(11);
		battle.Battleground.ResetRoomVisuals(12);
		battle.Battleground.ResetRoomVisuals(13);
		battle.Battleground.ResetRoomVisuals(14);
	}
}
