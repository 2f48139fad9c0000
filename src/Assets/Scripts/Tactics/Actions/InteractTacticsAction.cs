/*
 * Uses a switch on the cop's own cell. It is available only when the target is the cop, that
 * cell's content is a switch and the switch can be used. Execution faces a point one unit ahead
 * along the cell's content rotation, plays the interact animation and calls Use. On success the
 * mission is told the switch id and the cop sits down only after the mission's callback; otherwise
 * the cop sits down right away. Both paths finish with success.
 */
using UnityEngine;

public class InteractTacticsAction : TacticsAction
{
	public override TacticsActions ActionType {
		get { return TacticsActions.Interact; }
	}

    public override bool IsAvailable
    {
        get
        {
            return target == Cop &&
                battle.grid.GetCellBy2DCoords(Cop.GridX, Cop.GridY).Content == CellContent.Switch &&
                battle.Battleground.GetSwitchOnCell(Cop.GridX, Cop.GridY).CanBeUsed;
        }
    }

	public InteractTacticsAction (Cop cop, Battle battle) : base(cop, battle)
	{
        
	}

	protected override void OnExecute()
	{
        Cop.BeginExecutingAction(ActionType);
        var switchData = battle.Battleground.GetSwitchOnCell(cell.PositionX, cell.PositionY);
        Vector3 switchPos = Cop.GridWorldPosition3D + cell.ContentRotation * Vector3.forward;
        StandUpIfNeeded(switchPos,
            delegate
            {
                Cop.LookAtPosition(switchPos, false, false, delegate {
                    Cop.AnimationLibrary.Interact(delegate
                    {
                        // The switch's own animation is skipped when it needs no item.
                        var skipAnim = switchData.NeededItem == TacticsItems.None;
                        if (switchData.Use(Cop, skipAnim))
                        {
                            battle.Mission.OnSwitchUsed(switchData.Data.Id, delegate
                            {
                                SitDownIfNeeded(delegate
                                {
                                    Finish(true);
                                });
                            });
                        }
                        else
                        {
                            SitDownIfNeeded(delegate
                            {
                                Finish(true);
                            });
                        }
                    });
                });
            });
	}
}
