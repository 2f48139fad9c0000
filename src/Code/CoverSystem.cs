/*
 * Chooses a cell a unit should move to for cover. A cost search from the unit's cell fills a path
 * map once per call, and candidate cells next to cover edges are gathered within growing move
 * ranges. The candidates are then sorted by PossibleCover's own ordering and the first acceptable
 * one is returned. Candidate objects are recycled through a pool kept across calls, so the list
 * built by GetPossibleCovers is reused and cleared on the next pass.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoverSystem
{
  private PathfinderCostMap pathMap;
  private Battleground battleground;
  private BattleGrid grid;
  private List<PossibleCover> coverPool = new List<PossibleCover>();
  private List<PossibleCover> possibleCovers = new List<PossibleCover>();
  private int maxRange;
  public CoverSystem(Battleground battleground)
  {
    this.battleground = battleground;
    grid = battleground.Grid;
    pathMap = new PathfinderCostMap(battleground.Grid);
  }

  public void GetBestCover(TacticsUnit unit, bool wantsToShoot, bool passive, out int x, out int y)
  {
    // The furthest reach using all action points. The path map is searched to this range and later
    // indexed with it as an offset.
    maxRange = unit.MaxMoveDistance * unit.ActionPoints;
    pathMap.Search(unit.GridX, unit.GridY, maxRange);
    ClearPossibleCovers();

    // Widens the range one action point at a time. The unit's own cell is always a candidate, so
    // the list only empties when a pass below the last action point finds nothing that can shoot.
    // For example, with MaxMoveDistance 5 and 2 points, range 5 is tried first and then range 10,
    // which is kept whatever it holds.
    int i = 0;
    while (possibleCovers.Count == 0 && i <= unit.ActionPoints)
    {
      i++;
      GetPossibleCovers(unit, unit.GridX, unit.GridY, unit.MaxMoveDistance * i, passive);
      if (i < unit.ActionPoints)
      {
        var seenEnemy = false;
        for (int j = 0; j < possibleCovers.Count; j++)
        {
          if (possibleCovers[j].CanBeShotFromThis > 0)
          {
            seenEnemy = true;
            break;
          }
        }
        if (!seenEnemy)
        {
          ClearPossibleCovers();
        }
      }
    }

    if (possibleCovers.Count > 0)
    {
      possibleCovers.Sort();
      for (int i2 = 0; i2 < possibleCovers.Count; i2++)
      {
        var cover = possibleCovers[i2];
        // When shooting is wanted, cells from which nothing can be shot are skipped.
        if (!wantsToShoot || cover.CanBeShotFromThis > 0)
        {
          x = cover.Cell.PositionX;
          y = cover.Cell.PositionY;

          return;
        }
      }
    }
    // No shooting spot was found, so it retries without that need, which then accepts the first
    // sorted candidate.
    if (wantsToShoot)
    {
      GetBestCover(unit, false, passive, out x, out y);
    }
    else
    {
      x = unit.GridX;
      y = unit.GridY;
    }
  }


  private List<PossibleCover> GetPossibleCovers(TacticsUnit unit, int unitX, int unitY, int range, bool passive)
  {
    // The unit's cell goes in first, so staying put is always an option even without adjacent
    // cover.
    ClearPossibleCovers();

    var cover0 = GetNewCover();
    cover0.Initialize(battleground, unit, grid.GetCellBy2DCoords(unit.GridX, unit.GridY), passive);
    possibleCovers.Add(cover0);

    var minX = Mathf.Max(unitX - range, 0);
    var maxX = Mathf.Min(unitX + range, grid.gridSizeX - 1);
    var minY = Mathf.Max(unitY - range, 0);
    var maxY = Mathf.Min(unitY + range, grid.gridSizeY - 1);

    // The cost map is centered on the unit with offset maxRange, so the unit's cell sits at
    // [maxRange, maxRange]. Every continue must still advance pathMapY to keep it aligned with y.
    var pathMapX = minX - unitX + maxRange;
    for (var x = minX; x <= maxX; x++)
    {
      var pathMapY = minY - unitY + maxRange;
      for (var y = minY; y <= maxY; y++)
      {
        var cell = grid.GetCellBy2DCoords(x, y);
        // Range is a circle in cell units, not the square bounding box.
        if (!cell.IsPassable || DistanceInCells(unitX, unitY, x, y) > range)
        {
          pathMapY++;
          continue;
        }

        if (!IsCellPossibleCover(unit, x, y))
        {
          pathMapY++;
          continue;
        }

        var dist = pathMap.CostMap[pathMapX, pathMapY];
        // Path costs are in world units, so range 5 allows a cost of 7.0, which is five straight
        // steps.
        if (dist > range * CellData.CellSize)
        {
          pathMapY++;
          continue;
        }

        var cover = GetNewCover();
        cover.Initialize(battleground, unit, cell, passive);
        possibleCovers.Add(cover);

        pathMapY++;
      }
      pathMapX++;
    }

    return possibleCovers;
  }

  private PossibleCover GetNewCover()
  {
    if (coverPool.Count > 0)
    {
      return coverPool.PopItem();
    }
    else
    {
      return new PossibleCover();
    }
  }

  /// <summary>
  /// Moves candidates back to the pool instead of discarding them; Initialize resets them when they
  /// are reused.
  /// </summary>
  private void ClearPossibleCovers()
  {
    if (possibleCovers.Count > 0)
    {
      coverPool.AddRange(possibleCovers);
      possibleCovers.Clear();
    }
  }

  private bool IsCellPossibleCover(TacticsUnit unit, int x, int y)
  {
    if (!battleground.CanUnitStopOnCell(unit, x, y))
    {
      return false;
    }

    // Each cell owns its S and W edges. Its N side is the S edge of the cell above, and its E side
    // is the W edge of the cell to the east.
    if (grid.GetCoverOnEdge(grid.GetEdgeIndex(x, y, EdgeDirection.S)) != CoverTypes.None) return true;
    if (grid.GetCoverOnEdge(grid.GetEdgeIndex(x, y, EdgeDirection.W)) != CoverTypes.None) return true;
    if (grid.GetCoverOnEdge(grid.GetEdgeIndex(x, y + 1, EdgeDirection.S)) != CoverTypes.None) return true;
    if (grid.GetCoverOnEdge(grid.GetEdgeIndex(x + 1, y, EdgeDirection.W)) != CoverTypes.None) return true;
    return false;
  }

  private static float DistanceInCells(int x1, int y1, int x2, int y2)
  {
    return Vector2.Distance(new Vector2(x1, y1), new Vector2(x2, y2));
  }
}
