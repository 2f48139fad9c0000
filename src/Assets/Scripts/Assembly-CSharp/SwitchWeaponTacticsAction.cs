/*
 * Swaps the cop between its big and small weapon at no action point cost when the cop itself is
 * targeted. TargetWeapon picks the other slot, and Title shows both weapon names. Execution stands
 * the cop up if needed and plays the switch animation. Only after that does it set the new active
 * weapon and sit the cop back down.
 */
using UnityEngine;

public class SwitchWeaponTacticsAction : TacticsAction
{
	public override TacticsActions ActionType
	{
		get
		{
			return TacticsActions.SwitchWeapon;
		}
	}

	public override int ActionPointCost
	{
		get
		{
			return 0;
		}
	}

	public override bool IsAvailable
	{
		get
		{
			return this.target == this.Cop;
		}
	}

	public override bool IsActive
	{
		get
		{
			return !this.Cop.IsCarrying && this.Cop.HandsIsAlright && this.Cop.CanSwitchWeapon;
		}
	}

	public override string Title
	{
		get
		{
			if (this.TargetWeapon == null || this.TargetWeapon.Item == null)
			{
				return base.Title;
			}
			// Shown as the base title followed by "(current weapon name -> target weapon name)".
			return base.Title + " (" + this.Cop.ActiveWeapon.Item.Item.GetName() + " -> " + this.TargetWeapon.Item.Item.GetName() + ")";
		}
	}

	public UnitWeapon TargetWeapon
	{
		get
		{
			if (this.Cop.ActiveWeapon != null)
			{
				// A Rifle or Shotgun in hand switches to the small weapon, any other type switches
				// to the big one, and no active weapon gives null.
				if (this.Cop.ActiveWeapon.WeaponType == WeaponTypes.Rifle || this.Cop.ActiveWeapon.WeaponType == WeaponTypes.Shotgun)
				{
					return this.Cop.SmallWeapon;
				}
				return this.Cop.BigWeapon;
			}
			else
			{
				return null;
			}
		}
	}

	public SwitchWeaponTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}

	protected override void OnExecute()
	{
		// Read once before the animation because TargetWeapon depends on ActiveWeapon, which
		// changes when the switch completes.
		UnitWeapon targetWeapon = this.TargetWeapon;
		UnitOverlayInfoManager.AddMarker(this.Cop, OverlayMarkers.SwitchWeapon, 0);
		this.Cop.BeginExecutingAction(this.ActionType);
		base.StandUpIfNeeded(null, delegate
		{
			this.Cop.AnimationLibrary.SwitchWeapon(this.Cop.ActiveWeapon.WeaponType, targetWeapon.WeaponType, delegate
			{
				this.Cop.ActiveWeapon = targetWeapon;
				this.SitDownIfNeeded(delegate
				{
					this.Finish(true, true, null, null, null, null);
				});
			});
		});
	}
}
