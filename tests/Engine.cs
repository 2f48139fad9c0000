using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game anew (EnginePlayer.Reset) with the host's build list and its own save folder.
public abstract class GameTest : IDisposable
{
	/// <summary>
	/// The GUID gives each test instance its own folder, so saves from one test never meet
	/// another's.
	/// </summary>
	protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "ripton-tests-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		EnginePlayer.Reset();
		Directory.CreateDirectory(SaveFolder);
		// All saves of this test go to its own folder.
		Application.persistentDataPath = SaveFolder;
		Program.SetBuildList();
		// Achievements, scores and presence are shared by the platform, so they are cleared for
		// each test.
		AchievementsManager.ResetAchievements();
		LeaderboardsManager.ResetScores();
		PresenceManager.UpdatePresence();
	}

	// Saves and loads run on a worker thread: frames are stepped in real time until the condition holds.
	protected static bool Wait(Func<bool> condition) => EnginePlayer.RunUntil(() => { Thread.Sleep(2); return condition(); }, 3000);

	// Runs until the main menu shows its buttons.
	public static MainMenu WaitMainMenu(int maxFrames = 900)
	{
		// The scene name alone is not enough. The menu must exist and its MenuButtons must show,
		// within maxFrames (900 by default).
		Assert.True(EnginePlayer.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu" && Object.FindObjectOfType<MainMenu>() is MainMenu menu && menu.transform.Find("MenuButtons").gameObject.activeSelf, maxFrames));
		return Object.FindObjectOfType<MainMenu>();
	}

	// Sets a serialized field of a component that a test builds, as its prefab would.
	protected static void Set(object target, string field, object value) =>
		target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);

	// Runs the job with the game's log caught and gives back what was logged.
	protected static string LogOf(Action job)
	{
		var log = new StringWriter();
		TextWriter standardError = Console.Error;
		// Only Console.Error is caught. It is restored in finally even if the job throws.
		Console.SetError(log);
		try
		{
			job();
		}
		finally
		{
			Console.SetError(standardError);
		}
		return log.ToString();
	}

	protected static void WaitOpen(BaseWindow window) => Assert.True(EnginePlayer.RunUntil(() => window.CompletelyOpen, 60));

	public void Dispose()
	{
		EnginePlayer.Reset();
		// The folder is deleted with everything saved in it.
		Directory.Delete(SaveFolder, true);
	}
}
