using System.Collections.Generic;
using UnityEngine;

public class BattleGrid : MonoBehaviour {

    /// <summary>
    /// Grid X size.
    /// </summary>
    [SerializeField, HideInInspector]
    public int gridSizeX;

    /// <summary>
    /// Grid Y size.
    /// </summary>
    [SerializeField, HideInInspector]
    public int gridSizeY;

    /// <summary>
    /// Cells.
    /// </summary>
    [SerializeField, HideInInspector]
    public CellData[] cells;

    /// <summary>
    /// Information about areas outside a room that is covered. This data can be used as an guideline for blocking stealth detection.
    /// </summary>
    [SerializeField, HideInInspector]
    public int[] CellRoofAreas;
    
    /// <summary>
    /// Room indexes for the cell.
    /// </summary>
    [SerializeField, HideInInspector]
    public int[] CellRoomIds;

    /// <summary>
    /// Last room id created.
    /// </summary>
    [SerializeField, HideInInspector]
    public int MaxRoomId;

    /// <summary>
    /// Grid bounds for every room.
    /// </summary>
    [SerializeField, HideInInspector]
    public GridBounds[] RoomBounds;
    
    /// <summary>
    /// Edges.
    /// </summary>
    [SerializeField, HideInInspector]
    public EdgeTypes[] Edges;

    /// <summary>
    /// Data storing the edges which has the tripwire trap in them.
    /// </summary>
    [SerializeField, HideInInspector]
    public bool[] EdgesTripwired;

    /// <summary>
    /// Indexes for all the edges that contains windows or doors. Used to speed up distance calculations.
    /// </summary>
    [SerializeField, HideInInspector]
    public List<int> EdgesDoorWindow = new List<int>();

    /// <summary>
    /// All edges that have walls or other light cover. These can be jumped over allowing movement for the player.
    /// </summary>
    [SerializeField, HideInInspector]
    public List<int> LowJumpEdges;

    /// <summary>
    /// All edges that have mid cover. These can be jumped over allowing movement for the player.
    /// </summary>
    [SerializeField, HideInInspector]
    public List<int> HighJumpEdges;

    /// <summary>
    /// Cell indexes that are in safe zones. Night terrors never come inside safe zones.
    /// </summary>
    [SerializeField, HideInInspector]
    public List<int> SafeZoneCells;

    /// <summary>
    /// Cell indexes that are in enemy zones. Enemy units start the turn inside this zone.
    /// </summary>
    [SerializeField, HideInInspector]
    public List<int> EnemyZoneCells;

    /// <summary>
    /// Toggleable cells.
    /// </summary>
    [SerializeField, HideInInspector]
    public List<int> CellsToBeToggled = new List<int>();

    /// <summary>
    /// Toggleable cells coresponding string ids.
    /// </summary>
    [SerializeField, HideInInspector]
    public List<int> CellsToBeToggledIds = new List<int>();

    /// <summary>
    /// Toggleable edges.
    /// </summary>
    [SerializeField, HideInInspector]
    public List<int> EdgesToBeToggled = new List<int>();

    /// <summary>
    /// Toggleable edges coresponding string ids.
    /// </summary>
    [SerializeField, HideInInspector]
    public List<int> EdgesToBeToggledIds = new List<int>();

    /// <summary>
    /// Toggle ids to be cleared on startup.
    /// </summary>
    [SerializeField] private List<int> ToggleablesToClearOnStartup = new List<int> { 0 };

    /// <summary>
    /// Toggled edge types. We save them in an optimal way for enablind and disabling the edges.
    /// </summary>
    private List<EdgeTypes> toggledEdges = new List<EdgeTypes>();

    /// <summary>
    /// Used to optimize lookups in edge indexes. Global optimizer for this script.
    /// </summary>
    private List<int> edgeIndexes = new List<int>();

    /// <summary>
    /// Whether a character can jump over edges with low cover.
    /// </summary>
    private bool canJumpLowCover = true;

    /// <summary>
    /// Whether a character can jump over edges with mid-cover (i.e. fences).
    /// </summary>
    private bool canJumpOverFences = false;
    
    /// <summary>
    /// Used for optimizing edge walls. No need to allocate memory over and over again.
    /// </summary>
    [System.NonSerialized]
    private EdgePosition[] tempEdges = new EdgePosition[4];

    /// <summary>
    /// Neighbour connections to other cells. Makes pathfinding algorihms faster.
    /// </summary>
    [SerializeField]
    private List<CellData>[,] neighbors;

    /// <summary>
    /// Assign the original toggled types to the toggled edges. Compress the cell relations.
    /// </summary>
    private void Awake() {
        // toggledEdges is index-parallel to EdgesToBeToggled and keeps each edge's authored type.
        // It must be filled before the startup clear below sets those edges to None, or the
        // original types are lost.
        for (int i = 0; i < EdgesToBeToggled.Count; i++) {
            var edgeType = Edges[EdgesToBeToggled[i]];
            toggledEdges.Add(edgeType);
        }

        foreach (var i in ToggleablesToClearOnStartup) {
            // Relations are not rebuilt here because GenerateCellRelations runs once afterwards
            // for the whole grid.
            TurnOffToggledCellsAndEdges(i, false);
        }

        // Must run after the clear so the neighbour lists reflect the cleared cells and edges.
        GenerateCellRelations();
    }

    /// <summary>
    /// Returns all neighbours that are is neighbor with 'forThisNode'.
    /// </summary>
    public List<CellData> GetNeighbors(CellData forThisNode) {
        // The returned list is the grid's own list. UpdateCellRelations clears and refills it in
        // place, so a caller holding it sees later changes.
        var thisNode = GetCellBy2DCoords(forThisNode.PositionX, forThisNode.PositionY);
        return neighbors[thisNode.PositionX, thisNode.PositionY];
    }

    /// <summary>
    /// Returns true if cells are connected with clear path. They must be neighbors obviously.
    /// </summary>
    public bool AreClearConnected(int x1, int y1, int x2, int y2, bool allowHalfAccessForDiagonal = false) {
        // Only cells at most one step apart on each axis can be connected, and cells outside the
        // grid never are.
        if (Mathf.Abs(x1 - x2) > 1 || Mathf.Abs(y1 - y2) > 1) {
            return false;
        }

        if (x2 < 0 || y2 < 0 || x1 < 0 || y1 < 0) {
            return false;
        }

        if (x1 >= gridSizeX || x2 >= gridSizeX || y1 >= gridSizeY || y2 >= gridSizeY) {
            return false;
        }

        var neighborMask = NeighborsCellsMask.Mask;
        var maxX = neighborMask.GetUpperBound(0);
        var maxY = neighborMask.GetUpperBound(1);
        

        // Finds the mask entry whose offset leads from (x1,y1) to (x2,y2). If no entry matches,
        // the loops end and the method returns true.
        for (var x = neighborMask.GetLowerBound(0); x <= maxX; x++) {
            for (var y = neighborMask.GetLowerBound(1); y <= maxY; y++) {
                var mask = neighborMask[x, y];
                if (mask != null) {
                    mask.GetNeighborCellPosition(x1, y1, out var furtherNeighborX, out var furtherNeighborY);
                    if (furtherNeighborX == x2 && furtherNeighborY == y2) {
                        var adjacentEdgesCount = mask.GetAdjacentEdges(x1, y1, tempEdges);
                        // Unlike AreConnected, this ignores the jump flags: only None and DoorOpen
                        // count as open.
                        var isDiagonal = x1 - x2 != 0 && y1 - y2 != 0;
                        var halfAccess1 = false;
                        var halfAccess2 = false;
                        for (var index = 0; index < adjacentEdgesCount; index++) {
                            var edge = tempEdges[index];
                            var edgeIndex = GetEdgeIndex(edge);
                            var edgeType = Edges[edgeIndex];

                            // Without half access, or for a straight step, any crossed edge that
                            // is not None or DoorOpen blocks.
                            if (!allowHalfAccessForDiagonal || !isDiagonal) {
                                if (edgeType != EdgeTypes.None && edgeType != EdgeTypes.DoorOpen)
                                    return false;

                            }
                            else {
                                // For a diagonal with half access, one open S edge and one open W
                                // edge among the crossed edges are enough. Both are required by
                                // the check below.
                                if (edge.Direction == EdgeDirection.S && !halfAccess1) {
                                    halfAccess1 = edgeType == EdgeTypes.None || edgeType == EdgeTypes.DoorOpen;
                                }

                                if (edge.Direction == EdgeDirection.W && !halfAccess2) {
                                    halfAccess2 = edgeType == EdgeTypes.None || edgeType == EdgeTypes.DoorOpen;
                                }
                            }

                        }

                        if (allowHalfAccessForDiagonal && isDiagonal && (!halfAccess1 || !halfAccess2)) {
                            return false;
                        }

                        return true;
                    }
                }
            }
        }

        return true;
    }

    /**
     * Are the cells connected with clear path. 
     */
    public bool AreConnected(int x1, int y1, int x2, int y2) {
        if (Mathf.Abs(x1 - x2) > 1 || Mathf.Abs(y1 - y2) > 1) {
            return false;
        }

        if (x2 < 0 || y2 < 0 || x1 < 0 || y1 < 0) {
            return false;
        }

        if (x1 >= gridSizeX || x2 >= gridSizeX || y1 >= gridSizeY || y2 >= gridSizeY) {
            return false;
        }

        var neighborMask = NeighborsCellsMask.Mask;
        var maxX = neighborMask.GetUpperBound(0);
        var maxY = neighborMask.GetUpperBound(1);

        for (var x = neighborMask.GetLowerBound(0); x <= maxX; x++) {
            for (var y = neighborMask.GetLowerBound(1); y <= maxY; y++) {
                var mask = neighborMask[x, y];
                if (mask != null) {
                    mask.GetNeighborCellPosition(x1, y1, out var furtherNeighborX, out var furtherNeighborY);
                    if (furtherNeighborX == x2 && furtherNeighborY == y2) {
                        var adjacentEdgesCount = mask.GetAdjacentEdges(x1, y1, tempEdges);
                        for (var index = 0; index < adjacentEdgesCount; index++) {
                            // A step that crosses more than one edge is treated as diagonal by
                            // IsEdgeBlokced.
                            if (IsEdgeBlokced(tempEdges[index], adjacentEdgesCount > 1)) {
                                return false;
                            }
                        }

                        return true;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Return edge index between two cells.
    /// </summary>
    public int GetEdgeIndexBetweenCells(int x1, int y1, int x2, int y2) {
        // Only orthogonal neighbours share an edge, so diagonal or identical cells give -1.
        if (Mathf.Abs(x1 - x2) + Mathf.Abs(y1 - y2) != 1) {
            return -1;
        }

        if (x1 < 0 || y1 < 0 || x1 >= gridSizeX || y1 >= gridSizeY || x2 < 0 || y2 < 0 || x2 >= gridSizeX || y2 >= gridSizeY) {
            return -1;
        }
        var neighborMask = NeighborsCellsMask.Mask;
        var maxX = neighborMask.GetUpperBound(0);
        var maxY = neighborMask.GetUpperBound(1);

        for (var x = neighborMask.GetLowerBound(0); x <= maxX; x++) {
            for (var y = neighborMask.GetLowerBound(1); y <= maxY; y++) {
                var mask = neighborMask[x, y];
                if (mask != null) {
                    mask.GetNeighborCellPosition(x1, y1, out var furtherNeighborX, out var furtherNeighborY);
                    if (furtherNeighborX == x2 && furtherNeighborY == y2) {
                        mask.GetAdjacentEdges(x1, y1, tempEdges);
                        // An orthogonal step crosses exactly one edge, so the first entry is the
                        // shared one.
                        return GetEdgeIndex(tempEdges[0]);
                    }
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Return edge type between two cells.
    /// </summary>
    public EdgeTypes GetEdgeBetweenCells(int x1, int y1, int x2, int y2) {
        var edge = GetEdgeIndexBetweenCells(x1, y1, x2, y2);
        // None is returned both for an open edge and for cells that share no edge, so callers
        // cannot tell these apart.
        if (edge == -1) {
            return EdgeTypes.None;
        }
        return Edges[edge];
    }

    public CoverTypes GetCoverOnEdge(int edgeIndex) {
        // Out-of-range indexes, including -1 from the lookup helpers, read as no cover.
        if (edgeIndex < 0 || edgeIndex >= Edges.Length) {
            return CoverTypes.None;
        }
        return Edges[edgeIndex].GetCover();
    }

    /// <summary>
    /// Returns the movement cost between two cells.
    /// Diagonals are more expensive numerically because they cover more distance. The cost is measured numerically instead of meters.
    /// </summary>
    public float Cost(CellData a, CellData b) {
        // The base cost is the mask's distance, and each crossed edge of a jumpable type adds 1.4.
        // Example: a straight step over a LowWall costs Distance + 1.4.
        var maskIndex = NeighborsCellsMask.GetNeighborMask(a.PositionX, a.PositionY, b.PositionX, b.PositionY);
        var cost = maskIndex.Distance;

        var edgesCount = maskIndex.GetAdjacentEdges(a.PositionX, a.PositionY, tempEdges);
        for (var i = 0; i < edgesCount; i++) {
            var edge = tempEdges[i];
            // Same layout as GetEdgeIndex(x, y, dir).
            var edgeValue = Edges[edge.Y * gridSizeX * 2 + edge.X * 2 + (int)edge.Direction];
            switch (edgeValue) {
                case EdgeTypes.MidFence:
                case EdgeTypes.WindowOpen:
                case EdgeTypes.LowFence:
                case EdgeTypes.LowWall:
                    cost += 1.4f;
                    break;
            }
        }
        return cost;
    }

    /// <summary>
    /// Grid coordinates from 2D indexes into 1D indexes.
    /// </summary>
    public int GetCellIndex(int x, int y) {
        // Cells are stored column-major as x * gridSizeY + y. Example: with gridSizeY = 8, cell
        // (3,2) is index 26. Edges use a row-major layout instead; see GetEdgeIndex.
        return x * gridSizeY + y;
    }

    /// <summary>
    /// Returns the cell by 2D indexes.
    /// </summary>
    public CellData GetCellBy2DCoords(int x, int y) {
        if (x < 0 || y < 0 || x >= gridSizeX || y >= gridSizeY) {
            return null;
        }
        var index = x * gridSizeY + y;
        return cells[index];
    }

    /// <summary>
    /// Return a cell by world coordinates.
    /// </summary>
    public CellData GetCellByWorldCoords(Vector3 position) {
        // Cell x has its centre at x * CellSize + CellSizeHalf, so subtracting the half size and
        // rounding picks the nearest centre. World z maps to grid y. Positions outside the grid
        // give null.
        var indexX = Mathf.RoundToInt((position.x - CellData.CellSizeHalf) / CellData.CellSize);
        var indexY = Mathf.RoundToInt((position.z - CellData.CellSizeHalf) / CellData.CellSize);

        return GetCellBy2DCoords(indexX, indexY);
    }

    /// <summary>
    /// Sets whether the cell is passable.
    /// Changes on a cell requires calling GenerateCellRelations() manually!
    /// </summary>
    public void ChangeCellStatus(int x, int y, bool isPassable) {
        // Positions outside the grid are ignored.
        var cell = GetCellBy2DCoords(x, y);
        if (cell != null) {
            cell.IsPassable = isPassable;
        }
    }

    /// <summary>
    /// Is the door rising up from the ground?
    /// </summary>
    /// <param name="doorData"></param>
    /// <returns></returns>
    public bool IsDoorRising(DoorData doorData) {
        var position = GetEdgeByIndex(doorData.EdgeIndex);
        var isRising = false;

        // A W edge lies between cell (x,y) and (x-1,y), and an S edge between (x,y) and (x,y-1).
        // The edge rises if the cell on either side is Raised.
        if (position.Direction == EdgeDirection.W) {
            if (GetCellBy2DCoords(position.X, position.Y).Height == CellHeights.Raised || GetCellBy2DCoords(position.X - 1, position.Y).Height == CellHeights.Raised) {
                isRising = true;
            }
            
        }
        else {
            if (GetCellBy2DCoords(position.X, position.Y).Height == CellHeights.Raised || GetCellBy2DCoords(position.X, position.Y - 1).Height == CellHeights.Raised) {
                isRising = true;
            }
        }
        return isRising;
    }

    public bool IsWindowRising(WindowData windowData) {
        var position = GetEdgeByIndex(windowData.EdgeIndex);
        var isRising = false;
        if (position.Direction == EdgeDirection.W) {
            if (GetCellBy2DCoords(position.X, position.Y).Height == CellHeights.Raised || GetCellBy2DCoords(position.X - 1, position.Y).Height == CellHeights.Raised) {
                isRising = true;
            }
        }
        else {
            if (GetCellBy2DCoords(position.X, position.Y).Height == CellHeights.Raised || GetCellBy2DCoords(position.X, position.Y - 1).Height == CellHeights.Raised) {
                isRising = true;
            }
        }
        return isRising;
    }

    /// <summary>
    /// Is a cell passable?
    /// </summary>
    /// <param name="x">X position of the cell on the grid.</param>
    /// <param name="y">Y position of the cell on the grid.</param>
    /// <returns></returns>
    public bool IsCellPassable(int x, int y) {
        var cell = GetCellBy2DCoords(x, y);

        if (cell == null) {
            return false;
        }
        return cell.IsPassable;
    }

    /// <summary>
    /// Returns true if specific edge is around specific cell.
    /// </summary>
    /// <param name="edgeIndex">Edge index.</param>
    /// <param name="cellX">Cell X.</param>
    /// <param name="cellY">Cell Y</param>
    /// <returns></returns>
    public bool IsEdgeAroundCell(int edgeIndex, int cellX, int cellY) {
        var edge = GetEdgeByIndex(edgeIndex);
        // A cell's own S edge is at y and its north edge is the S edge of y+1. Likewise its W edge
        // is at x and its east edge at x+1.
        if (edge.Direction == EdgeDirection.S && edge.X == cellX && (edge.Y == cellY || edge.Y == cellY + 1)) {
            return true;
        }
        if (edge.Direction == EdgeDirection.W && (edge.X == cellX || edge.X == cellX + 1)) {
            if (edge.Y == cellY)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Shift edge with added x and y values. Used for aligning preplaced edges when the grid is being enlarged.
    /// </summary>
    public int ShiftEdgeIndex(int edgeIndex, int addedCellsX, int addedCellsY) {
        // Decodes and re-encodes with the current gridSizeX. Returns -1 if the shifted position
        // leaves the grid.
        var edge = GetEdgeByIndex(edgeIndex);
        edge.X += addedCellsX;
        edge.Y += addedCellsY;
        return GetEdgeIndex(edge);
    }

    /// <summary>
    /// Shift cell with axdded values.
    /// </summary>
    public int ShiftCellIndex(int x, int y, int addedCellsX, int addedCellsY) {
        return GetCellIndex(x + addedCellsX, y + addedCellsY);
    }
    
    public Vector3 GetCellToEdgeDirection(int cellX, int cellY, int edgeIndx) {
        var edge = GetEdgeByIndex(edgeIndx);
        
        // An S edge above the cell (edge.Y > cellY) is its north side, which is +z,
        // Vector3.forward.
        if (edge.Direction == EdgeDirection.S) {
            if (edge.Y > cellY) {
                return Vector3.forward;
            }
            else {
                return Vector3.back;
            }
        }
        
        if (edge.X > cellX) {
            return Vector3.right;
        }
        else {
            return Vector3.left;
        }
    }

    /// <summary>
    /// Return edge position recognized by world coords.
    /// </summary>
    public EdgePosition GetEdgeByWorldCoords(Vector3 position) {
        var cellX = Mathf.RoundToInt((position.x - CellData.CellSizeHalf) / CellData.CellSize);
        var cellY = Mathf.RoundToInt((position.z - CellData.CellSizeHalf) / CellData.CellSize);

        // Offset from the cell centre. The larger axis decides whether the nearest edge is W or S.
        // A positive offset means the east or north side, which is stored as the W or S edge of
        // the next cell.
        var diffx = position.x - (cellX * CellData.CellSize + CellData.CellSizeHalf);
        var diffy = position.z - (cellY * CellData.CellSize + CellData.CellSizeHalf);

        EdgeDirection edgeDirection;
        if (Mathf.Abs(diffx) > Mathf.Abs(diffy)) {
            edgeDirection = EdgeDirection.W;
            if (diffx > 0) {
                cellX++;
            }
        }
        else {
            edgeDirection = EdgeDirection.S;
            if (diffy > 0) {
                cellY++;
            }
        }

        return new EdgePosition(cellX, cellY, edgeDirection);
    }

    /// <summary>
    /// Get edge index from postition.
    /// </summary>
    public int GetEdgeIndex(int x, int y, EdgeDirection dir) {
        // Each cell owns two edges, S and W, interleaved row by row as y * gridSizeX * 2 + x * 2 +
        // dir. Example: with gridSizeX = 10, (3,2) gives 46 + dir. Positions outside the grid give
        // -1.
        if (x < 0 || y < 0 || x >= gridSizeX || y >= gridSizeY) {
            return -1;
        }
               
        return y * gridSizeX * 2 + x * 2 + (int)dir;
    }

    /// <summary>
    /// Returns the cell index by a given edge position.
    /// </summary>
    public int GetEdgeIndex(EdgePosition edgePos) {
        return GetEdgeIndex(edgePos.X, edgePos.Y, edgePos.Direction);
    }
    
    /// <summary>
    /// Returns edge position based on index.
    /// </summary>
    public EdgePosition GetEdgeByIndex(int index) {
        // Inverse of GetEdgeIndex. Example: with gridSizeX = 10, index 47 gives y = 47 / 20 = 2, x
        // = (47 % 20) / 2 = 3 and dir = 1.
        var dir = (EdgeDirection)(index % 2);
        var y = index / (gridSizeX * 2);
        return new EdgePosition(index % (gridSizeX * 2) / 2, y, dir);
    }

    /// <summary>
    /// Return edge postion.
    /// </summary>
    public Vector2 GetEdgePosition(int edgeIndex) {
        var edge = GetEdgeByIndex(edgeIndex);
        var pos = new Vector2(edge.X, edge.Y);
        if (edge.Direction == EdgeDirection.S) {
            // The result is in cell units, at the midpoint between the two cells the edge
            // separates. For example, the S edge of (4,3) gives (4, 2.5).
            pos.y -= 0.5f;
        }
        else {
            pos.x -= 0.5f;
        }

        return pos;
    }

    /// <summary>
    /// Return edge index
    /// </summary>
    public int GetClosedWindowDoorEdgeIndexAroundCell(int x, int y) {
        var curCell = GetCellBy2DCoords(x, y);
        var curHeight = curCell.Height;
        // Checks south, west, east (W edge of x+1), then north (S edge of y+1), and returns the
        // first closed door or window at the cell's height, or -1 if none. Out-of-grid neighbour
        // edges give -1, which IsClosedDoorOrWindow rejects.
        var edgeIndx = GetEdgeIndex(x, y, EdgeDirection.S);
        var edgeHeight = GetEdgeGreatestHeight(edgeIndx);
        if (edgeHeight == curHeight && IsClosedDoorOrWindow(edgeIndx)) {
            return edgeIndx;
        }

        edgeIndx = GetEdgeIndex(x, y, EdgeDirection.W);
        edgeHeight = GetEdgeGreatestHeight(edgeIndx);
        if (edgeHeight == curHeight && IsClosedDoorOrWindow(edgeIndx)) {
            return edgeIndx;
        }

        edgeIndx = GetEdgeIndex(x + 1, y, EdgeDirection.W);
        edgeHeight = GetEdgeGreatestHeight(edgeIndx);
        if (edgeHeight == curHeight && IsClosedDoorOrWindow(edgeIndx)) {
            return edgeIndx;
        }

        edgeIndx = GetEdgeIndex(x, y + 1, EdgeDirection.S);
        edgeHeight = GetEdgeGreatestHeight(edgeIndx);
        if (edgeHeight == curHeight && IsClosedDoorOrWindow(edgeIndx)) {
            return edgeIndx;
        }
        return -1;
    }

    /// <summary>
    /// Returns all closed windows and doors around a cell (three tiles wide).
    /// </summary>
    public List<int> GetClosedWindowDoorEdgeIndexesAroundCellExtendedRange(int x, int y) {
        var curCell = GetCellBy2DCoords(x, y);
        var curHeight = curCell.Height;
        var minX = x - 1;
        var maxX = x + 1;
        var minY = y - 1;
        var maxY = y + 1;
        // The shared edgeIndexes list is cleared and returned, so the next call overwrites the
        // result. Copy it to keep it.
        edgeIndexes.Clear();

        for (int i = minX; i <= maxX; i++) {
            // For each of the three cells in row y, the south edge and the north edge (S edge of
            // y+1) are checked. The height gate uses only the south edge.
            int edgeIndx = GetEdgeIndex(i, y, EdgeDirection.S);
            var edgeHeight = GetEdgeGreatestHeight(edgeIndx);
            if (edgeHeight == curHeight) {

                if (IsClosedDoorOrWindow(edgeIndx)) {
                    edgeIndexes.Add(edgeIndx);
                }

                edgeIndx = GetEdgeIndex(i, y + 1, EdgeDirection.S);
                if (IsClosedDoorOrWindow(edgeIndx)) {
                    edgeIndexes.Add(edgeIndx);
                }
            }
        }

        for (int i = minY; i <= maxY; i++) {
            // Same for the three cells in column x, using their west and east edges. S and W edges
            // never coincide, so no index is added twice.
            int edgeIndx = GetEdgeIndex(x, i, EdgeDirection.W);
            var edgeHeight = GetEdgeGreatestHeight(edgeIndx);

            if (edgeHeight == curHeight) {
                if (IsClosedDoorOrWindow(edgeIndx)) {
                    edgeIndexes.Add(edgeIndx);
                }
                edgeIndx = GetEdgeIndex(x + 1, i, EdgeDirection.W);
                if (IsClosedDoorOrWindow(edgeIndx)) {
                    edgeIndexes.Add(edgeIndx);
                }
            }
        }

        return edgeIndexes;
        
    }

    /// <summary>
    /// Returns the height of the grid border.
    /// </summary>
    public CellHeights GetEdgeGreatestHeight(int edgeIndex) {
        var edgePos = GetEdgeByIndex(edgeIndex);
        var edgeCell1Height = GetCellBy2DCoords(edgePos.X, edgePos.Y)?.Height;
        CellHeights? edgeCell2Height;
        if (edgePos.Direction == EdgeDirection.S) {
            edgeCell2Height = GetCellBy2DCoords(edgePos.X, edgePos.Y - 1)?.Height;
        }
        else {
            edgeCell2Height = GetCellBy2DCoords(edgePos.X - 1, edgePos.Y)?.Height;
        }

        // Picks the higher of the two adjacent cells by the numeric order of the CellHeights enum.
        // If one side lies outside the grid, the other side's height is used.
        return (edgeCell1Height == null || (edgeCell2Height != null && edgeCell2Height > edgeCell1Height)) ?
            edgeCell2Height.Value : edgeCell1Height.Value;
    }

    /// <summary>
    /// Return true if the edge is a closed door or window.
    /// </summary>
    public bool IsClosedDoorOrWindow(int edgeIndex) {
        if (edgeIndex < 0 || edgeIndex >= Edges.Length) {
            return false;
        }
        var edge = Edges[edgeIndex];
        return edge == EdgeTypes.DoorClosed || edge == EdgeTypes.WindowClosed;
    }

    /// <summary>
    /// Return direction to interactive door/window.
    /// </summary>
    public InteractWithEdgeDirection GetDirectionToInteractiveDoorWindow(int unitX, int unitY, int edgeIndex) {
        var doorWindowPos = GetEdgeByIndex(edgeIndex);
        var xDiff = unitX - doorWindowPos.X;
        var yDiff = unitY - doorWindowPos.Y;
        // Center when the unit is in the door's column (S edge) or row (W edge). The other cases
        // split the remaining positions into short and long sides by the signs of the offsets.
        if ((doorWindowPos.Direction == EdgeDirection.S && xDiff == 0) ||
            (doorWindowPos.Direction == EdgeDirection.W && yDiff == 0)) {
            return InteractWithEdgeDirection.Center;
        }

        if ((doorWindowPos.Direction == EdgeDirection.S && xDiff < 0 && yDiff >= 0) ||
            (doorWindowPos.Direction == EdgeDirection.W && xDiff < 0 && yDiff < 0)) {
            return InteractWithEdgeDirection.LongRight;
        }

        if ((doorWindowPos.Direction == EdgeDirection.S && xDiff > 0 && yDiff < 0) ||
            (doorWindowPos.Direction == EdgeDirection.W && xDiff >= 0 && yDiff > 0)) {
            return InteractWithEdgeDirection.ShortRight;
        }

        if ((doorWindowPos.Direction == EdgeDirection.S && xDiff > 0 && yDiff >= 0) ||
            (doorWindowPos.Direction == EdgeDirection.W && xDiff < 0 && yDiff > 0)) {
            return InteractWithEdgeDirection.ShortLeft;
        }
        return InteractWithEdgeDirection.LongLeft;
    }

    /// <summary>
    /// Return cell to stand after closing door or window.
    /// </summary>
    public CellData GetOpenDoorWindowCell(int unitX, int unitY, int edgeIndex) {
        var doorWindowPos = GetEdgeByIndex(edgeIndex);
        if (doorWindowPos.Direction == EdgeDirection.S) {
            // Returns the cell on the unit's side of the edge: a unit below or left of it gets the
            // cell behind the edge, otherwise the edge's own cell.
            if (unitY < doorWindowPos.Y) {
                return GetCellBy2DCoords(doorWindowPos.X, doorWindowPos.Y - 1);
            }
            return GetCellBy2DCoords(doorWindowPos.X, doorWindowPos.Y);
        }
        else {
            if (unitX < doorWindowPos.X) {
                return GetCellBy2DCoords(doorWindowPos.X - 1, doorWindowPos.Y);
            }
            return GetCellBy2DCoords(doorWindowPos.X, doorWindowPos.Y);
        }
    }

    /// <summary>
    /// Returns the second cell that is adjacent to an edge. The first cell is passed as arg.
    /// </summary>
    public CellData GetAnotherCellAdjacentToEdge(int cell1X, int cell1Y, int edgeIndex) {
        var edgePos = GetEdgeByIndex(edgeIndex);
        var x = edgePos.X;
        var y = edgePos.Y;
        if (edgePos.Direction == EdgeDirection.S) {
            // If cell1 is the cell that owns the edge, the other cell is the one behind it (y-1 or
            // x-1); otherwise it is the owner. Only the axis across the edge changes.
            y = edgePos.Y == cell1Y ? edgePos.Y - 1 : edgePos.Y;
        }
        else if (edgePos.Direction == EdgeDirection.W) {
            x = edgePos.X == cell1X ? edgePos.X - 1 : edgePos.X;
        }
        return GetCellBy2DCoords(x, y);
    }

    /// <summary>
    /// Generate relations in the grid 
    /// </summary>
    public void GenerateCellRelations() {
        // The array is allocated once with the current size and reused by later calls.
        if (neighbors == null) {
            neighbors = new List<CellData>[gridSizeX, gridSizeY];
        }
        for (var i = 0; i < cells.Length; i++) {
            UpdateCellRelations(cells[i]);
        }
    }

    /// <summary>
    /// Iterate all toggled cells and edges and set them as disabled. Update cell relationships if needed.
    /// </summary>
    public void TurnOnToggledCellsAndEdges(int groupId, bool updateCellRelationships, List<CellData> toggledCells = null) {
        // Outside play mode nothing changes, so editor calls leave the serialized grid data
        // untouched.
        if (!Application.isPlaying) {
            return;
        }

        // The Ids lists are index-parallel to their cell and edge lists. This group's cells become
        // impassable and are added to toggledCells when it is given.
        for (int i = 0; i < CellsToBeToggled.Count; i++) {
            if (CellsToBeToggledIds[i] == groupId) {
                var cell = cells[CellsToBeToggled[i]];
                cell.IsPassable = false;
                toggledCells?.Add(cell);
            }
        }

        for (int i = 0; i < EdgesToBeToggled.Count; i++) {
            if (EdgesToBeToggledIds[i] == groupId) {
                var index = EdgesToBeToggled[i];
                // Restores the type saved in Awake for this slot.
                Edges[index] = toggledEdges[i];
            }
        }

        if (updateCellRelationships) {
            for (int i = 0; i < cells.Length; i++) {
                UpdateCellRelations(cells[i]);
            }
        }
    }

    /// <summary>
    /// Iterate all toggled cells and set them as enabled. Update cell relationships if needed.
    /// </summary>
    public void TurnOffToggledCellsAndEdges(int groupId, bool updateCellRelationships) {
        if (!Application.isPlaying) {
            return;
        }
        for (int i = 0; i < CellsToBeToggled.Count; i++) {
            if (CellsToBeToggledIds[i] == groupId) {
                // The opposite of TurnOnToggledCellsAndEdges: cells become passable and edges are
                // set to None.
                cells[CellsToBeToggled[i]].IsPassable = true;
            }
        }

        for (int i = 0; i < EdgesToBeToggled.Count; i++) {
            if (EdgesToBeToggledIds[i] == groupId) {
                var index = EdgesToBeToggled[i];
                Edges[index] = EdgeTypes.None;
            }
        }

        // Callers that change several groups can pass false and rebuild once at the end.
        if (updateCellRelationships) {
            for (int i = 0; i < cells.Length; i++) {
                UpdateCellRelations(cells[i]);
            }
        }
    }

    /// <summary>
    /// Update all neighbor cells around change in the corresponding 3x3 space neighbor mask.
    /// </summary>
    public void UpdateNeighborsAroundCell(int x, int y) {
        var cell = GetCellBy2DCoords(x, y);
        if (cell == null) {
            Debug.LogError($"Can't update neigbor cells because center cell with position ({x},{y}) can not found.");
            return;
        }

        // The neighbours' lists also hold links to this cell, so each cell reachable through the
        // mask is rebuilt too.
        UpdateCellRelations(cell);

        var neighborMask = NeighborsCellsMask.Mask;
        var maxX = neighborMask.GetUpperBound(0);
        var maxY = neighborMask.GetUpperBound(1);

        for (var i = neighborMask.GetLowerBound(0); i <= maxX; i++) {
            for (var j = neighborMask.GetLowerBound(1); j <= maxY; j++) {
                var mask = neighborMask[i, j];
                if (mask != null) {
                    mask.GetNeighborCellPosition(x, y, out int indexX, out int indexY);

                    var furtherNeighbor = GetCellBy2DCoords(indexX, indexY);
                    if (furtherNeighbor != null) {
                        UpdateCellRelations(furtherNeighbor);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Updates the neighbor relationships for a character and checks if a character can jump over edges.
    /// </summary>
    public void UpdateForCharacter(bool canJumpLowCover, bool canJumpOverFences) {
        var updateLowCover = false;
        var updateMidCover = false;
        // Only the edge groups whose flag changed are rebuilt, which avoids a full grid pass.
        if (this.canJumpLowCover != canJumpLowCover) {
            updateLowCover = true;
        }
        if (this.canJumpOverFences != canJumpOverFences) {
            updateMidCover = true;
        }

        // The flags must be stored before rebuilding, because IsEdgeBlokced reads them.
        // IsEdgeBlokced blocks diagonals over LowFence, LowWall, WindowOpen and MidFence
        // regardless of the flags, so only the two cells beside each edge are rebuilt.
        this.canJumpLowCover = canJumpLowCover;
        this.canJumpOverFences = canJumpOverFences;

        if (updateLowCover) {
            for (var i = 0; i < LowJumpEdges.Count; i++) {
                UpdateCellRelationsAroundEdge(LowJumpEdges[i]);
            }
        }
        if (updateMidCover) {
            for (var i = 0; i < HighJumpEdges.Count; i++) {
                UpdateCellRelationsAroundEdge(HighJumpEdges[i]);
            }
        }
    }

    /// <summary>
    /// Opens the door or window.
    /// </summary>
    public void OpenDoorOrWindow(int edgeIndex) {
        // Edges of any other type stay unchanged, but their cells' relations are still rebuilt.
        var edgeType = Edges[edgeIndex];
        if (edgeType == EdgeTypes.WindowClosed) {
            Edges[edgeIndex] = EdgeTypes.WindowOpen;
        }
        else if (edgeType == EdgeTypes.DoorClosed) {
            Edges[edgeIndex] = EdgeTypes.DoorOpen;
        }
        UpdateCellRelationsAroundEdge(edgeIndex);
    }

    /// <summary>
    /// Closes the door.
    /// </summary>
    public void CloseDoor(int edgeIndex) {
        if (Edges[edgeIndex] == EdgeTypes.DoorOpen) {
            Edges[edgeIndex] = EdgeTypes.DoorClosed;
        }

        UpdateCellRelationsAroundEdge(edgeIndex);
    }

    /// <summary>
    /// Closes the window.
    /// </summary>
    public void CloseWindow(int edgeIndex) {
        if (Edges[edgeIndex] == EdgeTypes.WindowOpen) {
            Edges[edgeIndex] = EdgeTypes.WindowClosed;
        }

        UpdateCellRelationsAroundEdge(edgeIndex);
    }

    /// <summary>
    /// Update cell relantionships around given edge.
    /// </summary>
    public void UpdateCellRelationsAroundEdge(int edgeIndex) {
        var edge = GetEdgeByIndex(edgeIndex);
        // An S edge on row 0 or a W edge on column 0 has no cell behind it, hence the guards
        // below.
        UpdateCellRelations(GetCellBy2DCoords(edge.X, edge.Y));

        if (edge.Direction == EdgeDirection.S) {
            if (edge.Y > 0) {
                UpdateCellRelations(GetCellBy2DCoords(edge.X, edge.Y - 1));
            }
        }
        else {
            if (edge.X > 0) {
                UpdateCellRelations(GetCellBy2DCoords(edge.X - 1, edge.Y));
            }
        }
    }

    /// <summary>
    /// Update cells relationships on a 2D grid around a specific cell.
    /// </summary>
    private void UpdateCellRelations(CellData cell) {
        var neighbor = neighbors[cell.PositionX, cell.PositionY];
        if (neighbor == null) {
            // The 3x3 mask gives at most eight neighbours.
            neighbor = new List<CellData>(8);
            neighbors[cell.PositionX, cell.PositionY] = neighbor;
        }
        else {
            neighbor.Clear();
        }

        var neighboMasks = NeighborsCellsMask.Mask;
        var maxX = neighboMasks.GetUpperBound(0);
        var maxY = neighboMasks.GetUpperBound(1);

        for (var x = neighboMasks.GetLowerBound(0); x <= maxX; x++) {
            for (var y = neighboMasks.GetLowerBound(1); y <= maxY; y++) {
                var mask = neighboMasks[x, y];
                if (mask != null) {
                    mask.GetNeighborCellPosition(cell.PositionX, cell.PositionY, out int indexX,
                        out int indexY);

                    var furtherNeighbor = GetCellBy2DCoords(indexX, indexY);
                    // A neighbour is linked only if it is passable, CheckStairs allows the height
                    // change, and no crossed edge is blocked.
                    if (furtherNeighbor != null && furtherNeighbor.IsPassable && CheckStairs(cell, furtherNeighbor)) {
                        var blocked = false;
                        var adjacentEdgesCount = mask.GetAdjacentEdges(cell.PositionX, cell.PositionY, tempEdges);
                        for (var i = 0; i < adjacentEdgesCount; i++) {
                            // More than one crossed edge marks a diagonal step.
                            if (IsEdgeBlokced(tempEdges[i], adjacentEdgesCount > 1)) {
                                blocked = true;
                                break;
                            }
                        }

                        if (!blocked) {
                            neighbor.Add(furtherNeighbor);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks if two cells with different heights are connected or not.
    /// </summary>
    private bool CheckStairs(CellData cell, CellData neighbor) {
        if (neighbor.Height == cell.Height) {
            // Cannot connect from stairs to stairs
            if (neighbor.Height == CellHeights.Stairs) {
                return false;
            }

            // Can always connect on the same row or column
            if (cell.PositionX == neighbor.PositionX || cell.PositionY == neighbor.PositionY) {
                return true;
            }

            // A diagonal step on one level also needs both corner cells at that level, so a step
            // cannot cut past a height change.
            if (GetCellBy2DCoords(cell.PositionX, neighbor.PositionY).Height != cell.Height) {
                return false;
            }

            if (GetCellBy2DCoords(neighbor.PositionX, cell.PositionY).Height != cell.Height) {
                return false;
            }

            return true;
        }
        else {
            // Two different non-stairs heights connect only across a Drop edge.
            // GetEdgeBetweenCells gives None for diagonals, so such cells never connect
            // diagonally.
            if (neighbor.Height != CellHeights.Stairs && cell.Height != CellHeights.Stairs) {
                var edgeBlocked = GetEdgeBetweenCells(cell.PositionX, cell.PositionY, neighbor.PositionX, neighbor.PositionY) != EdgeTypes.Drop;
                return edgeBlocked ? false : true;
            }

            // Check whether the higher cell is on the left / down / right / up of the stairs
            CellData stairsCell = (neighbor.Height == CellHeights.Stairs) ? neighbor : cell;
            // higherCell is whichever cell is not stairs; the heights differ, so only one of them
            // can be Stairs.
            CellData higherCell = (neighbor.Height == CellHeights.Stairs) ? cell : neighbor;

            switch (stairsCell.LookDirection) {
                case CellLookDirection.Down:
                    // Is the other cell on the row above?
                    if (higherCell.PositionX != stairsCell.PositionX) {
                        return false;
                    }
                    // Is it on the anti direction of the stairs?
                    if (higherCell.PositionY > stairsCell.PositionY && higherCell.Height != CellHeights.Raised) {
                        return false;
                    }

                    break;
                case CellLookDirection.Left:
                    if (higherCell.PositionY != stairsCell.PositionY) {
                        return false;
                    }

                    if (higherCell.PositionX > stairsCell.PositionX && higherCell.Height != CellHeights.Raised) {
                        return false;
                    }

                    break;
                case CellLookDirection.Up:
                    if (higherCell.PositionX != stairsCell.PositionX) {
                        return false;
                    }

                    if (higherCell.PositionY < stairsCell.PositionY && higherCell.Height != CellHeights.Raised) {
                        return false;
                    }

                    break;
                case CellLookDirection.Right:
                    if (higherCell.PositionY != stairsCell.PositionY) {
                        return false;
                    }

                    if (higherCell.PositionX < stairsCell.PositionX && higherCell.Height != CellHeights.Raised) {
                        return false;
                    }

                    break;
                default:
                    // Any LookDirection other than the four handled above throws.
                    throw new System.ApplicationException(string.Concat("Invalid stairs direction: ", stairsCell.LookDirection.ToString()));
            }
        }

        return true;
    }


    /// <summary>
    /// Is cells edge blocked?
    /// </summary>
    private bool IsEdgeBlokced(EdgePosition edgePos, bool diagonal) {
        // Edges outside the grid, including the edges beyond the north and east borders, always
        // block.
        if (edgePos.X < 0 || edgePos.X >= gridSizeX || edgePos.Y < 0 || edgePos.Y >= gridSizeY) {
            return true;
        }

        var edge = Edges[GetEdgeIndex(edgePos.X, edgePos.Y, edgePos.Direction)];

        // A Drop is passable on a straight step but never on a diagonal.
        if (edge == EdgeTypes.Drop) {
            if (!diagonal) {
                return false;
            }
            else {
                return true;
            }
        }

        // These types always block, whatever the direction or jump ability.
        if (edge == EdgeTypes.DoorClosed || edge == EdgeTypes.WindowClosed || edge == EdgeTypes.WindowFence || edge == EdgeTypes.BlockedWindow) {
            return true;
        }

        // This check must stay before the jump checks so that diagonal steps never jump low or mid
        // cover.
        if (diagonal) {
            if (edge == EdgeTypes.MidFence || edge == EdgeTypes.WindowOpen || edge == EdgeTypes.LowFence || edge == EdgeTypes.LowWall) {
                return true;
            }
        }

        if (this.canJumpLowCover) {
            if (edge == EdgeTypes.LowFence || edge == EdgeTypes.WindowOpen || edge == EdgeTypes.LowWall) {
                return false;
            }
        }

        if (this.canJumpOverFences) {
            if (edge == EdgeTypes.MidFence) {
                return false;
            }
        }

        // Every remaining type other than None and DoorOpen blocks, including jump edges the
        // character cannot clear.
        if (edge != EdgeTypes.None && edge != EdgeTypes.DoorOpen) {
            return true;
        }

        return false;
    }

}
