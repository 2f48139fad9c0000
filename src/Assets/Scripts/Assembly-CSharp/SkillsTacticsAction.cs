/*
 * Groups perk actions as sub-actions; the only one is order to surrender. It is shown for any unit
 * target and is active when at least one sub-action is enabled. Executing the group itself does
 * nothing.
 */
using System.Collections.Generic;

public class SkillsTacticsAction : TacticsAction
{
	public override bool IsAvailable
	{
		get
		{
			return this.target is TacticsUnit;
		}
	}

	public override bool IsActive
	{
		get
		{
			foreach (TacticsAction tacticsAction in this.SubActions)
			{
				if (tacticsAction.IsEnabled)
				{
					return true;
				}
			}
			return false;
		}
	}

	public SkillsTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
		this.SubActions = new List<TacticsAction>();
		this.SubActions.Add(new OrderToSurrenderTacticsAction(cop, battle));
	}

	public override TacticsActions ActionType
	{
		get
		{
			return TacticsActions.Perks;
		}
	}

	protected override void OnExecute()
	{
	}
}
