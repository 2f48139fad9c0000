/*
 * Finds grid paths with A* over the BattleGrid's neighbours and step costs. The heuristic is the
 * straight-line distance to the goal, and the search has a cost cap given in cells. The queue and
 * dictionaries are reused and cleared at each search, so one instance must not run two searches at
 * once. SearchLimitedPath searches without a cap and then trims the path to a move budget.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathFinder
{
    private readonly BattleGrid graph;
    private readonly PriorityQueue frontier = new PriorityQueue();
    /// <summary>
    /// Best known cost to each reached cell and the cell it was reached from; cameFrom is used to
    /// rebuild the path.
    /// </summary>
    private readonly Dictionary<CellData, float> costSoFar = new Dictionary<CellData, float>();
    private readonly Dictionary<CellData, CellData> cameFrom = new Dictionary<CellData, CellData>();

    public PathFinder(BattleGrid graph)
    {
        this.graph = graph;
    }

    public int SearchLimitedPath(int startX, int startY, int goalX, int goalY, int maxDistance, List<CellData> path)
    {
        CellData start = graph.GetCellBy2DCoords(startX, startY);
        CellData goal = graph.GetCellBy2DCoords(goalX, goalY);

        // The cap is int.MaxValue cells, so only reachability limits this search. An impassable
        // goal is searched as an occupied cell, which leaves the goal itself off the path.
        Search(start, goal, int.MaxValue, !goal.IsPassable, path);

        // Returns the kept walking length in whole cells, rounded up.
        return Mathf.CeilToInt(ProcessPath(maxDistance, path) / CellData.CellSize);
    }

    /// <summary>
    /// Cuts the path after the last cell that fits within maxDistance cells of walking and returns
    /// that length in world units. Example, in cells: with steps of 1, 1 and 1.414 and maxDistance
    /// 2, the third step would reach 3.414, so three cells are kept and the length is 2.
    /// </summary>
    private static float ProcessPath(int maxDistance, List<CellData> path)
    {
        float extraDistance = maxDistance * CellData.CellSize;
        float totalDistance = 0;
        int newPathIndex;
        for (newPathIndex = 1; newPathIndex < path.Count; newPathIndex++)
        {
            float dist = Vector2.Distance(path[newPathIndex].PositionWorldSpace2D, path[newPathIndex - 1].PositionWorldSpace2D);
            if (totalDistance + dist > extraDistance)
            {
                break;
            }
            totalDistance += dist;
        }

        if (newPathIndex < path.Count)
        {
            path.RemoveRange(newPathIndex, path.Count - newPathIndex);
        }

        bool pathChanged = false;
        // A path must not end on stairs. Trailing stairs cells are removed, and the length is
        // measured again because totalDistance still included them.
        while (path.Count > 0 && path[path.Count - 1].Height == CellHeights.Stairs)
        {
            pathChanged = true;
            path.RemoveAt(path.Count - 1);
        }

        if (pathChanged)
        {
            return ProcessPath(maxDistance, path);
        }

        return totalDistance;
    }

    public float Search(int startX, int startY, int goalX, int goalY, int maxDistanceInCells, bool pathToOccupiedCell, List<CellData> path)
    {
        CellData start = graph.GetCellBy2DCoords(startX, startY);
        CellData goal = graph.GetCellBy2DCoords(goalX, goalY);

        return Search(start, goal, maxDistanceInCells, pathToOccupiedCell, path);
    }

    public float Search(CellData start, CellData goal, int maxDistanceInCells, bool pathToOccupiedCell, List<CellData> path)
    {
        path.Clear();

        // The 0.001 margin keeps a path of exactly maxDistanceInCells cells from failing on float
        // rounding.
        float maxDistance = maxDistanceInCells * CellData.CellSize + 0.001f;

        // If even the straight line is longer than the cap, no path can fit, so 0 is returned with
        // an empty path.
        if (Vector2.Distance(start.PositionWorldSpace2D, goal.PositionWorldSpace2D) > maxDistance)
        {
            return 0;
        }

        frontier.Clear();
        cameFrom.Clear();
        costSoFar.Clear();

        frontier.Enqueue(start, 0);
        // The start points to itself, which is where GetResultPath stops walking back.
        cameFrom[start] = start;
        costSoFar[start] = 0;

        bool goalReached = false;
        while (frontier.Count > 0)
        {
            CellData current = frontier.Dequeue();

            if (current == goal)
            {
                goalReached = true;
                break;
            }

            List<CellData> neighbors = graph.GetNeighbors(current);
            for (int i = 0; i < neighbors.Count; i++)
            {
                CellData next = neighbors[i];
                CheckNode(goal, maxDistance, current, next);
            }

            // An occupied goal that GetNeighbors does not return is still tried from any cell the
            // grid reports as connected to it.
            if (pathToOccupiedCell && graph.AreConnected(current.PositionX, current.PositionY, goal.PositionX, goal.PositionY))
            {
                CheckNode(goal, maxDistance, current, goal);
            }
        }

        // 0 means either that the goal was not reached (empty path) or that the start is the goal
        // (path holds only the start).
        float result = 0;
        if (goalReached)
        {
            result = costSoFar[goal];
            GetResultPath(start, goal, path);
            // The occupied goal is dropped, so the path ends next to it.
            if (pathToOccupiedCell)
            {
                path.RemoveAt(path.Count - 1);
            }
        }

        return result;
    }

    /// <summary>
    /// One action point for a path within maxMoveDistance cells, two for anything longer. Example:
    /// maxMoveDistance 4 and a length of 4.5 cells gives 2.
    /// </summary>
    public static int GetActionPoints(float pathLength, int maxMoveDistance)
    {
        return (pathLength > maxMoveDistance * CellData.CellSize + 0.001f) ? 2 : 1;
    }

    /// <summary>
    /// Tries reaching next through current. A better cost enqueues the cell again instead of
    /// updating its old entry, so a cell can be dequeued more than once.
    /// </summary>
    private void CheckNode(CellData goal, float maxDistance, CellData current, CellData next)
    {
        float newCost = costSoFar[current] + graph.Cost(current, next);

        // Steps past the cap are never recorded, so cells beyond it stay unreached.
        if (newCost > maxDistance)
        {
            return;
        }

        float nextCost = float.MaxValue;
        if (!costSoFar.TryGetValue(next, out nextCost) || newCost < nextCost)
        {
            costSoFar[next] = newCost;
            float priority = newCost + Heuristic(next, goal);
            frontier.Enqueue(next, priority);
            cameFrom[next] = current;
        }
    }

    private float Heuristic(CellData a, CellData b)
    {
        return Vector2.Distance(a.PositionWorldSpace2D, b.PositionWorldSpace2D);
    }

    /// <summary>
    /// Walks cameFrom back from the goal to the start, then reverses, so the path runs from start
    /// to goal with both ends included.
    /// </summary>
    private void GetResultPath(CellData start, CellData goal, List<CellData> path)
    {
        CellData current = goal;
        path.Add(goal);

        while (current != start)
        {
            current = cameFrom[current];
            path.Add(current);
        }

        path.Reverse();
    }
}
