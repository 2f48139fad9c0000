/*
 * Runs deferred work on one hidden, scene-persistent MonoBehaviour that is created lazily on first
 * use. Static helpers wrap callers' code in coroutines that wait for a delay, a frame count, a
 * condition, a Task or another coroutine before calling back. Other threads hand actions to a
 * locked list that Update drains once per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class CoroutineScheduler : MonoBehaviour
{
	private static CoroutineScheduler instance;

	private List<Action> actionsToRun = new List<Action>();

	/// <summary>
	/// Every static entry point goes through here, so the first call creates the host object.
	/// </summary>
	private static CoroutineScheduler Instance
	{
		get
		{
			Initialize();
			return instance;
		}
	}

	public static void Initialize()
	{
		if (instance == null)
		{
			var scheduler = new GameObject("CoroutineScheduler");
			instance = scheduler.AddComponent<CoroutineScheduler>();
			// Keeps the host and its running coroutines alive across scene loads.
			DontDestroyOnLoad(scheduler);
		}
	}

	static public Coroutine RunCoroutine(IEnumerator coroutine)
	{
		return Instance.StartCoroutine(coroutine);
	}

	static public void WaitOnCoroutine(IEnumerator coroutine, Action callback)
	{
		Instance.StartCoroutine(RunAndCallbackCoroutine(coroutine, callback));
	}

	public static void KillCoroutine(Coroutine coroutine)
	{
		Instance.StopCoroutine(coroutine);
	}

	static public Coroutine Invoke(Action action, float delay)
	{
		return Instance.StartCoroutine(InvokeImpl(action, delay));
	}

	static public Coroutine Invoke<T>(Action<T> action, T obj, float delay)
	{
		return Instance.InvokeAction(action, obj, delay);
	}

	static public void WaitForTask(System.Threading.Tasks.Task task, Action callback)
	{
		Instance.StartCoroutine(WaitForTaskImp(task, callback));
	}

	public static void InvokeWhen(Func<bool> condition, Action action)
	{
		Instance.StartCoroutine(WaitForCondition(condition, action));
	}

	static private IEnumerator WaitForCondition(Func<bool> condition, Action action)
	{
		// Polled once per frame; if already true, the action runs synchronously inside InvokeWhen.
		while (!condition())
		{
			yield return null;
		}

		action();
	}

	static public void InvokeNextFrame(Action action, int frames = 1)
	{
		Instance.StartCoroutine(InvokeNextFrameCoroutine(action, frames));
	}

	static private IEnumerator InvokeNextFrameCoroutine(Action action, int frames = 1)
	{
		// With frames of 0 or less the loop is skipped and the action runs during the
		// InvokeNextFrame call itself.
		for (int i = 0; i < frames; i++)
		{
			yield return null;
		}

		action();
	}

	static private IEnumerator InvokeImpl(Action action, float time)
	{
		yield return new WaitForSeconds(time);

		action();
	}

	static private IEnumerator RunAndCallbackCoroutine(IEnumerator coroutine, Action callback)
	{
		yield return coroutine;

		callback();
	}

	static private IEnumerator InvokeImpl<T>(Action<T> action, T obj, float time)
	{
		yield return new WaitForSeconds(time);

		action(obj);
	}

	static private IEnumerator WaitForTaskImp(Task task, Action callback)
	{
		// A faulted or canceled task also ends the wait, so the callback runs however the task
		// finishes.
		while (!task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
		{
			yield return null;
		}

		callback?.Invoke();
	}

	public static void RunOnMainThread(Action action)
	{
		lock (Instance.actionsToRun)
		{
			Instance.actionsToRun.Add(action);
		}
	}

	private void Update()
	{
		Action[] actions;
		lock (actionsToRun)
		{
			// Copying then clearing under the lock lets actions run outside it; anything queued
			// meanwhile waits for the next frame.
			actions = actionsToRun.ToArray();
			actionsToRun.Clear();
		}

		foreach (Action action in actions)
		{
			action?.Invoke();
		}
	}
}
