/*
 * Runs queued jobs strictly one after another from a single component that survives scene loads.
 * Add enqueues a start action, a completion test and a follow-up, and creates the component on
 * first use. Each frame, Update starts the next job if none is running, polls its test, and runs
 * its follow-up once the job reports done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Runs the queued jobs one at a time: starts a job, waits until it is done, then runs what follows it.
class JobScheduler : MonoBehaviour
{
	static JobScheduler instance;
	class Job
	{
		public Job(Action start, Func<bool> completed, Action continueWith)
		{
			Start = start;
			Completed = completed;
			ContinueWith = continueWith;
		}

		public Action Start { get; private set; }
		public Func<bool> Completed { get; private set; }
		public Action ContinueWith { get; private set; }
	}

	static readonly Queue<Job> jobs = new Queue<Job>();
	static Job current;

	public static void Add(Action start, Func<bool> completed, Action continueWith)
	{
		jobs.Enqueue(new Job(start, completed, continueWith));

		if(instance == null)
		{
			instance = new GameObject("JobScheduler").AddComponent<JobScheduler>();
			DontDestroyOnLoad(instance.gameObject);
		}
	}

	public static void CancelAll()
	{
		jobs.Clear();
		current = null;
	}

	void Update()
	{
		if (current == null)
		{
			if (jobs.Count == 0)
			{
				return;
			}

			current = jobs.Dequeue();
			current.Start();
		}

		if (current.Completed())
		{
			// The job is cleared before its follow-up runs, so a job added by the follow-up starts
			// on the next frame.
			Job done = current;
			current = null;
			done.ContinueWith();
		}
	}
}
