using UnityEngine;
using Xunit;

// The camera's intro and outro and a mission's cut-scene, on the small level in the photo studio's mission scene; the
// cut-scenes of the Railways' train, the Trailer Park's truck and the Estate's boat in their missions' scenes.
public class BattleCutsceneTests : GameTest
{
	[Fact]
	public void TheIntroStartsTheGameTheCutsceneRunsBeforeTheEnemiesAndTheOutroEndsTheMission()
	{
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		SmallLevel.Launch(RiptonMapLocations.PhotoStudio, 3);
		Battle battle = null;
		// The lambda stores the Battle it finds, so later asserts use that instance. The intro
		// must already be running when the Battle appears.
		Assert.True(EnginePlayer.RunUntil(() => (battle = UnityEngine.Object.FindObjectOfType<Battle>()) != null && battle.CameraController.DoingIntro, 300));
		// GameStarted stays false for as long as the intro runs.
		Assert.False(battle.GameStarted);
		Assert.True(EnginePlayer.RunUntil(() => battle.GameStarted, 600));
		Assert.False(battle.CameraController.DoingIntro);
		PhotoStudioMission mission = (PhotoStudioMission)battle.Mission;
		Assert.True(EnginePlayer.RunUntil(() => battle.PhaseController.PlayerPhase.IsActive && !battle.PhaseController.PlayerPhase.IsPrepairing, 300));

		// Setting the reinforcement turn to 1 makes ending this first turn start the mission's
		// cut-scene in the enemies' phase.
		mission.State.ReinforcementTurn = 1;
		battle.TacticsUI.EndTurn.OnButtonDown();
		Assert.True(EnginePlayer.RunUntil(() => BaseTacticsCutscene.Playing, 300));
		Assert.Equal(TeamSide.Enemy, battle.PhaseController.CurrentSide);
		Assert.True(EnginePlayer.RunUntil(() => mission.State.CutscenePlayed, 300));
		// The cut-scene is over by the time the mission records it as played.
		Assert.False(BaseTacticsCutscene.Playing);
		// Turn 2 comes only after the enemies' phase that followed the cut-scene has ended.
		Assert.True(EnginePlayer.RunUntil(() => battle.PhaseController.TurnNumber == 2 && battle.PhaseController.PlayerPhase.IsActive, 600));

		mission.EndTheGame(true);
		// Winning must start the outro, and the victory window opens only after the outro has
		// finished.
		Assert.True(EnginePlayer.RunUntil(() => battle.CameraController.DoingOutro, 120));
		Assert.True(EnginePlayer.RunUntil(() => !battle.CameraController.DoingOutro, 300));
		Assert.True(EnginePlayer.RunUntil(() => BaseWindowSingleton<TacticsVictoryWindow>.AnyIsOpen, 300));
	}

	// The briefing's launch of the mission on the small level (of the size given) with the mission's own part, until its
	// first player turn can be played.
	private static Battle Launch(RiptonMapLocations location, System.Action<Battle> mission, int width = 12, int height = 10)
	{
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		SmallLevel.Launch(location, 3, mission, width, height);
		Battle battle = null;
		// The long limit covers the intro, which has to end before the first player phase can
		// finish preparing.
		Assert.True(EnginePlayer.RunUntil(() => (battle = UnityEngine.Object.FindObjectOfType<Battle>()) != null && battle.GameStarted && battle.PhaseController.PlayerPhase.IsActive && !battle.PhaseController.PlayerPhase.IsPrepairing, 1200));
		return battle;
	}

	// The lever turns the signal red; when the turns run out, the train stops at the station and the end of its
	// cut-scene raises the alarm at the station (group 3), the station's shooters step out, and the stop is called back.
	[Fact]
	public void TheRailwaysLeverStopsTheTrainAndTheEndOfItsCutsceneCallsTheStopBack()
	{
		Battle battle = Launch(RiptonMapLocations.Railways, b =>
		{
			SmallLevel.WithTheStation(b);
			TutorialSettings seen = GameSettings.Current.Tutorial;
			// With these tutorials marked as seen, the dispatch message is the only window this
			// test has to close.
			seen.SavePointsTutorial = seen.CopOrderTutorial = seen.XPTutorial = true;
		}, SmallLevel.StationSize.x, SmallLevel.StationSize.y);
		Cop cop = (Cop)battle.Battleground.Cops[0];
		cop.TeleportToNewCell(SmallLevel.Switch.x, SmallLevel.Switch.y);
		bool pulled = false;
		ActionTests.Find(cop.GetActions(battle.grid.GetCellBy2DCoords(SmallLevel.Switch.x, SmallLevel.Switch.y)), TacticsActions.Interact).Execute(() => pulled = true);
		// The lever's action does not report done until the dispatch message window it opens is
		// closed.
		Assert.True(EnginePlayer.RunUntil(() => BaseWindowSingleton<DispatchMessageWindow>.AnyIsOpen, 1800));
		MapTests.CloseWindow(MapTests.OpenWindow<DispatchMessageWindow>());
		Assert.True(EnginePlayer.RunUntil(() => pulled, 300));

		// With one turn left, ending this turn runs the turns out and starts the train's
		// cut-scene.
		battle.PhaseController.SetReminingTurns(1);
		RailwayMission mission = (RailwayMission)battle.Mission;
		// LogOf collects the log, and no exception may be logged while the cut-scene runs.
		Assert.DoesNotContain("Exception:", LogOf(() =>
		{
			battle.TacticsUI.EndTurn.OnButtonDown();
			Assert.True(EnginePlayer.RunUntil(() => BaseTacticsCutscene.Playing, 300));
			// The station's group is not yet alarmed when the cut-scene starts, only once it has
			// ended.
			Assert.DoesNotContain(3, battle.PhaseController.AlarmedGroups);
			Assert.True(EnginePlayer.RunUntil(() => battle.PhaseController.AlarmedGroups.Contains(3), 300));
			Assert.True(EnginePlayer.RunUntil(() => mission.State.TrainStopped, 600));
		}));
		Assert.False(BaseTacticsCutscene.Playing);
		// This is one of the station's shooters that stepped out. The false argument also accepts
		// a type derived from Enemy.
		Assert.IsType<Enemy>(battle.Battleground.GetObjectInCell(42, 46), false);
	}

	// The truck of the Trailer Park's intro stops at the blockage, its arrival bringing in the entrance's guards; the end
	// of its cut-scene lets the intro go on, the camera held to the level's bounds again, the guards walked to their
	// cells and the truck stopped.
	[Fact]
	public void TheTrailerParksTruckStopsAtTheBlockageAndItsCutsceneEnds()
	{
		SmallLevel.Launch(RiptonMapLocations.TrailerPark, 3, SmallLevel.WithTheParksEntrance, SmallLevel.ParkEntranceSize.x, SmallLevel.ParkEntranceSize.y);
		Battle battle = null;
		Assert.DoesNotContain("Exception:", LogOf(() =>
		{
			Assert.True(EnginePlayer.RunUntil(() => (battle = UnityEngine.Object.FindObjectOfType<Battle>()) != null && BaseTacticsCutscene.Playing, 1200));
			// The camera may leave the level's bounds during the cut-scene and is held to them
			// again once it ends.
			Assert.False(battle.CameraController.LimitCameraToBounds);
			Assert.True(EnginePlayer.RunUntil(() => !BaseTacticsCutscene.Playing, 300));
			Assert.True(battle.CameraController.LimitCameraToBounds);
			Assert.True(EnginePlayer.RunUntil(() => ((TrailerParkMission)battle.Mission).State.StoppedTheTruck, 600));
		}));
		// The guards brought in by the truck's arrival stand at these cells and are active.
		Assert.True(((Enemy)battle.Battleground.GetObjectInCell(18, 31)).IsActive);
		Assert.True(((Enemy)battle.Battleground.GetObjectInCell(22, 31)).IsActive);
	}

	// With its contract accepted, the Estate's boat moves out at the start of the player's turn once its guards (group
	// 15) are alarmed, and the end of its cut-scene gives the player the input back.
	[Fact]
	public void TheEstatesBoatLeavesOnItsGuardsAlarmAndTheEndOfItsCutsceneGivesTheInputBack()
	{
		Battle battle = Launch(RiptonMapLocations.Estate, b =>
		{
			SmallLevel.WithALeader(b);
			GameManager.State.Tactics.AddContract(Contracts.Contract3);
			GameSettings.Current.Tutorial.ZoomTutorial = true;
		});
		// The boat leaves only if its group is alarmed before the turn ends.
		battle.PhaseController.RaiseAlarmForGroup(15);
		battle.TacticsUI.EndTurn.OnButtonDown();
		Assert.True(EnginePlayer.RunUntil(() => BaseTacticsCutscene.Playing, 600));
		// Input stays disabled for as long as the cut-scene plays.
		Assert.True(battle.InputManager.InputDisabled);
		Assert.True(EnginePlayer.RunUntil(() => !BaseTacticsCutscene.Playing, 300));
		Assert.False(battle.InputManager.InputDisabled);
	}
}
