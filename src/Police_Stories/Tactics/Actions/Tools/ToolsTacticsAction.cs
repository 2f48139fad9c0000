using System.Collections.Generic;

/// <summary>
/// Menu group that holds the baton and taser attacks as sub-actions. It is available on a living
/// enemy outside the safe zone when either sub-action is available. It is active only when the cop
/// carries no one. Executing the group itself does nothing; the chosen sub-action does the work.
/// </summary>
public class ToolsTacticsAction : TacticsAction
{
	public override TacticsActions ActionType
	{
		get { return TacticsActions.Tools; }
	}

	public override bool IsAvailable
	{
		get
		{
			if (!TargetIsAliveEnemy)
			{
				return false;
			}

			foreach (var action in SubActions)
			{
				if (action.IsAvailable)
				{
					return true;
				}
			}

			return false;
		}
	}

	public override bool IsActive
	{
		get { return Cop.CarryingUnit == null; }
	}

	public ToolsTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
		SubActions = new List<TacticsAction>();
		SubActions.Add(new BatonAttackTacticsAction(cop, battle));
		SubActions.Add(new TaserAttackTacticsAction(cop, battle));
	}

	protected override void OnExecute()
	{
	}
}
