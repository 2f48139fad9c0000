/*
 * Tests the tutorial windows on the city map and in the shop, cop window and briefing.
 * ArriveOnTheMap and ComeBackToTheMap set up a game and load the map. WaitMessage, ProceedMessage
 * and ProceedPicture step frames until a tutorial window shows a given localized text, and the
 * latter two then advance past it. FocusButton returns the single button copied into the tutorial
 * window. ShownOnceUntilReset runs a visit three times and, after reloading the settings with
 * GameSettings.Load(null), checks that each tutorial appears, then stays hidden, then appears
 * again after the debug overlay's reset.
 */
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
			// Each given mission is initialized and then finished at once, without being played,
			// so the map treats it as done.
			GameManager.State.Tactics.InitializeMission(location);
			GameManager.State.Tactics.FinishTheMission();
		}
		ComeBackToTheMap();
	}

	private static void ComeBackToTheMap()
	{
		GameLevelManager.LoadLevel("RiptonMap");
		// Arrival counts only once the map is the active scene and the screen fade has ended;
		// otherwise the assertion fails after 300 frames.
		Assert.True(EnginePlayer.RunUntil(() => SceneManager.GetActiveScene().name == "RiptonMap" && !ScreenFade.IsFading, 300));
	}

	// Runs until the tutorial window shows the message, its panel visible.
	private static void WaitMessage(string textId)
	{
		TutorialMessageWindow window = BaseWindowSingleton<TutorialMessageWindow>.Instance;
		// The text is compared with the localized string, so the check does not depend on the
		// language; the window must be completely open, not just opening.
		Assert.True(EnginePlayer.RunUntil(() => window.CompletelyOpen && window.GetComponentsInChildren<TextMeshProUGUI>().Any(text => text.text == TextDatabase.Localize(textId)), 120));
	}

	// Proceeds from the tutorial window's message as soon as it waits for the player.
	private static void ProceedMessage(string textId)
	{
		WaitMessage(textId);
		TutorialMessageWindow window = BaseWindowSingleton<TutorialMessageWindow>.Instance;
		// Proceed is called on every frame until it takes effect, which is when the window closes
		// or none of its texts is the message any more, that is, when it has moved on to the next
		// one.
		Assert.True(EnginePlayer.RunUntil(() => { window.Proceed(); return !window.IsOpen || window.GetComponentsInChildren<TextMeshProUGUI>().All(text => text.text != TextDatabase.Localize(textId)); }, 120));
	}

	[Fact]
	public void TheSaveEraseTutorialShowsOnceUntilTheTutorialsAreReset()
	{
		ArriveOnTheMap(RiptonMapLocations.Bank, RiptonMapLocations.Railways);
		WaitMessage("Tutorial_SaveErase");
		TutorialMessageWindow window = BaseWindowSingleton<TutorialMessageWindow>.Instance;
		// The tutorial comes before the dispatch window: the dispatch window is not open while the
		// tutorial shows.
		Assert.False(BaseWindowSingleton<DispatchMessageWindow>.AnyIsOpen);

		Assert.True(EnginePlayer.RunUntil(() => { window.Proceed(); return !window.IsOpen; }, 120));
		WaitOpen(BaseWindowSingleton<DispatchMessageWindow>.Instance);
		// Reloading the settings confirms that the flag was saved and not only set in memory.
		GameSettings.Load(null);
		Assert.True(GameSettings.Current.Tutorial.SaveEraseTutorial);

		ComeBackToTheMap();
		WaitOpen(BaseWindowSingleton<DispatchMessageWindow>.Instance);
		Assert.False(BaseWindowSingleton<TutorialMessageWindow>.AnyIsOpen);

		// After the reset, coming back to the map shows the tutorial again.
		DebugOverlay.Instance.ResetTutorials();
		ComeBackToTheMap();
		WaitMessage("Tutorial_SaveErase");
	}

	[Fact]
	public void OnTheFirstDayATutorialPointsAtTheShopButtonUntilItIsPressed()
	{
		ArriveOnTheMap(RiptonMapLocations.Bank);
		TacticsMessageWithPictureWindow message = BaseWindowSingleton<TacticsMessageWithPictureWindow>.Instance;
		// The picture message that precedes the tutorial is proceeded on every frame until a
		// tutorial window opens.
		Assert.True(EnginePlayer.RunUntil(() => { message.Proceed(); return BaseWindowSingleton<TutorialMessageWindow>.AnyIsOpen; }, 300));
		WaitMessage("Tutorial_Shop2");
		TutorialMessageWindow window = BaseWindowSingleton<TutorialMessageWindow>.Instance;
		// Single fails unless the tutorial window holds exactly one active button.
		Button shop = window.GetComponentsInChildren<Button>().Single();
		// The "(Clone)" suffix shows that the button is an instantiated copy of the shop button,
		// not the map's own.
		Assert.Equal("ShopButton(Clone)", shop.name);
		// The flag is still false while the tutorial points at the button; pressing it is what
		// sets it.
		Assert.False(GameSettings.Current.Tutorial.Shop1Tutorial);

		shop.onClick.Invoke();
		Assert.True(EnginePlayer.RunUntil(() => !window.IsOpen, 60));
		GameSettings.Load(null);
		Assert.True(GameSettings.Current.Tutorial.Shop1Tutorial);
		// With inactive children included, the list is still empty, so the copied button was
		// removed from the window.
		Assert.Empty(window.GetComponentsInChildren<Button>(true));
	}

	// Visits with the tutorials unseen, then again once their flags are saved, then again after the debug overlay has
	// reset and saved them.
	internal static void ShownOnceUntilReset(System.Action<bool> visit, System.Func<TutorialSettings, bool> seen)
	{
		visit(true);
		GameSettings.Load(null);
		Assert.True(seen(GameSettings.Current.Tutorial));
		visit(false);
		DebugOverlay.Instance.ResetTutorials();
		GameSettings.Load(null);
		Assert.False(seen(GameSettings.Current.Tutorial));
		// The last visit expects the tutorials again because the reset flags were saved and
		// reloaded.
		visit(true);
	}

	// Runs until the picture tutorial shows the message, then proceeds until it is closed.
	private static void ProceedPicture(string textId)
	{
		TutorialWithPictureWindow window = BaseWindowSingleton<TutorialWithPictureWindow>.Instance;
		Assert.True(EnginePlayer.RunUntil(() => window.CompletelyOpen && MapTests.Text(window, "Text") == TextDatabase.Localize(textId), 120));
		window.Proceed();
		// A single proceed can lead straight to the next picture tutorial, so a change of text
		// counts as done as well as a closed window.
		Assert.True(EnginePlayer.RunUntil(() => !window.IsOpen || MapTests.Text(window, "Text") != TextDatabase.Localize(textId), 120));
	}

	// The copy of the object that the tutorial window points at: its button.
	private static Button FocusButton() => BaseWindowSingleton<TutorialMessageWindow>.Instance.GetComponentsInChildren<Button>().Single();

	[Fact]
	public void TheShopShowsTheStreetCredTutorialAfterItsBudgetMessageAndAPictureTutorialOnTheFirstSelectionOnceUntilTheTutorialsAreReset()
	{
		MapTests.MapAfterTheRailways();
		GameManager.State.Messasge.SniperLeaveMessage = true;
		GameSettings.Current.Tutorial.StreetCredTutorial = GameSettings.Current.Tutorial.Shop2Tutorial = false;
		void VisitTheShop(bool tutorials)
		{
			// The budget message flag is cleared before every visit so that the message appears
			// each time, while the tutorial flags carry over between visits.
			GameManager.State.Messasge.ShopMessageShown = false;
			ShopWindow shop = MapTests.OpenShop();
			TacticsMessageWithPictureWindow budget = MapTests.OpenWindow<TacticsMessageWithPictureWindow>();
			budget.Proceed();
			Assert.True(EnginePlayer.RunUntil(() => budget.CompletelyClosed, 120));
			// The street cred tutorial must open after the budget message only on visits that
			// expect tutorials.
			Assert.Equal(tutorials, BaseWindowSingleton<TutorialWithIconWindow>.AnyIsOpen);
			if (tutorials)
			{
				TutorialWithIconWindow streetCred = MapTests.OpenWindow<TutorialWithIconWindow>();
				Assert.Equal((MapTests.Localized("StreetCredTitle"), MapTests.Localized("StreetCredMessage")), (MapTests.Text(streetCred, "Title"), MapTests.Text(streetCred, "Text")));
				streetCred.Proceed();
				Assert.True(EnginePlayer.RunUntil(() => streetCred.CompletelyClosed, 120));
			}
			// Selecting the second item of the buy panel's item grid is the first selection, which
			// brings up the picture tutorial.
			MapTests.Click(MapTests.Items(MapTests.Field<ShopBuyPanel>(shop, "BuyPanel"), "ItemGrid")[1]);
			Assert.Equal(tutorials, BaseWindowSingleton<TutorialWithPictureWindow>.AnyIsOpen);
			if (tutorials)
			{
				ProceedPicture("Tutorial_Shop1");
			}
			MapTests.CloseWindow(shop);
		}

		ShownOnceUntilReset(VisitTheShop, seen => seen.StreetCredTutorial && seen.Shop2Tutorial);
	}

	[Fact]
	public void TheCopWindowShowsTheAmmunitionTutorialAndWithAnAttachmentInStorageTheAttachmentOneOnceUntilTheTutorialsAreReset()
	{
		MapTests.MapAfterTheRailways();
		MapTests.Brief(RiptonMapLocations.Estate);
		// A silencer in storage is the attachment that makes the cop window show the attachment
		// tutorial after the ammunition one.
		GameManager.State.Inventory.Items.Add(TacticsItems.Silencer);
		GameSettings.Current.Tutorial.AmmunitionTutorial = GameSettings.Current.Tutorial.AttachmentTutorial = false;
		void OpenTheCopWindow(bool tutorials)
		{
			CopDetailedInfoWindow window = MapTests.OpenCop(MapTests.CopCards[0]);
			Assert.Equal(tutorials, BaseWindowSingleton<TutorialWithPictureWindow>.AnyIsOpen);
			if (tutorials)
			{
				ProceedPicture("Tutorial_Ammunition");
				ProceedPicture("Tutorial_WeaponsImproving");
			}
			MapTests.CloseWindow(window);
		}

		ShownOnceUntilReset(OpenTheCopWindow, seen => seen.AmmunitionTutorial && seen.AttachmentTutorial);
	}

	[Fact]
	public void TheBriefingShowsItsObjectivesEquipmentContractTiredAndInjuredCopTutorialsAndTheContractItemOneOnceUntilTheTutorialsAreReset()
	{
		MapTests.MapAfterTheRailways();
		Employee injured = GameManager.State.Employees[0];
		injured.Injured = true;
		// unseen is the current settings object itself, so clearing its six flags makes the
		// briefing show all its tutorials on the first visit.
		TutorialSettings unseen = GameSettings.Current.Tutorial;
		unseen.BriefingTutorial = unseen.EquipmentTutorial = unseen.ContractTutorial = unseen.TiredCopTutorial = unseen.InjuryTutorial = unseen.ContractItemTutorial = false;
		BriefingScreen briefing = BaseWindowSingleton<BriefingScreen>.Instance;
		void LeaveTheBriefing()
		{
			// The briefing is closed only once its tutorials have finished and it has focus again;
			// leaving ends when it is completely closed and the map has focus.
			Assert.True(EnginePlayer.RunUntil(() => !briefing.DoingTutorials && briefing.HasFocus, 120));
			briefing.CloseWithHomeButton();
			Assert.True(EnginePlayer.RunUntil(() => briefing.CompletelyClosed && MapTests.Map.HasFocus, 120));
		}
		void Brief(bool tutorials)
		{
			if (!tutorials)
			{
				// On a visit without tutorials, a contract is still opened and closed so the
				// briefing takes the same path with no tutorial in between.
				MapTests.Brief(RiptonMapLocations.Estate).GetComponentInChildren<BriefingMap>().Contracts[0].OnClick();
				MapTests.CloseWindow(MapTests.OpenWindow<BriefingContractWindow>());
				LeaveTheBriefing();
				return;
			}
			GameSettings.Current.Tutorial.AmmunitionTutorial = true; // the cop window's own tutorials have their test
			MapTests.OpenBriefing(RiptonMapLocations.Estate);
			WaitMessage("Tutorial_Stealth");
			// The focused copy here is an objective: its BriefingObjective handler is invoked and
			// then its button's click.
			FocusButton().GetComponent<BriefingObjective>().OnClick();
			FocusButton().onClick.Invoke();
			MapTests.CloseWindow(MapTests.OpenWindow<BriefingObjectivesWindow>());
			WaitMessage("Tutorial_Equipments");
			// Opening and closing the first cop card is what moves the briefing past the equipment
			// tutorial.
			MapTests.CloseWindow(MapTests.OpenCop(MapTests.CopCards[0]));
			ProceedMessage("Tutorial_Contracts1");
			ProceedMessage("Tutorial_Contracts2");
			WaitMessage("Tutorial_Contracts3");
			// The third contracts message points at a contract; clicking its copy opens the
			// contract window, after which the contract item tutorial follows.
			FocusButton().onClick.Invoke();
			MapTests.CloseWindow(MapTests.OpenWindow<BriefingContractWindow>());
			ProceedMessage("Tutorial_ContractItem");
			ProceedPicture("Tutorial_TiredCops");
			MessageWithPortraitWindow healing = MapTests.OpenWindow<MessageWithPortraitWindow>();
			Assert.Equal(MapTests.Localized("Tutorial_Healing1"), MapTests.Text(healing, "Text"));
			MapTests.CloseWindow(healing);
			CopDetailedInfoWindow cop = MapTests.OpenWindow<CopDetailedInfoWindow>();
			// The healing tutorial opens the window of the injured employee.
			Assert.Equal(injured, cop.Cop);
			WaitMessage("Tutorial_Healing2");
			// Pressing the focused copy hands focus back to the cop window, which is then closed.
			FocusButton().onClick.Invoke();
			Assert.True(EnginePlayer.RunUntil(() => cop.HasFocus, 120));
			MapTests.CloseWindow(cop);
			LeaveTheBriefing();
		}

		// The ring cursor that the tutorials force visible moves and looks under itself on the map's canvas without an error.
		Assert.DoesNotContain("Exception:", LogOf(() => ShownOnceUntilReset(Brief, seen => seen.BriefingTutorial && seen.EquipmentTutorial && seen.ContractTutorial && seen.ContractItemTutorial && seen.TiredCopTutorial && seen.InjuryTutorial)));
	}
}
