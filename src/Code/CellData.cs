/*
 * Holds one battle-grid cell's position, passability, content, facing and height tier, and
 * converts grid coordinates to world space. Each cell is 1.4 units wide and its center sits at the
 * index times 1.4 plus 0.7, so cell (2,3) maps to (3.5, 4.9).
 */
using System;
using UnityEngine;

[Serializable]
public class CellData
{
  public const float CellSize = 1.4f;
  public const float CellSizeHalf = CellSize / 2;

  public int PositionX;
  public int PositionY;
  public bool IsPassable;
  public CellContent Content;
  public bool SafeZoneCameraFocus;
  public sbyte LookDirection;
  public CellHeights Height;

  public const float BalconyHeight = 8.62f;
  public Quaternion ContentRotation
  {
    // LookDirection counts quarter turns about Y, so 1 gives 90 degrees and 3 gives 270.
    get { return Quaternion.Euler(0f, LookDirection * 90f, 0f); }
  }

  public Vector2 PositionWorldSpace2D
  {
    get
    {
      return GetCellWorldPos2D(PositionX, PositionY);
    }
  }

  public Vector3 PositionWorldSpace3D
  {
    get
    {
      // Ground level is 0. Raised lifts the cell to half a cell (0.7) and Balcony to a fixed 8.62,
      // while any other tier keeps 0.
      var pos = GetCellWorldPos3D(PositionX, PositionY);
      if (Height == CellHeights.Raised)
      {
        pos.y = CellSizeHalf;
      }
      else if (Height == CellHeights.Balcony)
      {
        pos.y = BalconyHeight;
      }
      return pos;
    }
  }

  public void Initialize(int xCoordinate, int yCoordinate, bool isPassable)
  {
    PositionX = xCoordinate;
    PositionY = yCoordinate;
    IsPassable = isPassable;
  }

  public float GetExactHeight(float x, float z)
  {
    var wPos = PositionWorldSpace3D;
    if (Height == CellHeights.Ground || Height == CellHeights.Raised || Height == CellHeights.Balcony)
    {
      return wPos.y;
    }
    // Offsets are measured from the cell center in cell units, so points inside the cell fall
    // between -0.5 and 0.5.
    x -= wPos.x;
    x /= CellSize;
    z -= wPos.z;
    z /= CellSize;

    float amount = CellSizeHalf;

    // The slope rises from 0 to 0.7 across the cell along the facing axis. With LookDirection 0,
    // the +z edge (z offset 0.5) gives 0.35 + 0.35 = 0.7 and the center gives 0.35; an unlisted
    // direction leaves 0.35.
    float height = amount * 0.5f;

    switch (this.LookDirection)
    {
      case 0:
        height += z * amount;
        break;
      case 1:
        height += x * amount;
        break;
      case 2:
        height -= z * amount;
        break;
      case 3:
        height -= x * amount;
        break;
    }

    return height;
  }

  public override string ToString()
  {
    return PositionX + ":" + PositionY;
  }

  /// <summary>
  /// Returns a Vector2 widened to a Vector3 with z at 0, and callers cast it back to Vector2.
  /// </summary>
  public static Vector3 GetCellWorldPos2D(int x, int y)
  {
    return new Vector2(x * CellSize + CellSizeHalf, y * CellSize + CellSizeHalf);
  }

  public static Vector3 GetCellWorldPos3D(int x, int y)
  {
    // The 2D y becomes world z, and world y stays at 0.
    var pos = (Vector2)GetCellWorldPos2D(x, y);
    return new Vector3(pos.x, 0f, pos.y);
  }

  public static float DistanceInCells(int x1, int y1, int x2, int y2)
  {
    // Euclidean distance in cell units; for example, (0,0) to (3,4) is 5.
    return Vector2.Distance(new Vector2(x1, y1), new Vector2(x2, y2));
  }
}
