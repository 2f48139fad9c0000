/*
 * Works out which cells around a center cell fall within a movement-cost window, then hands them
 * to two mesh visualizers: one for ground-height cells and one for raised cells. DoPathFinding
 * fills reusable bool grids centered on the cell from a cost map. It also collects stair cells
 * whose two end cells are both reachable, and unmarks cells where a unit cannot stop.
 * ShowWalkableArea passes the grids to both visualizers, with AreConnected as the diagonal test;
 * only the raised one receives the stairs. Initialize must run before any other call.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridWalkableArea : MonoBehaviour
{
    [SerializeField]
    private GridMeshVisualizer Ground;
    [SerializeField]
    private GridMeshVisualizer Raised;

    private Battle battle;
    private List<CellData> stairs = new List<CellData>();
    private PathfinderCostMap costMapFinder;
    private PathFinder pathFinder;
    private List<CellData> tempPath = new List<CellData>();

    private int maxSupportedRange;
    private bool[,] groundCells;
    private bool[,] raisedCells;

    public void Initialize(Battle battle)
    {
        this.battle = battle;

        costMapFinder = new PathfinderCostMap(battle.grid);
        pathFinder = new PathFinder(battle.grid);
        // Lifts the raised layer by 0.7, the same amount a stair quad drops its low edge, so each
        // stair slopes from raised height down to ground.
        Raised.transform.localPosition = new Vector3(0, 0.7f, 0);
    }

    /// <summary>
    /// Ranges are in cells. Cells with a cost up to minRange cells are left out, so a second call
    /// can draw just an outer ring.
    /// </summary>
    public void ShowWalkableArea(int x, int y, int minRange, int maxRange)
    {
        DoPathFinding(x, y, minRange, maxRange);

        Ground.Generate(groundCells, x, y, maxRange, AreConnected, null);
        Raised.Generate(raisedCells, x, y, maxRange, AreConnected, stairs);
    }

    public void Hide()
    {
        Ground.Hide();
        Raised.Hide();
    }

    private void DoPathFinding(int centerX, int centerY, int minRange, int maxRange)
    {
        // Make sure we have enough cells for extremely high mov values
        if (maxSupportedRange < maxRange)
        {
            // The grids only grow; a smaller range reuses the larger arrays and uses only their
            // first 2*maxRange+1 rows and columns.
            int rows = maxRange * 2 + 1;
            groundCells = new bool[rows, rows];
            raisedCells = new bool[rows, rows];
            maxSupportedRange = maxRange;
        }

        stairs.Clear();
        costMapFinder.Search(centerX, centerY, maxRange);

        // Cost window in world units, with 0.001 of tolerance for float rounding. Example:
        // minRange -1 and maxRange 4 keep costs in (-CellSize, 4*CellSize + 0.001], so a cost of 0
        // passes. minRange 4 and maxRange 8 keep only the band beyond 4 cells.
        float minLength = minRange * CellData.CellSize;
        float maxLength = maxRange * CellData.CellSize + 0.001f;

        for (int u = -maxRange; u <= maxRange; ++u)
        {
            // cellX and cellY index the local grids and the cost map; realCellX and realCellY are
            // absolute grid coordinates.
            int cellX = u + maxRange;
            int realCellX = cellX + centerX - maxRange;
            for (int v = -maxRange; v <= maxRange; ++v)
            {
                int cellY = v + maxRange;
                int realCellY = cellY + centerY - maxRange;
                CellData cellData = battle.grid.GetCellBy2DCoords(realCellX, realCellY);
                if (cellData == null)
                {
                    groundCells[cellX, cellY] = false;
                    raisedCells[cellX, cellY] = false;
                    continue;
                }

                CellHeights cellHeight = cellData.Height;

                float cost = costMapFinder.CostMap[cellX, cellY];
                bool canReach = cost > minLength && cost <= maxLength;
                groundCells[cellX, cellY] = canReach && cellHeight == CellHeights.Ground;
                raisedCells[cellX, cellY] = canReach && cellHeight == CellHeights.Raised;

                // We can only stand on a stair when we can move there to move past it
                if (cost <= maxLength && cellHeight == CellHeights.Stairs)
                {
                    CellData cellA = null;
                    CellData cellB = null;
                    // For LookDirection 0 or 2, the two end cells are the Y neighbours; otherwise
                    // they are the X neighbours. Both must exist for the stair to be considered.
                    if (cellData.LookDirection == 0 || cellData.LookDirection == 2)
                    {
                        cellA = battle.grid.GetCellBy2DCoords(realCellX, realCellY - 1);
                        cellB = battle.grid.GetCellBy2DCoords(realCellX, realCellY + 1);
                    }
                    else
                    {
                        cellA = battle.grid.GetCellBy2DCoords(realCellX - 1, realCellY);
                        cellB = battle.grid.GetCellBy2DCoords(realCellX + 1, realCellY);
                    }

                    if (cellA != null && cellB != null)
                    {
                        CellData origin = battle.grid.GetCellBy2DCoords(centerX, centerY);
                        float distanceA = pathFinder.Search(origin, cellA, maxRange, false, tempPath);
                        // A distance of 0 counts as reachable only when the target is the origin
                        // itself; a 0 for any other cell is treated as no path.
                        if (distanceA == 0)
                        {
                            if (origin.PositionX != cellA.PositionX || origin.PositionY != cellA.PositionY)
                            {
                                distanceA = float.MaxValue;
                            }
                        }

                        float distanceB = pathFinder.Search(origin, cellB, maxRange, false, tempPath);
                        if (distanceB == 0)
                        {
                            if (origin.PositionX != cellB.PositionX || origin.PositionY != cellB.PositionY)
                            {
                                distanceB = float.MaxValue;
                            }
                        }

                        // The stair test ignores minRange, so a stair can be added in both the
                        // inner and the outer ring.
                        if (distanceA <= maxLength && distanceB <= maxLength)
                        {
                            stairs.Add(cellData);
                        }
                    }
                }

                // If we can stand here, don't mark it if there was a visible unit standing there
                // We do this because we don't want the player to see the area the visible unit can move as well
                if ((groundCells[cellX, cellY] || raisedCells[cellX, cellY]) && !battle.Battleground.CanUnitStopOnCell(realCellX, realCellY))
                {
                    TacticsObject obj = battle.Battleground.GetObjectInCell(realCellX, realCellY);
                    if (obj == null || obj.IsVisible)
                    {
                        groundCells[cellX, cellY] = false;
                        raisedCells[cellX, cellY] = false;
                    }
                }
            }
        }

    }

    /// <summary>
    /// True only when (x2, y2) is among the grid's neighbours of (x1, y1); if the first cell does
    /// not exist, the result is false. Each call fetches the neighbour list again.
    /// </summary>
    private bool AreConnected(int x1, int y1, int x2, int y2)
    {
        CellData cell = battle.grid.GetCellBy2DCoords(x1, y1);

        if (cell == null)
        {
            return false;
        }

        List<CellData> neighbours = battle.grid.GetNeighbors(cell);
        for (int i = 0; i < neighbours.Count; ++i)
        {
            if (neighbours[i].PositionX == x2 && neighbours[i].PositionY == y2)
            {
                return true;
            }
        }

        return false;
    }
}
