/*
 * Finishes off an injured or arrested enemy, either with a knife when the cop stands at close
 * range and carries one, or otherwise with a torso shot. SetTarget decides which of the two paths
 * applies and sets isActive and Chance, so it has to run before IsActive is read. OnExecute
 * repeats the same knife test and drives the attack through animation callbacks. Two local flags,
 * one for the hit and death and one for the attack animation, make sure Finish is called once, by
 * whichever of the two callbacks arrives last.
 */
using System;
using UnityEngine;

public class KillOffTacticsAction : CloseRangeTacticsAction 
{
	/// <summary>
	/// Written only by SetTarget and returned unchanged by IsActive.
	/// </summary>
	private bool isActive;
	
    public override bool IsAvailableUnderCover => true;

    public override TacticsActions ActionType
	{
		get
		{
			return TacticsActions.KillOff;
		}
	}
	
	public override bool IsAvailable
	{
		get
		{
			// The cast to Enemy only runs when the target is an alive enemy with no injury, so an
			// injured target qualifies without being arrested.
			return this.TargetIsAliveEnemy && (TargetInjury != InjuryBodyParts.None || ((Enemy)this.target).IsArrested);
		}
	}
	
	public override bool IsActive
	{
		get
		{
            return isActive;
        }
	}
	
	public override bool IsNoisy
	{
		get
		{
			// The knife path is always silent. Otherwise the action is noisy only when a weapon
			// item is equipped without a silencer; for example, with no knife and an unsilenced
			// pistol this returns true.
			return ((!this.TargetIsCloseRange || !this.Cop.Items.Contains(TacticsItems.Knife)) && this.Cop.ActiveWeapon != null && this.Cop.ActiveWeapon.Item != null && this.Cop.ActiveWeapon.Item.Attachment != TacticsItems.Silencer);
		}
	}
	
	public KillOffTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}
	
	public override void SetTarget(TacticsObject target)
	{
        base.SetTarget(target);
        // A null Enemy passes this check, and the non-Enemy case is rejected further down.
        if (this.Cop.IsCarrying || !this.Cop.HandsIsAlright || (this.Enemy != null && !this.Enemy.CanBeKilled))
        {
            this.isActive = false;
            Chance = 0f;            
        }
        else if (TargetIsCloseRange && this.Cop.Items.Contains(TacticsItems.Knife))
        {
            isActive = true;
            Chance = 1.0f;
        }
        else
        {
            var enemy = target as Enemy;
            if (enemy == null)
            {
                isActive = false;
                Chance = 0f;
                return;
            }
            int distance, aimDirection, aimInRange, weaponType, exactAimingDirection, enemyDirection;
            // Only the range result and the aim values filled in here are used; they are passed
            // straight on to GetShotChance.
            bool isInRange = battle.Battleground.CanShoot(this.Cop, enemy, out distance, out aimDirection, out aimInRange,
                        out weaponType, out exactAimingDirection, out enemyDirection, this.Cop.CurrentShotRange, false);
            // An empty gun or a target out of range disables the shot.
            if (this.Cop.NumBulletsInGun == 0 || !isInRange)
            {
                isActive = false;
                Chance = 0f;
            }
            else
            {
                isActive = true;
                Chance = this.Cop.GetShotChance(enemy, distance, aimDirection, weaponType, exactAimingDirection, enemyDirection, InjuryBodyParts.Torso);
            }
        }
    }
	
	protected override void OnExecute()
	{
		Cop.BeginExecutingAction(ActionType);
		bool damageIsDone = false, attackIsDone = false, successShot = false;
		var enemy = target as Enemy;
		// This is the same close-range knife test as in SetTarget, so the execution matches the
		// chance that was shown.
		if (TargetIsCloseRange && Cop.Items.Contains(TacticsItems.Knife))
		{
			Cop.LookAtPosition(target.transform.position, false, false, () =>
			{
                Cop.VerticalAim.StartAiming(enemy.AimTarget);
				// The first callback fires at the moment of impact, and the second when the attack
				// animation ends.
				Cop.AnimationLibrary.KnifeAttack(false,
				() =>
				{
                    Cop.VerticalAim.StopAiming();
                    VibrationManager.PlayVibration(VibrationTypes.SmallHit2, false);
					BattleFieldEffectsManager.AddBlood(target.GridX, target.GridY, true, enemy.BloodlossTurnsTillDeath);
					UnitOverlayInfoManager.AddMarker(target, OverlayMarkers.Knife, 0);
					enemy.Kill(true);
					enemy.AnimationLibrary.Death(false, () =>
					{
						// Whichever of the death animation and the attack animation finishes
						// second calls Finish; it reports TacticsActions.Knife rather than
						// KillOff.
						damageIsDone = true;
						if(attackIsDone)
							Finish(true, true, TacticsActions.Knife);
					});
				},
				() =>
				{
					attackIsDone = true;
					if(damageIsDone)
						Finish(true, true, TacticsActions.Knife);
				});
			});
			return;
		}
		
		bool adrenalineRush = false;
		// The skill only takes effect when at least two rounds are loaded.
		if (Cop.EmployeeData.Stats.Skills.Contains(TacticsSkills.AdrenalineRush) && Cop.NumBulletsInGun >= 2) {
            adrenalineRush = true;
		}
		
		var gunshotTarget = target as TacticsUnit;
		// The first callback receives the hit result and returns a float; the second runs when the
		// attack animation ends.
		Cop.DoAction(TacticsActions.ShootTorso, gunshotTarget,
		success =>
		{
            Cop.VerticalAim.StopAiming();
			Cop.PlayGunshotSound(Cop.ActiveWeapon.Sound);
			VibrationManager.PlayVibration(success ? VibrationTypes.MediumHit : VibrationTypes.SmallHit, false);
			successShot = success;
			// One round is spent for each call of this callback.
			Cop.NumBulletsInGun--;
			RegisterGunshotNoise();
			Cop.ActiveWeapon.Item.OnUsed(Cop);

			if (success)
			{
				BattleFieldEffectsManager.AddBlood(target.GridX, target.GridY, true, enemy.BloodlossTurnsTillDeath);
				gunshotTarget.Kill(true);
                gunshotTarget.AnimationLibrary.Death(true, () => {
					damageIsDone = true;
					if(attackIsDone)
						FinishGunshot(TacticsActions.ShootTorso, success);
				});
				// On a hit, damageIsDone is set by the death animation, and the adrenaline
				// handling below is skipped.
				return 0f;
			}
			else
			{
				// On a miss there is no death animation, so the gunshot is finished here if the
				// attack animation has already ended.
				UnitOverlayInfoManager.AddMarker(target, OverlayMarkers.Miss);
				if(attackIsDone)
					FinishGunshot(TacticsActions.ShootTorso, success);
			}
			
			// Because the flag is cleared here, any later call of this callback takes the else
			// branch. This call returns a random value in [0.1, 0.3) and leaves damageIsDone
			// false.
			if (adrenalineRush) {
                UnitOverlayInfoManager.AddMarker(Cop, OverlayMarkers.AdrenalineRush);
				adrenalineRush = false;
                return UnityEngine.Random.Range(0.1f, 0.3f);
			} else {
				damageIsDone = true;
			}
			
			return 0f;
		},
		() =>
		{
			attackIsDone = true;
			if(damageIsDone)
				FinishGunshot(TacticsActions.ShootTorso, successShot);
		});
	}
}
