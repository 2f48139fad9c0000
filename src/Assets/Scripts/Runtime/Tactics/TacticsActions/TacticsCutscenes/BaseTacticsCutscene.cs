/*
 * Runs a scripted battlefield scene. Play moves the camera to a set point, starts the timeline and
 * the animator's action state, and can ramp the sniper zoom in. It then waits for PlayScene and
 * for OnAnimationEnded to set finished, turns a group of cells and edges on, refreshes fog of war,
 * zooms back out and releases the camera. LoadState restores the scene without playing it by
 * forcing the initial or final animator state. The static Playing flag is shared by every
 * cutscene: Play sets it, and the end of Play, LoadState and OnDestroy clear it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

public class BaseTacticsCutscene : MonoBehaviour
{
	public static bool Playing { get; set; }

	public virtual void LoadState(Battle battle, int cellToggleGroupId, bool cutscenePlayed)
	{
		// Dropping subscribers and marking finished lets a Play coroutine that is still waiting
		// pass its WaitUntil.
		this.OnCutsceneEvent = null;
		BaseTacticsCutscene.Playing = false;
		this.finished = true;
		this.Timeline.Stop();
		base.StopAllCoroutines();
		// The object is turned off and on before an animator state is forced below.
		base.gameObject.SetActive(false);
		base.gameObject.SetActive(true);
		if (cutscenePlayed)
		{
			this.Animator.Play(BaseTacticsCutscene.finalStateHash);
		}
		else
		{
			this.Animator.Play(BaseTacticsCutscene.initialStateHash);
		}
		// A group id of -1 means no cells to change: cells are turned on once the scene has played
		// and off while it hasn't.
		if (cellToggleGroupId != -1)
		{
			this.ToggleCells(battle, cellToggleGroupId, cutscenePlayed);
		}
	}

	public IEnumerator Play(Battle battle, int cellToggleGroupId = -1, Action callback = null)
	{
		this.finished = false;
		BaseTacticsCutscene.Playing = true;
		this.SetCameraToCutscene(battle, false, 0.1f);
		this.Timeline.Play();
		this.Animator.Play(BaseTacticsCutscene.actionStateHash);
		// Both zoom loops share this value, so the zoom-out ramp starts where the zoom-in ramp
		// ended. At 60 fps each frame adds about 0.0167, so each ramp takes about one second,
		// eased by SmoothStep.
		float zoomProgress = 0f;
		if (this.DoZoom)
		{
			while (battle.CameraController.SniperZoomLevel < 1f)
			{
				zoomProgress = Mathf.Clamp01(zoomProgress + Time.deltaTime);
				battle.CameraController.SniperZoomLevel = Mathf.SmoothStep(0f, 1f, zoomProgress);
				yield return null;
			}
			// The level is pinned to exactly 1 after the loop.
			battle.CameraController.SniperZoomLevel = 1f;
		}
		yield return this.PlayScene();
		// Only OnAnimationEnded or LoadState sets finished, so without one of them this coroutine
		// waits forever.
		yield return new WaitUntil(() => this.finished);
		this.ToggleCells(battle, cellToggleGroupId, true);
		if (this.DoZoom)
		{
			while (battle.CameraController.SniperZoomLevel > 0f)
			{
				zoomProgress = Mathf.Clamp01(zoomProgress - Time.deltaTime);
				battle.CameraController.SniperZoomLevel = Mathf.SmoothStep(0f, 1f, zoomProgress);
				yield return null;
			}
			battle.CameraController.SniperZoomLevel = 0f;
		}
		this.ReleaseCamera(battle);
		BaseTacticsCutscene.Playing = false;
		// The callback runs only after the camera has been released and Playing has been cleared.
		if (callback != null)
		{
			callback();
		}
		yield break;
	}

	private void ToggleCells(Battle battle, int groupId, bool toggle)
	{
		if (toggle)
		{
			battle.Battleground.TurnOnToggledCellsAndEdges(groupId);
		}
		else
		{
			battle.Battleground.TurnOffToggledCellsAndEdges(groupId);
		}
		// Fog is recomputed after every toggle because the set of active cells has changed.
		battle.Battleground.FogOfWar.UpdateFogOfWarEverywhere();
	}

	protected void SetCameraToCutscene(Battle battle, bool immediately = false, float smoothTime = 0.1f)
	{
		base.gameObject.SetActive(true);
		if (immediately)
		{
			// An immediate move snaps the camera after 0.01 s and then also sets a smooth target;
			// otherwise only a smooth move is scheduled after 0.1 s.
			CoroutineScheduler.Invoke(delegate()
			{
				battle.CameraController.SetTargetImmediate(this.CameraPosition, Vector2.zero);
				battle.CameraController.SetTarget(this.CameraPosition, Vector2.zero, false, delegate()
				{
				}, smoothTime);
			}, 0.01f);
			return;
		}
		CoroutineScheduler.Invoke(delegate()
		{
			battle.CameraController.SetTarget(this.CameraPosition, Vector2.zero, false, delegate()
			{
			}, smoothTime);
		}, 0.1f);
	}

	protected void ReleaseCamera(Battle battle)
	{
		battle.CameraController.ResetTarget();
	}

	/// <summary>
	/// Subclasses override this to add scene logic. The base version returns at once, so Play goes
	/// straight to waiting on finished.
	/// </summary>
	protected virtual IEnumerator PlayScene()
	{
		yield break;
	}

	public virtual void OnAnimationEnded()
	{
		this.finished = true;
	}

	/// <summary>
	/// Forwards animation event ids to subscribers and does nothing when there are none.
	/// </summary>
	public void OnAnimationEvent(int eventId)
	{
		if (this.OnCutsceneEvent != null)
		{
			this.OnCutsceneEvent(eventId);
		}
	}

	private void OnDestroy()
	{
		// This keeps the shared flag from staying true if the object is destroyed during a scene.
		BaseTacticsCutscene.Playing = false;
	}

	[SerializeField]
	protected Animator Animator;

	[SerializeField]
	private PlayableDirector Timeline;

	[SerializeField]
	private Transform CameraPosition;

	[SerializeField]
	private bool DoZoom;

	/// <summary>
	/// LoadState clears this delegate, so subscribers must attach again after each load.
	/// </summary>
	public Action<int> OnCutsceneEvent;

	private bool finished;

	/// <summary>
	/// These hashes name the three animator states that LoadState and Play jump to.
	/// </summary>
	private static readonly int initialStateHash = Animator.StringToHash("InitialState");

	private static readonly int finalStateHash = Animator.StringToHash("FinalState");

	private static readonly int actionStateHash = Animator.StringToHash("ActionState");
}
