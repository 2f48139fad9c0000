using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

class ContinuationManager : MonoBehaviour
{
	static ContinuationManager instance;
	class Job
	{
		public Job(Func<bool> completed, Action continueWith, float timeout)
		{
			Completed = completed;
			ContinueWith = continueWith;
			TimeOut = timeout;
		}

		public Func<bool> Completed { get; private set; }
		public Action ContinueWith { get; private set; }
		public float TimeOut { get; private set; }
		public float Time { get; set; }
	}

	static readonly List<Job> jobs = new List<Job>();
	
	public static void Add(Func<bool> completed, Action continueWith, float timeOut = float.MaxValue)
	{
		RegisterUpdate();

		jobs.Add(new Job(completed, continueWith, timeOut));
	}

	public static void CancelAllJobs()
	{
		foreach (Job job in jobs)
		{
			job.ContinueWith();
		}
		jobs.Clear();

		UnregisterUpdate();
	}

	static void UpdateJobs()
	{
		for (int i = (jobs.Count - 1); i >= 0; i--)
		{
			Job update = jobs[i];
			update.Time += Time.deltaTime;
			if (update.Completed() || update.Time >= update.TimeOut)
			{
				update.ContinueWith();
				jobs.RemoveAt(i);
			}
		}

		UnregisterUpdate();
	}

	static void RegisterUpdate()
	{
		if (jobs.Any())
			return;

		RegisterGameObjectForUpdate();
	}

	static void UnregisterUpdate()
	{
		if (jobs.Any())
			return;

		UnregisterGameObjectForUpdate();
	}

	static void RegisterGameObjectForUpdate()
	{
		if(instance != null)
			return;

		instance = new GameObject("ContinuationManager").AddComponent<ContinuationManager>();
		DontDestroyOnLoad(instance.gameObject);
	}

	static void UnregisterGameObjectForUpdate()
	{
		if (instance == null)
			return;

		Destroy(instance);
		instance = null;
	}


	void Update()
	{
		UpdateJobs();
	}

}
