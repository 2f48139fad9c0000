using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The city map between missions, from its arrival on, through the game's own windows.
public class MapTests : GameTest
{
	static string Scene => SceneManager.GetActiveScene().name;

	static RiptonMap Map => Object.FindObjectOfType<RiptonMap>();

	// A normal game with the tutorials seen, whose given missions were finished as the map finishes them.
	static void PlayUntil(params RiptonMapLocations[] completed)
	{
		EnginePlayer.LoadScene(0);
		Assert.True(Wait(() => Scene == "MainMenu"));
		foreach (var tutorial in typeof(TutorialSettings).GetProperties().Where(p => p.PropertyType == typeof(bool)))
		{
			tutorial.SetValue(GameSettings.Current.Tutorial, true);
		}
		GameManager.NewGame(GameDifficulties.Normal);
		GameManager.State.Messasge.ShopMessageShown = true;
		Finish(completed);
	}

	static void Finish(params RiptonMapLocations[] missions)
	{
		foreach (RiptonMapLocations mission in missions)
		{
			GameManager.State.Tactics.InitializeMission(mission);
			GameManager.State.Tactics.FinishTheMission();
		}
	}

	// Loads the map and runs until its start has shown the first window, or has taken the focus.
	static void ArriveOnMap()
	{
		GameLevelManager.LoadLevel("RiptonMap");
		Assert.True(Wait(() => Scene == "RiptonMap" && Map != null && (Map.HasFocus || Object.FindObjectsOfType<BaseWindow>().Any(w => w.CompletelyOpen))));
	}

	static T OpenWindow<T>() where T : BaseWindowSingleton<T>
	{
		Assert.True(EnginePlayer.RunUntil(() => BaseWindowSingleton<T>.AnyIsOpen && BaseWindowSingleton<T>.Instance.CompletelyOpen, 300));
		return BaseWindowSingleton<T>.Instance;
	}

	static void CloseWindow(BaseWindow window)
	{
		window.Close();
		Assert.True(EnginePlayer.RunUntil(() => window.CompletelyClosed, 60));
	}

	static string Localized(string id)
	{
		string text = TextDatabase.Localize(id);
		Assert.NotEqual("", text);
		return text;
	}

	static string Text(Component owner, string child) => owner.transform.Find(child).GetComponent<TextMeshProUGUI>().text;

	// The message with a cop's portrait that the map shows, closed.
	static string CopMessage(out string surname)
	{
		MessageWithPortraitWindow window = OpenWindow<MessageWithPortraitWindow>();
		string text = Text(window, "Text");
		surname = Text(window, "Name");
		CloseWindow(window);
		return text;
	}

	[Fact]
	public void ArrivingAfterTheRailwaysShowsTheNextLocationsTheirPathsTheStreetCredAndTheDispatchMessage()
	{
		PlayUntil(RiptonMapLocations.Bank, RiptonMapLocations.Railways);
		GameManager.State.StreetCred = -2;
		ArriveOnMap();

		DispatchMessageWindow dispatch = OpenWindow<DispatchMessageWindow>();
		Assert.Equal(Localized("AfterRailwayStation_DispatchMessageOnMainMap"), Text(dispatch, "Message"));
		RiptonMapPin[] pins = Map.GetComponentsInChildren<RiptonMapPin>(true);
		RiptonMapPin Pin(RiptonMapLocations location) => pins.Single(pin => pin.Location == location);
		Assert.All(new[] { RiptonMapLocations.Bank, RiptonMapLocations.Railways }, done => Assert.False(Pin(done).Button.interactable));
		Assert.All(new[] { RiptonMapLocations.Estate, RiptonMapLocations.PhotoStudio }, next => Assert.True(Pin(next).gameObject.activeSelf && Pin(next).Button.interactable));
		Assert.False(Pin(RiptonMapLocations.BigRift).gameObject.activeSelf);
		var paths = (MapPath[])typeof(RiptonMap).GetField("Paths", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Map);
		Assert.Equal(new[] { RiptonMapLocations.Bank, RiptonMapLocations.Railways, RiptonMapLocations.Railways }, paths.Where(path => path.Path.activeSelf).Select(path => path.Location1).OrderBy(l => l));
		Assert.Equal("-2", Text(Map, "Respect"));

		CloseWindow(dispatch);
		Assert.True(EnginePlayer.RunUntil(() => Map.HasFocus, 60));
		GameManager.State.StreetCred = 3;
		EnginePlayer.Step();
		Assert.Equal("+3", Text(Map, "Respect"));
	}

	[Theory]
	[InlineData(1, 10, "HighStreetCred_CopComesMessage")]
	[InlineData(-6, 7, "LowStreetCred_CopLeavesMessage")]
	[InlineData(-9, 6, "LowStreetCred_CopLeavesMessage")]
	public void StreetCredHiresCopsUpToTheMaximumOrSendsOneOrTwoAway(int streetCred, int copsAfter, string messageId)
	{
		PlayUntil(RiptonMapLocations.Bank);
		GameManager.State.StreetCred = streetCred;
		EmployeeCollection roster = GameManager.State.Employees;
		string[] before = roster.Employees.Select(cop => cop.Id).ToArray();
		ArriveOnMap();

		int changed = System.Math.Abs(copsAfter - before.Length);
		for (int i = 0; i < changed; i++)
		{
			Assert.Equal(Localized(messageId), CopMessage(out string surname));
			Assert.NotEqual("", surname);
		}
		OpenWindow<TacticsMessageWithPictureWindow>();

		Assert.Equal(copsAfter, roster.Count);
		Assert.Equal(roster.Count, roster.Employees.Select(cop => cop.Id).Distinct().Count());
		if (streetCred > 0)
		{
			Assert.All(roster.Employees.Select(cop => cop.Id).Except(before), id => Assert.Equal(EmployeePresets.Replacement, EmployeeDatabase.Instance[id].Preset));
		}
		else
		{
			Assert.Equal(before.Except(roster.Employees.Select(cop => cop.Id)).OrderBy(id => id), roster.LeftEmployeesIds.OrderBy(id => id));
		}
	}

	[Fact]
	public void TwoCopsAreKidnappedAfterTheEstateAndOneIsRescuedAtTheAirport()
	{
		PlayUntil(RiptonMapLocations.Bank, RiptonMapLocations.Railways, RiptonMapLocations.Estate);
		GameManager.State.StreetCred = 0;
		EmployeeCollection roster = GameManager.State.Employees;
		ArriveOnMap();

		TacticsMessageWithPictureWindow abduction = OpenWindow<TacticsMessageWithPictureWindow>();
		Assert.Equal(Localized("AbductionTitle"), Text(abduction, "Title"));
		Assert.Equal(2, roster.KidnappedEmployees.Count);
		Assert.Equal(6, roster.Count);
		Employee[] kidnapped = roster.KidnappedEmployees.ToArray();
		abduction.Proceed();
		Assert.True(EnginePlayer.RunUntil(() => Map.HasFocus, 300));

		Finish(RiptonMapLocations.BigRift, RiptonMapLocations.Airport);
		ArriveOnMap();
		Assert.Equal(Localized("RescuedCopMessage"), CopMessage(out string rescued));
		Assert.Equal(kidnapped[0].Surname, rescued);
		TacticsMessageWithPictureWindow death = OpenWindow<TacticsMessageWithPictureWindow>();
		Assert.Equal(kidnapped[1].FullName, Text(death, "Title"));
		death.Proceed();
		Assert.True(EnginePlayer.RunUntil(() => Map.HasFocus, 300));

		Assert.Empty(roster.KidnappedEmployees);
		Assert.Contains(kidnapped[0], roster.Employees);
		Assert.True(kidnapped[0].Stats.IsTired);
		Assert.Contains(kidnapped[1].Id, roster.DeadEmployeesIds);
		Assert.False(roster.Contains("COP9999"));
	}
}
