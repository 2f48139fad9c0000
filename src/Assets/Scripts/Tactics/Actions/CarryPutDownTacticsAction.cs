/*
 * Bundles the carry and put-down actions for one cop under a single entry that is never available
 * on its own and costs nothing. The entry counts as active while at least one of its two
 * sub-actions reports enabled, and executing the entry itself does nothing.
 */
using System.Collections.Generic;

public class CarryPutDownTacticsAction : TacticsAction
{
    public override bool IsAvailable
    {
        get { return false; }
    }

    public override int ActionPointCost
    {
        get { return 0; }
    }

    public override bool IsActive
    {
        get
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
    }

    public CarryPutDownTacticsAction(Cop cop, Battle battle) : base(cop, battle)
    {
        SubActions = new List<TacticsAction>();
        SubActions.Add(new CarryTacticsAction(cop, battle));
        SubActions.Add(new PutDownTacticsAction(cop, battle));
    }

    public override TacticsActions ActionType
    {
        get { return TacticsActions.CarryPutDown; }
    }

    protected override void OnExecute()
    {
    }
}
