/*
 * Keeps static lists of cells to mark green or red, each with a parallel list of labels matched by
 * index. RemoveCell and ClearAll are Conditional on UNITY_EDITOR, so calls to them are compiled
 * out when that symbol is not defined.
 */
using System.Collections.Generic;
using System.Diagnostics;

public class GridDebugger
{
  public static List<CellData> GreenCells { get; private set; }
  public static List<string> GreenCellLabels { get; private set; }

  public static List<CellData> RedCells { get; private set; }
  public static List<string> RedCellLabels { get; private set; }

  static GridDebugger()
  {
    GreenCells = new List<CellData>();
    GreenCellLabels = new List<string>();
    RedCells = new List<CellData>();
    RedCellLabels = new List<string>();

  }

  [Conditional("UNITY_EDITOR")]
  public static void RemoveCell(CellData cell)
  {
    // Removes the first matching reference, and its label at the same index if one exists there;
    // the red list is then searched as well.
    for (int i = 0; i < GreenCells.Count; i++)
    {
      if (GreenCells[i] == cell)
      {
        GreenCells.RemoveAt(i);
        if (GreenCellLabels.Count > i)
        {
          GreenCellLabels.RemoveAt(i);
        }
        break;
      }
    }
    for (int i = 0; i < RedCells.Count; i++)
    {
      if (RedCells[i] == cell)
      {
        RedCells.RemoveAt(i);
        if (RedCellLabels.Count > i)
        {
          RedCellLabels.RemoveAt(i);
        }
        return;
      }
    }
  }

  [Conditional("UNITY_EDITOR")]
  public static void ClearAll()
  {
    GreenCells.Clear();
    GreenCellLabels.Clear();
    RedCells.Clear();
    RedCellLabels.Clear();
  }
}
