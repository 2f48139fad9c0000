/// <summary>
/// Orders a living enemy target to surrender as a perk. SetTarget computes the success chance, and
/// OnExecute plays the perk feedback and then runs the cop's DoAction. On success the cop stops the
/// enemy looking at it, stands the enemy up if needed, arrests it, adds a Surrender marker and
/// plays the surrender animation. On failure it adds a Miss marker and tells the enemy the action
/// failed. Both branches stop the cop aiming and call FinishAction before Finish.
/// </summary>
public class OrderToSurrenderTacticsAction : TacticsAction
{
	public override TacticsActions ActionType
	{
		get
		{
			return TacticsActions.OrderToSurrender;
		}
	}

	public override bool IsAvailable
	{
		get
		{
			return this.TargetIsAliveEnemy;
		}
	}

	public override bool IsActive
	{
		get
		{
			// Both casts assume the target is an Enemy, which IsAvailable has already required
			// through TargetIsAliveEnemy. The enemy must not be stunned, hurt in the torso or
			// already arrested.
			return this.Cop.HandsIsAlright && this.CopHasSkill && !this.Cop.IsCarrying && (this.target as Enemy).RemainingStunnedTurns == 0 && (this.target as Enemy).Injury != InjuryBodyParts.Torso && !(this.target as Enemy).IsArrested;
		}
	}

	protected override bool HasStandardCallout
	{
		get
		{
			return false;
		}
	}

	public OrderToSurrenderTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}

	public override void SetTarget(TacticsObject target)
	{
		base.SetTarget(target);
		// The chance is stored on the action so it can be shown before the player commits.
		this.Chance = this.Cop.GetOrdeToSurrenderChance(target as TacticsUnit);
	}

	protected override void OnExecute()
	{
		VibrationManager.PlayVibration(VibrationTypes.PerkUsed, false);
		SoundEffectManager.PlaySound3D("TacticsPerkUsed", this.Cop.transform.position, 10f, true);
		this.Cop.BeginExecutingAction(this.ActionType);
		this.Cop.DoAction(this.ActionType, this.Enemy, delegate(bool success)
		{
			this.Cop.VerticalAim.StopAiming();
			if (success)
			{
				this.Cop.StopEnemyLooking(this.Enemy, delegate
				{
					base.StandEnemyIFNeeded(delegate
					{
						this.Enemy.Arrest(this.Cop);
						UnitOverlayInfoManager.AddMarker(this.target, OverlayMarkers.Surrender, 0);
						this.Enemy.AnimationLibrary.Surrender(delegate
						{
							this.Cop.AnimationLibrary.StopAiming(delegate
							{
								this.Cop.FinishAction(this.Enemy, success, delegate
								{
									// Enemies flagged ShouldDisappearWhenArrested are removed only
									// after the cop's finish animation, just before the action
									// ends.
									if (this.Enemy.IsArrested && this.Enemy.ShouldDisappearWhenArrested)
									{
										this.Enemy.Disappear();
									}
									this.Finish(true, true, null, null, null, null);
								});
							});
						});
					});
				});
			}
			else
			{
				UnitOverlayInfoManager.AddMarker(this.target, OverlayMarkers.Miss, 0);
				this.Enemy.OnCopActionFailed();
				this.Cop.AnimationLibrary.StopAiming(delegate
				{
					this.Cop.FinishAction(this.Enemy, success, delegate
					{
						this.Finish(true, true, null, null, null, null);
					});
				});
			}
			return 0f;
		}, delegate
		{
		});
	}
}
