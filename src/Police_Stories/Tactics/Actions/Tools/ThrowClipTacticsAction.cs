using UnityEngine;

/// <summary>
/// Throws an ammo clip to another unit. The action is offered only when the cop targets itself,
/// then asks the player to pick the receiver. A cop receiver gets a revolver or glock clip added to
/// its items. Any other receiver is stunned for 2 turns and the clip is used up. The action is free
/// of action points, plays no standard callout and makes no noise.
/// </summary>
public class ThrowClipTacticsAction : TacticsAction
{
	public override TacticsActions ActionType
	{
		get { return TacticsActions.ThrowClip; }
	}

	public override bool IsAvailable
	{
		get { return target == Cop; }
	}

	public override bool IsActive
	{
		get { return (Cop.Items.GetItemCount(TacticsItems.GlockClip) > 0 || Cop.Items.GetItemCount(TacticsItems.RevolverClip) > 0) && Cop.HandsIsAlright; }
	}

	public override int ActionPointCost
	{
		get { return 0; }
	}

	protected override bool HasStandardCallout
	{
		get { return false; }
	}

	public ThrowClipTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}

	protected override void OnExecute()
	{
		battle.CameraController.ResetTarget();
		// A null selection throws nothing. Both paths reset the camera target first.
		battle.InputManager.SelectThrowClipTarget((targetObject) =>
		{
			battle.CameraController.ResetTarget();

			if (targetObject != null)
			{
				DoThrow(targetObject);
			}
		});

	}

	private void DoThrow(TacticsUnit target)
	{
		Cop.BeginExecutingAction(ActionType);

		// As in the taser attack, these two flags make Finish run once, after both the throw
		// effect and the animation have completed, in whichever order they arrive.
		bool actionDone = false;
		bool animationDone = false;

		Cop.DoClipThrow(target, () =>
		{
			VibrationManager.PlayVibration(VibrationTypes.SmallHit);

			if (target is Cop)
			{
				Cop targetCop = target as Cop;

				// A revolver clip goes to a cop with a revolver, or to anyone when the thrower has
				// no glock clip. Otherwise a glock clip is passed.
				if (Cop.Items.Contains(TacticsItems.RevolverClip) && (targetCop.ActiveWeapon.WeaponType == WeaponTypes.Revolver || !Cop.Items.Contains(TacticsItems.GlockClip)))
				{
					UnitOverlayInfoManager.AddMarker(target, OverlayMarkers.RevolverClip);

					Cop.Items.Remove(TacticsItems.RevolverClip, false);
					targetCop.Items.Add(TacticsItems.RevolverClip);
				}
				else
				{
					UnitOverlayInfoManager.AddMarker(target, OverlayMarkers.GlockClip);
					Cop.Items.Remove(TacticsItems.GlockClip, false);
					targetCop.Items.Add(TacticsItems.GlockClip);
				}
			}
			else
			{
				SoundEffectManager.PlaySound3D("StunningCriminalByClip", target.transform.position, 20f, true);
				target.GetStunned(2, false, Cop);

				if (Cop.Items.Contains(TacticsItems.RevolverClip))
				{
					Cop.Items.Remove(TacticsItems.RevolverClip, false);
				}
				else
				{
					Cop.Items.Remove(TacticsItems.GlockClip, false);
				}
			}

			actionDone = true;

			if (animationDone)
			{
				// Only a throw to a cop counts as success, which earns the GiveAmmo XP. Noise is
				// off in both cases.
				Finish(target is Cop, false);
			}
		}, () =>
		{
			animationDone = true;

			if (actionDone)
			{
				Finish(target is Cop, false);
			}
		});
	}
}
