using System.Reflection;
using UnityEngine;
using Xunit;

// Saving and loading inside a mission, from the battle the mission scene starts on the small level.
public class BattleSaveTests : GameTest
{
	static TacticsSaveWindow SaveWindow => BaseWindowSingleton<TacticsSaveWindow>.Instance;

	/// <summary>
	/// Yes is pressed only once the confirmation window is completely open.
	/// </summary>
	static void Confirm()
	{
		Assert.True(Wait(() => BaseWindowSingleton<ConfirmationWindow>.AnyIsOpen && BaseWindowSingleton<ConfirmationWindow>.Instance.CompletelyOpen));
		BaseWindowSingleton<ConfirmationWindow>.Instance.OnYes();
	}

	static void OpenSaveWindow()
	{
		TacticsStateManager.ShowSaveLoad();
		Assert.True(Wait(() => SaveWindow.CompletelyOpen));
	}

	// The bank launched from the briefing, the mouse over the middle of the screen (at its bottom edge, the cop's
	// info panel would open).
	internal static Battle LaunchBank(int cops)
	{
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		return SmallLevel.LaunchBank(cops);
	}

	[Fact]
	public void ASaveFromTheSaveWindowUsesASavePointAndLoadingItBringsTheBattleBack()
	{
		Battle battle = LaunchBank(3);
		// There is one save point; the save spends it. With none left, saving is refused later.
		GameManager.State.Tactics.SavePoints = 1;
		Cop cop = (Cop)battle.Battleground.Cops[0];
		Assert.True(TacticsStateManager.CanSaveLoad);
		OpenSaveWindow();
		SaveWindow.AddSaveSlot();
		Confirm();
		Assert.True(Wait(() => !GameSaveManager.IsBusy && !SaveWindow.IsOpen));
		Assert.Equal(0, GameManager.State.Tactics.SavePoints);
		Assert.Single(GameSaveManager.GameSave.TacticsSlots);
		// Taken after the save, these are the values the load has to bring back.
		int rebelPoints = battle.RebelPoints;
		int xp = cop.XP;

		cop.MoveToPositionInstantly(2, 3);
		battle.doors[SmallLevel.DoorEdge].Open(cop.transform.position, null);
		battle.Mission.MarkObjectiveSuccessful(ObjectiveTypes.Main1);
		battle.RebelPoints += 5;
		// The turn number is set by reflection, so the load can be shown to restore turn 1.
		typeof(PhaseController).GetProperty("TurnNumber").SetValue(battle.PhaseController, 3);
		// After ten frames the cop's XP has changed, so restoring it on load can be seen.
		EnginePlayer.Step(10);
		Assert.NotEqual(xp, cop.XP);

		OpenSaveWindow();
		// Saving is refused now, yet the window still lists the slot, showing the cop's localized
		// surname.
		Assert.False(TacticsStateManager.CanSave);
		Assert.Contains(SaveWindow.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), text => text.text == TextDatabase.Localize(cop.EmployeeData.Id + "_SURNAME"));
		// The item's button calls its OnClick through a listener that the prefab holds; the outlines follow the
		// loaded battle without an error.
		Assert.DoesNotContain("Exception:", LogOf(() =>
		{
			typeof(SaveSlotUIItem).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(SaveWindow.GetComponentInChildren<SaveSlotUIItem>(), null);
			Confirm();
			Assert.True(Wait(() => !SaveWindow.IsOpen && !ScreenFade.IsFading));
		}));

		Assert.Equal(SmallLevel.CopSlots[0], new Vector2Int(cop.GridX, cop.GridY));
		Assert.Equal(battle.grid.GetCellBy2DCoords(cop.GridX, cop.GridY).PositionWorldSpace3D, cop.transform.position);
		Assert.Same(cop, battle.Battleground.GetObjectInCell(cop.GridX, cop.GridY));
		Assert.Equal(DoorStates.Close, battle.doors[SmallLevel.DoorEdge].State);
		Assert.False(battle.Mission.Objectives.GetObjective(ObjectiveTypes.Main1).IsSuccessful);
		Assert.Equal(rebelPoints, battle.RebelPoints);
		Assert.Equal(xp, cop.XP);
		Assert.Equal(1, battle.PhaseController.TurnNumber);
		// Loading does not give back the spent save point.
		Assert.Equal(0, GameManager.State.Tactics.SavePoints);
		Assert.True(Battle.Playing);
	}
}
