using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BattleMoveTests : GameTest
{
	// The cop walks through the opened door into the lit room: cell by cell, stopping short where the robbers come into
	// view, then on to the end, one action point paid and the rooms he sees cleared of fog; the path to the cell
	// shows with the cop at its end, and the outlines of the cop who moves and of the hostage first seen
	// follow without an error.
	[Fact]
	public void ACopWalksThePathCellByCellStopsWhenHeSeesTheRobbersAndPaysAnActionPoint()
	{
		Assert.DoesNotContain("Exception:", LogOf(WalkThePath));
	}

	private static void WalkThePath()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		Cop cop = battle.PhaseController.PlayerPhase.SelectedUnit;
		// The door has to be open before the walk, or the path to the lit room is closed.
		battle.Battleground.OpenDoorOrWindow(SmallLevel.DoorEdge, 3, 4);
		Assert.False(battle.Battleground.FogOfWar.IsCellVisible(2, 6));
		Assert.All(battle.Battleground.Enemies, enemy => Assert.False(enemy.IsVisible));

		// The player points at the cell on the map, then clicks it.
		battle.TacticsUI.OnCursorEnter();
		Camera camera = battle.CameraController.GameCamera;
		// The screen point is worked out again every frame, so it stays on the cell if the camera
		// moves.
		Assert.True(EnginePlayer.RunUntil(() =>
		{
			Input.mousePosition = camera.WorldToScreenPoint(CellData.GetCellWorldPos3D(3, 7));
			return battle.InputManager.SelectedCell == battle.grid.GetCellBy2DCoords(3, 7);
		}, 60));
		PathVisualizer pathVisualizer = battle.InputManager.PathVisualizer;
		Assert.True(pathVisualizer.currentCopVisual.gameObject.activeSelf);
		EnginePlayer.Step(10);

		// The list starts with the cop's own cell, and a cell is added only when it differs from
		// the last one. Each cell entered is therefore listed once.
		var cells = new List<Vector2Int> { new Vector2Int(cop.GridX, cop.GridY) };
		var stops = new List<Vector2Int>();
		// The button is held for a single frame, which makes one click.
		Input.SetKey(KeyCode.Mouse0, true);
		EnginePlayer.Step(1);
		Input.SetKey(KeyCode.Mouse0, false);
		Assert.True(EnginePlayer.RunUntil(() => cop.IsMoving, 10));
		Assert.True(EnginePlayer.RunUntil(() =>
		{
			var cell = new Vector2Int(cop.GridX, cop.GridY);
			if (!cell.Equals(cells[cells.Count - 1]))
			{
				cells.Add(cell);
			}
			// A stop is a frame where the cop still counts as moving but no longer follows his
			// path. Each cell is counted once.
			if (cop.IsMoving && !cop.UnitController.FollowingPath && !stops.Contains(cell))
			{
				stops.Add(cell);
			}
			return !cop.IsMoving && !cop.IsExecutingAction;
		}, 1200));

		// The walk from (2,1) to (3,7) stops only at (2,3).
		Assert.Equal(new[] { new Vector2Int(2, 1), new Vector2Int(2, 2), new Vector2Int(2, 3), new Vector2Int(3, 4), new Vector2Int(3, 5), new Vector2Int(3, 6), new Vector2Int(3, 7) }, cells);
		Assert.Equal(new[] { new Vector2Int(2, 3) }, stops);
		Assert.Equal(battle.grid.GetCellBy2DCoords(3, 7).PositionWorldSpace3D, cop.transform.position);
		// The whole walk cost a single point, leaving one.
		Assert.Equal(1, cop.ActionPoints);
		Assert.True(battle.Battleground.FogOfWar.IsCellVisible(2, 6));
		Assert.True(battle.Battleground.FogOfWar.IsCellVisible(9, 8));
		Assert.All(battle.Battleground.Enemies, enemy => Assert.True(enemy.IsVisible));
		Assert.All(battle.Battleground.Enemies, enemy => Assert.Contains(enemy, battle.PhaseController.PlayerPhase.VisibleDuringTurn));
		Assert.False(battle.Mission.GameEnded);
	}
}
