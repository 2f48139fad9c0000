/*
 * Shows the selected unit's movement reach as two rings. Visualizer1 covers up to MaxMoveDistance,
 * and Visualizer2 covers the band from there up to twice that distance, only when the unit has
 * more than one action point. Update rebuilds the rings only when the selection, position, action
 * points or move distance change, or after ForceUpdate. It hides both rings when showing is not
 * allowed or no movable unit is selected.
 */
using UnityEngine;

public class GridWalkableVisualizer : MonoBehaviour
{
    [SerializeField]
    private GridWalkableArea Visualizer1;
    [SerializeField]
    private GridWalkableArea Visualizer2;

    #region Unity Callbacks

    private Battle battle;
    /// <summary>
    /// Set by ForceUpdate and cleared on the next rebuild; it also allows a rebuild while the unit
    /// is moving or acting.
    /// </summary>
    private bool forceUpdate;
    private TacticsUnit selectedUnit;
    /// <summary>
    /// Snapshot of the unit state that was last drawn; -1 means nothing is drawn.
    /// </summary>
    private int lastUnitX = -1;
    private int lastUnitY = -1;
    private int lastUnitActionPoints = -1;
    private int lastUnitMaxMovement;
    public bool CanShow { get; set; }

    public void Initialize(Battle battle)
    {
        this.battle = battle;
        Visualizer1.Initialize(battle);
        Visualizer2.Initialize(battle);
    }

    public void ForceUpdate()
    {
        forceUpdate = true;
    }

    private void Update()
    {
        if (battle == null)
        {
            return;
        }

        Cop selectedUnit = battle.PhaseController.PlayerPhase.SelectedUnit;
        if (CanShow && selectedUnit != null && selectedUnit.CanMove)
        {
            // Without a forced update, the rings are rebuilt only while the unit is neither moving
            // nor running an action.
            if (forceUpdate || (!selectedUnit.IsMoving && !selectedUnit.IsExecutingAction))
            {
                if (forceUpdate || selectedUnit != this.selectedUnit || selectedUnit.GridX != lastUnitX || selectedUnit.GridY != lastUnitY || selectedUnit.ActionPoints != lastUnitActionPoints || selectedUnit.MaxMoveDistance != lastUnitMaxMovement)
                {
                    forceUpdate = false;
                    // Both rings are hidden first, so they fade out if the unit has no action
                    // points. A ShowWalkableArea call below regenerates a ring and makes it
                    // visible again.
                    Visualizer1.Hide();
                    Visualizer2.Hide();

                    this.selectedUnit = selectedUnit;
                    lastUnitX = selectedUnit.GridX;
                    lastUnitY = selectedUnit.GridY;
                    lastUnitActionPoints = selectedUnit.ActionPoints;
                    lastUnitMaxMovement = selectedUnit.MaxMoveDistance;

                    if (selectedUnit.HasActionPoints)
                    {
                        // Ring one uses minRange -1 so a cost of 0 is included; ring two starts
                        // where ring one ends.
                        Visualizer1.ShowWalkableArea(selectedUnit.GridX, selectedUnit.GridY, -1, selectedUnit.MaxMoveDistance);

                        if (selectedUnit.ActionPoints > 1)
                        {
                            Visualizer2.ShowWalkableArea(selectedUnit.GridX, selectedUnit.GridY, selectedUnit.MaxMoveDistance, selectedUnit.MaxMoveDistance * 2);
                        }
                        else
                        {
                            Visualizer2.Hide();
                        }
                    }
                }
            }

            // Hide visuals if unit has no action points left
            if (this.selectedUnit != null && !this.selectedUnit.HasActionPoints && !this.selectedUnit.IsMoving)
            {
                Visualizer1.Hide();
                Visualizer2.Hide();
            }
        }
        else
        {
            // Resetting the snapshot makes sure the next valid selection triggers a rebuild.
            Visualizer1.Hide();
            Visualizer2.Hide();

            this.selectedUnit = null;
            lastUnitX = -1;
            lastUnitY = -1;
            lastUnitMaxMovement = -1;
        }
    }
    #endregion
}
