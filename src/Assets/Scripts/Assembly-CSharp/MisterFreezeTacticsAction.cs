/*
 * Tries to freeze an enemy who is within interaction range. SetTarget recomputes the success
 * chance from the cop. On execution, a success stops the enemy looking, stands it up if needed,
 * and freezes it; a failure shows a miss marker and notifies the enemy. Both outcomes stop aiming
 * after a one-second delay and then go through FinishAction before Finish. The end-of-attack
 * callback is empty, so the result callback alone ends the action.
 */
using UnityEngine;

public class MisterFreezeTacticsAction : TacticsAction 
{
	public override TacticsActions ActionType => TacticsActions.MisterFreeze;

    public override bool IsAvailable
	{
		get
		{
            // A lookout can be targeted only when its freeze turns have run out.
            return this.TargetIsAliveEnemy && (!this.Enemy.IsLookoutGuy || this.Enemy.RemainingFreezeTurns == 0);
        }
	}
	
	public override bool IsActive
	{
		get
		{
            if (!this.Cop.HandsIsAlright)
            {
                return false;
            }
            else
            {
                var enemy = target as Enemy;
                // Reach is tested with the interaction range, not the shot range used for
                // shooting.
                return enemy.IsConscious && battle.Battleground.CanShoot(this.Cop, enemy, this.Cop.CurrentInteractionRange, false);
            }
        }
	}
	
	protected override bool HasStandardCallout => false;

    public MisterFreezeTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}
	
	public override void SetTarget(TacticsObject target)
	{
		base.SetTarget(target);
		// The chance is refreshed whenever the target changes.
		Chance = Cop.GetActionChance(ActionType, target as TacticsUnit);
	}
	
	protected override void OnExecute()
	{
		VibrationManager.PlayVibration(VibrationTypes.PerkUsed, false);
        SoundEffectManager.PlaySound3D("TacticsPerkUsed", Cop.transform.position, 10f, true);
        var enemy = target as Enemy;
		Cop.BeginExecutingAction(ActionType);
		Cop.DoAction(ActionType, enemy, success =>
		{
			if (success)
			{
				Cop.StopEnemyLooking(enemy, () =>
				{
                    StandEnemyIFNeeded(() => {
						enemy.Freeze(Cop);
						// The enemy is frozen first, then there is a one-second pause before the
						// cop lowers its aim.
						CoroutineScheduler.Invoke(() =>
						{
							Cop.AnimationLibrary.StopAiming(() =>
							{
								Cop.FinishAction(enemy, success, () => Finish(success, true));
							});
						}, 1f);
					});
				});
			}
			else
			{
				// On a failure the enemy is told, and the same delayed wind-down runs without a
				// freeze.
				UnitOverlayInfoManager.AddMarker(target, OverlayMarkers.Miss);
				enemy.OnCopActionFailed();
				CoroutineScheduler.Invoke(() =>
				{
					Cop.AnimationLibrary.StopAiming(() =>
					{
						Cop.FinishAction(enemy, success, () => Finish(success, true));
					});
				}, 1f);
			}
			return 0f;
            }, 
		
		() =>
		{
		});
	}
}
