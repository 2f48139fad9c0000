/*
 * Precomputes, for each of the eight neighbors of a cell, the step cost in world units and the
 * edges, relative to the current cell, that the step crosses or passes. NeighborsCellsMask stores
 * them in a 3x3 table indexed by offset plus one. Each NeighborMask turns its offsets into
 * absolute neighbor and edge positions for a given cell.
 */
using UnityEngine;

public class NeighborsCellsMask
{
    public static NeighborMask[,] Mask;


    static NeighborsCellsMask()
    {
        Mask = new NeighborMask[3, 3];

        // Straight steps check the one edge between the two cells; for north, that is the S edge
        // of the cell above.
        var neighN = new NeighborMask(0, 1, new[] 
        {
            new EdgePosition(0, 1, EdgeDirection.S)
        });

        var neighS = new NeighborMask(0, -1, new[] 
        {
            new EdgePosition(0, 0, EdgeDirection.S)
        });

        var neighE = new NeighborMask(1, 0, new[] 
        {
            new EdgePosition(1, 0, EdgeDirection.W)
        });
        var neighW = new NeighborMask(-1, 0, new[] 
        {
            new EdgePosition(0, 0, EdgeDirection.W)
        });

        // Diagonal steps check all four edges meeting at the shared corner. For north-west, these
        // are the S edges of (-1,1) and (0,1) and the W edges of (0,1) and (0,0).
        var neighNW = new NeighborMask(-1, 1, new[] 
        {
            new EdgePosition(-1, 1, EdgeDirection.S),
            new EdgePosition(0, 1, EdgeDirection.W),
            new EdgePosition(0, 0, EdgeDirection.W),
            new EdgePosition(0, 1, EdgeDirection.S)
        });
        var neighNE = new NeighborMask(1, 1, new[] 
        {
            new EdgePosition(1, 1, EdgeDirection.S),
            new EdgePosition(1, 1, EdgeDirection.W),
            new EdgePosition(0, 1, EdgeDirection.S),
            new EdgePosition(1, 0, EdgeDirection.W)
        });
        var neighSW = new NeighborMask(-1, -1, new[] 
        {
            new EdgePosition(-1, 0, EdgeDirection.S),
            new EdgePosition(0, -1, EdgeDirection.W),
            new EdgePosition(0, 0, EdgeDirection.W),
            new EdgePosition(0, 0, EdgeDirection.S)
        });
        var neighSE = new NeighborMask(1, -1, new[] 
        {
            new EdgePosition(1, 0, EdgeDirection.S),
            new EdgePosition(1, -1, EdgeDirection.W),
            new EdgePosition(0, 0, EdgeDirection.S),
            new EdgePosition(1, 0, EdgeDirection.W)
        });
    
        Mask = new NeighborMask[3,3];
        // The center entry [1,1] stays null, so asking for the cell itself yields no mask.
        Mask[1,2] = neighN;
        Mask[1,0] = neighS;
        Mask[2,1] = neighE;
        Mask[0,1] = neighW;
        Mask[0,2] = neighNW;
        Mask[2,2] = neighNE;
        Mask[0,0] = neighSW;
        Mask[2,0] = neighSE;
    }

    public static NeighborMask GetNeighborMask(int currentX, int currentY, int neighborX, int neighborY)
    {
        // Each neighbor offset must be -1, 0 or 1; anything else falls outside the table and
        // throws.
        var maskX = neighborX - currentX;
        var maskY = neighborY - currentY;
        return Mask[maskX + 1, maskY + 1];
    }
}

public class NeighborMask
{
    /// <summary>
    /// Step length in world units: 1.4 for straight steps and about 1.98 for diagonals.
    /// </summary>
    public float Distance;

    private int neighborOffsetX;
    private int neighborOffsetY;
    private EdgePosition[] edgesOffsets;

    public NeighborMask(int neighborOffsetX, int neighborOffsetY, EdgePosition[] edgesOffsets)
    {
        this.neighborOffsetX = neighborOffsetX;
        this.neighborOffsetY = neighborOffsetY;
        this.edgesOffsets = edgesOffsets;

        var distX = Mathf.Abs(neighborOffsetX) * CellData.CellSize;
        var distY = Mathf.Abs(neighborOffsetY) * CellData.CellSize;
        Distance = Mathf.Pow(distX * distX + distY * distY, 0.5f);
    }

    public void GetNeighborCellPosition(int x, int y, out int neighborX, out int neighborY)
    {
        neighborX = x + neighborOffsetX;
        neighborY = y + neighborOffsetY;
    }

    /// <summary>
    /// Writes into the caller's buffer, which needs room for four entries for diagonals, and
    /// returns how many entries were written.
    /// </summary>
    public int GetAdjacentEdges(int x, int y, EdgePosition[] edges)
    {
        for (var i = 0; i < edgesOffsets.Length; i++)
        {
            var e = edgesOffsets[i];
            edges[i] = new EdgePosition(x + e.X, y + e.Y, e.Direction);
        }
        return edgesOffsets.Length;
    }
}
