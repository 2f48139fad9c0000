using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game on a clean stand-in engine with the host's build list and its own save folder.
public abstract class GameTest : IDisposable
{
	protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "ripton-tests-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		EnginePlayer.Reset();
		Directory.CreateDirectory(SaveFolder);
		Application.persistentDataPath = SaveFolder;
		Program.SetBuildList();
	}

	public void Dispose()
	{
		EnginePlayer.Reset();
		Directory.Delete(SaveFolder, true);
	}
}
