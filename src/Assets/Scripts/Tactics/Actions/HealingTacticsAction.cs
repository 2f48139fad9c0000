/*
 * Groups the small and big medkit actions under one entry offered when the target is a cop. The
 * entry is active only while the cop isn't carrying and at least one sub-action reports enabled,
 * and executing the group itself does nothing.
 */
using System.Collections.Generic;

public class HealingTacticsAction : TacticsAction
{
    public override bool IsAvailable
    {
        get { return target is Cop; }
    }

    public override bool IsActive
    {
        get
        {
            if (!Cop.IsCarrying)
            {
                foreach (var action in SubActions)
                {
                    if (action.IsEnabled)
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }
    }

    public HealingTacticsAction(Cop cop, Battle battle) : base(cop, battle)
    {
        SubActions = new List<TacticsAction>();
        SubActions.Add(new MedkitSmallTacticsAction(cop, battle));
        SubActions.Add(new MedkitBigTacticsAction(cop, battle));
    }

    public override TacticsActions ActionType
    {
        get { return TacticsActions.Healing; }
    }

    protected override void OnExecute()
    {
    }
}
