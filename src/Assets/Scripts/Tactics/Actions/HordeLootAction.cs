/*
 * Collects the horde loot object assigned to Loot, which must be set before execution. The cop
 * stands up, turns toward the loot, plays the interact animation, calls Collect, sits down and
 * finishes with success, each step inside the previous step's callback. The action costs no action
 * points.
 */
using UnityEngine;

public class HordeLootAction : TacticsAction
{
    public override TacticsActions ActionType
    {
        get { return TacticsActions.HordeLoot; }
    }

    public override int ActionPointCost
    {
        get { return 0; }
    }

	public TacticsHordeLoot Loot { get; set; }

    public HordeLootAction(Cop cop, Battle battle) : base(cop, battle)
    {

    }

    protected override void OnExecute()
    {
        Cop.BeginExecutingAction(ActionType);

        StandUpIfNeeded(Loot.transform.position,
            delegate
            {
                Cop.LookAtPosition(Loot.transform.position, false, false, delegate
                {
                    Cop.AnimationLibrary.Interact(delegate
                    {
                        Loot.Collect(Cop);
                        SitDownIfNeeded(
                            delegate { Finish(true); });
                    });
                });
            });
    }
}
