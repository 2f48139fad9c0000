/*
 * Turns a cell path into 3D points for movement. Each cell becomes its centre, and a stairs cell
 * becomes a bottom point and a top point. Corners are then cut over several passes while nodeCells
 * keeps each node's cell at the same index. After that, each run of nodes sharing a cell keeps the
 * cell only on a point inserted at the run's middle. Distance is the result's length on the ground
 * plane.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmoothPath
{
    /// <summary>
    /// Equals 1 − √2/2.
    /// </summary>
    private const float smoothCoef = 0.29289323f; //sqrt(2) * 0.5f - (sqrt(2) * 0.5f - 0.5f) * 2

    private List<CellData> nodeCells = new List<CellData>();

    private List<Vector3> nodes = new List<Vector3>();
    public int Count { get { return nodes.Count; } }

    public Vector3 this[int index] { get { return nodes[index]; } }

    public float Distance { get; private set; }

    /// <summary>
    /// An endIndex of 0 means the last cell, so a path cannot be limited to index 0 alone. cells
    /// needs at least one entry, because a later pass reads nodeCells[0].
    /// </summary>
    public void Initialize(List<CellData> cells, int iterations, int startIndex = 0, int endIndex = 0)
    {
        if (endIndex == 0)
            endIndex = cells.Count - 1;

        nodeCells.Clear();
        nodes.Clear();
        for (int i = startIndex; i <= endIndex; ++i)
        {
            CellData cell = cells[i];
            // The cell is added twice so that nodeCells stays index-aligned with nodes.
            if (cell.Height == CellHeights.Stairs)
            {
                Vector3 forward = cell.ContentRotation * Vector3.forward;

                // The two points sit half a cell before and after the centre along the stairs'
                // facing, at heights 0 and 0.7.
                Vector3 bottomPos = cell.PositionWorldSpace3D - forward * CellData.CellSizeHalf;
                bottomPos.y = 0;

                Vector3 topPos = cell.PositionWorldSpace3D + forward * CellData.CellSizeHalf;
                topPos.y = 0.7f;

                CellData nextCell = i + 1 < cells.Count ? cells[i + 1] : null;

                // The bottom point comes first when climbing: either the next cell is Raised, or,
                // for the last cell, the previous cell is not Raised or there is none.
                if (nextCell != null ? nextCell.Height == CellHeights.Raised : (i == 0 || cells[i - 1].Height != CellHeights.Raised))
                {
                    nodes.Add(bottomPos);
                    nodes.Add(topPos);
                }
                else
                {
                    nodes.Add(topPos);
                    nodes.Add(bottomPos);
                }
                nodeCells.Add(cell);
                nodeCells.Add(cell);
            }
            else
            {
                nodes.Add(cell.PositionWorldSpace3D);
                nodeCells.Add(cell);
            }
        }

        // Each pass cuts corners up to a blunter angle than the last, which catches the corners
        // that earlier cuts create, using shorter legs each time. Example with three iterations:
        // angles of 90, 135 and 157.5 degrees, with legs of 0.293, 0.086 and 0.025 times CellSize.
        float edgeLength = smoothCoef * CellData.CellSize;
        float angle = 90;
        float angleStep = angle;
        for (int i = 0; i < iterations; ++i)
        {
            SmoothCorners(angle, edgeLength);
            edgeLength *= smoothCoef;
            angleStep *= 0.5f;
            angle += angleStep;
        }

        AddCellPointToCenterOfTheCurve();
        CalculateDistance();
    }

    public List<Vector3> GetNodes()
    {
        // Returns the live list, which the next Initialize clears and refills.
        return nodes;
    }

    /// <summary>
    /// Returns null past the end and also for nodes whose cell was cleared inside a curve; a
    /// negative index throws.
    /// </summary>
    public CellData GetCellForIndex(int index)
    {
        if (index >= Count)
            return null;

        return nodeCells[index];
    }

    /// <summary>
    /// Skips nodes whose cell was cleared and returns the cell of the next tagged node, or null if
    /// there is none.
    /// </summary>
    public CellData GetNextCellForIndex(int index)
    {
        for (int i = index + 1; i < Count; ++i)
        {
            CellData cell = nodeCells[i];
            if (cell != null)
            {
                return cell;
            }
        }

        return null;
    }

    private void SmoothCorners(float cornerAngle, float edgeLength)
    {
        for (int i = 1; i < nodes.Count - 1; ++i)
        {
            Vector3 node = nodes[i - 1];
            Vector3 corner = nodes[i];
            Vector3 nextNode = nodes[i + 1];

            Vector3 fromNodeToCorner = (node - corner).normalized;
            Vector3 fromNextNodeToCorner = (nextNode - corner).normalized;
            // The angle is between the directions from the corner to its two neighbours, so a
            // straight line measures 180 and a right-angle turn 90. One degree of slack is
            // allowed.
            if (Vector3.Angle(fromNodeToCorner, fromNextNodeToCorner) <= cornerAngle + 1)
            {
                Vector3 a = corner + fromNodeToCorner * edgeLength;
                Vector3 b = corner + fromNextNodeToCorner * edgeLength;

                // The corner is replaced by two points set edgeLength back along each leg. The new
                // point copies the corner's cell, and ++i skips it so that it is not taken as a
                // corner in the same pass.
                nodes[i] = a;
                nodes.Insert(i + 1, b);
                nodeCells.Insert(i + 1, nodeCells[i]);

                ++i;
            }
        }
    }

    /// <summary>
    /// A run of several nodes with the same cell loses its cell tags, and a new point midway
    /// between the run's two middle nodes takes the cell instead. Example: a run at indices 3 to 6,
    /// found at i = 7, gives betweenPointCount 3, so the midpoint of nodes 4 and 5 is inserted at
    /// index 5. Only runs followed by a different cell are handled.
    /// </summary>
    private void AddCellPointToCenterOfTheCurve()
    {
        int linkedPointsFirstIndex = 0;
        CellData lastCell = nodeCells[0];

        for (int i = 1; i < nodes.Count; ++i)
        {
            CellData cell = nodeCells[i];
            if (cell != lastCell)
            {
                if (i > linkedPointsFirstIndex + 1)
                {
                    for (int n = linkedPointsFirstIndex; n < i; ++n)
                    {
                        nodeCells[n] = null;
                    }

                    int betweenPointCount = i - 1 - linkedPointsFirstIndex;
                    int indexBefore = linkedPointsFirstIndex + betweenPointCount / 2;
                    int indexAfter = indexBefore + 1;
                    Vector3 centerPos = (nodes[indexBefore] + nodes[indexAfter]) * 0.5f;
                    nodes.Insert(indexAfter, centerPos);
                    nodeCells.Insert(indexAfter, lastCell);
                    // Moves past the inserted point so that i again marks the first node of the
                    // new cell.
                    ++i;
                }

                linkedPointsFirstIndex = i;
                lastCell = cell;
            }
        }
    }

    /// <summary>
    /// Only x and z are used, so the rise on stairs adds nothing to Distance.
    /// </summary>
    private void CalculateDistance()
    {
        Distance = 0;
        for (int i = 1; i < nodes.Count; ++i)
        {
            Vector2 p1 = new Vector2(nodes[i - 1].x, nodes[i - 1].z);
            Vector2 p2 = new Vector2(nodes[i].x, nodes[i].z);
            float d = Vector2.Distance(p1, p2);
            Distance += d;
        }
    }
}
