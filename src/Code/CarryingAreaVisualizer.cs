/*
 * Draws a grid of cells through GridVisulizer at a given origin and can lift it half a cell above
 * the local height recorded in Start. Show depends on Start having run, because before that the
 * stored position is the zero vector.
 */
using UnityEngine;

public class CarryingAreaVisualizer : MonoBehaviour
{
  [SerializeField]
  private GridVisulizer Visualizer;

  private Vector3 initialVisualizerPosition;

  public void Show(int x, int y, bool raised, bool[,] cells)
  {
    Visualizer.Generate(cells, x, y, 1, AreConnected);
    if (raised)
    {
      Visualizer.transform.localPosition = new Vector3(0f, initialVisualizerPosition.y + CellData.CellSizeHalf, 0);
    }
    else
    {
      Visualizer.transform.localPosition = initialVisualizerPosition;
    }
  }

  public void Hide()
  {
    Visualizer.Hide();
  }

  private void Start()
  {
    initialVisualizerPosition = Visualizer.transform.localPosition;
  }

  private bool AreConnected(int x1, int y1, int x2, int y2)
  {
    // Connectivity callback for Generate that treats every pair of cells as connected.
    return true;
  }
}
