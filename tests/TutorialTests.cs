using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class TutorialTests : GameTest
{
	// A normal game whose given missions are finished, arriving on the city map.
	private static void ArriveOnTheMap(params RiptonMapLocations[] finished)
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		GameManager.NewGame(GameDifficulties.Normal);
		foreach (RiptonMapLocations location in finished)
		{
			GameManager.State.Tactics.InitializeMission(location);
			GameManager.State.Tactics.FinishTheMission();
		}
		ComeBackToTheMap();
	}

	private static void ComeBackToTheMap()
	{
		GameLevelManager.LoadLevel("RiptonMap");
		Assert.True(EnginePlayer.RunUntil(() => SceneManager.GetActiveScene().name == "RiptonMap" && !ScreenFade.IsFading, 300));
	}

	// Runs until the tutorial window shows the message, its panel visible.
	private static void WaitMessage(string textId)
	{
		TutorialMessageWindow window = BaseWindowSingleton<TutorialMessageWindow>.Instance;
		Assert.True(EnginePlayer.RunUntil(() => window.CompletelyOpen && window.GetComponentsInChildren<TextMeshProUGUI>().Any(text => text.text == TextDatabase.Localize(textId)), 120));
	}

	[Fact]
	public void TheSaveEraseTutorialShowsOnceUntilTheTutorialsAreReset()
	{
		ArriveOnTheMap(RiptonMapLocations.Bank, RiptonMapLocations.Railways);
		WaitMessage("Tutorial_SaveErase");
		TutorialMessageWindow window = BaseWindowSingleton<TutorialMessageWindow>.Instance;
		Assert.False(BaseWindowSingleton<DispatchMessageWindow>.AnyIsOpen);

		Assert.True(EnginePlayer.RunUntil(() => { window.Proceed(); return !window.IsOpen; }, 120));
		WaitOpen(BaseWindowSingleton<DispatchMessageWindow>.Instance);
		GameSettings.Load(null);
		Assert.True(GameSettings.Current.Tutorial.SaveEraseTutorial);

		ComeBackToTheMap();
		WaitOpen(BaseWindowSingleton<DispatchMessageWindow>.Instance);
		Assert.False(BaseWindowSingleton<TutorialMessageWindow>.AnyIsOpen);

		GameSettings.Current.Tutorial.ResetTutorials();
		GameSettings.Current.Save();
		ComeBackToTheMap();
		WaitMessage("Tutorial_SaveErase");
	}

	[Fact]
	public void OnTheFirstDayATutorialPointsAtTheShopButtonUntilItIsPressed()
	{
		ArriveOnTheMap(RiptonMapLocations.Bank);
		TacticsMessageWithPictureWindow message = BaseWindowSingleton<TacticsMessageWithPictureWindow>.Instance;
		Assert.True(EnginePlayer.RunUntil(() => { message.Proceed(); return BaseWindowSingleton<TutorialMessageWindow>.AnyIsOpen; }, 300));
		WaitMessage("Tutorial_Shop2");
		TutorialMessageWindow window = BaseWindowSingleton<TutorialMessageWindow>.Instance;
		Button shop = window.GetComponentsInChildren<Button>().Single();
		Assert.Equal("ShopButton(Clone)", shop.name);
		Assert.False(GameSettings.Current.Tutorial.Shop1Tutorial);

		shop.onClick.Invoke();
		Assert.True(EnginePlayer.RunUntil(() => !window.IsOpen, 60));
		GameSettings.Load(null);
		Assert.True(GameSettings.Current.Tutorial.Shop1Tutorial);
		Assert.Empty(window.GetComponentsInChildren<Button>(true));
	}
}
