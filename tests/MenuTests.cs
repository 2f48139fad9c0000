/*
 * Drives the main menu through the game's own scenes and windows. Each test loads scene 0, or
 * first builds a save with SaveDayOne, then waits for the main menu. It calls the menu's and
 * windows' methods directly and checks the scenes, the window focus and the game state that
 * follow. ChooseHardMode ends the difficulty choice and waits for a level load to start and then
 * finish. SaveDayOne leaves a saved day-1 hard game behind a fresh main menu, so Continue and Load
 * have something to show.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : GameTest
{
	/// <summary>
	/// transform.Find only looks among direct children and returns null when nothing matches, so a
	/// missing button makes .gameObject throw and fails the test.
	/// </summary>
	private static GameObject Child(Component owner, string name) => owner.transform.Find(name).gameObject;

	private static void WaitScene(string name) => Assert.True(Wait(() => SceneManager.GetActiveScene().name == name));

	// Chooses hard in the difficulty window and runs until the new game is made, just before the bank loads.
	private static void ChooseHardMode()
	{
		DifficultyChoiceWindow window = BaseWindowSingleton<DifficultyChoiceWindow>.Instance;
		WaitOpen(window);
		window.StartHardMode();
		// The load starts after the choice, not during it, so the first wait for IsLoading is
		// needed; waiting only for !IsLoading would pass at once, before any load began.
		Assert.True(EnginePlayer.RunUntil(() => GameLevelManager.IsLoading, 60));
		Assert.True(EnginePlayer.RunUntil(() => !GameLevelManager.IsLoading, 60));
	}

	// A hard game whose first mission is finished and saved as day 1, then the main menu again.
	private static MainMenu SaveDayOne()
	{
		// The managers are created while scene 0 runs up to the main menu, so the game is only
		// made after that.
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		GameManager.NewGame(GameDifficulties.Hard);
		GameManager.State.Tactics.InitializeMission(RiptonMapLocations.Bank);
		GameManager.State.Tactics.FinishTheMission();
		bool saved = false;
		// A null slot and a null screenshot make a progress save, not a tactics slot; the callback
		// reports success, and the test waits until it is true.
		GameSaveManager.SaveGame(null, null, false, false, ok => saved = ok);
		Assert.True(Wait(() => saved));
		EnginePlayer.LoadScene("MainMenu");
		// After the main menu is loaded again, the returned menu is the fresh one, so its buttons
		// reflect the save just written.
		EnginePlayer.Step();
		return WaitMainMenu();
	}

	[Fact]
	public void SplashLeadsToTheMainMenuWithoutContinueOrLoadWhenNothingIsSaved()
	{
		var scenes = new List<string>();
		// Recording every loaded scene shows the whole path from scene 0. The handler is removed
		// before the checks, so later loads don't reach the list.
		UnityEngine.Events.UnityAction<Scene, LoadSceneMode> loaded = (scene, mode) => scenes.Add(scene.name);
		SceneManager.sceneLoaded += loaded;
		EnginePlayer.LoadScene(0);
		MainMenu menu = WaitMainMenu();
		SceneManager.sceneLoaded -= loaded;

		Assert.Equal(new[] { "Startup", "Splash", "MainMenu" }, scenes);
		Assert.False(Child(menu, "ContinueButton").activeSelf);
		Assert.False(Child(menu, "LoadButton").activeSelf);
	}

	[Fact]
	public void NewGameStartsTheChosenDifficultyInTheBank()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu().NewGame();
		ChooseHardMode();

		Assert.Equal(GameDifficulties.Hard, GameManager.State.Difficulty);
		Assert.Equal(GameParametersDatabase.Instance.InitialRebelPointsHardMode, GameManager.State.RebelPoints);
		Assert.Equal(GameParametersDatabase.Instance.InitialStreetCredHardMode, GameManager.State.StreetCred);
		// A new hard game starts with no money but with some employees.
		Assert.Equal(0, GameManager.State.Money);
		Assert.NotEmpty(GameManager.State.Employees.Employees);
		WaitScene("Bank");
	}

	[Fact]
	public void NewGameOverASaveAsksFirst()
	{
		SaveDayOne().NewGame();
		ConfirmationWindow confirmation = BaseWindowSingleton<ConfirmationWindow>.Instance;
		WaitOpen(confirmation);
		Assert.Equal(TextDatabase.Localize("NewGameConfirmation"), confirmation.GetComponentInChildren<TextMeshProUGUI>().text);
		// The difficulty choice must wait for the answer; it only opens after OnYes.
		Assert.False(BaseWindowSingleton<DifficultyChoiceWindow>.AnyIsOpen);

		confirmation.OnYes();
		WaitOpen(BaseWindowSingleton<DifficultyChoiceWindow>.Instance);
	}

	[Fact]
	public void ACorruptSaveIsReportedThenANewGameWarnsOfIt()
	{
		// Three bytes in place of the progress file make its loading fail at startup.
		File.WriteAllBytes(Path.Combine(SaveFolder, "Progress"), new byte[] { 1, 2, 3 });
		EnginePlayer.LoadScene(0);
		FullScreenMessageWindow message = null;
		Assert.True(EnginePlayer.RunUntil(() => (message = Object.FindObjectOfType<FullScreenMessageWindow>()) != null && message.IsOpen, 900));
		Assert.True(message.HasFocus);

		// Option 2 goes on without the save; Continue then stays hidden, and New Game asks about
		// the corrupt file instead of the ordinary question.
		message.SelectOption(2);
		MainMenu menu = WaitMainMenu();
		Assert.False(Child(menu, "ContinueButton").activeSelf);
		menu.NewGame();
		ConfirmationWindow confirmation = BaseWindowSingleton<ConfirmationWindow>.Instance;
		WaitOpen(confirmation);
		Assert.Equal(TextDatabase.Localize("NewGameOverCorruptSaveFile"), confirmation.GetComponentInChildren<TextMeshProUGUI>().text);
	}

	[Fact]
	public void LoadWindowListsTheSavedDaysAndLoadsTheChosenOne()
	{
		MainMenu menu = SaveDayOne();
		Assert.True(Child(menu, "ContinueButton").activeSelf);
		Assert.True(Child(menu, "LoadButton").activeSelf);

		menu.LoadGame();
		GameLoadWindow window = BaseWindowSingleton<GameLoadWindow>.Instance;
		WaitOpen(window);
		// Inactive buttons are included, so the array keeps its layout. With only day 1 saved, the
		// button at index 1 is shown and the one at index 2 is hidden.
		CalendarButton[] days = window.GetComponentsInChildren<CalendarButton>(true);
		Assert.True(days[1].gameObject.activeSelf);
		Assert.False(days[2].gameObject.activeSelf);

		// OnClick is non-public on UIListItem, so reflection selects the day as a click would,
		// before LoadProgressPoint asks for confirmation.
		typeof(UIListItem).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(days[1], null);
		window.LoadProgressPoint();
		WaitOpen(BaseWindowSingleton<ConfirmationWindow>.Instance);
		BaseWindowSingleton<ConfirmationWindow>.Instance.OnYes();
		WaitScene("RiptonMap");
		Assert.Equal(1, GameManager.State.Day);
		Assert.Equal(GameDifficulties.Hard, GameManager.State.Difficulty);
	}

	[Fact]
	public void ExitFadesOutThenQuits()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu().ExitGame();
		// Exiting does not quit at once: the screen fades first, and the quit request comes
		// afterwards, with the fade animator resting in its ScreenBlack state.
		Assert.False(EnginePlayer.QuitRequested);
		Assert.True(EnginePlayer.RunUntil(() => EnginePlayer.QuitRequested, 60));
		Assert.True(Object.FindObjectOfType<ScreenFade>().GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ScreenBlack"));
	}

	[Fact]
	public void TheHigherPriorityWindowTakesTheFocusAndGivesItBackWhenClosed()
	{
		EnginePlayer.LoadScene(0);
		MainMenu menu = WaitMainMenu();
		Assert.True(menu.HasFocus);

		menu.NewGame();
		DifficultyChoiceWindow window = BaseWindowSingleton<DifficultyChoiceWindow>.Instance;
		WaitOpen(window);
		Assert.True(window.HasFocus);
		Assert.False(menu.HasFocus);

		window.Close();
		// Focus only returns to the menu once the window has completely closed, not when Close is
		// called.
		Assert.True(EnginePlayer.RunUntil(() => window.CompletelyClosed, 60));
		Assert.True(menu.HasFocus);
		Assert.False(window.HasFocus);
	}
}
