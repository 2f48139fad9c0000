/*
 * Loads game assets from Unity asset bundles in the streaming assets folder, with one bundle file
 * per category, named after it. A bundle is opened on first need, either synchronously or by
 * coroutine, and stays cached in a static dictionary until unloaded. Asynchronous bundle and asset
 * loads are counted so that DoingAsyncLoad and WaitWhileLoading can tell when all pending loads
 * have finished. Story scenes and tactics levels have helpers that open and close their own
 * bundles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

// Each AssetCategory is one asset bundle, kept open once loaded.
public static class GameAssetBundleManager
{
	// Levels whose scene ships in an asset bundle: the tactics missions.
	public static readonly List<string> AssetBundleScenes = new List<string>
	{
		"bank", "railways", "estate", "photostudio", "photostudiosnowy", "bigrift", "airport", "bookstore",
		"constructionsite", "mines", "mall", "trailerpark", "casino", "finalmission", "hordemode"
	};

	// The bundles a tactics level uses; unloaded when leaving the tactics levels.
	private static readonly AssetCategory[] SceneBundles = { AssetCategory.Tactics, AssetCategory.TacticsShared };

	/// <summary>
	/// An entry is added only when a bundle actually opened, so a missing file is tried again on
	/// each later request.
	/// </summary>
	private static readonly Dictionary<AssetCategory, AssetBundle> bundles = new Dictionary<AssetCategory, AssetBundle>();
	private static readonly List<AssetBundleLoadAssetOperation> assetLoads = new List<AssetBundleLoadAssetOperation>();
	/// <summary>
	/// The number of LoadAssetBundleFromMemoryAsync coroutines that are between starting and
	/// storing their bundle.
	/// </summary>
	private static int bundleLoads;

	public static bool DoingAsyncLoad
	{
		get
		{
			// Finished asset loads are pruned on each read, so the list holds only pending ones.
			// An operation without a request counts as done.
			assetLoads.RemoveAll(operation => operation.IsDone());
			return bundleLoads > 0 || assetLoads.Count > 0;
		}
	}

	public static bool AssetBundleExists(string bundleName)
	{
		return Directory.Exists(Path.Combine(Application.streamingAssetsPath, bundleName));
	}

	public static AssetBundle LoadAssetBundle(AssetCategory category)
	{
		AssetBundle bundle;
		if (!bundles.TryGetValue(category, out bundle))
		{
			// The file name is the enum member's name; for example, AssetCategory.Music is read
			// from the file Music in the streaming assets folder.
			bundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, category.ToString()));
			if (bundle != null)
			{
				bundles[category] = bundle;
			}
		}

		return bundle;
	}

	public static IEnumerator LoadAssetBundleFromMemoryAsync(AssetCategory category)
	{
		// An already open bundle ends the coroutine at once, without touching the counter.
		if (bundles.ContainsKey(category))
		{
			yield break;
		}

		// The counter stays raised across the yield, so DoingAsyncLoad stays true until the bundle
		// is stored or the load has failed.
		bundleLoads++;
		AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(Path.Combine(Application.streamingAssetsPath, category.ToString()));
		yield return request;
		if (request.assetBundle != null)
		{
			bundles[category] = request.assetBundle;
		}
		bundleLoads--;
	}

	public static IEnumerator WaitWhileLoading()
	{
		while (DoingAsyncLoad)
		{
			yield return null;
		}
	}

	public static void WaitForLoadingToEnd(Action callback)
	{
		// Hands the polling coroutine to CoroutineScheduler together with the callback to run
		// after it.
		CoroutineScheduler.WaitOnCoroutine(WaitWhileLoading(), callback);
	}

	public static T Load<T>(AssetCategory category, string name) where T : Object
	{
		AssetBundle bundle = LoadAssetBundle(category);
		return bundle == null ? null : bundle.LoadAsset<T>(name);
	}

	public static T LoadPrefab<T>(AssetCategory category, string name) where T : Component
	{
		return Load<T>(category, name);
	}

	// Null when the bundle has no such asset: the caller then makes an empty one.
	public static T LoadScriptableObject<T>(AssetCategory category, string name) where T : ScriptableObject
	{
		// The result is also null when the bundle itself cannot be opened, since HasAsset is then
		// false.
		return HasAsset(category, name) ? Load<T>(category, name) : null;
	}

	public static bool HasAsset(AssetCategory category, string name)
	{
		AssetBundle bundle = LoadAssetBundle(category);
		return bundle != null && bundle.Contains(name);
	}

	public static AssetBundleLoadAssetOperation LoadAsync<T>(AssetCategory category, string name) where T : Object
	{
		AssetBundle bundle = LoadAssetBundle(category);
		// If the bundle cannot be opened, the operation wraps no request and reports done at once
		// with a null asset, so waiting on it does not block.
		AssetBundleLoadAssetOperation operation = new AssetBundleLoadAssetOperation(bundle == null ? null : bundle.LoadAssetAsync<T>(name));
		// Tracked so that DoingAsyncLoad waits for it.
		assetLoads.Add(operation);
		return operation;
	}

	// Null when no story scene has that id.
	public static AssetBundleLoadAssetOperation LoadStorySceneAsync<T>(string sceneId) where T : Object
	{
		return HasAsset(AssetCategory.StoryPlayers, sceneId) ? LoadAsync<T>(AssetCategory.StoryPlayers, sceneId) : null;
	}

	public static void UnloadStoryScene(string sceneId)
	{
		// The id is not used: the whole StoryPlayers bundle is closed, and the next story scene
		// load opens it again.
		UnloadAssetBundle(AssetCategory.StoryPlayers);
	}

	public static AssetBundleLoadSceneAsyncOperation LoadSceneAsync(string levelName)
	{
		// Opens the Tactics bundle first, so that a level scene stored in it can be loaded by
		// name.
		LoadAssetBundle(AssetCategory.Tactics);
		return AssetBundleLoadSceneAsyncOperation.LoadDirectly(levelName);
	}

	public static void UnloadAllSceneBundles()
	{
		foreach (AssetCategory category in SceneBundles)
		{
			UnloadAssetBundle(category);
		}
	}

	private static void UnloadAssetBundle(AssetCategory category)
	{
		AssetBundle bundle;
		if (bundles.TryGetValue(category, out bundle))
		{
			bundles.Remove(category);
			// Unload(false) releases the bundle but leaves the assets already loaded from it in
			// memory.
			bundle.Unload(false);
		}
	}
}
