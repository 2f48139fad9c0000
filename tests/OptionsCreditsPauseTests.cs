using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class OptionsCreditsPauseTests : GameTest
{
	private static void PressMenuButton()
	{
		Rewired.ReInput.players.GetPlayer(0).SetButton((int)InputActions.Menu, true);
		EnginePlayer.Step();
		Rewired.ReInput.players.GetPlayer(0).SetButton((int)InputActions.Menu, false);
	}

	[Fact]
	public void OptionsApplyAndSaveTheChosenLanguage()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu().ShowOptions();
		OptionsMenu options = BaseWindowSingleton<OptionsMenu>.Instance;
		WaitOpen(options);
		EnginePlayer.Step(20);
		OptionsPanel panel = options.GetComponentsInChildren<OptionsGroup>(true)[0].GetComponentInParent<OptionsPanel>();
		OptionsList language = panel.GetComponentsInChildren<OptionsList>(true).First(list => list.name == "Language");

		panel.ShowNext();
		EnginePlayer.Step(20);
		panel.ShowNext();
		language.NextItem();
		panel.ApplySettings();
		Assert.Equal(SystemLanguage.French, TextDatabase.Instance.CurrentLanguage);

		options.Close();
		Assert.True(EnginePlayer.RunUntil(() => !options.IsOpen, 60));
		GameSettings.Load(null);
		Assert.Equal(SystemLanguage.French, GameSettings.Current.Language);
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
		Assert.Equal(0f, Time.timeScale);

		pause.ShowOptions();
		OptionsInPauseMenu options = pause.transform.parent.GetComponentsInChildren<OptionsInPauseMenu>(true)[0];
		WaitOpen(options);
		options.Close();
		WaitOpen(pause);

		pause.Close();
		Assert.True(EnginePlayer.RunUntil(() => !PauseMenu.IsVisible, 60));
		Assert.Equal(1f, Time.timeScale);

		PressMenuButton();
		WaitOpen(pause);
		pause.GoToMainMenu();
		ConfirmationWindowNonSingleton confirmation = pause.transform.parent.GetComponentsInChildren<ConfirmationWindowNonSingleton>(true)[0];
		WaitOpen(confirmation);
		Assert.NotEmpty(confirmation.transform.Find("Message").GetComponent<TextMeshProUGUI>().text);
		confirmation.OnYes();
		WaitMainMenu();
		Assert.False(PauseMenu.IsVisible);
	}
}
