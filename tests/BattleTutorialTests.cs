using System.Linq;
using System.Reflection;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The tutorials shown inside a battle, on the small level.
public class BattleTutorialTests : GameTest
{
	// The briefing's launch of a mission on the small level with the first cops (three unless given) of a new game's
	// roster, until the game starts.
	private static Battle Launch(RiptonMapLocations location, System.Action putIntoNextMission, int cops = 3)
	{
		// The mouse sits mid-screen so the info panel doesn't open at the bottom edge.
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		SmallLevel.Launch(location, cops, putIntoNextMission);
		Battle battle = null;
		// The bank's intro messages are proceeded once shown for a second.
		int shown = 0;
		Assert.True(EnginePlayer.RunUntil(() =>
		{
			// Instance is read only once the window is loaded.
			TacticsMessageWithPictureWindow intro = BaseWindowSingleton<TacticsMessageWithPictureWindow>.IsLoaded ? BaseWindowSingleton<TacticsMessageWithPictureWindow>.Instance : null;
			// Counts frames in a row with the message completely open. Any other frame resets the
			// count, and so does a proceed, so each message gets its own 60 frames.
			shown = intro != null && intro.CompletelyOpen ? shown + 1 : 0;
			if (shown == 60)
			{
				intro.Proceed();
				shown = 0;
			}
			return (battle = Object.FindObjectOfType<Battle>()) != null && battle.GameStarted;
		}, 3000));
		return battle;
	}

	/// <summary>
	/// Rewired's player 0, shared by every helper here.
	/// </summary>
	private static readonly Player player = ReInput.players.GetPlayer(0);

	// Presses an action on the pad for a few frames, then releases it.
	private static void Press(InputActions action, Joystick pad)
	{
		// The button is set for this pad, so the input counts as the gamepad's. Three frames each
		// way, so both the press and the release are seen.
		player.SetButton((int)action, true, pad);
		EnginePlayer.Step(3);
		player.SetButton((int)action, false, pad);
		EnginePlayer.Step(3);
	}

	// Runs until the radial menu is open, then clicks the one item that can run, which must be the given action.
	private static void ChooseTheOnlyActiveItem(RadialMenu menu, TacticsActions action)
	{
		Assert.True(EnginePlayer.RunUntil(() => menu.CompletelyOpen, 120));
		// Single throws on no item or on more than one, so exactly one item is ready to run.
		RadialMenuItem item = menu.GetComponentsInChildren<RadialMenuItem>().Where(i => !i.IsEmpty && i.IsActive).Single();
		Assert.Equal(action, item.Action.ActionType);
		// OnClick is non-public, so it is called through reflection.
		typeof(RadialMenuItem).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(item, null);
	}

	// Holds the pad's cursor axis until the cursor is on the given column.
	private static void MoveCursor(TacticsInputManager input, Joystick pad, float direction, int x)
	{
		player.SetAxis((int)InputActions.GridHorizontal, direction, pad);
		Assert.True(EnginePlayer.RunUntil(() => input.SelectedCell.PositionX == x, 120));
		// The axis is zeroed once the column is reached, and one more frame passes, so the cursor
		// stays there.
		player.SetAxis((int)InputActions.GridHorizontal, 0f, pad);
		EnginePlayer.Step();
	}

	[Fact]
	public void TheBanksTutorialLetsOnlyEachStepsCopTakeItsActionOnItsCellThenTheCameraTutorialShowsOnTheSecondTurnOnly()
	{
		Battle battle = Launch(RiptonMapLocations.Bank, SmallLevel.PutIntoNextMissionWithItsTutorial);
		TutorialAction[] steps = SmallLevel.TutorialSteps;
		TacticsInputManager input = battle.InputManager;
		PlayerBattlePhase phase = battle.PhaseController.PlayerPhase;
		Assert.True(EnginePlayer.RunUntil(() => input.ExecutingTutorialAction == steps[0] && phase.IsActive && !phase.IsPrepairing, 300));
		Cop first = (Cop)battle.Battleground.Cops[0], second = (Cop)battle.Battleground.Cops[1];
		Assert.Same(first, phase.SelectedUnit);

		// The hint: its point on the step's cell and the tooltip with the step's text.
		TutorialPointOnGrid point = battle.GetComponentsInChildren<TutorialPointOnGrid>(true).Single();
		Assert.True(EnginePlayer.RunUntil(() => point.gameObject.activeSelf, 60));
		// The hint's cell is found from its world position and compared with the step's cell.
		Assert.Equal(new Vector2(steps[0].X, steps[0].Y), new Vector2(battle.grid.GetCellByWorldCoords(point.transform.position).PositionX, battle.grid.GetCellByWorldCoords(point.transform.position).PositionY));
		Assert.Equal(TextDatabase.Localize("TacticsTutorial1"), MapTests.Field<TextMeshProUGUI>(battle.TacticsUI.TutorialTooltip, "Text").text);

		// Another cop's card and the end turn button are held back.
		typeof(TacticsUnitCard).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(battle.TacticsUI.TopPanel.GetComponentsInChildren<TacticsUnitCard>().First(card => card.Cop == second), null);
		battle.TacticsUI.EndTurn.OnButtonDown();
		EnginePlayer.Step(10);
		Assert.Same(first, phase.SelectedUnit);
		Assert.Equal(TeamSide.Player, battle.PhaseController.CurrentSide);
		battle.TacticsUI.EndTurn.OnButtonUp();

		// The mouse points at the step's cell, then the player goes on with a pad, whose cursor stays there.
		Camera camera = battle.CameraController.GameCamera;
		Assert.True(EnginePlayer.RunUntil(() =>
		{
			Input.mousePosition = camera.WorldToScreenPoint(CellData.GetCellWorldPos3D(steps[0].X, steps[0].Y));
			return input.SelectedCell != null && input.SelectedCell.PositionX == steps[0].X && input.SelectedCell.PositionY == steps[0].Y;
		}, 120));
		// The pad is disconnected in finally, so a failure doesn't leave it connected for later
		// tests.
		Joystick pad = ReInput.ConnectJoystick("XInput Gamepad");
		try
		{
			// The mouse goes back to the middle only after the switch to the pad has taken effect.
			Press(InputActions.ShowDetails, pad);
			Assert.True(EnginePlayer.RunUntil(() => InputManager.UsingGamepad, 30));
			Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
			// On the step's cell, only the step's action can run.
			Press(InputActions.Submit, pad);
			ChooseTheOnlyActiveItem(battle.TacticsUI.RadialMenu, steps[0].AllowedAction);
			Assert.True(EnginePlayer.RunUntil(() => input.ExecutingTutorialAction == steps[1], 300));
			Assert.Same(second, phase.SelectedUnit);
			Assert.True(EnginePlayer.RunUntil(() => MapTests.Field<TextMeshProUGUI>(battle.TacticsUI.TutorialTooltip, "Text").text == TextDatabase.Localize("TacticsTutorial2"), 60));

			// The cursor follows the step's cop; moved off his cell, the press is refused.
			MoveCursor(input, pad, 1f, steps[1].X + 1);
			Press(InputActions.Submit, pad);
			EnginePlayer.Step(30);
			Assert.False(battle.TacticsUI.RadialMenu.IsVisible);
			Assert.Same(input.ExecutingTutorialAction, steps[1]);

			// Back on it, the last step's action ends the tutorial and the turn.
			MoveCursor(input, pad, -1f, steps[1].X);
			Press(InputActions.Submit, pad);
			ChooseTheOnlyActiveItem(battle.TacticsUI.RadialMenu, steps[1].AllowedAction);
		}
		finally
		{
			ReInput.DisconnectJoystick(pad);
		}
		Assert.True(EnginePlayer.RunUntil(() => battle.PhaseController.CurrentSide == TeamSide.Enemy, 120));
		Assert.Null(input.ExecutingTutorialAction);

		// Back to the mouse and keyboard: the camera's controls for them are shown on the second turn, not on the third.
		player.SetButton((int)InputActions.ShowDetails, true);
		EnginePlayer.Step();
		player.SetButton((int)InputActions.ShowDetails, false);
		Assert.True(EnginePlayer.RunUntil(() => InputManager.CurrentDevice == InputDevices.MouseAndKeyboard, 30));
		Assert.True(Wait(() => BaseWindowSingleton<TutorialWithPictureWindow>.AnyIsOpen && BaseWindowSingleton<TutorialWithPictureWindow>.Instance.CompletelyOpen));
		Assert.Equal(2, battle.PhaseController.TurnNumber);
		Assert.Equal(TextDatabase.Localize("Tutorial_CameraControlPC"), MapTests.Text(BaseWindowSingleton<TutorialWithPictureWindow>.Instance, "Text"));
		BaseWindowSingleton<TutorialWithPictureWindow>.Instance.Proceed();
		Assert.True(Wait(() => !battle.TacticsUI.ModalUIVisible && phase.IsActive && !phase.IsPrepairing));
		battle.TacticsUI.EndTurn.OnButtonDown();
		Assert.True(Wait(() => battle.PhaseController.TurnNumber == 3 && phase.IsActive && !phase.IsPrepairing));
		// Sixty frames into the third turn, the camera tutorial still hasn't opened.
		EnginePlayer.Step(60);
		Assert.False(BaseWindowSingleton<TutorialWithPictureWindow>.AnyIsOpen);
	}

	// Where the tutorials are unseen, runs until the window shows the text (in its child of that name), then proceeds
	// until it is closed; where they are seen, checks for a second that it doesn't open.
	private static void Tutorial<T>(bool unseen, string child, string text) where T : BaseWindowSingleton<T>
	{
		if (!unseen)
		{
			EnginePlayer.Step(30);
			Assert.False(BaseWindowSingleton<T>.AnyIsOpen, typeof(T).Name + " shown again");
			return;
		}
		T window = BaseWindowSingleton<T>.Instance;
		Assert.True(Wait(() => window.CompletelyOpen && MapTests.Text(window, child) == text), text + " not shown");
		// Windows with no Proceed method are closed instead.
		MethodInfo proceed = typeof(T).GetMethod("Proceed");
		Assert.True(Wait(() =>
		{
			if (window.CompletelyOpen)
			{
				// Called only while the window is completely open, so it is never called
				// mid-animation. A window with several pages is advanced once per page.
				if (proceed != null) proceed.Invoke(window, null); else window.Close();
			}
			return !window.IsOpen;
		}));
	}

	// Ends the player's turn and runs until the next one has begun.
	private static void EndTurn(Battle battle)
	{
		PlayerBattlePhase phase = battle.PhaseController.PlayerPhase;
		// Taken before the press, so the wait knows which turn comes next.
		int turn = battle.PhaseController.TurnNumber;
		// End Turn is pressed only once no modal window is up and input is enabled.
		Assert.True(Wait(() => !battle.TacticsUI.ModalUIVisible && !battle.InputManager.InputDisabled));
		battle.TacticsUI.EndTurn.OnButtonDown();
		Assert.True(Wait(() => battle.PhaseController.TurnNumber == turn + 1 && phase.IsActive && !phase.IsPrepairing));
	}

	[Fact]
	public void TheRailwaysShowTheirTutorialsTurnByTurnAndTheFirstXPOnceUntilTheTutorialsAreReset()
	{
		void PlayTheRailways(bool unseen)
		{
			Battle battle = Launch(RiptonMapLocations.Railways, () => SmallLevel.PutIntoNextMission(SmallLevel.WithALeader));
			Tutorial<TutorialWithIconWindow>(unseen, "Text", TextDatabase.Localize("Tutorial_SavePoints1"));
			Tutorial<TutorialWithPictureWindow>(unseen, "Text", TextDatabase.Localize("Tutorial_CopOrder"));
			EndTurn(battle);
			Tutorial<TutorialWithPictureWindow>(unseen, "Text", TextDatabase.Localize("Tutorial_Cover1"));
			EndTurn(battle);
			Tutorial<TutorialWithPictureWindow>(unseen, "Text", TextDatabase.Localize("Tutorial_RadialMenuSelectedCop"));
			EndTurn(battle);
			// Only the localized text before the {0} placeholder, trimmed, is compared with the
			// Text1 child.
			Tutorial<ObjectivesTutorialWindow>(unseen, "Text1", TextDatabase.Localize("Tutorial_MissionObjectives").Split("{0}")[0].Trim());
			EndTurn(battle);
			Tutorial<SpeedUpTutorialWindow>(unseen, "Text1", TextDatabase.Localize("Tutorial_SpeedUp").Split("{0}")[0].Trim());

			// The first XP a cop gains, from a baton's blow.
			Cop cop = (Cop)battle.Battleground.Cops[0];
			Enemy enemy = (Enemy)battle.Battleground.Enemies[0];
			// The cell just below the robber, within the baton's reach.
			cop.TeleportToNewCell(enemy.GridX, enemy.GridY - 1);
			bool done = false;
			cop.GetActions(enemy).Find(a => a.ActionType == TacticsActions.Baton).Execute(() => done = true);
			// The XP tutorial opens while the blow is still running; the blow's end is awaited
			// only after the window closes.
			Tutorial<TutorialWithPictureWindow>(unseen, "Text", TextDatabase.Localize("Tutorial_XP"));
			Assert.True(Wait(() => done));
		}

		// The predicate names every tutorial the play shows.
		TutorialTests.ShownOnceUntilReset(PlayTheRailways, seen => seen.SavePointsTutorial && seen.CopOrderTutorial && seen.CoverTutorial && seen.RadialMenuTutorial && seen.ObjectivesTutorial && seen.SpeedUpTutorial && seen.XPTutorial);
	}

	[Fact]
	public void TheFirstTradeIsExplainedOnceUntilTheTutorialsAreReset()
	{
		void Trade(bool unseen)
		{
			Battle battle = Launch(RiptonMapLocations.Bank, () => SmallLevel.PutIntoNextMission());
			Cop cop = (Cop)battle.Battleground.Cops[0];
			Assert.True(Wait(() => battle.PhaseController.PlayerPhase.IsActive && !battle.PhaseController.PlayerPhase.IsPrepairing));

			bool done = false;
			// The trade is begun on the cop himself; its tutorial comes before the area is chosen.
			cop.GetActions(cop).Find(a => a.ActionType == TacticsActions.Trade).Execute(() => done = true);
			Tutorial<TutorialWithIconWindow>(unseen, "Text", TextDatabase.Localize("Tutorial_Trade"));
			Assert.True(EnginePlayer.RunUntil(() => battle.InputManager.IsChoosingTradingArea, 300));
			Cop other = (Cop)battle.Battleground.Cops[1];
			// The non-public method is called with the other cop's cell, as choosing that cell
			// would.
			typeof(TacticsInputManager).GetMethod("FinishSelecingTradingCell", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(battle.InputManager, new object[] { other.GridX, other.GridY });
			TacticsTradeWindow trade = BaseWindowSingleton<TacticsTradeWindow>.Instance;
			WaitOpen(trade);
			trade.Close();
			Assert.True(Wait(() => done));
		}

		TutorialTests.ShownOnceUntilReset(Trade, seen => seen.TradeTutorial);
	}

	[Fact]
	public void TheEstateShowsHowToZoomOutOnceUntilTheTutorialsAreReset()
	{
		TutorialTests.ShownOnceUntilReset(unseen =>
		{
			Launch(RiptonMapLocations.Estate, () => SmallLevel.PutIntoNextMission());
			Tutorial<TutorialWithPictureWindow>(unseen, "Text", TextDatabase.Localize("Tutorial_ZoomOutPC"));
		}, seen => seen.ZoomTutorial);
	}

	// Runs until the player's turn can be played, then moves the cop to the cell as a click on it does.
	private static void MoveCop(Battle battle, Cop cop, int x, int y)
	{
		PlayerBattlePhase phase = battle.PhaseController.PlayerPhase;
		Assert.True(Wait(() => phase.IsActive && !phase.IsPrepairing && !battle.TacticsUI.ModalUIVisible && !battle.InputManager.InputDisabled));
		// The non-public MoveCop is called by reflection once the turn accepts input.
		typeof(TacticsInputManager).GetMethod("MoveCop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(battle.InputManager, new object[] { cop, x, y });
	}

	// Walks the cop to the cell: where the tutorials are unseen, the walk shows the one in the window; where they are
	// seen, it shows none.
	private static void Walk<T>(Battle battle, Cop cop, int x, int y, bool unseen, string text) where T : BaseWindowSingleton<T>
	{
		// On the unseen run the window is handled during the walk. On both runs, the window must
		// not open again after the walk ends.
		MoveCop(battle, cop, x, y);
		if (unseen)
		{
			Tutorial<T>(true, "Text", text);
		}
		Assert.True(Wait(() => !cop.IsMoving && !cop.IsExecutingAction));
		Tutorial<T>(false, "Text", text);
	}

	[Fact]
	public void TheLeaderAndAStrongCriminalFirstSeenAndTheFirstAlarmAreExplainedOnceUntilTheTutorialsAreReset()
	{
		void SeeThemThroughTheDoor(bool unseen)
		{
			// The leader, seen first of the robbers through the opened door.
			Battle battle = Launch(RiptonMapLocations.Bank, () => SmallLevel.PutIntoNextMission(SmallLevel.WithALeaderInTheLitRoom), 1);
			// In this setup the first robber is the leader.
			Assert.True(((Enemy)battle.Battleground.Enemies[0]).IsLeader);
			battle.Battleground.OpenDoorOrWindow(SmallLevel.DoorEdge, 3, 4);
			Walk<TutorialWithIconWindow>(battle, (Cop)battle.Battleground.Cops[0], 3, 7, unseen, TextDatabase.Localize("Tutorial_Boss"));

			// A strong robber in his place, who sees the cop come and raises the alarm in the robbers' turn.
			battle = Launch(RiptonMapLocations.Bank, () => SmallLevel.PutIntoNextMission(), 1);
			Enemy strong = (Enemy)battle.Battleground.Enemies[0];
			// Made strong after the launch, in the place of the leader of the setup above.
			strong.IsStrong = true;
			battle.Battleground.OpenDoorOrWindow(SmallLevel.DoorEdge, 3, 4);
			Walk<TutorialMessageWindow>(battle, (Cop)battle.Battleground.Cops[0], 3, 7, unseen, TextDatabase.Localize("Tutorial_StrongCriminals"));
			Assert.True(strong.IsInAlert);
			battle.TacticsUI.EndTurn.OnButtonDown();
			// The alarm is raised only in the robbers' turn, after End Turn.
			Assert.True(Wait(() => battle.PhaseController.AlarmedGroups.Contains(strong.GroupId)));
			Tutorial<TutorialWithPictureWindow>(unseen, "Text", TextDatabase.Localize("Tutorial_Alarm"));
		}

		TutorialTests.ShownOnceUntilReset(SeeThemThroughTheDoor, seen => seen.LeaderEnemyTutorial && seen.StrongEnemyTutorial && seen.AlarmTutorial);
	}

	// Where the tutorials are unseen, runs until the tutorial window shows the text and points at a copy of the button,
	// which is pressed; where they are seen, checks for a second that it doesn't open.
	private static void PressThePointedButton(bool unseen, string text, GameObject button)
	{
		TutorialMessageWindow window = BaseWindowSingleton<TutorialMessageWindow>.Instance;
		if (!unseen)
		{
			EnginePlayer.Step(60);
			Assert.False(window.IsOpen, text + " shown again");
			return;
		}
		Assert.True(Wait(() => window.CompletelyOpen && MapTests.Text(window, "Text") == text), text + " not shown");
		// The window must hold exactly one button, a copy of the given one, which Unity names with
		// "(Clone)" after the original's name.
		Button copy = window.GetComponentsInChildren<Button>().Single();
		Assert.Equal(button.name + "(Clone)", copy.name);
		copy.onClick.Invoke();
		Assert.True(Wait(() => !window.IsOpen));
	}

	[Fact]
	public void TheFirstRebelPointsTheFirstNoteAndTheFirstBodyCarriedAreExplainedOnceUntilTheTutorialsAreReset()
	{
		void ArrestLootAndCarry(bool unseen)
		{
			Battle battle = Launch(RiptonMapLocations.Bank, () => SmallLevel.PutIntoNextMission(SmallLevel.WithANote), 1);
			Assert.True(Wait(() => !battle.TacticsUI.ModalUIVisible && !battle.InputManager.InputDisabled));
			Cop cop = (Cop)battle.Battleground.Cops[0];
			Enemy robber = (Enemy)battle.Battleground.Enemies[0];

			// An arrest earns the first rebel points: the tutorial points at the spell book's button.
			cop.TeleportToNewCell(robber.GridX, robber.GridY - 1);
			ActionTests.Run(ActionTests.Find(cop.GetActions(robber), TacticsActions.Baton));
			ActionTests.Run(ActionTests.Find(cop.GetActions(robber), TacticsActions.Arrest));
			PressThePointedButton(unseen, TextDatabase.Localize("Tutorial_SpellBook"), battle.TacticsUI.TopPanel.SpellBookButton);

			// The drawer's note, once read, is kept in the notes that the tutorial points at.
			cop.ActionPoints = 2;
			cop.TeleportToNewCell(SmallLevel.Loot.x, SmallLevel.Loot.y - 1);
			bool done = false;
			ActionTests.Find(cop.GetActions(battle.grid.GetCellBy2DCoords(SmallLevel.Loot.x, SmallLevel.Loot.y)), TacticsActions.CollectLoot).Execute(() => done = true);
			// The note window opens on both runs, since the note itself isn't a tutorial.
			Tutorial<TacticsNoteWindow>(true, "Text", TextDatabase.Localize("Drawer"));
			Assert.Equal(new[] { "Drawer" }, battle.Notes);
			PressThePointedButton(unseen, TextDatabase.Localize("Tutorial_TacticsInfo"), battle.TacticsUI.TopPanel.TacticsInfoButton);
			Assert.True(Wait(() => done));

			// A body picked up shows where the safe zones are.
			Enemy body = (Enemy)battle.Battleground.Enemies[1];
			cop.ActionPoints = 2;
			cop.Items.Add(TacticsItems.Knife);
			cop.TeleportToNewCell(body.GridX - 1, body.GridY);
			ActionTests.Run(ActionTests.Find(cop.GetActions(body), TacticsActions.Knife));
			battle.Battleground.FogOfWar.UpdateFogOfWarEverywhere();
			cop.ActionPoints = 2;
			done = false;
			ActionTests.Find(cop.GetActions(cop), TacticsActions.Carry).Execute(() => done = true);
			// The non-public method is called with the body's cell, as choosing that cell would.
			typeof(TacticsInputManager).GetMethod("FinishSelecingCarryingCell", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(battle.InputManager, new object[] { body.GridX, body.GridY });
			Tutorial<TutorialWithIconWindow>(unseen, "Text", TextDatabase.Localize("Tutorial_SafeZones"));
			Assert.True(Wait(() => done && cop.CarryingUnit == body));
		}

		TutorialTests.ShownOnceUntilReset(ArrestLootAndCarry, seen => seen.SpellBookTutorial && seen.NotesTutorial && seen.SafeZoneTutorial);
	}

	// The buddy's pin that stops a guarded cop's walk, with its options.
	private static TacticsObjectPin BuddyPin(Battle battle)
	{
		TacticsObjectPin pin = null;
		// The pin is recognised by its title matching the localized buddy title, and the wait runs
		// until one appears.
		Assert.True(Wait(() => (pin = battle.TacticsUI.GetComponentsInChildren<TacticsObjectPin>().FirstOrDefault(p => MapTests.Field<TickerString>(p, "Title").text == TextDatabase.Localize("BuddyPinTitle"))) != null));
		return pin;
	}

	[Fact]
	public void ATutorialStepsCopWalkingIntoARobbersSightHasTheBuddySystemExplainedBeforeHisBuddyStopsHim()
	{
		Battle battle = Launch(RiptonMapLocations.Bank, SmallLevel.PutIntoNextMissionWithItsTutorial);
		TacticsInputManager input = battle.InputManager;
		Assert.True(EnginePlayer.RunUntil(() => input.ExecutingTutorialAction == SmallLevel.TutorialSteps[0] && battle.PhaseController.PlayerPhase.IsActive && !battle.PhaseController.PlayerPhase.IsPrepairing, 300));
		Cop cop = (Cop)battle.Battleground.Cops[0];
		// The second cop watches the first, so his walk into sight can be stopped.
		Assert.Same(battle.Battleground.Cops[1], cop.CopWatchingThisUnit);
		battle.Battleground.OpenDoorOrWindow(SmallLevel.DoorEdge, 3, 4);
		MoveCop(battle, cop, 3, 7);

		TutorialWithIconWindow window = BaseWindowSingleton<TutorialWithIconWindow>.Instance;
		foreach (string page in new[] { "TacticsGuardianTutorial1", "TacticsGuardianTutorial2", "TacticsGuardianTutorial3" })
		{
			Assert.True(Wait(() => window.CompletelyOpen && MapTests.Text(window, "Text") == TextDatabase.Localize(page)), page + " not shown");
			// Proceeds every frame until the window closes or shows another page.
			Assert.True(Wait(() => { window.Proceed(); return !window.IsOpen || MapTests.Text(window, "Text") != TextDatabase.Localize(page); }));
		}
		// In the tutorial, the buddy can only stop him, which ends the step.
		TacticsObjectPin pin = BuddyPin(battle);
		// In the tutorial, the pin's second option is disabled.
		Assert.False(MapTests.Field<Button[]>(pin, "Buttons")[1].interactable);
		EnginePlayer.Step(30); // the pin takes its clicks once open a moment
		// The first option stops the walk, and the second step follows.
		pin.ButtonClicked(0);
		Assert.True(Wait(() => input.ExecutingTutorialAction == SmallLevel.TutorialSteps[1] && !cop.IsMoving && !cop.IsExecutingAction));
		// He is left on his starting slot.
		Assert.Equal(SmallLevel.CopSlots[0], new Vector2Int(cop.GridX, cop.GridY));

		// Out of a tutorial step, the buddy stops the walk without it.
		battle = Launch(RiptonMapLocations.Bank, () => SmallLevel.PutIntoNextMission(), 2);
		cop = (Cop)battle.Battleground.Cops[0];
		battle.Battleground.OpenDoorOrWindow(SmallLevel.DoorEdge, 3, 4);
		MoveCop(battle, cop, 3, 7);
		pin = BuddyPin(battle);
		// Outside a step, no buddy tutorial opens, and the second option can be chosen.
		Assert.False(BaseWindowSingleton<TutorialWithIconWindow>.AnyIsOpen);
		Assert.True(MapTests.Field<Button[]>(pin, "Buttons")[1].interactable);
	}
}
