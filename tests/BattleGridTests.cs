using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The grid of the small level: neighbours, edges and cover, doors changing links, the reach of the action points.
public class BattleGridTests : GameTest
{
	/// <summary>
	/// Converts cells to coordinates so that paths and neighbours can be compared with Vector2Int
	/// values.
	/// </summary>
	private static List<Vector2Int> Cells(List<CellData> cells) => cells.ConvertAll(c => new Vector2Int(c.PositionX, c.PositionY));

	[Fact]
	public void CellsAreLinkedThroughTheirEdgesAndAWallGivesCover()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		BattleGrid grid = battle.grid;

		List<Vector2Int> neighbours = Cells(grid.GetNeighbors(grid.GetCellBy2DCoords(3, 4)));
		Assert.Contains(new Vector2Int(3, 3), neighbours);
		Assert.Contains(new Vector2Int(2, 4), neighbours);
		// (3, 5) is left out because of the closed door between it and (3, 4).
		Assert.DoesNotContain(new Vector2Int(3, 5), neighbours);
		Assert.DoesNotContain(new Vector2Int(2, 5), neighbours);
		Assert.Equal(EdgeTypes.DoorClosed, grid.GetEdgeBetweenCells(3, 4, 3, 5));
		Assert.Equal(CoverTypes.Half, grid.GetCoverOnEdge(SmallLevel.SouthEdge(6, 3)));
		Assert.Equal(CoverTypes.Full, grid.GetCoverOnEdge(SmallLevel.SouthEdge(4, 5)));
		Assert.True(grid.AreConnected(6, 2, 6, 3));
		// The half-cover wall leaves the cells linked, but crossing it costs more than the open
		// edge beside it.
		Assert.True(grid.Cost(grid.GetCellBy2DCoords(6, 2), grid.GetCellBy2DCoords(6, 3)) > grid.Cost(grid.GetCellBy2DCoords(5, 2), grid.GetCellBy2DCoords(5, 3)));

		TacticsUnit cop = battle.Battleground.Cops[0];
		cop.TeleportToNewCell(6, 2);
		Assert.True(cop.Cover.IsInHalfCover);
		cop.TeleportToNewCell(3, 4);
		Assert.True(cop.Cover.IsInCover);
		Assert.False(cop.Cover.IsInHalfCover);
		cop.TeleportToNewCell(3, 2);
		Assert.False(cop.Cover.IsInCover);
	}

	[Fact]
	public void AClosedDoorBlocksAPathAndAnOpenedOneLetsItThrough()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		var path = new List<CellData>();

		// A search that finds nothing returns 0 and leaves the path empty.
		Assert.Equal(0f, battle.Battleground.PathFinder.Search(3, 4, 3, 6, 10, false, path));
		Assert.Empty(path);

		battle.Battleground.OpenDoorOrWindow(SmallLevel.DoorEdge, 3, 4);
		Assert.Equal(EdgeTypes.DoorOpen, battle.grid.Edges[SmallLevel.DoorEdge]);
		// Each step costs 1.4, so the two steps through the open door cost 2.8. The comparison is
		// to three decimals.
		Assert.Equal(2 * 1.4f, battle.Battleground.PathFinder.Search(3, 4, 3, 6, 10, false, path), 3);
		Assert.Equal(new[] { new Vector2Int(3, 4), new Vector2Int(3, 5), new Vector2Int(3, 6) }, Cells(path));

		battle.Battleground.CloseDoor(SmallLevel.DoorEdge);
		Assert.Equal(0f, battle.Battleground.PathFinder.Search(3, 4, 3, 6, 10, false, path));
	}

	[Fact]
	public void APathLongerThanTheActionPointsIsCut()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		Cop cop = (Cop)battle.Battleground.Cops[0];
		int range = cop.MaxMoveDistance;
		var path = new List<CellData>();

		// one action point reaches the cop's move distance, two reach twice as far, no further
		Assert.Equal(range * 1.4f, battle.Battleground.PathFinder.Search(0, 0, range, 0, range, false, path), 3);
		Assert.Equal(1, PathFinder.GetActionPoints(range * 1.4f, range));
		Assert.Equal(0f, battle.Battleground.PathFinder.Search(0, 0, range + 1, 0, range, false, path));
		Assert.Equal(2, PathFinder.GetActionPoints((range + 1) * 1.4f, range));

		// a path to a cell out of reach is cut where the action points end
		battle.Battleground.PathFinder.SearchLimitedPath(0, 0, 11, 0, range, path);
		// The cut path holds the start plus range steps, so its last cell is (range, 0).
		Assert.Equal(range + 1, path.Count);
		Assert.Equal(new Vector2Int(range, 0), Cells(path)[range]);

		// with one action point left, a cop asked to go further than one move stays where he is
		cop.TeleportToNewCell(0, 0);
		SmallLevel.MoveCopTo(battle, cop, 1, 0);
		Assert.Equal(1, cop.ActionPoints);
		// Reaching range + 2 from (1, 0) needs more than one move, so the cop neither moves nor
		// spends his point.
		SmallLevel.MoveCopTo(battle, cop, range + 2, 0);
		Assert.Equal(new Vector2Int(1, 0), new Vector2Int(cop.GridX, cop.GridY));
		Assert.Equal(1, cop.ActionPoints);
		// From (1, 0), range + 1 is range cells away, which is one move and uses the last point.
		SmallLevel.MoveCopTo(battle, cop, range + 1, 0);
		Assert.Equal(new Vector2Int(range + 1, 0), new Vector2Int(cop.GridX, cop.GridY));
		Assert.Equal(0, cop.ActionPoints);
	}

	// Cells closed under a cop (as a cut-scene's blockage closes its group of cells) push him out: at the edge of the grid
	// to the open cell beside him, and where no cell around is open he stays.
	[Fact]
	public void CellsClosedUnderACopPushHimToAnOpenCellOrLeaveHimWhereNoneIsOpen()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		BattleGrid grid = battle.grid;
		TacticsUnit cop = battle.Battleground.Cops[0];
		cop.TeleportToNewCell(0, 2);
		// The cell indices and their group ids are added in step, as parallel lists.
		grid.CellsToBeToggled.Add(grid.GetCellIndex(0, 2));
		grid.CellsToBeToggledIds.Add(0);

		battle.Battleground.TurnOnToggledCellsAndEdges();

		Assert.Equal(new Vector2Int(1, 2), new Vector2Int(cop.GridX, cop.GridY));

		// These are the nine cells around and under (1, 2), all in group 1, so none is left open.
		for (int x = 0; x <= 2; x++)
		{
			for (int y = 1; y <= 3; y++)
			{
				grid.CellsToBeToggled.Add(grid.GetCellIndex(x, y));
				grid.CellsToBeToggledIds.Add(1);
			}
		}

		battle.Battleground.TurnOnToggledCellsAndEdges(1);

		Assert.Equal(new Vector2Int(1, 2), new Vector2Int(cop.GridX, cop.GridY));
	}
}
