/*
 * Runs one cop's reaction fire while enemies act. Callers check each enemy with CanShoot, then
 * Shoot stores the enemy and its callback, updates the hit chance for each body part and moves the
 * camera to the cop. After a 1.5 delay it moves to the enemy and opens a radial menu of four
 * body-part shots. A pick goes through OnABodyPartSelected to ShootInternal, which fires and
 * reports true once both the damage and the animation are done. The menu's other callback restores
 * cover and reports false. The canceled flag, set by CancelBecauseOfLoad, makes every pending
 * callback return early.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Overwatch
{
	public Overwatch(Cop cop, bool isSecondCheek, Battle battle, Action callback)
	{
		this.Cop = cop;
		this.isSecondCheek = isSecondCheek;
		this.battle = battle;
		this.copOverwatchCallback = callback;
		// All four entries share OnABodyPartSelected, so any pick from the menu arrives there with
		// its own action type.
		this.actions.Add(new Overwatch.GunshotBodyPartAction(this.Cop, battle, TacticsActions.ShootHand, new Action<TacticsActions>(this.OnABodyPartSelected)));
		this.actions.Add(new Overwatch.GunshotBodyPartAction(this.Cop, battle, TacticsActions.ShootLeg, new Action<TacticsActions>(this.OnABodyPartSelected)));
		this.actions.Add(new Overwatch.GunshotBodyPartAction(this.Cop, battle, TacticsActions.ShootTorso, new Action<TacticsActions>(this.OnABodyPartSelected)));
		this.actions.Add(new Overwatch.GunshotBodyPartAction(this.Cop, battle, TacticsActions.ShootHead, new Action<TacticsActions>(this.OnABodyPartSelected)));
	}

	public Cop Cop { get; private set; }

	public bool Shot { get; private set; }

	/// <summary>
	/// Unlike Cancel, this skips the overwatch callback; it only stops pending callbacks and clears
	/// DoingOverwatch.
	/// </summary>
	public void CancelBecauseOfLoad()
	{
		this.canceled = true;
		this.Cop.DoingOverwatch = false;
	}

	public void Cancel()
	{
		// Ignored once a shot has started, because Shoot invokes the callback itself, and ignored
		// after a load cancel.
		if (this.Shot || this.canceled)
		{
			return;
		}
		this.copOverwatchCallback.Invoke();
		this.Cop.DoingOverwatch = false;
	}

	private void OnABodyPartSelected(TacticsActions action)
	{
		if (this.canceled)
		{
			return;
		}
		this.ShootInternal(action);
	}

	public bool CanShoot(Enemy enemy, bool wantsToShootThisCop, bool afterShot)
	{
		// An isSecondCheek watch fires only when the enemy wants to shoot this cop and afterShot
		// is true.
		if (this.isSecondCheek && (!wantsToShootThisCop || !afterShot))
		{
			return false;
		}
		// A dead cop ends the watch: the callback runs and, for a normal watch, the overwatch
		// marker is removed.
		if (this.Cop.IsDead)
		{
			this.copOverwatchCallback.Invoke();
			if (!this.isSecondCheek)
			{
				UnitOverlayInfoManager.RemovePermanentMarker(this.Cop.transform, OverlayMarkers.Overwatch);
			}
			return false;
		}
		if (enemy.IsDead || !enemy.IsConscious || enemy.IsCarrying)
		{
			return false;
		}
		// Anything that stops this cop firing removes the marker: a shot already taken, being
		// unconscious, bad hands, an empty gun, or stun or freeze turns left.
		if (this.Shot || !this.Cop.IsConscious || !this.Cop.HandsIsAlright || this.Cop.NumBulletsInGun == 0 || this.Cop.RemainingStunnedTurns > 0 || this.Cop.RemainingFreezeTurns > 0)
		{
			if (!this.isSecondCheek)
			{
				UnitOverlayInfoManager.RemovePermanentMarker(this.Cop.transform, OverlayMarkers.Overwatch);
			}
			return false;
		}
		// An enemy that is not yet alerted, or is moving, loses its cover for this check.
		if (!this.battle.PhaseController.IsAlarmRaisedFor(enemy) || enemy.IsMoving)
		{
			enemy.Cover.Clear();
		}
		// Example: a cop with range 12 on a normal watch covers only 8 cells (OverwatchShotRange)
		// against an enemy that isn't aiming at it. It uses all 12 when the enemy wants to shoot
		// this cop or when the watch is isSecondCheek.
		int shotRange = (wantsToShootThisCop || this.isSecondCheek) ? this.Cop.CurrentShotRange : Mathf.Min(Overwatch.OverwatchShotRange, this.Cop.CurrentShotRange);
		return this.battle.Battleground.CanShoot(this.Cop, enemy, shotRange, false);
	}

	public void Shoot(Enemy enemy, Action<bool> enemyCallback)
	{
		if (this.canceled)
		{
			return;
		}
		// Set before any callback so that Cancel and CanShoot treat this watch as used from here
		// on.
		this.Shot = true;
		if (!this.battle.PhaseController.IsAlarmRaisedFor(enemy) || enemy.IsMoving)
		{
			enemy.Cover.Clear();
		}
		this.enemy = enemy;
		this.enemyCallback = enemyCallback;
		this.UpdateChances(enemy);
		this.battle.CameraController.SetTarget(this.Cop.transform, -this.battle.TacticsUI.RadialMenu.CenterOffset, false, delegate
		{
			if (this.canceled)
			{
				return;
			}
			if (!this.isSecondCheek)
			{
				UnitOverlayInfoManager.RemovePermanentMarker(this.Cop.transform, OverlayMarkers.Overwatch);
			}
			else
			{
				UnitOverlayInfoManager.AddMarker(this.Cop, OverlayMarkers.SecondCheek, 0);
			}
			this.copOverwatchCallback.Invoke();
			CoroutineScheduler.Invoke(delegate
			{
				if (this.canceled)
				{
					return;
				}
				// The outline is kept in a field so that either ShootInternal or the menu's other
				// callback can clear it.
				this.outline = OutlineEffectManager.SetOutline(enemy.gameObject, null, enemy.OutlineColor, true);
				this.battle.CameraController.SetTarget(enemy.transform, -this.battle.TacticsUI.RadialMenu.CenterOffset, false, delegate
				{
					if (this.canceled)
					{
						return;
					}
					InputManager.CurrentMapCategory = InputMapCategories.Default;
					Debug.Log("Showing radial menu");
					this.battle.TacticsUI.RadialMenu.Show(this.actions, null, null, delegate
					{
						if (this.canceled)
						{
							return;
						}
						enemy.Cover.Update();
						if (this.outline != null)
						{
							this.outline.ClearOutline();
						}
						this.outline = null;
						enemyCallback.Invoke(false);
					}, null, null, false);
				}, 0f);
			}, 1.5f);
		}, 0f);
	}

	private void ShootInternal(TacticsActions bodyPart)
	{
		if (this.outline != null)
		{
			this.outline.ClearOutline();
		}
		this.outline = null;
		this.Cop.DoingOverwatch = true;
		// The damage or miss callback and DoAction's end callback can arrive in either order;
		// FinishShot runs from whichever sets its flag second.
		bool shotDone = false;
		bool actionDone = false;
		this.Cop.AnimationLibrary.CancelIdleAnimation();
		this.Cop.DoAction(bodyPart, this.enemy, delegate(bool success)
		{
			if (this.canceled)
			{
				return 0f;
			}
			this.Cop.PlayGunshotSound(this.Cop.ActiveWeapon.Sound);
			VibrationManager.PlayVibration(VibrationTypes.SmallHit, false);
			// One bullet is spent per shot, hit or miss.
			this.Cop.NumBulletsInGun--;
			this.RegisterGunshotNoise();
			this.Cop.ActiveWeapon.Item.OnUsed(this.Cop);
			if (!success)
			{
				this.enemy.Cover.Update();
				UnitOverlayInfoManager.AddMarker(this.enemy, OverlayMarkers.Miss, 0);
				shotDone = true;
				if (actionDone)
				{
					this.FinishShot();
				}
			}
			else
			{
				this.enemy.TakeDamage(bodyPart.GetBodyPart(), true, this.Cop, delegate
				{
					shotDone = true;
					if (actionDone)
					{
						this.FinishShot();
					}
				});
			}
			return 0f;
		}, delegate
		{
			actionDone = true;
			if (shotDone)
			{
				this.FinishShot();
			}
		});
	}

	private void RegisterGunshotNoise()
	{
		// A silenced weapon makes no noise; any other weapon registers a loud noise at the cop's
		// cell, using the gun's noise range.
		if (this.Cop.ActiveWeapon.Item.Attachment != TacticsItems.Silencer)
		{
			this.battle.Battleground.RegisterNoise(this.Cop.GridX, this.Cop.GridY, NoiseTypes.Loud, NoiseTypesExtensions.GetNoiseRange(TacticsActions.Gun));
		}
	}

	public void UpdateChances(Enemy enemy)
	{
		for (int i = 0; i < this.actions.Count; i++)
		{
			TacticsAction tacticsAction = this.actions[i];
			tacticsAction.Chance = this.GetChance(enemy, tacticsAction.ActionType.GetBodyPart());
		}
	}

	/// <summary>
	/// Returns 0 for a null enemy or when there is no line of fire within the cop's full current
	/// range. It does not apply the 8-cell cap that CanShoot uses.
	/// </summary>
	private float GetChance(Enemy enemy, InjuryBodyParts bodyPart)
	{
		if (enemy == null)
		{
			return 0f;
		}
		int shooterX;
		int shooterY;
		int shooterCoverEdge;
		int targetX;
		int targetY;
		int targetCoverEdge;
		if (!this.battle.Battleground.CanShoot(this.Cop, enemy, out shooterX, out shooterY, out shooterCoverEdge, out targetX, out targetY, out targetCoverEdge, this.Cop.CurrentShotRange, false))
		{
			return 0f;
		}
		float shotChance = this.Cop.GetShotChance(enemy, shooterX, shooterY, targetX, targetY, targetCoverEdge, bodyPart);
		this.Cop.IsDoingMultipleShots = false;
		return shotChance;
	}

	private void FinishShot()
	{
		this.enemyCallback.Invoke(true);
		this.Cop.DoingOverwatch = false;
	}

	private const int OverwatchShotRange = 8;

	private Battle battle;

	private Action copOverwatchCallback;

	private bool isSecondCheek;

	private bool canceled;

	private Enemy enemy;

	private OutlineEffect outline;

	private Action<bool> enemyCallback;

	private List<TacticsAction> actions = new List<TacticsAction>();

	/// <summary>
	/// One radial-menu entry per body part. It is always available and active and costs no action
	/// points; executing it only passes its action type back to the Overwatch.
	/// </summary>
	private class GunshotBodyPartAction : TacticsAction
	{
		private TacticsActions bodyPartAction;

		public override TacticsActions ActionType
		{
			get
			{
				return this.bodyPartAction;
			}
		}

		public override bool IsAvailable
		{
			get
			{
				return true;
			}
		}

		public override bool IsActive
		{
			get
			{
				return true;
			}
		}

		public override int ActionPointCost
		{
			get
			{
				return 0;
			}
		}

		public override bool IsNoisy
		{
			get
			{
				// A missing weapon or item counts as not silenced; otherwise noise follows the
				// base rule unless a Silencer is attached.
				return (this.Cop.ActiveWeapon == null || this.Cop.ActiveWeapon.Item == null || this.Cop.ActiveWeapon.Item.Attachment != TacticsItems.Silencer) && base.IsNoisy;
			}
		}

		public GunshotBodyPartAction(Cop cop, Battle battle, TacticsActions bodyPartAction, Action<TacticsActions> callback) : base(cop, battle)
		{
			this.bodyPartAction = bodyPartAction;
			this.callback = callback;
		}

		protected override void OnExecute()
		{
			this.callback.Invoke(this.bodyPartAction);
		}

		private InjuryBodyParts GetBodyPart(TacticsActions bodyPartAction)
		{
			switch (bodyPartAction)
			{
			case TacticsActions.ShootHand:
				return InjuryBodyParts.Hand;
			case TacticsActions.ShootLeg:
				return InjuryBodyParts.Leg;
			case TacticsActions.ShootTorso:
				return InjuryBodyParts.Torso;
			case TacticsActions.ShootHead:
				return InjuryBodyParts.Head;
			default:
				throw new Exception("Invalid action: " + bodyPartAction);
			}
		}

		private Action<TacticsActions> callback;
	}
}
