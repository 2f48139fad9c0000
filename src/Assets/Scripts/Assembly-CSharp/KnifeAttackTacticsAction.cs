/*
 * Kills an adjacent living enemy with a knife. The action needs a carried knife, hands that work,
 * no carried load and an enemy that can be killed. On execution the cop stands up and turns to
 * face the target. Then either the base freeze handling runs, when the enemy freezes cops in close
 * combat and the cop is not invincible, or the knife attack runs. The kill finishes only after
 * both the death animation and the cop's sit-down have completed.
 */
using System;
using UnityEngine;

public class KnifeAttackTacticsAction : CloseRangeTacticsAction 
{
    public override bool IsAvailableUnderCover => true;

    public override TacticsActions ActionType
	{
		get
		{
			return TacticsActions.Knife;
		}
	}
	
	public override bool IsAvailable
	{
		get
		{
			return this.TargetIsCloseRange && this.TargetIsAliveEnemy;
		}
	}
	
	public override bool IsActive
	{
		get
		{
            return !this.Cop.IsCarrying && this.Cop.HandsIsAlright && this.Cop.Items.Contains(TacticsItems.Knife) && this.Enemy.CanBeKilled;
        }
	}
	
	public KnifeAttackTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}
	
	protected override void OnExecute()
	{
        Cop.BeginExecutingAction(ActionType);
        StandUpIfNeeded(target.transform.position, () => {
            Cop.LookAtPosition(target.transform.position, false, false, () =>
            {
                // Invincible cops are exempt from the close-combat freeze.
                if (Enemy.WillFreezeCopsInCloseCombat && !Cop.IsInvincible)
                {
                    DoLeaderFreeze();
                }
                else
                {
                    DoKnifeAttack();
                }
            });
        });
	}
	
	void DoKnifeAttack()
	{
		bool attackIsDone = false, damageIsDone = false;
		// A back attack needs the cop and the target facing within 45° of each other, which puts
		// the cop behind the target. Both facing north gives an angle of 0, so it is a back
		// attack; an arrested enemy never takes one.
		bool isBack = !Enemy.IsArrested && Vector3.Angle(Cop.transform.forward, target.transform.forward) < 45f;
		Enemy.AttackedByOtherOpponents = false;
		Cop.AnimationLibrary.KnifeAttack(isBack, 
		() => {
			VibrationManager.PlayVibration(VibrationTypes.SmallHit, false);
			UnitOverlayInfoManager.AddMarker(target, OverlayMarkers.Knife, 0);
			((Enemy)target).Kill(true);
			((Enemy)target).AnimationLibrary.Death(false, () => {
				// The death callback and the sit-down callback each set their own flag, and
				// whichever finishes last calls Finish.
				damageIsDone = true;
				if(attackIsDone)
					Finish(true, true);
			});
		}, 
		() => {
            // The attack counts as done only after the cop has sat back down, if it needs to.
            SitDownIfNeeded(() => {
				attackIsDone = true;
				if(damageIsDone)
					Finish(true, true);
			});
		});
	}
}
