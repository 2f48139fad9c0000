/*
 * Frees the targeted Hostage. The cop stands if needed, turns to the hostage and plays the
 * interact animation. The first animation callback saves the hostage and then rechecks the mission
 * state; the second sits the cop back down and calls Finish with false as its second argument.
 */
using UnityEngine;

public class SaveHostageTacticsAction : TacticsAction
{
	public override TacticsActions ActionType
	{
		get
		{
			return TacticsActions.SaveHostage;
		}
	}

	public SaveHostageTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}

	protected override void OnExecute()
	{
		this.Cop.BeginExecutingAction(this.ActionType);
		base.StandUpIfNeeded(new Vector3?(this.target.transform.position), delegate
		{
			this.Cop.LookAtPosition(this.target.transform.position, false, true, delegate
			{
				this.Cop.AnimationLibrary.Interact(delegate
				{
					(this.target as Hostage).SaveHostage(delegate
					{
						this.battle.Mission.CheckMissionState();
					});
				}, delegate
				{
					this.SitDownIfNeeded(delegate
					{
						this.Finish(true, false, null, null, null, null);
					});
				});
			});
		});
	}
}
