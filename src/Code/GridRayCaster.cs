/*
 * Finds which grid edges a straight line between two cell centers crosses, filling a
 * caller-supplied list with edge indices. RayCast stores the options and endpoints in fields, and
 * DoRayCasting walks every vertical and horizontal grid line between the endpoints, recording
 * crossed edges. Crossings that land exactly on a grid corner are deferred and then resolved by
 * ProcessIntersectionHits, which adds one edge for each pair that closes the corner. The hit list
 * is held only during RayCast, and the shared fields mean each call must finish before the next
 * starts.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridRayCaster
{
  /// <summary>
  /// A corner crossing: the grid point between columns X1 and X2 on the bottom line of row Y.
  /// </summary>
  private struct Intersection
  {
    public int X1;
    public int X2;
    public int Y;
  }

  /// <summary>
  /// One edge meeting a corner, carrying enough data to compare its position and priority with
  /// another.
  /// </summary>
  private struct IntersectionEdge
  {
    public int X;
    public int Y;
    public int Index;
    public EdgeDirection Direction;
    public EdgeTypes EdgeType;
  }

  private BattleGrid grid;
  private List<Intersection> intersectionHits = new List<Intersection>();
  private List<IntersectionEdge> intersectionEdges = new List<IntersectionEdge>();

  private int x1, y1, x2, y2;
  private List<int> hitEdges;
  private bool includeLowCover = true;
  private bool includeFences = true;
  private bool includeOpenDoors = true;
  private bool reversePriority;
  /// <summary>
  /// Sign of the ray's slope: positive for rays heading north-east or south-west, negative for
  /// north-west or south-east.
  /// </summary>
  private int dxdy;

  public GridRayCaster(BattleGrid grid)
  {
    this.grid = grid;
  }

  public void RayCast(int x1, int y1, int x2, int y2, List<int> hitEdges,
    bool includeLowCover = true, bool includeFences = true, bool includeOpenDoors = true, bool reversePriority = false)
  {
    this.includeLowCover = includeLowCover;
    this.includeFences = includeFences;
    this.includeOpenDoors = includeOpenDoors;
    this.reversePriority = reversePriority;

    this.hitEdges = hitEdges;
    // The caller's list is cleared and filled here, and its reference is dropped again once
    // processing ends.
    hitEdges.Clear();
    this.intersectionHits.Clear();
    this.x1 = x1;
    this.y1 = y1;
    this.x2 = x2;
    this.y2 = y2;
    DoRayCasting();
    ProcessIntersectionHits();
    this.hitEdges = null;
  }

  private void DoRayCasting()
  {
    var originPos = CellData.GetCellWorldPos2D(x1, y1);
    var destPos = CellData.GetCellWorldPos2D(x2, y2);
    var shift = destPos - originPos;

    // Vertical grid lines. Moving east, the ray first crosses the W edge of x1 + 1 and then one
    // more per column up to x2. Moving west, it crosses the W edge of x1 first and stops before
    // x2's own W edge.
    if (x1 != x2)
    {
      var deltaYByDeltaX = shift.y / shift.x;
      var deltaYByUnitOfDeltaX = deltaYByDeltaX * CellData.CellSize;
      if (shift.x > 0)
      {
        var hitX = originPos.x + CellData.CellSizeHalf;
        // The y where the ray meets the line half a cell east of the origin center. For example,
        // (0,0) to (2,1) has slope 0.5 and gives 0.7 + 0.35 = 1.05, which AddHitW maps to row 0.
        var hitY = originPos.y + deltaYByDeltaX * CellData.CellSizeHalf;

        AddHitW(x1 + 1, hitY);

        for (var x = x1 + 2; x <= x2; x++)
        {
          hitX += CellData.CellSize;
          hitY += deltaYByUnitOfDeltaX;
          AddHitW(x, hitY);
        }
      }
      else
      {
        var hitX = originPos.x - CellData.CellSizeHalf;
        var hitY = originPos.y - deltaYByDeltaX * CellData.CellSizeHalf;

        AddHitW(x1, hitY);

        for (var x = x1 - 1; x > x2; x--)
        {
          hitX -= CellData.CellSize;
          hitY -= deltaYByUnitOfDeltaX;
          AddHitW(x, hitY);
        }
      }
    }

    // Horizontal grid lines, handled the same way with x and y swapped; here hitY carries the x
    // coordinate of each crossing. For example, (0,0) to (2,1) crosses the first line at x 2.1,
    // which is the S edge of cell (1,1).
    if (y1 != y2)
    {
      var deltaXByDeltaY = shift.x / shift.y;
      var deltaXByUnitOfDeltaY = deltaXByDeltaY * CellData.CellSize;
      if (shift.y > 0)
      {
        var hitX = originPos.x + CellData.CellSizeHalf;
        var hitY = originPos.x + deltaXByDeltaY * CellData.CellSizeHalf;

        AddHitS(y1 + 1, hitY);

        for (var y = y1 + 2; y <= y2; y++)
        {
          hitX += CellData.CellSize;
          hitY += deltaXByUnitOfDeltaY;
          AddHitS(y, hitY);
        }
      }
      else
      {
        var hitX = originPos.y - CellData.CellSizeHalf;
        var hitY = originPos.x - deltaXByDeltaY * CellData.CellSizeHalf;

        AddHitS(y1, hitY);

        for (var y = y1 - 1; y > y2; y--)
        {
          hitX -= CellData.CellSize;
          hitY -= deltaXByUnitOfDeltaY;
          AddHitS(y, hitY);
        }
      }
    }
  }

  private void AddHitW(int xIndex, float hitY)
  {
    // Converts the crossing to a row index measured from cell centers, so a fraction of 0.5 means
    // the crossing sits on a horizontal grid line, which is a corner. Crossings beyond the first
    // or last row center are dropped.
    var cy = (hitY - CellData.CellSizeHalf) / CellData.CellSize;
    if (cy < 0 || cy > grid.gridSizeY - 1)
    {
      return;
    }
    var decimalPart = cy % 1;
    // Corner crossings are skipped here because AddHitS records the same point as an Intersection;
    // the 0.01 tolerance absorbs float error.
    if (!(Mathf.Abs(decimalPart - 0.5f) < 0.01f))
    {
      var cyRounded = Mathf.RoundToInt(cy);
      AddHit(xIndex, cyRounded, EdgeDirection.W);
    }
  }

  private void AddHitS(int yIndex, float hitX)
  {
    var cx = (hitX - CellData.CellSizeHalf) / CellData.CellSize;
    if (cx < 0 || cx > grid.gridSizeX - 1)
    {
      return;
    }
    var decimalPart = cx % 1;
    // On a corner, such as cx 1.5, the two columns on either side (1 and 2) are stored with the
    // row for later pair checks. Corners on row 0 are not stored.
    if (Mathf.Abs(decimalPart - 0.5f) < 0.01f)
    {
      if (yIndex > 0)
      {
        var floor = Mathf.FloorToInt(cx);
        var ceil = Mathf.CeilToInt(cx);
        intersectionHits.Add(new Intersection { X1 = floor, X2 = ceil, Y = yIndex });
      }
    }
    else
    {
      var cxRounded = Mathf.RoundToInt(cx);
      AddHit(cxRounded, yIndex, EdgeDirection.S);
    }
  }

  /// <summary>
  /// Only edges that survive the current filters are added.
  /// </summary>
  private void AddHit(int xIndex, int yIndex, EdgeDirection direction)
  {
    var edgeIndex = grid.GetEdgeIndex(xIndex, yIndex, direction);
    if (GetValidEdge(edgeIndex) == EdgeTypes.None)
    {
      return;
    }
    hitEdges.Add(edgeIndex);
  }

  private void ProcessIntersectionHits()
  {
    // This product cannot be zero for a corner crossing, because a corner crossing needs both x
    // and y to change.
    dxdy = (x2 - x1) * (y2 - y1);

    for (var i = 0; i < intersectionHits.Count; i++)
    {
      ProcessIntersection(intersectionHits[i]);
    }
  }

  private void ProcessIntersection(Intersection intersection)
  {
    // These are the four edges meeting at the corner. The S edges of (X1,Y) and (X2,Y) run left
    // and right of it, and the W edges of (X2,Y) and (X2,Y-1) run up and down.
    intersectionEdges.Clear();
    // Check S edge 1
    var index = grid.GetEdgeIndex(intersection.X1, intersection.Y, EdgeDirection.S);
    var edgeType = GetValidEdge(index);
    if (edgeType != EdgeTypes.None)
    {
      intersectionEdges.Add(new IntersectionEdge
      {
        X = intersection.X1,
        Y = intersection.Y,
        Index = index,
        Direction = EdgeDirection.S,
        EdgeType = edgeType
      });
    }

    // Check S edge 2
    index = grid.GetEdgeIndex(intersection.X2, intersection.Y, EdgeDirection.S);
    edgeType = GetValidEdge(index);
    if (edgeType != EdgeTypes.None)
    {
      intersectionEdges.Add(new IntersectionEdge
      {
        X = intersection.X2,
        Y = intersection.Y,
        Index = index,
        Direction = EdgeDirection.S,
        EdgeType = edgeType
      });
    }

    // Check W edge 1
    index = grid.GetEdgeIndex(intersection.X2, intersection.Y, EdgeDirection.W);
    edgeType = GetValidEdge(index);
    if (edgeType != EdgeTypes.None)
    {
      intersectionEdges.Add(new IntersectionEdge
      {
        X = intersection.X2,
        Y = intersection.Y,
        Index = index,
        Direction = EdgeDirection.W,
        EdgeType = edgeType
      });
    }

    // Check W edge 2
    index = grid.GetEdgeIndex(intersection.X2, intersection.Y - 1, EdgeDirection.W);
    edgeType = GetValidEdge(index);
    if (edgeType != EdgeTypes.None)
    {
      intersectionEdges.Add(new IntersectionEdge
      {
        X = intersection.X2,
        Y = intersection.Y - 1,
        Index = index,
        Direction = EdgeDirection.W,
        EdgeType = edgeType
      });
    }


    // A single edge only touches the corner, so the ray passes beside it and nothing is added.
    if (intersectionEdges.Count <= 1)
    {
      return;
    }

    // Each pair that closes the corner adds one edge, so a corner can contribute several entries
    // and may repeat an index.
    for (var i = 0; i < intersectionEdges.Count; i++)
    {
      for (var j = i + 1; j < intersectionEdges.Count; j++)
      {
        ProcessInterectionEdgePair(intersectionEdges[i], intersectionEdges[j]);
      }
    }
  }

  private void ProcessInterectionEdgePair(IntersectionEdge edge1, IntersectionEdge edge2)
  {
    // Two collinear edges form a straight wall through the corner, which blocks the ray in any
    // direction.
    if ((edge1.Direction == EdgeDirection.W && edge2.Direction == EdgeDirection.W) ||
      (edge1.Direction == EdgeDirection.S && edge2.Direction == EdgeDirection.S))
    {
      AddIntersectionEdgeWithPriority(edge1, edge2);
    }
    else
    {
      // Perpendicular pairs block only when they wrap one of the two cells the ray moves between.
      // For a north-east or south-west ray, these are the lower-left cell (S of X1,Y with W of
      // X2,Y-1, where both coordinates differ) and the upper-right cell (S and W of X2,Y, where
      // both coordinates are equal); otherwise they are the other two cells.
      if (dxdy > 0)
      {
        if ((edge1.X == edge2.X && edge1.Y == edge2.Y) || (edge1.X != edge2.X && edge1.Y != edge2.Y))
        {
          AddIntersectionEdgeWithPriority(edge1, edge2);
        }
      }
      else
      {
        if ((edge1.X == edge2.X && edge1.Y != edge2.Y) || (edge1.X != edge2.X && edge1.Y == edge2.Y))
        {
          AddIntersectionEdgeWithPriority(edge1, edge2);
        }
      }
    }
  }

  private void AddIntersectionEdgeWithPriority(IntersectionEdge edge1, IntersectionEdge edge2)
  {
    // Adds only one edge of the pair: the lower GetPriority rank by default, or the higher when
    // reversed, with ties going to edge2. For example, LowWall against Wall adds LowWall, or Wall
    // when reversed.
    if (reversePriority)
    {
      if (edge1.EdgeType.GetPriority() > edge2.EdgeType.GetPriority())
      {
        hitEdges.Add(edge1.Index);
      }
      else
      {
        hitEdges.Add(edge2.Index);
      }
    }
    else
    {
      if (edge1.EdgeType.GetPriority() < edge2.EdgeType.GetPriority())
      {
        hitEdges.Add(edge1.Index);
      }
      else
      {
        hitEdges.Add(edge2.Index);
      }
    }
  }

  private EdgeTypes GetValidEdge(int edgeIndex)
  {
    // Indices outside the edge array read as None, which lets corner and boundary lookups pass
    // unchecked coordinates.
    if (edgeIndex < 0 || edgeIndex >= grid.Edges.Length)
    {
      return EdgeTypes.None;
    }
    var edgeType = grid.Edges[edgeIndex];

    if (!includeOpenDoors && edgeType == EdgeTypes.DoorOpen)
    {
      return EdgeTypes.None;
    }
    if (!includeLowCover && grid.GetCoverOnEdge(edgeIndex) == CoverTypes.Half)
    {
      return EdgeTypes.None;
    }
    // Only LowFence and HighFence are dropped; MidFence and WindowFence stay.
    if (!includeFences)
    {
      if (edgeType == EdgeTypes.LowFence || edgeType == EdgeTypes.HighFence)
      {
        return EdgeTypes.None;
      }
    }
    return edgeType;
  }
}
