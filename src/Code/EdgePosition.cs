/*
 * Identifies a grid edge by the cell that owns it and whether it is that cell's south or west
 * side, and converts it to the world-space midpoint of that side.
 */
using UnityEngine;

public struct EdgePosition
{
  public int X;
  public int Y;
  public EdgeDirection Direction;

  public Vector3 GetWorldPosition3D()
  {
    return GetEdgePosition(X, Y, Direction);
  }

  public EdgePosition(int x, int y, EdgeDirection direction)
  {
    this.X = x;
    this.Y = y;
    this.Direction = direction;
  }

  /// <summary>
  /// Clamps only the cell coordinates; the direction is kept.
  /// </summary>
  public void Clamp(BattleGrid grid)
  {
    X = Mathf.Clamp(X, 0, grid.gridSizeX - 1);
    Y = Mathf.Clamp(Y, 0, grid.gridSizeY - 1);
  }

  public override string ToString()
  {
    return string.Format("{0}:{1} ({2})", X, Y, Direction);
  }

  /// <summary>
  /// Starts at the cell center and moves half a cell west for W, or south otherwise. For example,
  /// (2,3,W) gives (2.8, 0, 4.9).
  /// </summary>
  public static Vector3 GetEdgePosition(int x, int y, EdgeDirection direction)
  {
    var pos = Vector3.zero;
    var cellShift = CellData.CellSizeHalf;
    pos.x = x * CellData.CellSize + cellShift;
    pos.y = 0;
    pos.z = y * CellData.CellSize + cellShift;

    if (direction == EdgeDirection.W)
    {
      pos.x -= cellShift;
    }
    else
    {
      pos.z -= cellShift;
    }
    return pos;
  }

  /// <summary>
  /// S edges with equal Y lie on one horizontal grid line, and W edges with equal X lie on one
  /// vertical line; mixed directions never match.
  /// </summary>
  public static bool AreOnTheSameLine(EdgePosition edge1, EdgePosition edge2)
  {
    if (edge1.Direction != edge2.Direction)
    {
      return false;
    }
    if (edge1.Direction == EdgeDirection.S && edge1.Y == edge2.Y)
    {
      return true;
    }
    if (edge1.Direction == EdgeDirection.W && edge1.X == edge2.X)
    {
      return true;
    }
    return false;
  }
}
