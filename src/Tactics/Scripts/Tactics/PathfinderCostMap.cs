/*
 * Fills CostMap with the travel cost from a centre cell to every cell in a square reaching range
 * cells out on each side. InitiaizeMap sizes the array and marks cells that are off the grid or
 * beyond range in straight-line distance. DoPathFinding spreads costs outward from the centre, and
 * ExtractCosts copies them in. Search must run the three in this order, because ExtractCosts reads
 * the marks that InitiaizeMap leaves.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathfinderCostMap
{
    /// <summary>
    /// The cost of cell (centerX + dx, centerY + dy) is at [dx + range, dy + range]. Unreachable,
    /// off-grid and out-of-radius cells hold float.MaxValue after Search.
    /// </summary>
    public float[,] CostMap;

    private readonly BattleGrid graph;
    /// <summary>
    /// The array is only reallocated for a larger range; a smaller search fills only indices 0 to
    /// 2·range on each axis.
    /// </summary>
    private int maxSupportedRange;

    private readonly Queue<CellData> frontier = new Queue<CellData>();
    private readonly Dictionary<CellData, float> costSoFar = new Dictionary<CellData, float>();
    private readonly Dictionary<CellData, CellData> cameFrom = new Dictionary<CellData, CellData>();

    public PathfinderCostMap(BattleGrid graph)
    {
        this.graph = graph;
    }

    public void Search(int centerX, int centerY, int range)
    {
        InitiaizeMap(centerX, centerY, range);
        DoPathFinding(centerX, centerY, range);
        ExtractCosts(centerX, centerY, range);
    }

    private void InitiaizeMap(int centerX, int centerY, int range)
    {
        if(CostMap == null || maxSupportedRange < range)
        {
            // Example: range 3 gives a 7 by 7 array with the centre at [3, 3].
            int diameter = range * 2 + 1;
            CostMap = new float[diameter, diameter];
            maxSupportedRange = range;
        }

        Vector2 centerPos = graph.GetCellBy2DCoords(centerX, centerY).PositionWorldSpace2D;
        // The 0.001 margin keeps cells at exactly range cells from being dropped by rounding.
        float maxDistance = range * CellData.CellSize + 0.001f;

        for (int x = -range; x <= range; ++x)
        {
            int arrayX = x + range;
            for (int y = -range; y <= range; ++y)
            {
                int arrayY = y + range;

                if (x == 0 && y == 0)
                {
                    //start cell
                    CostMap[arrayX, arrayY] = 0;
                    continue;
                }

                CellData cell = graph.GetCellBy2DCoords(centerX + x, centerY + y);
                if (cell != null)
                {
                    // -1 marks cells outside the circle of radius range. Example with range 2 and
                    // cells CellSize apart: the cell two across and one up is about 2.24 cells
                    // away, so it is marked.
                    if (Vector2.Distance(centerPos, cell.PositionWorldSpace2D) > maxDistance)
                    {
                        CostMap[arrayX, arrayY] = -1;
                    }
                    else
                    {
                        CostMap[arrayX, arrayY] = float.MaxValue;
                    }
                }
                else
                {
                    //cell isn't in the grid
                    CostMap[arrayX, arrayY] = -1;
                }
            }
        }
    }

    /// <summary>
    /// Breadth-first, with a cell re-enqueued each time a cheaper cost is found, so every cell ends
    /// with its lowest cost. Costs are not capped by range.
    /// </summary>
    private void DoPathFinding(int centerX, int centerY, int range)
    {
        frontier.Clear();
        cameFrom.Clear();
        costSoFar.Clear();

        CellData startCell = graph.GetCellBy2DCoords(centerX, centerY);
        frontier.Enqueue(startCell);
        cameFrom[startCell] = startCell;
        costSoFar[startCell] = 0;

        int minX = centerX - range;
        int minY = centerY - range;
        int maxX = centerX + range;
        int maxY = centerY + range;

        while (frontier.Count > 0)
        {
            CellData current = frontier.Dequeue();

            List<CellData> neighbors = graph.GetNeighbors(current);
            for (int i = 0; i < neighbors.Count; i++)
            {
                CellData next = neighbors[i];
                // Neighbours outside the square are skipped, so routes that leave the square and
                // come back are not found.
                if (next.PositionX < minX || next.PositionX > maxX || next.PositionY < minY || next.PositionY > maxY)
                {
                    //cell is out of area
                    continue;
                }

                float newCost = costSoFar[current] + graph.Cost(current, next);

                float nextCost = float.MaxValue;
                if (!costSoFar.TryGetValue(next, out nextCost) || newCost < nextCost)
                {
                    costSoFar[next] = newCost;
                    frontier.Enqueue(next);
                    cameFrom[next] = current;
                }
            }
        }
    }

    private void ExtractCosts(int centerX, int centerY, int range)
    {
        for (int x = -range; x <= range; ++x)
        {
            int arrayX = x + range;
            for (int y = -range; y <= range; ++y)
            {
                int arrayY = y + range;

                // The -1 marks become float.MaxValue here. Checking them first also keeps the null
                // that off-grid lookups return out of the dictionary lookup.
                if (CostMap[arrayX, arrayY] != -1)
                {
                    CellData cell = graph.GetCellBy2DCoords(centerX + x, centerY + y);

                    float value;
                    if (costSoFar.TryGetValue(cell, out value))
                    {
                        CostMap[arrayX, arrayY] = value;
                    }
                    else
                    {
                        CostMap[arrayX, arrayY] = float.MaxValue;
                    }
                }
                else
                {
                    CostMap[arrayX, arrayY] = float.MaxValue;
                }
            }
        }
    }
}
