/*
 * Defuses a bomb on the cop's own cell. It is available only when the target is the cop and an
 * undefused bomb lies on that cell. Execution stands the cop up, faces a point one unit ahead
 * along the cell's content rotation, plays the interact animation, defuses the bomb, re-checks the
 * mission state, sits down and finishes with success.
 */
using UnityEngine;

public class DiffuseBombTacticsAction : CloseRangeTacticsAction
{
    public override TacticsActions ActionType
    {
        get { return TacticsActions.DiffuseBomb; }
    }

    public override bool IsAvailable
    {
        get
        {
            var bomb = battle.Battleground.GetBomb(Cop.GridX, Cop.GridY);
            return target == Cop && bomb != null && !bomb.IsDefused;
        }
    }

    public DiffuseBombTacticsAction(Cop cop, Battle battle) : base(cop, battle)
    {
        Chance = 1;
    }

    protected override void OnExecute()
    {
        Cop.BeginExecutingAction(ActionType);

        var bomb = battle.Battleground.GetBomb(Cop.GridX, Cop.GridY);

        var cell = battle.grid.GetCellBy2DCoords(Cop.GridX, Cop.GridY);
        Vector3 switchPos = Cop.GridWorldPosition3D + cell.ContentRotation * Vector3.forward;
        StandUpIfNeeded(switchPos,
            delegate
                {
                    Cop.LookAtPosition(switchPos, false, false, delegate
                        {
                            Cop.AnimationLibrary.Interact(delegate
                                {
                                    bomb.Defuse();
                                    // The mission state is re-checked right after the bomb is
                                    // defused, before the cop sits down.
                                    battle.Mission.CheckMissionState();
                                    SitDownIfNeeded(
                                        delegate { Finish(true); });
                                });
                        });
                });
    }
}
