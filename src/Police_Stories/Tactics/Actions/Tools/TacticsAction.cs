/*
 * Base class for a cop's tactical actions. It handles target selection, cooldowns, tutorial gating
 * and the animation and bookkeeping steps that come before and after an action. A subclass
 * supplies ActionType and OnExecute. Callers set a target, then call Execute with a callback. The
 * subclass later ends with Finish or FinishGunshot, which award XP and rebel points through
 * GainXP, may register noise, end the cop's action and then run the stored callback. Composite
 * actions keep child actions in SubActions, and cooldown, object targets and tutorial flags pass
 * down to them recursively.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class TacticsAction
{
	protected readonly Battle battle;

	public abstract TacticsActions ActionType
	{
		get;
	}

	public virtual bool IsNoisy
	{
		get { return ActionType.IsNoisy(); }
	}

	public Sprite Icon
	{
		get { return TacticsDatabase.GetActionIcon(ActionType); }
	}

	public virtual string Title
	{
		get { return ActionType.GetName(); }
	}

	public virtual bool ShouldBeRed
	{
		get { return false; }
	}

	public string Description
	{
		get { return ActionType.GetDescription(); }
	}

	public virtual string AdditionalInfo
	{
		get { return null; }
	}

	/// <summary>
	/// Subclasses override the getter with a condition based on the target. The private setter is
	/// never called here, so the base value stays false.
	/// </summary>
	public virtual bool IsAvailable
	{
		get; private set;
	}

	/// <summary>
	/// An action with a cooldown stays inactive until ReduceCoolDown brings RemainingCoolDownTurns
	/// back to zero.
	/// </summary>
	public virtual bool IsActive
	{
		get { return IsAvailable && RemainingCoolDownTurns == 0; }
	}

	public bool IsActiveTutorial
	{
		get; private set;
	}

	/// <summary>
	/// All four conditions must hold. For example, an available, active action costing 1 is enabled
	/// with 1 action point but not with 0.
	/// </summary>
	public bool IsEnabled
	{
		get { return IsAvailable && IsActive && IsActiveTutorial && Cop.ActionPoints >= ActionPointCost; }
	}

	public bool CopHasSkill
	{
		get { return Cop.EmployeeData.Stats.Skills.Contains(ActionType.GetSkill()); }
	}

	public virtual float Chance
	{
		get; set;
	}

	public virtual int ActionPointCost
	{
		get { return 1; }
	}

	public virtual int NumCoolDownTurns
	{
		get { return 0; }
	}

	public int RemainingCoolDownTurns
	{
		get; private set;
	}

	public Cop Cop
	{
		get; private set;
	}

	public List<TacticsAction> SubActions
	{
		get; protected set;
	}

	/// <summary>
	/// Null unless the target set through SetTarget(TacticsObject) is an Enemy.
	/// </summary>
	public Enemy Enemy
	{
		get { return target as Enemy; }
	}

	public bool TargetIsAliveEnemy
	{
		get { return Enemy != null && !Enemy.IsDead && !Enemy.IsInSafeZone; }
	}

	public bool TargetCanBeStunned
	{
		get { return TargetIsAliveEnemy && !Enemy.IsBeingCarried && Enemy.Injury != InjuryBodyParts.Torso && !Enemy.IsArrested; }
	}

	public bool TargetIsStunned
	{
		get
		{
			return target != null && target is TacticsUnit && (target as TacticsUnit).RemainingStunnedTurns > 0;
		}
	}

	public bool ChanceVisible
	{
		get { return IsEnabled && ActionType.HasChance(); }
	}

	public InjuryBodyParts TargetInjury
	{
		get { return (target != null && target is TacticsUnit) ? (target as TacticsUnit).Injury : InjuryBodyParts.None; }
	}

	protected TacticsObject target;
	protected CellData cell;
	/// <summary>
	/// Only one of target, cell and edgeIndex is set at a time. An edgeIndex of -1 means no edge is
	/// targeted.
	/// </summary>
	protected int edgeIndex;

	/// <summary>
	/// Stored by Execute and invoked by Finish or FinishGunshot, so Execute must run before either
	/// of them.
	/// </summary>
	private Action executeCallback;

	protected virtual bool HasStandardCallout
	{
		get { return true; }
	}

	protected abstract void OnExecute();

	public TacticsAction(Cop cop, Battle battle)
	{
		this.Cop = cop;
		this.battle = battle;

		IsActiveTutorial = true;
		Chance = 1f;
	}

	/// <summary>
	/// Counts down by one per call and is clamped at zero, so extra calls on a ready action keep it
	/// at 0. Each sub-action is counted down too.
	/// </summary>
	public void ReduceCoolDown()
	{
		RemainingCoolDownTurns--;

		if (RemainingCoolDownTurns < 0)
		{
			RemainingCoolDownTurns = 0;
		}

		if (SubActions != null)
		{
			foreach (var subAction in SubActions)
			{
				subAction.ReduceCoolDown();
			}
		}
	}

	/// <summary>
	/// Clears any cell or edge target. This is the only overload that passes the target on to
	/// sub-actions.
	/// </summary>
	public virtual void SetTarget(TacticsObject target)
	{
		this.cell = null;
		this.edgeIndex = -1;
		this.target = target;
		if(SubActions != null)
        {
			foreach(var action in SubActions)
            {
				action.SetTarget(target);
            }
        }
	}

	public virtual void SetTarget(CellData cell)
	{
		this.target = null;
		this.edgeIndex = -1;
		this.cell = cell;
	}

	public virtual void SetTarget(int edgeIndex)
	{
		this.cell = null;
		this.target = null;
		this.edgeIndex = edgeIndex;
	}

	/// <summary>
	/// Enables only the allowed action. A parent also stays enabled when a direct child has the
	/// allowed type, so the player can reach that child through it. Children are updated
	/// recursively.
	/// </summary>
	public void SetTutorialAction(TacticsActions allowedAction)
	{
		IsActiveTutorial = ActionType == allowedAction;
		if (SubActions != null)
		{
			foreach (var action in SubActions)
			{
				if (action.ActionType == allowedAction)
				{
					IsActiveTutorial = true;
				}
				action.SetTutorialAction(allowedAction);
			}
		}
	}

	public void ClearTutorialAction()
	{
		IsActiveTutorial = true;
		if (SubActions != null)
		{
			foreach (var action in SubActions)
			{
				action.ClearTutorialAction();
			}
		}
	}

	/// <summary>
	/// Plays the confirmation callout unless the subclass turns off standard callouts or the caller
	/// passes doCallout false. Then it hands control to OnExecute.
	/// </summary>
	public virtual void Execute(Action callback, bool doCallout = true)
	{
		executeCallback = callback;

		if(HasStandardCallout && doCallout)
		{
			TacticsCallOuts.Confirmation(Cop);
		}

		OnExecute();
	}

	/// <summary>
	/// A leg-injured cop plays a stand-up animation. A cop in half cover leaves low cover, turned
	/// toward targetPosition when one is given. Otherwise the callback runs at once.
	/// </summary>
	protected void StandUpIfNeeded(Vector3? targetPosition, Action callback)
	{
		if (!Cop.LegsIsAlright)
		{
			Cop.AnimationLibrary.StandUp(callback);
		}
		else if (Cop.Cover.IsInHalfCover)
		{
			Vector3? dirToTarget = null;
			if (targetPosition != null)
			{
				dirToTarget = (targetPosition.Value - Cop.transform.position).normalized;
			}
			Cop.AnimationLibrary.ChangeCover(false, dirToTarget, callback);
		}
		else
		{
			callback();
		}
	}

	/// <summary>
	/// Expects the target to be an Enemy, since it is dereferenced without a check. A leg injury
	/// triggers a stand-up. A mismatch between the cover state and the low-cover animation is
	/// corrected. Otherwise the callback runs directly.
	/// </summary>
	public void StandEnemyIFNeeded(Action callback)
	{
		Enemy enemy = (target as Enemy);

		if (enemy.Injury == InjuryBodyParts.Leg)
		{
			enemy.AnimationLibrary.StandUp(callback);
			return;
		}

		if (enemy.Cover.IsInHalfCover != enemy.AnimationLibrary.InLowCover)
		{
			enemy.AnimationLibrary.ChangeCover(enemy.Cover.IsInHalfCover, null, callback);
			return;
		}
		
		callback();
	}

	/// <summary>
	/// A leg-injured cop sits down. Otherwise cover is refreshed first, and a cop in cover turns to
	/// the suggested direction and crouches only if that cover is half cover.
	/// </summary>
	protected void SitDownIfNeeded(Action callback)
	{
		if (!Cop.LegsIsAlright)
		{
			Cop.AnimationLibrary.SitDown(callback);
		}
		else
		{
			Cop.Cover.Update();
			if (Cop.Cover.IsInCover)
			{
				Cop.LookAtPosition(Cop.transform.position + Cop.Cover.SuggestedDirection, false, false, () =>
				{
					if (Cop.Cover.IsInHalfCover)
					{
						Cop.AnimationLibrary.ChangeCover(true, null, callback);
					}
					else
					{
						callback();
					}
				});
			}
			else
			{
				callback();
			}
		}
	}

	/// <summary>
	/// Works for any unit. After turning to face the cover direction, it switches animation only
	/// when the low-cover pose disagrees with IsInHalfCover.
	/// </summary>
	protected void UpdateCover(TacticsUnit cop, Action callback)
    {
		cop.Cover.Update();
		cop.LookAtPosition(cop.transform.position + cop.Cover.SuggestedDirection, false, false, () =>
		{
			if (cop.AnimationLibrary.InLowCover != cop.Cover.IsInHalfCover)
			{
				cop.AnimationLibrary.ChangeCover(cop.Cover.IsInHalfCover, cop.transform.forward, callback);
			}
			else
			{
				callback();
			}
		});
	}

	/// <summary>
	/// The override parameters let a subclass credit XP and noise to another action type, set the
	/// noise origin to another cell, or charge a different action-point cost. An invisibility buff
	/// always suppresses the noise.
	/// </summary>
	protected void Finish(bool success = true, bool makeNoise = true, TacticsActions? overrideAction = null, int? overrideX = null, int? overrideY = null, int? CustomActionPointCost = null)
	{
		TacticsActions action = overrideAction.HasValue ? overrideAction.Value : ActionType;

		if (Cop.HasInvisibilityBuff)
		{
			makeNoise = false;
		}

		GainXP(action, () =>
		{
			if (makeNoise)
			{
				int x = overrideX.HasValue ? overrideX.Value : Cop.GridX;
				int y = overrideY.HasValue ? overrideY.Value : Cop.GridY;

				battle.Battleground.RegisterNoise(x, y, action.GetNoiseType(), action.GetNoiseRange());
			}
			Cop.EndExecutingAction(CustomActionPointCost.HasValue ? CustomActionPointCost.Value : ActionPointCost);
			executeCallback();
		}, success);
	}

	/// <summary>
	/// Clears the aimed-shot and multiple-shot flags and registers no noise, because gunshot noise
	/// is raised separately by RegisterGunshotNoise.
	/// </summary>
	protected void FinishGunshot(TacticsActions action, bool success = true)
	{
		GainXP(action, () =>
		{
			Cop.IsDoingAimedShot = false;
			Cop.IsDoingMultipleShots = false;

			Cop.EndExecutingAction(ActionPointCost);

			executeCallback();

		}, success);
	}

	public void RegisterGunshotNoise()
	{
		// A silencer on the active weapon or an invisibility buff keeps the shot silent.
		if (Cop.ActiveWeapon.Item.Attachment != TacticsItems.Silencer && !Cop.HasInvisibilityBuff)
		{
			battle.Battleground.RegisterNoise(Cop.GridX, Cop.GridY, NoiseTypes.Loud, TacticsActions.Gun.GetNoiseRange());
		}
	}

	/// <summary>
	/// At the Zone location nothing is awarded and the callback runs at once. Elsewhere, rebel
	/// points and XP come only on success. XP is skipped in horde mode.
	/// </summary>
	public void GainXP(TacticsActions action, Action callback, bool success)
	{
		if (GameManager.State.Tactics.Location == RiptonMapLocations.Zone)
		{
			callback();
		}
		else
		{
			int rebelPoints = success ? action.GetRebelPoints(Cop.Battle) : 0;
			if (rebelPoints > 0)
			{
				// do not add the points if the battle is over
				if (!battle.Mission.GameEnded)
				{
					UnitOverlayInfoManager.AddPointsMarker(Cop, rebelPoints, PointsMarkerIcons.RebelPoints);
				}

				// Points are added even after the game has ended; only the marker is suppressed.
				battle.RebelPoints += rebelPoints;

				ShowRebelPointsTutorial();
			}

			if (!Cop.Battle.Mission.IsHordeMode)
			{
				int xp = success ? action.XPForAction() : 0;
				if (xp != 0)
				{
					Cop.GainXP(xp, action.GetCategory());
					Cop.XPChanged = true;
				}
			}

			// Waits one second when the cop's XPChanged flag is set, possibly from an earlier
			// action, so the XP feedback can show.
			CoroutineScheduler.Invoke(callback, (Cop.XPChanged) ? 1f : 0f);
		}
	}

	private void ShowRebelPointsTutorial()
	{
		// Shown once. The flag is saved only when the player finishes the focus step on the spell
		// book button.
		if (!GameSettings.Current.Tutorial.SpellBookTutorial && !Cop.Battle.Mission.IsHordeMode && !battle.Mission.GameEnded)
		{
			BaseWindowSingleton<TutorialMessageWindow>.Instance.Show();
			InputManager.SetExclusiveActionId(InputActions.SpellBook);

			BaseWindowSingleton<TutorialMessageWindow>.Instance.FocusObject(battle.TacticsUI.TopPanel.SpellBookButton, false, true, () =>
			{
				InputManager.ReleaseExclusiveActionId();
				GameSettings.Current.Tutorial.SpellBookTutorial = true;
				GameSettings.Current.Save();
			});
			BaseWindowSingleton<TutorialMessageWindow>.Instance.ShowMessage(TextDatabase.Localize("Tutorial_SpellBook"), TutorialArrows.TopLeft, new Vector2(-799, 473));

		}
	}

    #region leader's events

    /// <summary>
    /// The enemy becomes alert at the cop's cell and plays MisterFreeze. After it stops looking,
    /// stands if needed and the cop is frozen, one second passes before the enemy stops aiming. The
    /// action then ends as a failure, so it earns no XP or rebel points.
    /// </summary>
    protected void DoLeaderFreeze()
    {
        UnitOverlayInfoManager.AddMarker(target, OverlayMarkers.Miss, 0);
        Enemy.PutInAlertState(Cop.GridX, Cop.GridY, true);
        Enemy.DoAction(TacticsActions.MisterFreeze, Cop, (success) =>
        {
            Enemy.StopEnemyLooking(Cop, () =>
            {
                // show leader standing if his injury is leg and he if was carried before hand
                StandEnemyIFNeeded(() =>
                {
                    // do the freeze here
                    Cop.Freeze(Enemy);
                    CoroutineScheduler.Invoke(() =>
                    {
                        Enemy.AnimationLibrary.StopAiming(() =>
                        {
                            Finish(false);
                        });
                    },
                    1f);
                });
            });

            return 0f;
        },
        () =>
        {
        });
    }

    #endregion
}
