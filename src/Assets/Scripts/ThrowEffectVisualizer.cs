/*
 * Draws a grenade's blast area as two grid overlays: one for ground-level cells and one raised by
 * 0.7 for raised cells. A grenade marker sits on the cell cursor. ShowEffectArea first checks with
 * CanThrowTo that the target can be thrown to; if not, everything is hidden and ValidEffectArea is
 * false. Otherwise CheckEffectArea fills the shared cells array once per layer, and each fill is
 * handed to its visualizer. HideEffectArea clears the overlays and the marker.
 */
using UnityEngine;

public class ThrowEffectVisualizer : MonoBehaviour
{
    public bool ValidEffectArea { get; private set; }

    [SerializeField]
    private GridVisulizer Visualizer;

    [SerializeField]
    private GridVisulizer VisualizerRaised;

    [SerializeField]
    private GameObject CellCursor;

    private Battle battle;

    /// <summary>
    /// Square mask centred on the grenade cell, reused between calls and only reallocated when a
    /// larger range is needed.
    /// </summary>
    private bool[,] cells;
    private int maxSupportedRange;

    private int previousGrenadeX = -1;
    private int previousGrenadeY = -1;
    private int previousEffectRange = -1;
    private UnitMarker marker;

    public void Initialize(Battle battle)
    {
        this.battle = battle;
    }

    public void ShowEffectArea(TacticsUnit unit, int grenadeX, int grenadeY, int minRange, int maxRange, int effectRange)
    {
        if (grenadeX == previousGrenadeX && grenadeY == previousGrenadeY && effectRange == previousEffectRange)
            return;

        ValidEffectArea = battle.Battleground.CanThrowTo(unit, grenadeX, grenadeY, minRange, maxRange);
        if (!ValidEffectArea)
        {
            HideEffectArea();
            return;
        }

        // cells is refilled between the two Generate calls, so each visualizer gets the array as
        // filled for its own layer at that moment.
        CheckEffectArea(grenadeX, grenadeY, effectRange, false);
        Visualizer.Generate(cells, grenadeX, grenadeY, effectRange, AreConnected);

        CheckEffectArea(grenadeX, grenadeY, effectRange, true);
        VisualizerRaised.Generate(cells, grenadeX, grenadeY, effectRange, AreConnected);
        VisualizerRaised.transform.localPosition = new Vector3(0f, 0.7f, 0f);

        // The marker is created once and kept until HideEffectArea removes it.
        if (marker == null)
            marker = UnitOverlayInfoManager.AddPermanentMarker(CellCursor.transform, OverlayMarkers.Grenade, -50f);
    }

    public void HideEffectArea()
    {
        previousGrenadeX = previousGrenadeY = previousEffectRange = -1;
        Visualizer.Hide();
        VisualizerRaised.Hide();
        if (marker != null)
        {
            marker.Hide(false);
            marker = null;
        }
    }

    /// <summary>
    /// Cell (grenadeX + x, grenadeY + y) is stored at [x + effectRange, y + effectRange]. For
    /// example, range 2 gives a 5 by 5 array with the grenade at [2, 2]. Only indices up to 2 *
    /// effectRange are written. A cell missing from the grid counts as not raised, so it is kept
    /// only in the ground layer, and only when CanGrenadeAffect allows it.
    /// </summary>
    private void CheckEffectArea(int grenadeX, int grenadeY, int effectRange, bool raised)
    {
        //check cells
        if (maxSupportedRange < effectRange)
        {
            int size = effectRange * 2 + 1;
            cells = new bool[size, size];
            maxSupportedRange = effectRange;
        }

        Battleground battleground = battle.Battleground;
        for (int x = -effectRange; x <= effectRange; x++)
        {
            int X = x + effectRange;
            for (int y = -effectRange; y <= effectRange; y++)
            {
                int Y = y + effectRange;

                CellData cell = battle.grid.GetCellBy2DCoords(grenadeX + x, grenadeY + y);
                bool raisedGround = (cell != null && cell.Height == CellHeights.Raised);

                bool cellFlag = battleground.CanGrenadeAffect(grenadeX, grenadeY, grenadeX + x, grenadeY + y, effectRange);
                cells[X, Y] = (raised ? raisedGround : !raisedGround) && cellFlag;
            }
        }
    }

    /// <summary>
    /// Every pair of cells is treated as connected when the visualizers build their outlines.
    /// </summary>
    private bool AreConnected(int x1, int y1, int x2, int y2)
    {
        return true;
    }
}
