/*
 * Base for actions aimed at a target in close range. The target counts as close when the grid
 * reports a clear connection from the cop's cell to the target's cell, and cover is allowed only
 * if a subclass overrides IsAvailableUnderCover. The action is unavailable while the cop carries a
 * unit.
 */
using UnityEngine;

public abstract class CloseRangeTacticsAction : TacticsAction
{
    public virtual bool IsAvailableUnderCover
    {
        get { return false; }
    }

    public bool TargetIsCloseRange
    {
        get { return target != null && battle.grid.AreClearConnected(Cop.GridX, Cop.GridY, target.GridX, target.GridY, IsAvailableUnderCover); }
    }

    public bool TargetIsRightNextCell
    {
        get { return TargetIsCloseRange && IsRightNextCell(target, Cop); }
    }

    public override bool IsAvailable
    {
        get { return Cop.CarryingUnit == null && TargetIsCloseRange; }
    }

    public CloseRangeTacticsAction(Cop cop, Battle battle) : base (cop, battle)
    {

    }

    private bool IsRightNextCell(TacticsObject target, Cop cop)
    {
        // Manhattan distance of exactly 1: (3,4) to (3,5) passes, while the diagonal (3,4) to
        // (4,5) gives 2 and fails.
        return Mathf.Abs(target.GridX - cop.GridX) + Mathf.Abs(target.GridY - cop.GridY) == 1;
    }
}
