/*
 * Loads levels by name with at most one load at a time. It fades out, saves when a checkpoint is
 * given, then lets the scene that was loading in the background activate. Scenes listed as asset
 * bundle scenes load with the shared tactics bundle; other scenes load directly and afterwards
 * schedule the scene bundles to unload. Helpers choose the level for a new game or a saved state.
 */
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Time = UnityEngine.Time;
using UnityEngine;

public class GameLevelManager
{
	private static Stopwatch stopWatch;

	public static bool IsLoading { get; private set; }

	static GameLevelManager()
	{
		stopWatch = new Stopwatch();
	}

	/// <summary>
	/// The name is lowercased before the bundle lookup, so "Bank" matches a "bank" entry.
	/// Time.timeScale is reset to 1 so any debug slow-motion or fast-forward is cleared first.
	/// </summary>
	public static void LoadLevel(string levelName, CheckpointTypes checkpoint = CheckpointTypes.None, Action beforeLoadCallback = null)
	{
		if (IsLoading)
		{
			Debug.LogError("Still loading a scene, cannot start loading: " + levelName);
			return;
		}

		IsLoading = true;
		stopWatch.Restart();

		Time.timeScale = 1f;

		AssetBundleLoadSceneAsyncOperation asyncOp = null;
		var shouldUnloadTacticsSceneBundle = false;
		if (GameAssetBundleManager.AssetBundleScenes.Contains(levelName.ToLower()))
		{
			GameAssetBundleManager.LoadAssetBundle(AssetCategory.TacticsShared);
			asyncOp = GameAssetBundleManager.LoadSceneAsync(levelName);
			ScreenFade.ToggleCarAnimation(true);
		}
		else
		{
			shouldUnloadTacticsSceneBundle = true;
			asyncOp = AssetBundleLoadSceneAsyncOperation.LoadDirectly(levelName);
		}

		asyncOp.completed += (_) =>
		{
			stopWatch.Stop();
			Debug.Log($"======================= loaded the level in: {stopWatch.Elapsed.TotalSeconds} seconds");
		};

		// Activation is allowed only after the fade-out and any checkpoint save finish, with
		// beforeLoadCallback run just before. IsLoading is cleared at that point, before the scene
		// itself has finished loading.
		ScreenFade.FadeOut(() =>
		{
			SaveIfCheckpoint(checkpoint, () =>
			{
				beforeLoadCallback?.Invoke();
				InputManager.CurrentMapCategory = InputMapCategories.Default;
				asyncOp.AllowSceneActivation = true;
				CustomCursor.FadeIn();
				if (shouldUnloadTacticsSceneBundle)
				{
					CoroutineScheduler.RunCoroutine(UnloadTacticsBundles());
				}
				IsLoading = false;
			});
		});
	}

	/// <summary>
	/// Waits until no level load or async bundle load is running, plus one frame, then unloads
	/// every scene bundle. It then waits for the same condition again.
	/// </summary>
	private static IEnumerator UnloadTacticsBundles()
	{
		yield return new WaitWhile(() => { return IsLoading || GameAssetBundleManager.DoingAsyncLoad; });
		yield return null;
		GameAssetBundleManager.UnloadAllSceneBundles();
		yield return new WaitWhile(() => { return IsLoading || GameAssetBundleManager.DoingAsyncLoad; });
		yield return null;
	}

	/// <summary>
	/// With None the callback runs at once. Otherwise the game is saved first, and the callback
	/// runs whether the save succeeded or not.
	/// </summary>
	private static void SaveIfCheckpoint(CheckpointTypes checkpoint, Action callback)
	{
		if (checkpoint == CheckpointTypes.None)
		{
			callback();
			return;
		}

		GameSaveManager.SaveGame(null, null, false, false, (bool success) =>
		{
			callback();
		});
	}

	/// <summary>
	/// The new GameState is built in the before-load callback, after the fade-out and just before
	/// the Bank scene activates.
	/// </summary>
	public static void LoadNewGame(GameDifficulties difficulty)
	{
		LoadLevel("Bank", CheckpointTypes.None, () =>
		{
			GameManager.NewGame(difficulty);
		});
	}

	/// <summary>
	/// Goes to RiptonMap when there is no tactics location or the tactics mission is finished.
	/// Otherwise the saved tactics Id is used as the scene name.
	/// </summary>
	public static void LoadGameLevel(GameState state)
	{
		if (state.Tactics.Location == RiptonMapLocations.None || state.Tactics.IsFinished)
		{
			LoadLevel("RiptonMap", CheckpointTypes.None, null);
		}
		else
		{
			LoadLevel(state.Tactics.Id, CheckpointTypes.None, null);
		}
	}
}
