/*
 * Loads UI prefabs from asset bundles one at a time, in request order, and passes each result to
 * its callback. The static constructor starts a coroutine that never ends. It waits while the
 * queue is empty or while another asset-bundle load or level load is in progress. IsLoading turns
 * on at enqueue and turns off after the callback that empties the queue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

internal class UIAssetBundleAsyncLoadQueue
{
	private static Queue<KeyValuePair<string, Action<GameObject>>> preloadQueue = new Queue<KeyValuePair<string, Action<GameObject>>>();

	public static bool IsLoading { get; private set; }

	static UIAssetBundleAsyncLoadQueue()
	{
		CoroutineScheduler.RunCoroutine(PreloadQueueCoroutine());
	}

	public static void EnqueueLoad(string path, Action<GameObject> callback)
	{
		KeyValuePair<string, Action<GameObject>> pair = new KeyValuePair<string, Action<GameObject>>(path, callback);
		preloadQueue.Enqueue(pair);
		IsLoading = true;
	}

	private static IEnumerator PreloadQueueCoroutine()
	{
		while (true)
		{
			if (preloadQueue.Count == 0 || GameAssetBundleManager.DoingAsyncLoad || GameLevelManager.IsLoading)
			{
				yield return null;
				continue;
			}

			KeyValuePair<string, Action<GameObject>> toPreload = preloadQueue.Dequeue();

			AssetBundleLoadAssetOperation request = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.UI, toPreload.Key);
			yield return request;

			toPreload.Value(request.asset as GameObject);

			if (preloadQueue.Count == 0)
			{
				IsLoading = false;
			}
		}
	}
}
