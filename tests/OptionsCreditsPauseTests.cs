/*
 * Drives the running game through its menus from the start scene and checks what each screen
 * changes: choices paged through the options panel, the credits scene and its return to the main
 * menu, and the pause menu over the map. Each test loads scene 0, waits for the main menu, then
 * calls menu methods directly and steps the engine until windows open or close. Settings are
 * compared as serialized XML through SaveTests.Xml, so the options test can prove that only the
 * chosen fields changed.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class OptionsCreditsPauseTests : GameTest
{
	private static void PressMenuButton()
	{
		// Holds the menu action down for a single engine step and then releases it, so the game
		// sees one press.
		Rewired.ReInput.players.GetPlayer(0).SetButton((int)InputActions.Menu, true);
		EnginePlayer.Step();
		Rewired.ReInput.players.GetPlayer(0).SetButton((int)InputActions.Menu, false);
	}

	// One choice a page; Apply and a fresh load must change nothing else, and the music volume reaches the menu's music.
	[Fact]
	public void OptionsApplyAndKeepExactlyWhatIsChosen()
	{
		EnginePlayer.LoadScene(0);
		MainMenu menu = WaitMainMenu();
		string before = SaveTests.Xml(GameSettings.Current);
		menu.ShowOptions();
		OptionsMenu options = BaseWindowSingleton<OptionsMenu>.Instance;
		WaitOpen(options);
		EnginePlayer.Step(20);
		OptionsPanel panel = options.GetComponentsInChildren<OptionsPanel>(true)[0];
		// Looks the list up by its object name on each call, inactive pages included, so it also
		// finds lists on pages not currently shown.
		OptionsList List(string name) => panel.GetComponentsInChildren<OptionsList>(true).First(list => list.name == name);

		List("VSync").NextItem();
		Assert.Equal("On", List("VSync").CurrentItem);
		panel.ApplySettings();
		panel.ShowNext();
		EnginePlayer.Step(20);
		List("MusicVolume").PreviousItem();
		panel.ApplySettings();
		panel.ShowNext();
		List("Language").NextItem();
		List("Vibration").NextItem();
		panel.ApplySettings();
		Assert.Equal(60, Application.targetFrameRate);
		Assert.True(menu.transform.Find("MusicSource").GetComponent<AudioSource>().outputAudioMixerGroup.audioMixer.GetFloat("MusicVolume", out float musicDecibels));
		// One step down from full volume gives 0.9, which the mixer holds in decibels: 20 ×
		// log10(0.9) ≈ -0.915, checked to three places.
		Assert.Equal(20f * System.MathF.Log10(0.9f), musicDecibels, 3);
		Assert.Equal(SystemLanguage.French, TextDatabase.Instance.CurrentLanguage);

		options.Close();
		Assert.True(EnginePlayer.RunUntil(() => !options.IsOpen, 60));
		// Reloads the settings from storage, so the asserts below check what was kept and not the
		// object edited in memory.
		GameSettings.Load(null);
		GameSettings kept = GameSettings.Current;
		Assert.Equal((1, 0.9f, SystemLanguage.French, false), (kept.VSync, kept.MusicVolume, kept.Language, kept.Vibration));
		(kept.VSync, kept.MusicVolume, kept.Language, kept.Vibration) = (0, 1f, SystemLanguage.English, true);
		// With the four chosen fields set back to their starting values, the XML must match the
		// snapshot taken before the menu opened, which shows nothing else changed.
		Assert.Equal(before, SaveTests.Xml(kept));
		// Switches the text database back to English after the French choice made above.
		TextDatabase.Instance.ApplyLanguageChange(SystemLanguage.English);
	}

	[Fact]
	public void CreditsShowTheDatabaseAndEndInTheMainMenu()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu().LoadCredits();
		Assert.True(EnginePlayer.RunUntil(() => SceneManager.GetActiveScene().name == "Credits", 120));
		EnginePlayer.Step();
		string shown = string.Join("\n", Object.FindObjectOfType<CreditsScreen>().GetComponentsInChildren<TextMeshProUGUI>().Select(text => text.text));
		Assert.All(CreditsDatabase.Instance.Items, line => Assert.Contains(line.Text, shown));

		// Waits up to 9300 steps for the credits to run out and the main menu to return.
		MainMenu menu = WaitMainMenu(30 * 310);
		Assert.True(GameSettings.Current.CreditsEnabled);
		Assert.True(menu.transform.Find("AlternateBackground").gameObject.activeSelf);
	}

	[Fact]
	public void PauseMenuResumesOpensOptionsAndGoesBackToTheMainMenu()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		GameManager.NewGame(GameDifficulties.Normal);
		GameLevelManager.LoadLevel("RiptonMap");
		Assert.True(EnginePlayer.RunUntil(() => SceneManager.GetActiveScene().name == "RiptonMap" && !ScreenFade.IsFading, 300));
		PressMenuButton();
		PauseMenu pause = PauseMenu.Instance;
		WaitOpen(pause);
		// The pause menu stops game time while open; closing it below must bring the time scale
		// back to 1.
		Assert.Equal(0f, Time.timeScale);

		pause.ShowOptions();
		OptionsInPauseMenu options = pause.transform.parent.GetComponentsInChildren<OptionsInPauseMenu>(true)[0];
		WaitOpen(options);
		options.Close();
		WaitOpen(pause);

		pause.Close();
		Assert.True(EnginePlayer.RunUntil(() => !PauseMenu.IsVisible, 60));
		Assert.Equal(1f, Time.timeScale);
		bool closedCallback = false;
		// Closing a menu that is already closed still runs the callback, and at once, since the
		// flag is checked with no step in between.
		pause.Close(() => closedCallback = true);
		Assert.True(closedCallback);

		PressMenuButton();
		WaitOpen(pause);
		pause.GoToMainMenu();
		// The confirmation window is found beside the pause menu, under the same parent, inactive
		// objects included.
		ConfirmationWindowNonSingleton confirmation = pause.transform.parent.GetComponentsInChildren<ConfirmationWindowNonSingleton>(true)[0];
		WaitOpen(confirmation);
		Assert.NotEmpty(confirmation.transform.Find("Message").GetComponent<TextMeshProUGUI>().text);
		confirmation.OnYes();
		WaitMainMenu();
		Assert.False(PauseMenu.IsVisible);
	}
}
