/*
 * Draws where a unit can throw to, within maxRange around it, as two grid overlays: one for
 * ground-level cells and one raised by 0.7 for raised cells. Each cell is tested with CanThrowTo,
 * which also receives minRange. The last unit position and ranges are remembered so repeated calls
 * with the same values are skipped. HideThrowArea clears the overlays and resets that memory.
 */
using UnityEngine;

public class ThrowVisualizer : MonoBehaviour
{
    [SerializeField]
    private GridVisulizer Visualizer;

    [SerializeField]
    private GridVisulizer VisualizerRaised;

    private Battle battle;

    private bool[,] cells;
    private int maxSupportedRange;

    private int previousX = -1;
    private int previousY = -1;
    private int previousMinRange = -1;
    private int previousMaxRange = -1;

    public void Initialize(Battle battle)
    {
        this.battle = battle;
    }

    public void ShowThrowArea(TacticsUnit unit, int minRange, int maxRange)
    {
        // Skips the rebuild when the unit's cell and both ranges match the last drawn area;
        // HideThrowArea sets them to -1 so the next call always redraws.
        if (previousX == unit.GridX && previousY == unit.GridY && previousMinRange == minRange && previousMaxRange == maxRange)
            return;

        // cells is refilled between the two Generate calls, so the ground and raised visualizers
        // each get their own layer's fill.
        CheckForThrow(unit, minRange, maxRange, false);
        Visualizer.Generate(cells, unit.GridX, unit.GridY, maxRange, AreConnected);

        CheckForThrow(unit, minRange, maxRange, true);
        VisualizerRaised.Generate(cells, unit.GridX, unit.GridY, maxRange, AreConnected);
        VisualizerRaised.transform.localPosition = new Vector3(0f, 0.7f, 0f);

        previousX = unit.GridX;
        previousY = unit.GridY;
        previousMinRange = minRange;
        previousMaxRange = maxRange;
    }

    public void HideThrowArea()
    {
        Visualizer.Hide();
        VisualizerRaised.Hide();

        previousX = previousY = previousMinRange = previousMaxRange = -1;
    }

    private bool AreConnected(int x1, int y1, int x2, int y2)
    {
        return true;
    }

    /// <summary>
    /// Cell (unit.GridX + x, unit.GridY + y) is stored at [x + maxRange, y + maxRange]. For
    /// example, maxRange 3 gives a 7 by 7 array with the unit at [3, 3]. The array only grows, and
    /// a cell missing from the grid counts as ground level.
    /// </summary>
    private void CheckForThrow(TacticsUnit unit, int minRange, int maxRange, bool raised)
    {
        //check cells
        if (maxSupportedRange < maxRange)
        {
            int size = maxRange * 2 + 1;
            cells = new bool[size, size];
            maxSupportedRange = maxRange;
        }

        Battleground battleground = battle.Battleground;
        for (int x = -maxRange; x <= maxRange; x++)
        {
            int X = x + maxRange;
            for (int y = -maxRange; y <= maxRange; y++)
            {
                int Y = y + maxRange;

                CellData cell = battle.grid.GetCellBy2DCoords(unit.GridX + x, unit.GridY + y);
                bool raisedGround = (cell != null && cell.Height == CellHeights.Raised);

                bool cellFlag = battleground.CanThrowTo(unit, unit.GridX + x, unit.GridY + y, minRange, maxRange);
                cells[X, Y] = (raised ? raisedGround : !raisedGround) && cellFlag;
            }
        }
    }
}
