/// <summary>
/// Taser attack on a stunnable enemy. SetTarget computes the hit chance from a shot check within
/// the cop's interaction range. The action is active only when that chance is above zero, the cop's
/// hands are free and uninjured, and a taser item is off cooldown. During execution the hit outcome
/// and the animation end report back separately, and the action finishes when the later of the two
/// arrives.
/// </summary>
public class TaserAttackTacticsAction : TacticsAction
{
	public override TacticsActions ActionType
	{
		get { return TacticsActions.Taser; }
	}

	public override bool IsAvailable
	{
		get { return TargetCanBeStunned; }
	}

	public override bool IsActive
	{
		get { return Chance > 0 && !Cop.IsCarrying && Cop.HandsIsAlright && GetReadyTaser() != null; }
	}

	/// <summary>
	/// With several tasers it returns the first with zero cooldown, or null if all are cooling
	/// down. With one taser it returns that taser only if it is ready.
	/// </summary>
	private TacticsItem GetReadyTaser()
	{
		if (Cop.Items.Contains(TacticsItems.Taser))
		{
			int numTasers = Cop.Items.GetItemCount(TacticsItems.Taser);
			if (numTasers > 1)
			{
				for (int i = 0; i < numTasers; i++)
				{
					TacticsItem taser = Cop.Items.GetItemOfIndex(TacticsItems.Taser, i);
					if (taser.CoolDown == 0)
					{
						return taser;
					}
				}
			}
			else
			{
				TacticsItem taser = Cop.Items.GetItem(TacticsItems.Taser);
				if (taser.CoolDown == 0)
				{
					return taser;
				}
				return null;
			}
		}
		return null;
	}

	public TaserAttackTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}

	public override void SetTarget(TacticsObject target)
	{
		base.SetTarget(target);

		Enemy enemy = target as Enemy;
		if (enemy == null)
		{
			Chance = 0;
			return;
		}

		int armor, thicket, weaponDistance, height, distanceModifier, trapModifier;
		// A target the cop cannot reach with a shot check gets a chance of 0, which also makes
		// IsActive false.
		if (!battle.Battleground.CanShoot(Cop, enemy, out armor, out thicket, out weaponDistance, out height, out distanceModifier, out trapModifier, Cop.CurrentInteractionRange, true))
		{
			Chance = 0;
		}
		else
		{
			Chance = Cop.GetActionChance(TacticsActions.Taser, enemy, armor, thicket, height, distanceModifier, trapModifier);
		}

	}

	protected override void OnExecute()
	{
		Cop.BeginExecutingAction(ActionType);

		DoTaserAttack();
	}

	private void DoTaserAttack()
	{
		Cop.EffectManager.SetTarget(Enemy);

		// The hit callback and the animation-complete callback can arrive in either order. Each
		// one sets its flag and calls Finish only if the other has already fired, so Finish runs
		// exactly once.
		bool stunDone = false;
		bool animationDone = false;
		bool successive = false;

		Cop.DoAction(ActionType, Enemy, success =>
		{
			VibrationManager.PlayVibration(VibrationTypes.HighFrequency);
			// The taser used goes on an 8-turn cooldown whether the hit succeeds or fails.
			GetReadyTaser().CoolDown = 8;
			successive = success;

			if (success)
			{
				if (!Enemy.IsStrong)
				{
					UnitOverlayInfoManager.AddMarker(Enemy, OverlayMarkers.Taser);
				}

				// Stuns for 4 turns. Strong enemies skip only the taser marker; the stun call
				// still happens.
				Enemy.GetStunned(4, true, Cop);
			}
			else
			{
				UnitOverlayInfoManager.AddMarker(Enemy, OverlayMarkers.Miss);

				Enemy.OnCopActionFailed();
			}

			stunDone = true;

			if (animationDone)
			{
				Finish(successive);
			}

			return 0;
		}, () =>
		{
			animationDone = true;

			if (stunDone)
			{
				Finish(successive);
			}
		});
	}
}
