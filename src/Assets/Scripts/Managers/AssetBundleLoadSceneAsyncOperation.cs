/*
 * Wraps a Unity asynchronous scene load that starts held back: the constructor begins loading with
 * activation off. Setting AllowSceneActivation lets it finish. Handlers on completed attach to the
 * wrapped operation's own event.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

// A level loading in the background; it becomes the active scene once AllowSceneActivation is set.
public class AssetBundleLoadSceneAsyncOperation
{
	private readonly AsyncOperation operation;

	public event Action<AsyncOperation> completed
	{
		add { operation.completed += value; }
		remove { operation.completed -= value; }
	}

	public bool AllowSceneActivation
	{
		get { return operation.allowSceneActivation; }
		set { operation.allowSceneActivation = value; }
	}

	private AssetBundleLoadSceneAsyncOperation(string levelName)
	{
		operation = SceneManager.LoadSceneAsync(levelName);
		// With activation off, Unity holds the load near the end and does not fire completed until
		// activation is allowed.
		operation.allowSceneActivation = false;
	}

	public static AssetBundleLoadSceneAsyncOperation LoadDirectly(string levelName)
	{
		return new AssetBundleLoadSceneAsyncOperation(levelName);
	}
}
