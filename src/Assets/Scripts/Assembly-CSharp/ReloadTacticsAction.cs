/*
 * Reloads the cop's gun at no action point cost. An instance built with showOnCop appears when the
 * cop itself is the target; one built without it appears whenever the gun is empty. Execution
 * shows a marker and a sound, stands the cop up if its legs are hurt, plays the reload animation,
 * reloads, then sits the cop back down.
 */
using System;
using UnityEngine;

public class ReloadTacticsAction : TacticsAction
{
	public ReloadTacticsAction(Cop cop, Battle battle, bool showOnCop) : base(cop, battle)
	{
		this.showOnCop = showOnCop;
	}

	public override TacticsActions ActionType
	{
		get
		{
			return TacticsActions.Reload;
		}
	}

	public override bool IsAvailable
	{
		get
		{
			return (this.target == this.Cop && this.showOnCop) || (!this.showOnCop && this.Cop.NumBulletsInGun == 0);
		}
	}

	public override bool IsActive
	{
		get
		{
			return !this.Cop.IsCarrying && this.Cop.HandsIsAlright && this.Cop.CanReload;
		}
	}

	public override int ActionPointCost
	{
		get
		{
			return 0;
		}
	}

	protected override void OnExecute()
	{
		UnitOverlayInfoManager.AddMarker(this.Cop, OverlayMarkers.Reload, 0);
		SoundEffectManager.PlaySound3D("TacticsReload", this.Cop.transform.position, 10f, true);
		this.Cop.BeginExecutingAction(this.ActionType);
		this.StandIfNeeded(null, delegate
		{
			this.Cop.AnimationLibrary.Reload(delegate
			{
				this.Cop.Reload();
				this.SitIfNeeded(delegate
				{
					this.Finish(true, true, null, null, null, null);
				});
			});
		});
	}

	private void StandIfNeeded(Vector3? targetPosition, Action callback)
	{
		// A cop whose legs are not alright is seated, so it stands for the animation; otherwise
		// the callback runs at once.
		if (!this.Cop.LegsIsAlright)
		{
			this.Cop.AnimationLibrary.StandUp(callback);
			return;
		}
		callback.Invoke();
	}

	protected void SitIfNeeded(Action callback)
	{
		// Mirrors StandIfNeeded, so a cop with hurt legs ends the action seated again.
		if (!this.Cop.LegsIsAlright)
		{
			this.Cop.AnimationLibrary.SitDown(callback);
			return;
		}
		callback.Invoke();
	}

	private bool showOnCop;
}
