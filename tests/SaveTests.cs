/*
 * Runs the game's save system end to end: new games, missions marked won, tactics save slots,
 * loading a past day, corrupt or unwritable progress files, settings files and results queued for
 * the main thread. Helpers load scenes and wait for them, and each test compares game state before
 * and after as XML text from Xml, so a state counts as restored when its serialized form matches.
 * Failures surface through the full-screen message window under the screen fade, whose options are
 * chosen by number. Xml is also used by the options tests to compare settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// Saving, loading and continuing through the game's own save system, from the start scene on.
public class SaveTests : GameTest
{
	/// <summary>
	/// Progress file inside the test save folder; tests write garbage to it or put a directory in
	/// its place to make loading or saving fail.
	/// </summary>
	string ProgressFile => Path.Combine(SaveFolder, "Progress");

	static string Scene => SceneManager.GetActiveScene().name;

	/// <summary>
	/// Serializes with the static type T, so two values compare equal here when every member the
	/// XmlSerializer writes matches; object identity plays no part.
	/// </summary>
	internal static string Xml<T>(T value)
	{
		var text = new StringWriter();
		new XmlSerializer(typeof(T)).Serialize(text, value);
		return text.ToString();
	}

	/// <summary>
	/// Single throws unless exactly one such window exists under the screen fade, inactive ones
	/// included.
	/// </summary>
	static FullScreenMessageWindow Message => Object.FindObjectOfType<ScreenFade>().GetComponentsInChildren<FullScreenMessageWindow>(true).Single();

	static void StartToMainMenu()
	{
		EnginePlayer.LoadScene(0);
		Assert.True(Wait(() => Scene == "MainMenu"));
		EnginePlayer.Step(30);
	}

	static void LoadLevel(string level)
	{
		GameLevelManager.LoadLevel(level);
		// Waits for both the scene name and the level manager to finish, then 30 more steps before
		// the test goes on.
		Assert.True(Wait(() => Scene == level && !GameLevelManager.IsLoading));
		EnginePlayer.Step(30);
	}

	// A mission won, as the battle leaves the state, then back on the map, which saves the day.
	static void WinMission(RiptonMapLocations location)
	{
		TacticsState tactics = GameManager.State.Tactics;
		tactics.InitializeMission(location);
		tactics.StartMission();
		// Marks the mission as finished and won without playing it.
		tactics.IsFinished = tactics.MissionSuccessful = true;
		GameLevelManager.LoadLevel("RiptonMap");
		// The map clearing IsFinished and the save manager going idle show that the result was
		// taken in and the day saved.
		Assert.True(Wait(() => Scene == "RiptonMap" && !GameManager.State.Tactics.IsFinished && !GameSaveManager.IsBusy));
	}

	/// <summary>
	/// Returns the success flag from the save callback, or null when Wait gives up before the
	/// callback arrives.
	/// </summary>
	static bool? Save(TacticsSaveState slot, Texture2D screenshot, bool isSaveAndExit)
	{
		bool? saved = null;
		GameSaveManager.SaveGame(slot, screenshot, isSaveAndExit, false, success => saved = success);
		Wait(() => saved != null);
		return saved;
	}

	[Fact]
	public void ADaySavedOnTheMapContinuesOnTheMapWithTheSameState()
	{
		StartToMainMenu();
		GameManager.NewGame(GameDifficulties.Normal);
		WinMission(RiptonMapLocations.Bank);
		Assert.True(File.Exists(ProgressFile));
		Assert.Equal(1, GameSaveManager.GameSave.LastProgress.HeaderData.Day);
		GameState saved = GameManager.State;
		string savedXml = Xml(saved);

		LoadLevel("MainMenu");
		Assert.True(GameSaveManager.GameSave.CanContinue);
		Object.FindObjectOfType<MainMenu>().Continue();

		Assert.True(Wait(() => Scene == "RiptonMap"));
		// A different object with the same XML shows the state was rebuilt from the save and not
		// kept from before.
		Assert.NotSame(saved, GameManager.State);
		Assert.Equal(savedXml, Xml(GameManager.State));
	}

	[Fact]
	public void TacticsSlotsKeepTheNewestTenAndContinueGoesToTheMissionWithTheSaveAndExitSlot()
	{
		StartToMainMenu();
		GameManager.NewGame(GameDifficulties.Easy);
		GameManager.State.Tactics.InitializeMission(RiptonMapLocations.Bank);
		GameManager.State.Tactics.StartMission();
		// Eleven slots with RebelPoints 0 to 10, one more than the ten that are kept.
		for (int i = 0; i < 11; i++)
		{
			TacticsSaveState slot = GameManager.State.Tactics.AddNewSaveSlot();
			slot.RebelPoints = i;
			Assert.True(Save(slot, new Texture2D(259, 145), false));
		}
		TacticsSaveState exitSlot = GameManager.State.Tactics.AddNewSaveSlot();
		exitSlot.RebelPoints = 99;
		Assert.True(Save(exitSlot, null, true));
		// The first slot now holds 1, so the oldest slot, with 0, was dropped; the save-and-exit
		// slot is not among the ten.
		Assert.Equal(1, GameSaveManager.GameSave.TacticsSlots[0].State.RebelPoints);

		LoadLevel("MainMenu");
		Assert.Equal(10, GameSaveManager.GameSave.TacticsSlots.Count);
		// Every kept slot has a screenshot, while the exit slot was saved without one.
		Assert.Equal(10, GameSaveManager.GameSave.TacticsSlots.Count(slot => slot.HeaderData.Screenshot.Size > 0));
		Assert.NotNull(GameSaveManager.GameSave.SaveAndExitSlot);
		TacticsSaveState continued = null;
		// Captures the loaded tactics state at the moment the next scene finishes loading.
		UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => continued = GameSaveManager.GameSave.LoadedTacticsState;
		SceneManager.sceneLoaded += onLoaded;
		Object.FindObjectOfType<MainMenu>().Continue();
		bool reached = Wait(() => Scene == "Bank");
		// Unsubscribed before asserting, so a failed assert does not leave the handler attached.
		SceneManager.sceneLoaded -= onLoaded;

		Assert.True(reached);
		Assert.Equal(Xml(exitSlot), Xml(continued));
	}

	[Fact]
	public void LoadingAPastDayDropsTheLaterDays()
	{
		StartToMainMenu();
		GameManager.NewGame(GameDifficulties.Normal);
		WinMission(RiptonMapLocations.Bank);
		string dayOne = Xml(GameManager.State);
		WinMission(RiptonMapLocations.Railways);
		Assert.Equal(new[] { 1, 2 }, GameSaveManager.GameSave.ProgressPoints.Select(point => point.HeaderData.Day));

		LoadLevel("MainMenu");
		GameManager.LoadDay(1);

		Assert.True(Wait(() => Scene == "RiptonMap" && !GameLevelManager.IsLoading));
		Assert.Equal(dayOne, Xml(GameManager.State));
		Assert.Equal(new[] { 1 }, GameSaveManager.GameSave.ProgressPoints.Select(point => point.HeaderData.Day));
	}

	[Fact]
	public void ACorruptProgressFileOffersRetryThenGoesOnWithoutIt()
	{
		// Written before the start scene loads, so the first load of progress meets the bad file.
		File.WriteAllText(ProgressFile, "not a save");
		StartToMainMenu();
		Assert.True(Message.IsOpen);
		Assert.Contains(Message.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true), text => text.text == TextDatabase.Localize("LoadErrorMessageCorrupt"));

		// Option 1 retries: the file is still corrupt, so the message stays and the save is not
		// yet marked corrupted.
		Message.SelectOption(1);
		EnginePlayer.Step(30);
		Assert.True(Message.IsOpen);
		Assert.False(GameSaveManager.SaveFileWasCorrupted);

		// Option 2 goes on without the save, which marks it corrupted and leaves nothing to
		// continue.
		Message.SelectOption(2);
		Assert.True(Wait(() => !ScreenFade.FullscreenMessageVisible));
		Assert.True(GameSaveManager.SaveFileWasCorrupted);
		Assert.False(GameSaveManager.GameSave.CanContinue);
		Assert.Equal("MainMenu", Scene);
	}

	[Fact]
	public void AFailedSaveOffersRetryOrGoingOnWithoutSaving()
	{
		StartToMainMenu();
		GameManager.NewGame(GameDifficulties.Normal);
		// A directory at the file's path makes writing the progress file fail.
		Directory.CreateDirectory(ProgressFile);
		bool? saved = null;
		GameSaveManager.SaveGame(null, null, false, false, success => saved = success);
		Assert.True(Wait(() => Message.IsOpen));
		// Going on without saving reports false to the callback.
		Message.SelectOption(2);
		Assert.True(Wait(() => saved != null));
		Assert.False(saved);

		saved = null;
		GameSaveManager.SaveGame(null, null, false, false, success => saved = success);
		Assert.True(Wait(() => Message.IsOpen));
		// Removing the directory before choosing retry lets the second attempt write the file.
		Directory.Delete(ProgressFile);
		Message.SelectOption(1);

		Assert.True(Wait(() => saved != null));
		Assert.True(saved);
		Assert.True(File.Exists(ProgressFile));
	}

	// Saves hand their results to the main thread: each runs once, even when one queues another or throws.
	[Fact]
	public void AResultHandedToTheMainThreadRunsOnceWhenItQueuesAnotherOrThrows()
	{
		int first = 0, second = 0;
		CoroutineScheduler.RunOnMainThread(() => { first++; CoroutineScheduler.RunOnMainThread(() => second++); });
		CoroutineScheduler.RunOnMainThread(() => throw new InvalidOperationException("result failed"));
		// After three steps the counts must show each action ran exactly once, the nested one
		// included, with the throwing one not stopping the others.
		LogOf(() => EnginePlayer.Step(3));
		Assert.Equal((1, 1), (first, second));
	}

	[Fact]
	public void SettingsComeBackFromTheirFileAndAreApplied()
	{
		StartToMainMenu();
		GameSettings settings = GameSettings.Current;
		settings.Language = SystemLanguage.French;
		settings.MusicVolume = 0.5f;
		settings.FXQuality = 1;
		settings.Tutorial.Shop1Tutorial = true;
		settings.GlobalStats.MissionsCompleted = 3;
		// Snapshot taken after all the changes, so the reloaded settings must match every one of
		// them.
		string savedXml = Xml(settings);
		StorageResults? result = null;
		settings.Save(r => result = r);
		Assert.True(Wait(() => result != null));
		Assert.Equal(StorageResults.Success, result);

		bool loaded = false;
		GameSettings.Load(() => loaded = true);
		Assert.True(Wait(() => loaded));
		Assert.NotSame(settings, GameSettings.Current);
		Assert.Equal(savedXml, Xml(GameSettings.Current));

		GameSettings.Current.ApplyAudioOptions();
		GameSettings.Current.ApplyOtherOptions();
		GameSettings.Current.ApplyGraphicsOptions();
		GameAssetBundleManager.Load<AudioMixer>(AssetCategory.Sounds, "AudioMixer").GetFloat("MusicVolume", out float musicDecibels);
		// A volume of 0.5 becomes 20 × log10(0.5) ≈ -6.02 decibels in the mixer, checked to two
		// places.
		Assert.Equal(-6.02f, musicDecibels, 2);
		Assert.Equal(SystemLanguage.French, TextDatabase.Instance.CurrentLanguage);
		// FXQuality 1 is expected to set medium shadow resolution once the graphics options are
		// applied.
		Assert.Equal(ShadowResolution.Medium, QualitySettings.shadowResolution);
	}
}
