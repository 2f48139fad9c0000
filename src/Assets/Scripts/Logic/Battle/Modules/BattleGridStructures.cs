/*
 * Stores an inclusive cell rectangle from (X1,Y1) to (X2,Y2); Center averages the world positions
 * of both corner cells, and IsInside tests membership with both corners counted as inside.
 */
using System;
using UnityEngine;

/// <summary>
/// Grid cell bounds. Used for calculating terrors inside a room.
/// </summary>
[Serializable]
public struct GridBounds {
    public int X1;
    public int Y1;
    public int X2;
    public int Y2;
    public Vector3 Center =>
        ((CellData.GetCellWorldPos3D(X1, Y1) + CellData.GetCellWorldPos3D(X2, Y2)) / 2);

    public bool IsInside(int x, int y) {
        if (x < X1 || x > X2 || y < Y1 || y > Y2) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Widens every side by range, so with X1=2, X2=4 and range 1, x from 1 to 5 passes.
    /// </summary>
    public bool IsInside(int x, int y, int range) {
        if (x < X1 - range) {
            return false;
        }
        if (x > X2 + range) {
            return false;
        }
        if (y < Y1 - range) {
            return false;
        }
        if (y > Y2 + range) {
            return false;
        }
        return true;
    }
}
