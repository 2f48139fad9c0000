/*
 * Drives one computer-controlled unit in a turn-based tactics battle: setup from its EnemyData,
 * its turn AI, its awareness of cops and rival gangs, and what the player is shown of it.
 * TurnCoroutine is the entry point for each turn. It branches into going to a post, killing a
 * hostage, waiting for overwatch, combat, checking a suspicious spot, or patrolling, and every
 * move goes through MoveToPosition or FollowPath. Awareness rises through cautious, checking
 * suspicious, in alert and alarm raised. CheckObject grades what the unit sees and DoAction
 * applies the result. Any state change is followed by UpdateVisibility or UpdateOutlineAndMarkers,
 * and SaveState and LoadFromSavedState must copy the same fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Enemy : TacticsUnit
{
	public override string Name
	{
		get
		{
			// The displayed name comes from the serialized NameTextId, so units sharing one id
			// show the same localized name.
			return TextDatabase.Localize(NameTextId, true);
		}
	}

	public bool IsArrested { get; private set; }

	public bool ShouldDisappearWhenArrested
	{
		get
		{
			// Mission units never disappear. Other non-leaders always do. A leader disappears only
			// when the difficulty is not Hard and its prefab name matches the one literal compared
			// here; a leader on Hard never does.
			return !IsMissionUnit && (!IsLeader || (GameManager.State.Difficulty != GameDifficulties.Hard && prefabName == "MrRed"));
		}
	}

	public bool IsInterrogated { get; set; }

	public override bool IsConscious
	{
		get
		{
			// Arrested units and inactive units (later waves not yet activated) count as
			// unconscious, so every IsConscious check in the AI and targeting skips them.
			return base.IsConscious && !IsArrested && IsActive;
		}
	}

	public int WaveNumber
	{
		get
		{
			// Gives -1 for units present from the start; only units flagged to activate later
			// report their configured wave.
			return data.IsActivatedLater ? data.WaveNumber : -1;
		}
	}

	/// <summary>
	/// Read by UpdateVisibility, where it makes every active enemy visible no matter what the
	/// battleground reports.
	/// </summary>
	public static bool ForceDebugVisible { get; set; }

	public static bool ForceEasyEnemies { get; set; }

	public bool DoingTurn { get; set; }

	public override bool BlocksCell
	{
		get
		{
			// Arrested and inactive enemies stop blocking their cell; Arrest also marks the cell
			// passable on the grid.
			return base.BlocksCell && !IsArrested && IsActive;
		}
	}

	public override bool CanUnitStopOnCell
	{
		get
		{
			// Cops may stop on a cell held by an inactive or escaping enemy, as well as wherever
			// the base rule allows.
			return base.CanUnitStopOnCell || !IsActive || IsEscaping;
		}
	}

	public override int MaxActionPointsCount
	{
		get
		{
			// Melee users always get 3 points. Long-gun users get 3 only when the player fields
			// more than 4 active units, otherwise 2. For example, 5 active cops give 3 points and
			// 4 give 2. Everyone else uses the base count.
			if (UsingKnife || UsingAx)
			{
				return 3;
			}
			if (IsUsingRifle || IsUsingMachineGun || IsUsingShotgun)
			{
				return (Battle.PhaseController.PlayerPhase.NumActiveUnits > 4) ? 3 : 2;
			}
			return base.MaxActionPointsCount;
		}
	}

	public override int MaxShotRange
	{
		get
		{
			// Ax and knife users can only hit an adjacent cell; long guns take the range of their
			// weapon type.
			if (UsingAx || UsingKnife)
			{
				return 1;
			}
			if (IsUsingRifle)
			{
				return WeaponTypes.Rifle.MaxShotRange();
			}
			if (IsUsingShotgun)
			{
				return WeaponTypes.Shotgun.MaxShotRange();
			}
			return base.MaxShotRange;
		}
	}

	public int GroupId { get; private set; }

	public EnemyBehaviors Behavior
	{
		get
		{
			return data.Behavior;
		}
	}

	public bool IsUnarmedCivilian
	{
		get
		{
			// A civilian counts as unarmed only when its data also forbids attacking;
			// CombatCoroutine makes such civilians flee unless DoesntEscape is set.
			return data.Behavior == EnemyBehaviors.Civilian && data.DoesntAttack;
		}
	}

	public override bool IsActiveOnGround
	{
		get
		{
			return base.IsActiveOnGround && IsActive;
		}
	}

	public override bool CanBeAttacked
	{
		get
		{
			return base.CanBeAttacked && IsActive;
		}
	}

	public bool KillsHostage
	{
		get
		{
			// True when either hostage trigger is configured; TurnCoroutine applies the two
			// triggers differently.
			return data.KillsHostageOnAlarm || data.KillsHostageOnSight;
		}
	}

	public bool InitiallyDead
	{
		get
		{
			return data.InitiallyDead;
		}
	}

	public override bool IsLookoutGuy
	{
		get
		{
			return data.LookoutGuy;
		}
	}

	public bool KilledByCopLookingForHim { get; set; }

	public bool ShowSafeZoneOnCollect
	{
		get
		{
			return data.ShowSafeZoneOnCollect;
		}
	}

	public override bool IsLyingOnGround
	{
		get
		{
			// Arrested enemies count as lying down, so in GetObjectsDistanceInVision any cover
			// between the viewer and them hides them.
			return base.IsLyingOnGround || IsArrested;
		}
	}

	public virtual bool CanBeKilled
	{
		get
		{
			return true;
		}
	}

	public bool WillFreezeCopsInCloseCombat
	{
		get
		{
			// Only a conscious leader that is not frozen and has no hand injury qualifies.
			return IsLeader && IsConscious && RemainingFreezeTurns == 0 && !(Injury == InjuryBodyParts.Hand);
		}
	}

	public override int VisibleOutlineCount
	{
		get
		{
			return visibleOutlineCount;
		}
		set
		{
			// A positive outline count needs the animator running so the outlined model animates.
			// When the count drops to zero the animator is switched off here only if the unit is
			// neither visible nor moving; otherwise OnUpdate turns it off later.
			visibleOutlineCount = value;
			if (visibleOutlineCount > 0)
			{
				animator.enabled = true;
			}
			else if (!IsVisible && !IsMoving)
			{
				animator.enabled = false;
			}
		}
	}

	public override bool CanEnterSafeZone
	{
		get
		{
			// Beyond the base rule, the enemy must be active and already neutralised: arrested,
			// dead, or wounded in the leg or torso.
			return base.CanEnterSafeZone && IsActive && (IsArrested || IsDead || Injury == InjuryBodyParts.Leg || Injury == InjuryBodyParts.Torso);
		}
	}

	public override bool CanBePickedUp
	{
		get
		{
			// Only visible, active, grounded enemies that are dead, arrested or torso-wounded can
			// be carried.
			return IsActiveOnGround && IsVisible && (IsDead || IsArrested || Injury == InjuryBodyParts.Torso);
		}
	}

	public bool UsingNoPatrolAnimations
	{
		get
		{
			return usingNoPatrolAnimations;
		}
		set
		{
			// Ignored when no no-patrol controller is assigned, and then the flag stays false. The
			// field is only written together with the swap of runtimeAnimatorController, so the
			// getter always reports the controller in use. Swapping back relies on
			// normalAnimationConrtoller, which Initialize stores.
			if (value != usingNoPatrolAnimations && !(NoPatrolAnimationController == null))
			{
				usingNoPatrolAnimations = value;
				animator.runtimeAnimatorController = (value ? NoPatrolAnimationController : normalAnimationConrtoller);
			}
		}
	}

	public bool OnlyAlertedByCops
	{
		get
		{
			return data.OnlyAlertedByCops;
		}
	}

	public bool IsMissionUnit { get; set; }

	public override bool ForceRun
	{
		get
		{
			// Enemies run whenever the alarm covers them, when crazy, or while escaping.
			return Battle.PhaseController.IsAlarmRaisedFor(this) || IsCrazy || IsEscaping;
		}
	}

	public bool GoneToPost { get; private set; }

	protected override bool CanBeDisabledIfDisappeared
	{
		get
		{
			// The base class may not disable a disappeared unit while it is in the middle of its
			// own turn.
			return !DoingTurn;
		}
	}

	public void Initialize(Battle battle, EnemyData data, string prefabName)
	{
		// The steps depend on one another. data must be stored before anything reads it.
		// Later-wave units are hidden and deactivated before weapons are set up. The animator must
		// be captured before the UsingNoPatrolAnimations setter touches it.
		base.Initialize(battle);
		this.data = data;
		this.prefabName = prefabName;
		GroupId = data.GroupId;
		// Random.Range with floats gives a first idle delay of 5 to 15 seconds, so enemies placed
		// together do not fidget in sync.
		timeTillNextIdle = UnityEngine.Random.Range(minTimeBetweenIdles, maxTimeBetweenIdles);
		if (data.IsActivatedLater)
		{
			IsActive = false;
			IsVisible = false;
			gameObject.SetActive(false);
		}
		SetupWeapons();
		if (data.InitiallyDead)
		{
			// An initially dead unit is killed at once, and its death pose is applied 0.1 seconds
			// later through the scheduler without the death animation.
			Kill(false);
			CoroutineScheduler.Invoke(AnimationLibrary.DeathWithoutAnimation, 0.1f);
		}
		animator = AnimationLibrary.Animator;
		// The original controller is kept so the no-patrol swap can be undone later.
		normalAnimationConrtoller = animator.runtimeAnimatorController;
		if (data.Actions.Count == 0)
		{
			// An enemy with no patrol actions stands still, so it switches to the no-patrol
			// animation set when one is assigned.
			UsingNoPatrolAnimations = true;
		}
		// Hidden enemies start with the animator off; UpdateVisibility and OverrideVisibility turn
		// it on when they appear.
		animator.enabled = IsVisible;
		Cover.AlwaysInHalfCover = data.AlwaysInHalfCover;
		OnInitialize();
	}

	/// <summary>
	/// Builds the held items from the serialized weapon flags and what the model holds. Melee users
	/// get empty hands. Long-gun users get a rifle item if the model holds a rifle and a shotgun
	/// item otherwise; this covers the machine-gun flag too. Everyone else gets a Glock or a
	/// revolver, again matched to the model. It is called again on load and activation, so it must
	/// replace items rather than add to them.
	/// </summary>
	private void SetupWeapons()
	{
		if (UsingAx || UsingKnife)
		{
			AnimationLibrary.Items.SetWeapons(WeaponTypes.EmptyHanded);
			return;
		}
		if (IsUsingRifle || IsUsingMachineGun || IsUsingShotgun)
		{
			if (AnimationLibrary.Items.HasItemInHand(ItemsInHand.Rifle))
			{
				BigWeapon.Item = new TacticsItem(TacticsItems.Rifle);
				AnimationLibrary.Items.SetWeapons(WeaponTypes.Rifle);
			}
			else
			{
				BigWeapon.Item = new TacticsItem(TacticsItems.Shotgun);
				AnimationLibrary.Items.SetWeapons(WeaponTypes.Shotgun);
			}
			AnimationLibrary.Items.SetWeapons(BigWeapon.WeaponType);
			ActiveWeapon = BigWeapon;
			return;
		}
		if (AnimationLibrary.Items.HasItemInHand(ItemsInHand.Glock))
		{
			SmallWeapon.Item = new TacticsItem(TacticsItems.Glock);
		}
		else
		{
			SmallWeapon.Item = new TacticsItem(TacticsItems.Revolver);
		}
		AnimationLibrary.Items.SetWeapons(SmallWeapon.WeaponType);
		ActiveWeapon = SmallWeapon;
	}

	protected virtual void OnInitialize()
	{
	}

	public override void LoadFromSavedState(TacticsObjectState state)
	{
		// The cast throws if the saved state is not an EnemyTacticsState; SaveState writes that
		// type.
		EnemyTacticsState enemyTacticsState = (EnemyTacticsState)state;
		// The animator controller is swapped before the base state is restored, so the base
		// restore already runs on the right controller.
		UsingNoPatrolAnimations = enemyTacticsState.UsingNoPatrolAnimations;
		base.LoadFromSavedState(state);
		IsActive = enemyTacticsState.IsActive;
		// The GameObject's active state follows the restored IsActive, so waves not yet activated
		// stay hidden after a load.
		gameObject.SetActive(IsActive);
		GoneToPost = enemyTacticsState.GoneToPost;
		GroupId = enemyTacticsState.GroupId;
		IsArrested = enemyTacticsState.IsArrested;
		IsInterrogated = enemyTacticsState.IsInterrogated;
		IsCautious = enemyTacticsState.IsCautious;
		turnsSinceCautious = enemyTacticsState.TurnsSinceCautious;
		AnimationLibrary.SetSuspicious(IsCautious, true);
		IsInAlert = enemyTacticsState.IsInAlert;
		patrolActionIndex = enemyTacticsState.PatrolActionIndex;
		CheckingSuspicious = enemyTacticsState.CheckingSuspicious;
		suspiciousX = enemyTacticsState.SuspiciousX;
		suspiciousY = enemyTacticsState.SuspiciousY;
		originalX = enemyTacticsState.OriginalX;
		originalY = enemyTacticsState.OriginalY;
		goingBack = enemyTacticsState.GoingBack;
		CombatBehaviour = enemyTacticsState.CombatBehaviour;
		AttackingOtherOpponents = enemyTacticsState.AttackingOtherOpponents;
		AttackedByOtherOpponents = enemyTacticsState.AttackedByOtherOpponents;
		IsEscaping = enemyTacticsState.IsEscaping;
		// Only a healthy, idle, grounded unit is snapped to the Idle state; downed, injured,
		// stunned or frozen units keep the pose restored by the base class.
		if (IsActiveOnGround && !IsDead && Injury == InjuryBodyParts.None && RemainingStunnedTurns == 0 && RemainingFreezeTurns == 0)
		{
			animator.Play("Idle");
		}
		Cover.Update();
		// Weapons, visibility and markers are rebuilt last because they read the flags restored
		// above.
		SetupWeapons();
		OverrideVisibility(enemyTacticsState.VisbilityOverride);
		UpdateOutlineAndMarkers();
		UpdateIcon();
	}

	public override void SaveState(TacticsObjectState state)
	{
		// Each field written here has a matching read in LoadFromSavedState. A new persistent
		// field needs both, or it resets on load. PrefabName is written but not read back here,
		// and data is not serialized; Initialize supplies both.
		base.SaveState(state);
		((EnemyTacticsState)state).PrefabName = prefabName;
		((EnemyTacticsState)state).IsActive = IsActive;
		((EnemyTacticsState)state).GoneToPost = GoneToPost;
		((EnemyTacticsState)state).GroupId = GroupId;
		((EnemyTacticsState)state).IsArrested = IsArrested;
		((EnemyTacticsState)state).IsInterrogated = IsInterrogated;
		((EnemyTacticsState)state).IsCautious = IsCautious;
		((EnemyTacticsState)state).TurnsSinceCautious = turnsSinceCautious;
		((EnemyTacticsState)state).IsInAlert = IsInAlert;
		((EnemyTacticsState)state).AttackingOtherOpponents = AttackingOtherOpponents;
		((EnemyTacticsState)state).AttackedByOtherOpponents = AttackedByOtherOpponents;
		((EnemyTacticsState)state).PatrolActionIndex = patrolActionIndex;
		((EnemyTacticsState)state).CheckingSuspicious = CheckingSuspicious;
		((EnemyTacticsState)state).SuspiciousX = suspiciousX;
		((EnemyTacticsState)state).SuspiciousY = suspiciousY;
		((EnemyTacticsState)state).OriginalX = originalX;
		((EnemyTacticsState)state).OriginalY = originalY;
		((EnemyTacticsState)state).GoingBack = goingBack;
		((EnemyTacticsState)state).CombatBehaviour = CombatBehaviour;
		((EnemyTacticsState)state).UsingNoPatrolAnimations = UsingNoPatrolAnimations;
		((EnemyTacticsState)state).VisbilityOverride = overrideVisibility;
		((EnemyTacticsState)state).IsEscaping = IsEscaping;
	}

	/// <summary>
	/// Brings a later-wave unit into play: it shows the GameObject, refills action points, joins an
	/// alarm already raised, and fades in from zero alpha. It then matches the crouch pose to the
	/// cover at its cell and sets up weapons and markers.
	/// </summary>
	public void Activate()
	{
		gameObject.SetActive(true);
		IsActive = true;
		ActionPoints = MaxActionPointsCount;
		if (Battle.PhaseController.IsAlarmRaisedFor(this))
		{
			SetToAlerted();
		}
		UpdateVisibility(null);
		SetAlphaToZero();
		Cover.Update();
		if (Cover.IsInHalfCover != AnimationLibrary.InLowCover)
		{
			AnimationLibrary.ChangeCover(Cover.IsInHalfCover, Cover.SuggestedDirection);
		}
		SetupWeapons();
		UpdateOutlineAndMarkers();
	}

	/// <summary>
	/// Ends the turn at once. StopAllCoroutines stops every coroutine on this component, including
	/// nested moves and attacks, and the movement controller is halted. Outside a turn it does
	/// nothing.
	/// </summary>
	public void ForceFinishTurn()
	{
		if (!DoingTurn)
		{
			return;
		}
		StopAllCoroutines();
		UnitController.StopImmediately();
		DoingTurn = false;
	}

	public virtual IEnumerator TurnCoroutine()
	{
		if (Behavior == EnemyBehaviors.GoesToPost && !GoneToPost)
		{
			// The flag is set before the walk starts, so a turn cut short by ForceFinishTurn does
			// not send the unit to its post again.
			GoneToPost = true;
			yield return GoToPostCoroutine();
		}
		else
		{
			UpdateAttackingOtherOpponentsState();
			// The movement allowance is counted per turn; MoveToPosition compares it with
			// MaxActionPointsUsedForMovements.
			actionPointsUsedForMovement = 0;
			if (IsVisible)
			{
				AnimationLibrary.CancelIdleAnimation();
			}
			// A stunned unit does nothing this turn; when the player can see it, the camera
			// lingers on it for one second.
			if (RemainingStunnedTurns > 0)
			{
				if (IsVisible || OutlineCount > 0)
				{
					Battle.CameraController.SetTarget(transform);
					yield return new WaitForSeconds(1f);
				}
			}
			else
			{
				if (!IsVisible)
				{
					// With the counter above zero while hidden, ShouldMoveFast can skip movement
					// animation from the first cell.
					numMovesInvisible = 10;
				}
				// With KillsHostageOnAlarm, each turn that passes this check adds one to the wait
				// counter, and the kill is tried once the counter exceeds KillHostageWaitTurns.
				// With a setting of 2, turns one and two only count and turn three shoots.
				// KillsHostageOnSight alone tries on every turn.
				if (data.KillsHostageOnSight || (data.KillsHostageOnAlarm && Battle.PhaseController.IsAlarmRaisedFor(this)))
				{
					if (data.KillsHostageOnAlarm)
					{
						killHostageWaitTurns++;
						if (killHostageWaitTurns > data.KillHostageWaitTurns)
						{
							yield return TryKillHostageCoroutine();
						}
					}
					else
					{
						yield return TryKillHostageCoroutine();
					}
				}
				bool waitingForOverwatch = true;
				bool wasShotAt = false;
				// RegisterEnemyForOverwatch returns whether an overwatch shot is pending. If it
				// is, the callback clears the wait and records whether this unit was shot at; if
				// it returns false, the WaitWhile ends at once.
				bool shouldWaitForOverwatch = Battle.PhaseController.RegisterEnemyForOverwatch(this, null, false, delegate(bool shotAt)
				{
					waitingForOverwatch = false;
					wasShotAt = shotAt;
				});
				yield return new WaitWhile(() => shouldWaitForOverwatch && waitingForOverwatch);
				// The overwatch shot may have knocked the unit out, in which case the turn ends
				// here.
				if (IsConscious)
				{
					// Being shot at raises the alarm from the unit's own cell if it was not
					// already raised.
					if (wasShotAt && !Battle.PhaseController.IsAlarmRaisedFor(this))
					{
						yield return StartCoroutine(RaiseAlarmCoroutine(GridX, GridY));
					}
					// Combat runs when the alarm covers the unit or it is fighting a rival group;
					// any cautious state is cleared first so the suspicious marker and pose go
					// away.
					if (Battle.PhaseController.IsAlarmRaisedFor(this) || AttackingOtherOpponents)
					{
						if (IsCautious)
						{
							AnimationLibrary.SetSuspicious(false);
							IsCautious = false;
							UnitOverlayInfoManager.RemovePermanentMarker(transform, OverlayMarkers.Suspicious);
						}
						yield return StartCoroutine(CombatCoroutine());
					}
					else
					{
						if (CheckingSuspicious)
						{
							// A unit already checking a spot spends the whole turn on that check.
							yield return CheckSuspiciousCoroutine();
							yield break;
						}
						ActionsToTake result;
						TacticsObject obj = GetSuspiciousObject(out result);
						// With nothing seen, DoActionCoroutine falls back to patrolling because
						// doPatrolIfNothing is true.
						yield return DoActionCoroutine(obj, result, true);
					}
				}
			}
		}
	}

	/// <summary>
	/// With the Conditional attribute, calls are removed, with their arguments, in builds where
	/// UNITY_EDITOR is not defined.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	protected void SetCurrentState(string state)
	{
		currentState = state;
	}

	public void OverrideVisibility(bool? visibility)
	{
		// Inactive units ignore overrides. A value forces IsVisible; null hands control back to
		// UpdateVisibility. When shown and still, the animator starts at once; otherwise
		// shouldDisableAnimator lets OnUpdate turn it off once conditions allow.
		if (IsActive)
		{
			overrideVisibility = visibility;
			if (overrideVisibility.HasValue)
			{
				IsVisible = visibility.Value;
				if (IsVisible && !IsMoving)
				{
					shouldDisableAnimator = false;
					animator.enabled = true;
				}
				else
				{
					shouldDisableAnimator = true;
				}
			}
			else
			{
				UpdateVisibility(null);
			}
			UpdateOutlineAndMarkers();
		}
	}

	/// <summary>
	/// Gives true only when this call turns the unit from hidden to visible. On the override path
	/// it gives the override value only if the unit was hidden, and every other early exit gives
	/// false. Markers are refreshed first so they stay right even on those exits.
	/// </summary>
	public bool UpdateVisibility(Cop cop = null)
	{
		UpdateOutlineAndMarkers();
		if (!IsActive || Disappeared)
		{
			return false;
		}
		if (overrideVisibility.HasValue)
		{
			return overrideVisibility.Value && !IsVisible;
		}
		// While visible with gotVisibleFromShooting set, visibility is not recomputed; FollowPath
		// clears that flag before each move.
		if (IsVisible && gotVisibleFromShooting)
		{
			return false;
		}
		// Dead and torso-wounded enemies are always visible; otherwise the battleground decides,
		// or the debug flag forces it.
		bool visible = IsDead || Injury == InjuryBodyParts.Torso || Battle.Battleground.IsEnemyVisible(this) || ForceDebugVisible;
		if (IsVisible == visible)
		{
			return false;
		}
		IsVisible = visible;
		UpdateOutlineAndMarkers();
		if (IsVisible && !IsMoving)
		{
			shouldDisableAnimator = false;
			animator.enabled = true;
		}
		else
		{
			shouldDisableAnimator = true;
		}
		if (IsVisible)
		{
			// Becoming visible resets the invisible-move counter, so ShouldMoveFast animates its
			// next steps.
			numMovesInvisible = 0;
			StartCoroutine(ShowBlinkingOutline(OutlineColor));
			if (IsCautious)
			{
				UnitOverlayInfoManager.AddPermanentMarker(this, OverlayMarkers.Suspicious);
			}
		}
		else
		{
			UnitOverlayInfoManager.RemovePermanentMarker(base.transform, OverlayMarkers.Suspicious);
		}
		// During its own turn in the enemy phase, the camera follows the unit when it appears and
		// lets go when it vanishes.
		if (Battle.PhaseController.EnemyPhase.IsActive && DoingTurn)
		{
			if (IsVisible)
			{
				Battle.CameraController.SetTarget(base.transform, Vector2.zero, false);
			}
			else
			{
				Battle.CameraController.ResetTarget();
			}
		}
		return IsVisible;
	}

	/// <summary>
	/// Applies three independent rules. A hidden but alarmed, grounded, healthy unit gets an
	/// outline showing its position through the fog. An alarmed unit gets the Alarmed marker
	/// whether seen or not. A visible unit that is checking or cautious, but not in alert, gets the
	/// Suspicious marker. An override of false, tested with nullable comparison so null passes,
	/// hides all three. Lookout units get a permanent outline once.
	/// </summary>
	public void UpdateOutlineAndMarkers()
	{
		if (Injury != InjuryBodyParts.Torso && !IsDead && IsActiveOnGround && !IsVisible && Battle.PhaseController.IsAlarmRaisedFor(this) && overrideVisibility != false)
		{
			if (alertOutline == null)
			{
				alertOutline = OutlineEffectManager.SetOutline(base.gameObject, null, OutlineColor, true);
			}
		}
		else if (alertOutline != null)
		{
			alertOutline.ClearOutline();
			alertOutline = null;
		}
		if (Injury == InjuryBodyParts.Torso || IsDead || !IsActiveOnGround || !Battle.PhaseController.IsAlarmRaisedFor(this) || overrideVisibility == false)
		{
			UnitOverlayInfoManager.RemovePermanentMarker(base.transform, OverlayMarkers.Alarmed);
		}
		else if (!UnitOverlayInfoManager.HasPermanentMarker(base.transform, OverlayMarkers.Alarmed))
		{
			UnitOverlayInfoManager.AddPermanentMarker(this, OverlayMarkers.Alarmed);
		}
		if (IsVisible && IsActiveOnGround && !IsDead && Injury != InjuryBodyParts.Torso && (CheckingSuspicious || IsCautious) && !IsInAlert && overrideVisibility != false)
		{
			if (!UnitOverlayInfoManager.HasPermanentMarker(base.transform, OverlayMarkers.Suspicious))
			{
				UnitOverlayInfoManager.AddPermanentMarker(this, OverlayMarkers.Suspicious);
			}
		}
		else
		{
			UnitOverlayInfoManager.RemovePermanentMarker(base.transform, OverlayMarkers.Suspicious);
		}
		if (IsLookoutGuy && lookoutOutline == null)
		{
			lookoutOutline = OutlineEffectManager.SetOutline(base.gameObject, null, OutlineColor, true);
		}
	}

	public void Arrest(Cop cop)
	{
		// The cell is freed first so other units can path through the prone prisoner.
		Battle.Battleground.MakeCellPassable(GridX, GridY);
		AnimationLibrary.CancelIdleAnimation();
		if (RemainingFreezeTurns > 0)
		{
			CancelFreeze();
		}
		RemainingStunnedTurns = 0;
		// IsArrested is set before CheckMissionState, so mission goals that count arrests already
		// see this one.
		IsArrested = true;
		Battle.Mission.CheckMissionState();
		IsInAlert = false;
		CheckingSuspicious = false;
		IsCautious = false;
		UnitOverlayInfoManager.RemoveAllPremanentMarkersForObject(base.transform);
		// XP tiers are checked leader first, then strong, so a strong leader earns leader XP. An
		// arrest with no cop grants no XP but still counts in the stats.
		if (cop != null)
		{
			if (IsLeader)
			{
				cop.GainXP(GameParametersDatabase.Instance.LeaderArrestXP, ActionCategory.Neutral);
			}
			else if (IsStrong)
			{
				cop.GainXP(GameParametersDatabase.Instance.StrongArrestXP, ActionCategory.Neutral);
			}
			else
			{
				cop.GainXP(GameParametersDatabase.Instance.NormalArrestXP, ActionCategory.Neutral);
			}
		}
		GameManager.State.Stats.OnArrestedCriminal();
		UpdateIcon();
	}

	protected override void OnDisappear()
	{
		// Only arrested enemies play the arrest effect as they vanish.
		if (IsArrested)
		{
			ShowArrestEffect();
		}
		UpdateOutlineAndMarkers();
	}

	private void ShowArrestEffect()
	{
		Animator arrestEffect = GetArrestEffect();
		if (arrestEffect != null)
		{
			arrestEffect.transform.position = base.transform.position;
			// The camera's forward vector is flattened to the ground plane and normalised, so the
			// effect faces the camera without tilting. For example, (0, -0.7, 0.7) becomes (0, 0,
			// 1).
			Vector3 cameraForward = Battle.CameraController.GameCamera.transform.forward;
			cameraForward.y = 0f;
			cameraForward.Normalize();
			arrestEffect.transform.rotation = Quaternion.LookRotation(cameraForward, Vector3.up);
			arrestEffect.SetTrigger("Play");
		}
	}

	private void CreateArrestEffect()
	{
		Animator arrestEffect = UnityEngine.Object.Instantiate(GameAssetBundleManager.Load<GameObject>(AssetCategory.TacticsShared, "EnemyArrestEffect")).GetComponent<Animator>();
		// The pool is static, so every enemy draws from and adds to the same list.
		AllArrestEffects.Add(arrestEffect);
	}

	private Animator GetArrestEffect()
	{
		// A null result is treated as an empty pool; one effect is then created and popped
		// straight away.
		Animator animator = AllArrestEffects.PopItem();
		if (animator == null)
		{
			CreateArrestEffect();
			animator = AllArrestEffects.PopItem();
		}
		return animator;
	}

	protected override void OnFreeze()
	{
		// A freeze alerts the unit and makes it offensive, unless the alarm already covers it. The
		// suspicious activity at its cell is reported either way so nearby enemies can react.
		if (!Battle.PhaseController.IsAlarmRaisedFor(this))
		{
			SetToAlerted();
			CombatBehaviour = AICombatBehaviours.Offensive;
			VibrationManager.PlayVibration(VibrationTypes.HardNotice);
			UpdateOutlineAndMarkers();
		}
		Battle.Battleground.RegisterSuspiciousActivity(GridX, GridY);
	}

	public override void OnTurnStarted(Action callback)
	{
		// Skipped units must still call callback, or the phase controller waits for them.
		if (!IsActive || Disappeared || IsInSafeZone)
		{
			callback();
			return;
		}
		base.OnTurnStarted(delegate
		{
			// A strong unit's shield refills to 2 at each turn start unless it is stunned.
			if (IsStrong && RemainingStunnedTurns == 0 && shield < 2)
			{
				shield = 2;
				if (IsVisible)
				{
					UnitOverlayInfoManager.AddMarker(this, OverlayMarkers.ShieldFull);
				}
			}
			if (IsConscious && RemainingFreezeTurns == 0)
			{
				// suspiciousX and suspiciousY are -1 when no spot is set, so the alarm check falls
				// back to the unit's own cell.
				int suspiciousGridX = ((suspiciousX != -1) ? suspiciousX : GridX);
				int suspiciousGridY = ((suspiciousY != -1) ? suspiciousY : GridY);
				if (Battle.PhaseController.ShouldRaiseTheAlarm(this, suspiciousGridX, suspiciousGridY))
				{
					// Every branch calls callback exactly once; here RaiseAlarm calls it after the
					// radio animation.
					RaiseAlarm(true, suspiciousGridX, suspiciousGridY, callback);
				}
				else
				{
					callback();
				}
			}
			else
			{
				callback();
			}
		});
	}

	public void OnCopActionFailed()
	{
		// A failed cop action alerts the unit and makes it offensive, unless it is already alerted
		// or the alarm covers it.
		if (!Battle.PhaseController.IsAlarmRaisedFor(this) && !IsInAlert)
		{
			SetToAlerted();
			CombatBehaviour = AICombatBehaviours.Offensive;
			VibrationManager.PlayVibration(VibrationTypes.HardNotice);
			UpdateOutlineAndMarkers();
		}
	}

	protected override void OnTakedamage(TacticsUnit attacker)
	{
		AnimationLibrary.CancelIdleAnimation();
		CancelFreeze();
		// Traps under the unit stay armed only for a hand wound, the injury that leaves it
		// standing and fighting.
		if (Injury != InjuryBodyParts.Hand)
		{
			DisableTrapsUnder();
		}
		// A unit knocked out by the damage drops all awareness. One hit by a rival joins that
		// fight. Otherwise it turns to alert facing the attacker; without an attacker -1 is
		// passed, so PutInAlertState skips the look.
		if (!IsConscious)
		{
			UnitOverlayInfoManager.RemoveAllPremanentMarkersForObject(base.transform);
			IsCautious = false;
			CheckingSuspicious = false;
			IsInAlert = false;
		}
		else if (AttackedByOtherOpponents)
		{
			SetToAttackingOtherEnemies();
		}
		else
		{
			// The attacker test uses Unity's object-to-bool conversion, so a destroyed attacker
			// also counts as none.
			PutInAlertState(attacker ? attacker.GridX : (-1), attacker ? attacker.GridY : (-1));
		}
		CancelLookout();
		UpdateOutlineAndMarkers();
		Battle.Battleground.RegisterSuspiciousActivity(GridX, GridY);
		// Only leg wounds dealt by cops are counted in the stats.
		if (attacker is Cop && Injury == InjuryBodyParts.Leg)
		{
			GameManager.State.Stats.OnWoundedCriminalInLeg();
		}
		UpdateIcon();
	}

	protected override void OnDeath()
	{
		// Death clears the same awareness state as a knockout, and additionally always disarms
		// traps under the body.
		base.OnDeath();
		CancelFreeze();
		DisableTrapsUnder();
		UnitOverlayInfoManager.RemoveAllPremanentMarkersForObject(base.transform);
		IsCautious = false;
		CheckingSuspicious = false;
		IsInAlert = false;
		CancelLookout();
		UpdateOutlineAndMarkers();
		Battle.Battleground.RegisterSuspiciousActivity(GridX, GridY);
		UpdateIcon();
	}

	protected override void OnHeal()
	{
		UpdateIcon();
	}

	private void CancelLookout()
	{
		// Every cop's lookout flag is cleared, not only a cop watching this unit.
		if (IsLookoutGuy)
		{
			foreach (Cop cop in Battle.Battleground.Cops)
			{
				cop.IsLookingAfterLookoutGuy = false;
			}
		}
	}

	private void DisableTrapsUnder()
	{
		foreach (TacticsTrap trap in Battle.Battleground.Traps)
		{
			if (trap.IsActive && trap.GridX == GridX && trap.GridY == GridY)
			{
				trap.Disarm();
			}
		}
	}

	protected override void OnUpdate()
	{
		// The animator is turned off only when everything agrees. It must be flagged, and the unit
		// idle between turns, with no outlines, hidden, and fully faded. A fade-out in progress
		// therefore still animates.
		if (!(Battle == null) && IsActive)
		{
			if (shouldDisableAnimator && !IsMoving && !DoingTurn && VisibleOutlineCount == 0 && alertOutline == null && !IsVisible && alpha == 0f)
			{
				animator.enabled = false;
			}
			if (animator.enabled)
			{
				UpdateIdleAnimation();
			}
		}
	}

	/// <summary>
	/// The countdown runs only while the unit is calm, healthy and not already playing an idle
	/// clip. When it reaches zero, Random.Range with ints picks a clip from 1 to 4 and the next
	/// delay is drawn from 5 to 15 seconds.
	/// </summary>
	private void UpdateIdleAnimation()
	{
		if (CanShowIdleAnimations && Injury == InjuryBodyParts.None && IsConscious && !IsInAlert && !Battle.PhaseController.IsAlarmRaisedFor(this) && !DoingTurn && !CheckingSuspicious && !IsCautious && !AnimationLibrary.IsPlayingAnimationWithTag("idling"))
		{
			timeTillNextIdle -= Time.deltaTime;
			if (!(timeTillNextIdle > 0f))
			{
				AnimationLibrary.PlayIdleAnimation(UnityEngine.Random.Range(1, 5));
				timeTillNextIdle = UnityEngine.Random.Range(minTimeBetweenIdles, maxTimeBetweenIdles);
			}
		}
	}

	/// <summary>
	/// Moves without spending action points and with no path length limit. A path of at most one
	/// cell only turns the unit toward the target. Standing on the target already exits without
	/// invoking callback, so callers waiting on it need their own timeout, as EscapeCoroutine has.
	/// </summary>
	public IEnumerator MoveToPositionSimple(int x, int y, Action callback = null)
	{
		if (x == GridX && y == GridY)
		{
			yield break;
		}
		Battle.Battleground.UpdateGridForCharacter(this);
		Battle.Battleground.PathFinder.SearchLimitedPath(GridX, GridY, x, y, int.MaxValue, tempPath);
		bool reached = false;
		if (tempPath.Count <= 1)
		{
			LookAtPosition(CellData.GetCellWorldPos3D(x, y), !IsVisible, false, delegate
			{
				reached = true;
			});
		}
		else
		{
			FollowPath(tempPath, (CellData previous, CellData current) => PathActions.Continue, null, delegate
			{
				reached = true;
			});
		}
		yield return new WaitUntil(() => reached);
		// Units that end in half cover get half a second, presumably for the crouch transition.
		if (Cover.IsInHalfCover)
		{
			yield return new WaitForSeconds(0.5f);
		}
		callback?.Invoke();
	}

	public void PlayGunshotAnimation(Action callback)
	{
		AnimationLibrary.GunAttack(CoverDirections.Straight, 0f, true, delegate
		{
			VibrationManager.PlayVibration(VibrationTypes.SmallHit);
			PlayGunshot();
		}, callback);
	}

	/// <summary>
	/// The revolver is the default and a Glock in hand replaces it. The long-gun flags take
	/// precedence over both, checked machine gun, then rifle, then shotgun.
	/// </summary>
	private void PlayGunshot()
	{
		GunshotSounds gunshotSound = GunshotSounds.Revolver;
		if (AnimationLibrary.Items.HasItemInHand(ItemsInHand.Glock))
		{
			gunshotSound = GunshotSounds.Glock;
		}
		if (IsUsingMachineGun)
		{
			gunshotSound = GunshotSounds.MachineGun;
		}
		else if (IsUsingRifle)
		{
			gunshotSound = GunshotSounds.Rifle;
		}
		else if (IsUsingShotgun)
		{
			gunshotSound = GunshotSounds.Shotgun;
		}
		PlayGunshotSound(gunshotSound);
	}

	/// <summary>
	/// Walks the unit to its configured goal. The first three cells are forced visible so the
	/// player sees it set off, and then the earlier visibility override comes back. The walk stops
	/// early on an alert-level sighting or a suspicious object other than the spot already being
	/// checked. Sightings are graded with findInAlarmState set, so they still count after the
	/// alarm.
	/// </summary>
	private IEnumerator GoToPostCoroutine()
	{
		AnimationLibrary.CancelIdleAnimation();
		bool wasVisible = IsVisible;
		bool? visiblityOverriden = overrideVisibility;
		OverrideVisibility(true);
		// The unit blinks only if the player could not already see it or it was being forced
		// visible.
		if (!wasVisible || visiblityOverriden == true)
		{
			StartCoroutine(ShowBlinkingOutline(OutlineColor));
		}
		TacticsCamera cameraController = Battle.CameraController;
		Transform target = base.transform;
		Vector2 zero = Vector2.zero;
		yield return cameraController.SetTargetCoroutine(target, zero, visiblityOverriden != true);
		Battle.Battleground.UpdateGridForCharacter(this);
		Battle.Battleground.PathFinder.SearchLimitedPath(GridX, GridY, data.Goal.PositionX, data.Goal.PositionY, int.MaxValue, tempPath);
		TacticsObject suspiciousObject = null;
		bool reached = false;
		ActionsToTake actionToTake = ActionsToTake.Nothing;
		// With no path the unit spends its turn just facing the goal and checking what it sees
		// from there.
		if (tempPath.Count <= 1)
		{
			ActionPoints = 0;
			LookAtPosition(CellData.GetCellWorldPos3D(data.Goal.PositionX, data.Goal.PositionY), !IsVisible, false, delegate
			{
				suspiciousObject = GetSuspiciousObject(out actionToTake, true);
				reached = true;
			});
		}
		else
		{
			int numCellsMoved = 0;
			bool isAlerted = Battle.PhaseController.IsAlarmRaisedFor(this);
			FollowPath(tempPath, delegate(CellData previous, CellData current)
			{
				numCellsMoved++;
				if (isAlerted)
				{
					// While the alarm covers it, the unit recruits non-rival enemies within 3
					// cells into its group as it walks.
					ConvertNearbyEnemies(3);
				}
				suspiciousObject = GetSuspiciousObject(out actionToTake, true);
				if (actionToTake == ActionsToTake.Alert)
				{
					return PathActions.Stop;
				}
				if (suspiciousObject != null && (!CheckingSuspicious || suspiciousObject.GridX != suspiciousX || suspiciousObject.GridY != suspiciousY))
				{
					return PathActions.Stop;
				}
				// After the third cell the saved override returns, and if that hides the unit the
				// camera lets go and fast movement can start.
				if (numCellsMoved == 3)
				{
					OverrideVisibility(visiblityOverriden);
					if (!IsVisible)
					{
						numMovesInvisible = 0;
						Battle.CameraController.ResetTarget();
					}
				}
				return PathActions.Continue;
			}, delegate
			{
				suspiciousObject = GetSuspiciousObject(out actionToTake, true);
				if (actionToTake == ActionsToTake.Alert)
				{
					return PathActions.Stop;
				}
				return (suspiciousObject != null && (!CheckingSuspicious || suspiciousObject.GridX != suspiciousX || suspiciousObject.GridY != suspiciousY)) ? PathActions.Stop : PathActions.Continue;
			}, delegate
			{
				reached = true;
			});
		}
		yield return new WaitUntil(() => reached);
		if (Cover.IsInHalfCover)
		{
			yield return new WaitForSeconds(0.5f);
		}
		OverrideVisibility(visiblityOverriden);
		if (IsConscious)
		{
			yield return DoActionCoroutine(suspiciousObject, actionToTake, false);
			// Unless the arrival put it into alert, reaching the post uses up the rest of the
			// turn.
			if (!IsInAlert)
			{
				ActionPoints = 0;
			}
		}
	}

	/// <summary>
	/// Spends action points on movement. The path is capped by the points left and by the per-turn
	/// movement cap, and the cells actually moved are charged afterwards. It stops early on
	/// sightings when stopOnSuspiciousObject is set, or when fighting rivals without being alerted.
	/// It then acts on whatever stopped it.
	/// </summary>
	public IEnumerator MoveToPosition(int x, int y, bool stopOnSuspiciousObject)
	{
		if (!IsConscious)
		{
			yield break;
		}
		if (x == GridX && y == GridY)
		{
			yield break;
		}
		// Once the per-turn movement cap is used up, the turn ends.
		if (actionPointsUsedForMovement >= MaxActionPointsUsedForMovements)
		{
			ActionPoints = 0;
			yield break;
		}
		// With 3 points, 0 already used for moving and a cap of 2, the budget is min(3, 2) = 2
		// points. If MaxMoveDistance is 5, the search allows up to 10 cells.
		int availableActionPoints = Mathf.Min(ActionPoints - actionPointsUsedForMovement, MaxActionPointsUsedForMovements);
		Battle.Battleground.UpdateGridForCharacter(this);
		int distance = Battle.Battleground.PathFinder.SearchLimitedPath(GridX, GridY, x, y, MaxMoveDistance * availableActionPoints, tempPath);
		TacticsObject suspiciousObject = null;
		bool reached = false;
		ActionsToTake actionToTake = ActionsToTake.Nothing;
		if (tempPath.Count <= 1)
		{
			// With no usable path there is nothing to charge, but the turn ends.
			distance = 0;
			ActionPoints = 0;
			LookAtPosition(CellData.GetCellWorldPos3D(x, y), !IsVisible, false, delegate
			{
				suspiciousObject = GetSuspiciousObject(out actionToTake);
				reached = true;
			});
		}
		else
		{
			bool isAlerted = Battle.PhaseController.IsAlarmRaisedFor(this);
			FollowPath(tempPath, delegate(CellData previous, CellData current)
			{
				if (isAlerted)
				{
					ConvertNearbyEnemies(3);
				}
				// When only rival gangs are in play and the unit is not alerted, only a living cop
				// counts as a reason to stop; other sightings are discarded.
				if (stopOnSuspiciousObject || (!IsInAlert && AttackingOtherOpponents))
				{
					suspiciousObject = GetSuspiciousObject(out actionToTake);
					if (!IsInAlert && AttackingOtherOpponents)
					{
						Cop cop = suspiciousObject as Cop;
						if (cop == null || cop.IsDead)
						{
							suspiciousObject = null;
							actionToTake = ActionsToTake.Nothing;
						}
					}
					if (actionToTake == ActionsToTake.Alert)
					{
						return PathActions.Stop;
					}
					// A sighting interrupts the walk unless it is the spot the unit is already
					// heading to check.
					if (suspiciousObject != null && (!CheckingSuspicious || suspiciousObject.GridX != suspiciousX || suspiciousObject.GridY != suspiciousY))
					{
						return PathActions.Stop;
					}
				}
				return PathActions.Continue;
			}, delegate
			{
				if (stopOnSuspiciousObject || (!IsInAlert && AttackingOtherOpponents))
				{
					suspiciousObject = GetSuspiciousObject(out actionToTake);
					if (!IsInAlert && AttackingOtherOpponents)
					{
						Cop suspiciousCop = suspiciousObject as Cop;
						if (suspiciousCop == null || suspiciousCop.IsDead)
						{
							suspiciousObject = null;
							actionToTake = ActionsToTake.Nothing;
						}
					}
					if (actionToTake == ActionsToTake.Alert)
					{
						return PathActions.Stop;
					}
					if (suspiciousObject != null && (!CheckingSuspicious || suspiciousObject.GridX != suspiciousX || suspiciousObject.GridY != suspiciousY))
					{
						return PathActions.Stop;
					}
				}
				return PathActions.Continue;
			}, delegate
			{
				reached = true;
			});
		}
		yield return new WaitUntil(() => reached);
		if (Cover.IsInHalfCover)
		{
			yield return new WaitForSeconds(0.5f);
		}
		// Each started block of MaxMoveDistance cells costs one point. With distance 7 and
		// MaxMoveDistance 5: 7 becomes 2 and costs 1, then 2 becomes -3 and costs 1, so 2 points
		// are charged. Charging never goes below zero points.
		while (distance > 0 && ActionPoints > 0)
		{
			distance -= MaxMoveDistance;
			ActionPoints--;
			actionPointsUsedForMovement++;
		}
		if (IsConscious)
		{
			yield return DoActionCoroutine(suspiciousObject, actionToTake, false);
		}
	}

	/// <summary>
	/// Recruits nearby enemies: conscious, of another group, not only alerted by cops, and not
	/// covered by the alarm. Within radius cells, a rival makes this unit turn to fighting rivals.
	/// Anyone else joins this unit's group, and is alerted with sound if this unit is in alert.
	/// Called with 3 while moving and with 10 after a gunshot.
	/// </summary>
	private void ConvertNearbyEnemies(int radius)
	{
		for (int i = 0; i < Battle.PhaseController.EnemyPhase.UnitsCount; i++)
		{
			Enemy enemy = Battle.PhaseController.EnemyPhase[i] as Enemy;
			if (enemy.IsConscious && enemy.GroupId != GroupId && !enemy.OnlyAlertedByCops && !Battle.PhaseController.IsAlarmRaisedFor(enemy))
			{
				float amount = CellData.DistanceInCells(GridX, GridY, enemy.GridX, enemy.GridY);
				if (amount <= radius)
				{
					if (Battle.PhaseController.EnemyPhase.AreOpponents(this, enemy))
					{
						SetToAttackingOtherEnemies();
						continue;
					}
					enemy.GroupId = GroupId;
					if (IsInAlert)
					{
						enemy.SetToAlerted();
						enemy.UpdateVisibility();
						enemy.DoAlertSoundAndMarker();
					}
					else if (AttackingOtherOpponents)
					{
						SetToAttackingOtherEnemies();
					}
				}
			}
		}
	}

	/// <summary>
	/// Fighting rivals clears all suspicion and idle state like SetToAlerted, but leaves IsInAlert
	/// unchanged, so Targeting keeps avoiding cops.
	/// </summary>
	public void SetToAttackingOtherEnemies()
	{
		AttackingOtherOpponents = true;
		CheckingSuspicious = false;
		IsCautious = false;
		turnsSinceCautious = 0;
		AnimationLibrary.CancelIdleAnimation();
		UsingNoPatrolAnimations = false;
		UpdateOutlineAndMarkers();
	}

	/// <summary>
	/// One patrol step per turn. It first reacts to anything already in view, then follows the
	/// current patrol action's cell list. It reacts again if something is seen on the way.
	/// </summary>
	private IEnumerator PatrolCoroutine()
	{
		if (Injury == InjuryBodyParts.Leg)
		{
			Debug.LogWarning("Started patrol with leg injury? probably got hit by crazy brothers.");
		}
		ActionsToTake result;
		TacticsObject suspiciousObject = GetSuspiciousObject(out result);
		if (suspiciousObject != null)
		{
			if (IsVisible || VisibleOutlineCount > 0)
			{
				Battle.CameraController.SetTarget(base.transform);
				yield return new WaitForSeconds(0.5f);
			}
			yield return DoActionCoroutine(suspiciousObject, result, false);
		}
		if (data == null || data.Actions.Count == 0 || Injury == InjuryBodyParts.Leg)
		{
			yield break;
		}
		// The clamp keeps an index restored from a save within the current action list.
		patrolActionIndex = Mathf.Clamp(patrolActionIndex, 0, data.Actions.Count - 1);
		EnemyData.Action action = data.Actions[patrolActionIndex];
		// The index advances only when the path was valid, wrapping around: with 3 actions, index
		// 2 goes back to 0. A blocked leg is tried again next turn.
		if (GetPatrolPath(action.Path))
		{
			patrolActionIndex++;
			if (patrolActionIndex >= data.Actions.Count)
			{
				patrolActionIndex = 0;
			}
		}
		if (tempPath.Count > 0)
		{
			if (IsVisible || VisibleOutlineCount > 0)
			{
				Battle.CameraController.SetTarget(base.transform, Vector2.zero, false);
			}
			bool reached = false;
			suspiciousObject = null;
			ActionsToTake actionToTake = ActionsToTake.Nothing;
			FollowPath(tempPath, delegate(CellData previousCell, CellData currentCell)
			{
				suspiciousObject = GetSuspiciousObject(out actionToTake);
				return (!(suspiciousObject == null)) ? PathActions.Stop : PathActions.Continue;
			}, delegate
			{
				suspiciousObject = GetSuspiciousObject(out actionToTake);
				return (!(suspiciousObject == null)) ? PathActions.Stop : PathActions.Continue;
			}, delegate
			{
				reached = true;
			});
			yield return new WaitUntil(() => reached);
			// A patrol leg costs one action point however long it is.
			ActionPoints--;
			if (IsConscious)
			{
				yield return DoActionCoroutine(suspiciousObject, actionToTake, false);
				Battle.CameraController.ResetTarget();
			}
		}
		else if (IsVisible)
		{
			Battle.CameraController.SetTarget(base.transform);
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Fills tempPath from a patrol action's cells and reports whether the action can proceed. An
	/// empty cell list counts as success and acts as a wait step. The action is refused when the
	/// first cell is not the unit's cell, the last cell cannot be stopped on, or any later cell is
	/// impassable. tempPath is then left empty, so PatrolCoroutine does not move.
	/// </summary>
	private bool GetPatrolPath(List<EnemyData.Cell> actionPath)
	{
		tempPath.Clear();
		if (actionPath.Count == 0)
		{
			return true;
		}
		if (actionPath[0].PositionX != GridX || actionPath[0].PositionY != GridY)
		{
			Debug.Log("Start point for patrol path is not the same as current unit position. End of path?", base.gameObject);
			return false;
		}
		EnemyData.Cell cell = actionPath[actionPath.Count - 1];
		if (!Battle.Battleground.CanUnitStopOnCell(cell.PositionX, cell.PositionY))
		{
			Debug.LogWarning("End of the current patrol path is blocked by something. Waiting for next turn.", base.gameObject);
			return false;
		}
		for (int i = 0; i < actionPath.Count; i++)
		{
			EnemyData.Cell pathCell = actionPath[i];
			if (i > 0 && !Battle.grid.GetCellBy2DCoords(pathCell.PositionX, pathCell.PositionY).IsPassable)
			{
				tempPath.Clear();
				Debug.LogWarning("Current patrol path is blocked by something. Waiting for next turn.", base.gameObject);
				return false;
			}
			tempPath.Add(Battle.Battleground.Grid.GetCellBy2DCoords(pathCell.PositionX, pathCell.PositionY));
		}
		return true;
	}

	/// <summary>
	/// Wraps the base path follower with visibility and overwatch handling. A leg-wounded unit
	/// cannot walk, so it reports arrival at once.
	/// </summary>
	private void FollowPath(List<CellData> cells, Func<CellData, CellData, PathActions> newCellCallback, Func<PathActions> rotationCallback, Action pathEndCallback, bool continuing = false)
	{
		if (Injury == InjuryBodyParts.Leg)
		{
			pathEndCallback();
			return;
		}
		gotVisibleFromShooting = false;
		bool stoppedForOverwatch = false;
		// On each new cell the unit refreshes its visibility, counts hidden steps, and registers
		// for overwatch. An intercept returns AbruptStop, and the end callback is then left to the
		// overwatch result.
		FollowPath(cells, Battle.PhaseController.IsAlarmRaisedFor(this), ShouldMoveFast, delegate(CellData previousCell, CellData currentCell)
		{
			UpdateVisibility();
			if (!IsVisible)
			{
				numMovesInvisible++;
			}
			stoppedForOverwatch = Battle.PhaseController.RegisterEnemyForOverwatch(this, null, false, delegate(bool shotAt)
			{
				// RaiseAlarm only raises when the unit was shot and is still conscious; otherwise
				// it calls straight through. If the unit was already on its last cell, the walk
				// ends. If it was shot, the walk ends and the unit turns to alert. If not shot,
				// the rest of the path is searched again and followed as a continuation.
				RaiseAlarm(shotAt && IsConscious, GridX, GridY, delegate
				{
					// The destination is read back from tempPath, so tempPath must still hold this
					// path when the overwatch result arrives.
					CellData cellData = tempPath[tempPath.Count - 1];
					if (currentCell == cellData)
					{
						FinishFollowPath(ShouldMoveFast(previousCell, currentCell), pathEndCallback);
					}
					else if (shotAt)
					{
						FinishFollowPath(false, pathEndCallback);
						PutInAlertState(GridX, GridY);
					}
					else
					{
						newCellCallback(previousCell, currentCell);
						Battle.Battleground.PathFinder.SearchLimitedPath(GridX, GridY, cellData.PositionX, cellData.PositionY, base.MaxMoveDistance, tempPath);
						FollowPath(tempPath, newCellCallback, rotationCallback, pathEndCallback, true);
					}
				});
			});
			return stoppedForOverwatch ? PathActions.AbruptStop : newCellCallback(previousCell, currentCell);
		}, rotationCallback, delegate
		{
			if (!stoppedForOverwatch)
			{
				pathEndCallback();
			}
		}, continuing);
	}

	/// <summary>
	/// Movement skips animation, with the animator off, only when the player can see neither the
	/// unit nor the cells it crosses, and it has already made a hidden move. Any override, outline,
	/// or either cell outside the fog forces normal animation.
	/// </summary>
	private bool ShouldMoveFast(CellData cell1, CellData cell2)
	{
		if (overrideVisibility.HasValue || VisibleOutlineCount > 0)
		{
			animator.enabled = true;
			return false;
		}
		if (Battle.Battleground.FogOfWar.IsCellVisible(cell1.PositionX, cell1.PositionY) || Battle.Battleground.FogOfWar.IsCellVisible(cell2.PositionX, cell2.PositionY))
		{
			animator.enabled = true;
			return false;
		}
		bool moveFast = !IsVisible && numMovesInvisible > 0;
		animator.enabled = !moveFast;
		return moveFast;
	}

	private void UpdateIcon()
	{
		// Strong enemies hide their icon once arrested, dead or torso-wounded; other enemies
		// always show it.
		if (!(Icon == null))
		{
			if (IsStrong && (IsArrested || IsDead || Injury == InjuryBodyParts.Torso))
			{
				Icon.gameObject.SetActive(false);
			}
			else
			{
				Icon.gameObject.SetActive(true);
			}
		}
	}

	public AICombatBehaviours CombatBehaviour { get; set; }

	public bool AttackingOtherOpponents { get; private set; }

	public bool AttackedByOtherOpponents { get; set; }

	public bool IsEscaping { get; set; }

	/// <summary>
	/// Strong enemies absorb stuns with a two-point shield. The first stun drops it to 1: a sound,
	/// a broken-shield marker, a half-stun reaction outside half cover, and an alert through
	/// OnCopActionFailed. The second stun drops it to 0 and the unit is really stunned.
	/// OnTurnStarted refills the shield.
	/// </summary>
	public override void GetStunned(int turns, bool isTaser, Cop cop, bool gainXP = true)
	{
		if (IsStrong)
		{
			shield--;
			shield = Mathf.Clamp(shield, 0, 2);
			if (shield == 1)
			{
				SoundEffectManager.PlaySound("StrongHalfShield");
			}
			if (shield == 0)
			{
				base.GetStunned(turns, isTaser, cop, gainXP);
			}
			else
			{
				if (IsVisible)
				{
					UnitOverlayInfoManager.AddMarker(this, OverlayMarkers.ShieldBroken);
				}
				TacticsCallOuts.HeavyHit(cop);
				if (!Cover.IsInHalfCover)
				{
					AnimationLibrary.DoHalfStun();
				}
				OnCopActionFailed();
			}
		}
		else
		{
			base.GetStunned(turns, isTaser, cop, gainXP);
		}
		// Any stun, absorbed or not, ends lookout watching, reports suspicious activity and alerts
		// the unit.
		CancelLookout();
		Battle.Battleground.RegisterSuspiciousActivity(GridX, GridY);
		SetToAlerted();
	}

	public IEnumerator EscapeCoroutine()
	{
		IsEscaping = true;
		UnitOverlayInfoManager.RemoveAllPremanentMarkersForObject(transform);
		bool finished = false;
		// The unit walks toward its goal for at most 5 seconds of frames. It then disappears
		// whether it arrived or not, and a walk still running is stopped first.
		Coroutine coroutine = StartCoroutine(MoveToPositionSimple(data.Goal.PositionX, data.Goal.PositionY, delegate
		{
			finished = true;
		}));
		for (float time = 0f; time < 5f && !finished; time += Time.deltaTime)
		{
			yield return null;
		}
		if (coroutine != null)
		{
			StopCoroutine(coroutine);
		}
		OverrideVisibility(null);
		Disappear();
	}

	private IEnumerator CombatCoroutine()
	{
		if (!IsConscious)
		{
			ActionPoints = 0;
		}
		else if (data.Behavior == EnemyBehaviors.Civilian && data.DoesntAttack && !data.DoesntEscape || data.Behavior == EnemyBehaviors.Panicking)
		{
			yield return StartCoroutine(EscapeCoroutine());
			ActionPoints = 0;
		}
		else if (Behavior == EnemyBehaviors.Fortifying)
		{
			// Fortifying units first walk to their goal. If that used the last point they stop;
			// otherwise they shoot from there and end the turn.
			if (GridX != data.Goal.PositionX || GridY != data.Goal.PositionY)
			{
				yield return MoveToPosition(data.Goal.PositionX, data.Goal.PositionY, false);
				if (ActionPoints == 0)
				{
					yield break;
				}
			}
			yield return ShootNearbyOpponents();
			ActionPoints = 0;
		}
		else
		{
			if (IsVisible || VisibleOutlineCount > 0)
			{
				Battle.CameraController.SetTarget(base.transform, Vector2.zero, false);
				yield return new WaitForSeconds(0.5f);
			}
			if (data.Behavior == EnemyBehaviors.Civilian && data.DoesntEscape)
			{
				CombatBehaviour = AICombatBehaviours.DontFight;
			}
			if (IsCrazy)
			{
				CombatBehaviour = AICombatBehaviours.Offensive;
			}
			// The loop ends only when points run out or the unit drops, so each behaviour has to
			// spend or zero points. A hand wound forces Passive and a leg wound forces Offensive
			// on every pass.
			while (ActionPoints > 0 && IsConscious)
			{
				switch (Injury)
				{
				case InjuryBodyParts.Hand:
					CombatBehaviour = AICombatBehaviours.Passive;
					break;
				case InjuryBodyParts.Leg:
					CombatBehaviour = AICombatBehaviours.Offensive;
					break;
				}
				switch (CombatBehaviour)
				{
				case AICombatBehaviours.Passive:
					yield return PassiveBehaviour();
					break;
				case AICombatBehaviours.Careful:
					yield return CarefulBehaviour();
					break;
				case AICombatBehaviours.Offensive:
					yield return OffsensiveBehaviour();
					break;
				case AICombatBehaviours.DontFight:
					yield return FindSafePlaceBehaviour();
					break;
				default:
					throw new Exception("Invalid behaviour: " + CombatBehaviour);
				}
			}
			Battle.CameraController.ResetTarget();
			// After the turn, a unit that has no rivals left returns to normal and its cover pose
			// is synced.
			UpdateAttackingOtherOpponentsState();
		}
	}

	private void UpdateAttackingOtherOpponentsState()
	{
		if (AttackingOtherOpponents && !IsInAlert && !Battle.PhaseController.EnemyPhase.HasAnyActiveOpponents(this))
		{
			AttackingOtherOpponents = false;
			base.Cover.Update();
			if (AnimationLibrary.InLowCover != base.Cover.IsInHalfCover)
			{
				base.AnimationLibrary.ChangeCover(base.Cover.IsInHalfCover);
			}
		}
	}

	private IEnumerator ShootNearbyOpponents()
	{
		// Shoots from the current cell until points run out or no target is in reach; a unit that
		// cannot shoot at all ends its turn.
		while (ActionPoints > 0)
		{
			if (!CanShootAtAll)
			{
				ActionPoints = 0;
				break;
			}
			TacticsUnit opponent = Battle.Battleground.GetBestTargetWithoutMoving(this, true, Targeting);
			if (!(opponent != null))
			{
				break;
			}
			yield return AttackOpponent(opponent);
		}
	}

	public TargetingTypes Targeting
	{
		get
		{
			// Units fighting only rival gangs do not target cops; otherwise cops are avoided only
			// when another target exists.
			return (AttackingOtherOpponents && !IsInAlert) ? TargetingTypes.NoCops : TargetingTypes.IgnoreCopsIfPossible;
		}
	}

	private IEnumerator OffsensiveBehaviour()
	{
		int destinationX;
		int destinationY;
		// The battleground returns a target and the cell to fire from within the movement
		// allowance. With no target the turn ends; when the firing cell is the current one, the
		// unit shoots.
		TacticsUnit target = Battle.Battleground.GetBestTargetToShoot(this, false, Targeting, MaxActionPointsUsedForMovements, out destinationX, out destinationY);
		if (target == null)
		{
			ActionPoints = 0;
		}
		else if (destinationX == GridX && destinationY == GridY)
		{
			if (Injury != InjuryBodyParts.Hand)
			{
				yield return AttackOpponent(target);
			}
		}
		else
		{
			// A leg-wounded unit cannot reach another firing cell, so it ends its turn; otherwise
			// it moves and the next pass of the combat loop decides again.
			if (Injury == InjuryBodyParts.Leg)
			{
				ActionPoints = 0;
				yield break;
			}
			yield return MoveToPosition(destinationX, destinationY, false);
		}
	}

	private IEnumerator CarefulBehaviour()
	{
		if (ActionPoints == 0 || !IsConscious)
		{
			yield break;
		}
		// Already in cover with a target in reach, the unit shoots first on a 50% roll.
		if (Cover.IsInCover && UnityEngine.Random.value < 0.5f && Battle.Battleground.HasAnyTargetWithoutMoving(this, Targeting))
		{
			yield return ShootNearbyOpponents();
		}
		if (ActionPoints != 0)
		{
			int destinationX;
			int destinationY;
			// Then it heads for the best cover. If it is already there it shoots and ends the
			// turn; otherwise it moves and the loop continues.
			Battle.Battleground.CoverSystem.GetBestCover(this, true, false, out destinationX, out destinationY);
			if (destinationX == GridX && destinationY == GridY)
			{
				yield return ShootNearbyOpponents();
				ActionPoints = 0;
			}
			else
			{
				yield return MoveToPosition(destinationX, destinationY, false);
			}
		}
	}

	private IEnumerator PassiveBehaviour()
	{
		if (ActionPoints == 0 || !IsConscious)
		{
			yield break;
		}
		// A passive unit fires from cover if it can, then takes cover by a different preference
		// than CarefulBehaviour. It ends its turn after the move or after firing.
		if (Cover.IsInCover && CanShootAtAll && Battle.Battleground.HasAnyTargetWithoutMoving(this, Targeting))
		{
			yield return ShootNearbyOpponents();
		}
		if (ActionPoints == 0)
		{
			yield break;
		}
		int destinationX;
		int destinationY;
		Battle.Battleground.CoverSystem.GetBestCover(this, false, true, out destinationX, out destinationY);
		if (destinationX == GridX && destinationY == GridY)
		{
			yield return ShootNearbyOpponents();
			ActionPoints = 0;
		}
		else
		{
			yield return MoveToPosition(destinationX, destinationY, false);
			ActionPoints = 0;
		}
	}

	/// <summary>
	/// Never shoots: the unit only seeks cover and then ends its turn.
	/// </summary>
	private IEnumerator FindSafePlaceBehaviour()
	{
		int destinationX;
		int destinationY;
		Battle.Battleground.CoverSystem.GetBestCover(this, false, true, out destinationX, out destinationY);
		if (destinationX == GridX && destinationY == GridY)
		{
			ActionPoints = 0;
		}
		else
		{
			yield return MoveToPosition(destinationX, destinationY, false);
			ActionPoints = 0;
		}
	}

	public IEnumerator AttackOpponent(TacticsUnit opponent, InjuryBodyParts? overrideBodyPart = null, float targetCameraWeight = 0.5f)
	{
		bool waitingForOverwatch = true;
		// The target is passed only when it is a cop. Overwatch resolves first and may knock the
		// unit out or wound its hand, which ends the turn without attacking.
		bool shouldWaitForOverwatch = Battle.PhaseController.RegisterEnemyForOverwatch(this, opponent as Cop, false, delegate(bool shotAt)
		{
			waitingForOverwatch = false;
		});
		yield return new WaitWhile(() => shouldWaitForOverwatch && waitingForOverwatch);
		if (!IsConscious || Injury == InjuryBodyParts.Hand)
		{
			ActionPoints = 0;
			yield break;
		}
		OutlineEffect thisOutline = null;
		// Temporary outlines mark the attacker, and a hidden enemy target, so the player can
		// follow fights out of sight. Both are cleared after the attack.
		if (!IsVisible && OutlineCount == 0)
		{
			thisOutline = OutlineEffectManager.SetOutline(gameObject, null, OutlineColor, true);
		}
		OutlineEffect opponentOutline = null;
		Enemy enemy;
		if ((enemy = (opponent as Enemy)) != null && !opponent.IsVisible && opponent.OutlineCount == 0)
		{
			opponentOutline = OutlineEffectManager.SetOutline(enemy.gameObject, null, enemy.OutlineColor, true);
		}
		if (UsingAx)
		{
			yield return AxAttack(opponent);
		}
		else if (UsingKnife)
		{
			yield return KnifeAttack(opponent);
		}
		else
		{
			yield return GunAttack(opponent, overrideBodyPart, targetCameraWeight);
		}
		if (opponentOutline != null)
		{
			opponentOutline.ClearOutline();
		}
		if (thisOutline != null)
		{
			thisOutline.ClearOutline();
		}
	}

	private IEnumerator GunAttack(TacticsUnit opponent, InjuryBodyParts? overrideBodyPart = null, float targetCameraWeight = 0.5f)
	{
		Cop cop = opponent as Cop;
		bool shootingDone = false;
		// Random.Range with ints draws a body part value from 1 to 4 unless one is given. A target
		// that is carrying something is always hit in the torso.
		InjuryBodyParts bodyPart = overrideBodyPart ?? (InjuryBodyParts)UnityEngine.Random.Range(1, 5);
		if (opponent.IsCarrying)
		{
			bodyPart = InjuryBodyParts.Torso;
		}
		if (!overrideBodyPart.HasValue && bodyPart == InjuryBodyParts.Head && cop != null)
		{
			int coverEdge;
			Battle.Battleground.CanShoot(this, opponent, out int _, out int _, out int _, out int _, out int _, out coverEdge, CurrentInteractionRange);
			CoverTypes coverOnEdge = Battle.grid.GetCoverOnEdge(coverEdge);
			// A head roll against a cop in full cover, or in half cover with the Fortification
			// skill, is drawn again with Random.Range(1, 4), a narrower range.
			if (coverOnEdge == CoverTypes.Full || (coverOnEdge == CoverTypes.Half && cop.EmployeeData.Stats.Skills.Contains(TacticsSkills.Fortification)))
			{
				bodyPart = (InjuryBodyParts)UnityEngine.Random.Range(1, 4);
			}
		}
		bool cameraTargeting = true;
		// The camera frames shooter and target before the shot animation starts.
		Battle.CameraController.SetTarget(base.transform, opponent.transform, targetCameraWeight, -Battle.TacticsUI.RadialMenu.CenterOffset, false, delegate
		{
			cameraTargeting = false;
		});
		yield return new WaitWhile(() => cameraTargeting);
		bool opponentIsFinishing = false;
		bool actionIsDone = false;
		animator.enabled = true;
		bool shouldDoSecondCheek = false;
		// This callback resolves the shot. It spends one point, marks a hit enemy as attacked by
		// rivals, and lets the noise recruit enemies within 10 cells. A hit is stopped by a cop's
		// helmet on a head shot or body armour elsewhere. Otherwise a carried body is killed and
		// dropped, carried loot is dropped, or the target takes the damage.
		DoAction(bodyPart.GetAction(), opponent, delegate(bool success)
		{
			VerticalAim.StopAiming();
			VibrationManager.PlayVibration((!success) ? VibrationTypes.SmallHit : VibrationTypes.LightNotice);
			PlayGunshot();
			Enemy enemy;
			if ((enemy = (opponent as Enemy)) != null)
			{
				enemy.AttackedByOtherOpponents = true;
			}
			ConvertNearbyEnemies(10);
			lastShotSuccess = success;
			ActionPoints--;
			if (success)
			{
				if (cop != null && cop.HasHelmet && bodyPart == InjuryBodyParts.Head)
				{
					UnitOverlayInfoManager.AddMarker(opponent, OverlayMarkers.Helmet);
					opponentIsFinishing = true;
					cop.SavedByHelmet(delegate
					{
						opponentIsFinishing = false;
					});
					actionIsDone = true;
					return 0f;
				}
				if (cop != null && cop.BodyArmorPoints > 0 && bodyPart != InjuryBodyParts.Head)
				{
					cop.SavedByBodyArmor();
					actionIsDone = true;
					return 0f;
				}
				if (opponent.CarryingUnit != null)
				{
					opponent.CarryingUnit.Kill();
					opponentIsFinishing = true;
					opponent.ThrowDownBody(delegate
					{
						opponentIsFinishing = false;
					});
				}
				else if (opponent.CarryingLoot != null)
				{
					opponentIsFinishing = true;
					opponent.ThrowBox(delegate
					{
						opponentIsFinishing = false;
					});
				}
				else
				{
					opponentIsFinishing = true;
					opponent.TakeDamage(bodyPart, true, this, delegate
					{
						opponentIsFinishing = false;
					});
					shouldDoSecondCheek = true;
				}
				actionIsDone = true;
				return 0f;
			}
			UnitOverlayInfoManager.AddMarker(opponent, OverlayMarkers.Miss);
			// A miss gives 1 if the shooter has points left and the target lives, otherwise 0. A
			// cop who can shoot and has the SecondCheek skill always gives 0.
			float missResult = ((ActionPoints <= 0 || opponent.IsDead) ? 0 : 1);
			if (cop != null && cop.CanShootAtAll && cop.EmployeeData.Stats.Skills.Contains(TacticsSkills.SecondCheek))
			{
				missResult = 0f;
			}
			actionIsDone = true;
			shouldDoSecondCheek = true;
			return missResult;
		}, delegate
		{
			shootingDone = true;
		});
		// The wait covers the shot animation, the result, and the target's own reaction such as a
		// death or a dropped body.
		yield return new WaitUntil(() => shootingDone && actionIsDone && !opponentIsFinishing);
		yield return new WaitForSeconds(0.5f);
		if (IsUsingRifle || IsUsingShotgun)
		{
			yield return new WaitForSeconds(0.5f);
		}
		// A cop gets the follow-up overwatch chance after a miss or a hit that dealt damage, not
		// after a helmet, armour or drop save.
		if (opponent is Cop && shouldDoSecondCheek)
		{
			yield return DoSecondCheek(opponent);
		}
		// The animator stays on only if the player can see the unit or it is still fading.
		animator.enabled = IsVisible || alpha > 0f;
		Battle.CameraController.ResetTarget();
	}

	private IEnumerator DoSecondCheek(TacticsUnit opponent)
	{
		bool waitingForSecondCheek = true;
		// Registers again for overwatch with the third argument set and waits for its result.
		bool shouldWaitSecondCheeck = Battle.PhaseController.RegisterEnemyForOverwatch(this, opponent as Cop, true, delegate(bool shotAt)
		{
			waitingForSecondCheek = false;
		});
		yield return new WaitWhile(() => shouldWaitSecondCheeck && waitingForSecondCheek);
	}

	private IEnumerator AxAttack(TacticsUnit opponent)
	{
		bool attacking = true;
		bool attackHit = false;
		bool opponentIsFinishing = false;
		// The callback chain stands up, turns to the target and swings. On the hit frame an
		// invincible target is untouched. Otherwise a carried body or loot is dropped, or the
		// target is killed outright. The unit returns to its pose afterwards.
		StandUpIfNeeded(delegate
		{
			LookAtPosition(opponent.transform.position, IsVisible, true, delegate
			{
				AnimationLibrary.AxAttack(delegate
				{
					attackHit = true;
					if (!opponent.IsInvincible)
					{
						if (opponent.CarryingUnit != null)
						{
							opponent.CarryingUnit.Kill();
							opponentIsFinishing = true;
							opponent.ThrowDownBody(delegate
							{
								opponentIsFinishing = false;
							});
						}
						else if (opponent.CarryingLoot != null)
						{
							opponentIsFinishing = true;
							opponent.ThrowBox(delegate
							{
								opponentIsFinishing = false;
							});
						}
						else
						{
							opponent.Kill();
							opponentIsFinishing = true;
							opponent.AnimationLibrary.Death(false, delegate
							{
								opponentIsFinishing = false;
							});
						}
					}
				}, delegate
				{
					SitDownIfNeeded(delegate
					{
						attacking = false;
					});
				});
			});
		});
		// The point is spent as soon as the chain starts; the wait then lasts until the swing
		// landed, the unit settled, and the target finished reacting.
		ActionPoints--;
		yield return new WaitWhile(() => attacking || opponentIsFinishing || !attackHit);
		yield return DoSecondCheek(opponent);
	}

	private IEnumerator KnifeAttack(TacticsUnit opponent)
	{
		bool attacking = true;
		bool attackHit = false;
		bool opponentIsFinishing = false;
		// Same flow as AxAttack with the knife animation: a hit kills unless the target is
		// invincible or drops what it carries.
		StandUpIfNeeded(delegate
		{
			LookAtPosition(opponent.transform.position, IsVisible, true, delegate
			{
				AnimationLibrary.EnemyKnifeAttack(delegate
				{
					attackHit = true;
					if (!opponent.IsInvincible)
					{
						if (opponent.CarryingUnit != null)
						{
							opponent.CarryingUnit.Kill();
							opponentIsFinishing = true;
							opponent.ThrowDownBody(delegate
							{
								opponentIsFinishing = false;
							});
						}
						else if (opponent.CarryingLoot != null)
						{
							opponentIsFinishing = true;
							opponent.ThrowBox(delegate
							{
								opponentIsFinishing = false;
							});
						}
						else
						{
							opponent.Kill();
							opponentIsFinishing = true;
							opponent.AnimationLibrary.Death(false, delegate
							{
								opponentIsFinishing = false;
							});
						}
					}
				}, delegate
				{
					SitDownIfNeeded(delegate
					{
						attacking = false;
					});
				});
			});
		});
		ActionPoints--;
		yield return new WaitWhile(() => attacking || opponentIsFinishing || !attackHit);
		yield return DoSecondCheek(opponent);
	}

	private IEnumerator TryKillHostageCoroutine()
	{
		// No attempt without action points; a hand-wounded unit cannot shoot the hostage and
		// fights instead.
		if (ActionPoints == 0)
		{
			yield break;
		}
		if (Injury == InjuryBodyParts.Hand)
		{
			yield return CombatCoroutine();
			yield break;
		}
		Hostage hostage = Battle.Battleground.GetClosestAliveHostage(this);
		if (hostage == null)
		{
			yield break;
		}
		// A roof area of 0 means none; otherwise that roof is hidden so the execution is visible.
		int roofArea = Battle.grid.CellRoofAreas[Battle.grid.GetCellIndex(GridX, GridY)];
		if (roofArea != 0)
		{
			Battle.Battleground.GetRoof(roofArea).SetVisibility(false);
		}
		Battle.CameraController.SetTarget(base.transform, Vector2.zero, false);
		// Shooter and hostage are forced visible so the player always sees the killing.
		OverrideVisibility(true);
		hostage.OverrideVisibility(true);
		bool killedTheHostage = false;
		LookAtPosition(hostage.GridWorldPosition3D, false, false, delegate
		{
			AnimationLibrary.GunAttack(CoverDirections.Straight, 0f, false, delegate
			{
				VibrationManager.PlayVibration(VibrationTypes.SmallHit2);
				PlayGunshot();
				hostage.Kill();
			}, delegate
			{
				Battle.Mission.CheckMissionState();
				killedTheHostage = true;
			});
		});
		yield return new WaitUntil(() => killedTheHostage);
	}

	public override float GetShotChance(TacticsUnit target, int shooterX, int shooterY, int targetX, int targetY, int targetCoverEdge, InjuryBodyParts bodyPart)
	{
		if (target.IsInvincible)
		{
			return 0f;
		}
		// Applied in order: weapon multiplier, player headcount, location, then difficulty, and
		// finally clamped to 0 to 1. For example, a base of 0.6 with a rifle gives 0.69, six
		// healthy cops add 0.1 to reach 0.79, and Hard against a cop adds 0.15 to reach 0.94. At
		// the GunShop location the value is halved before the Hard bonus.
		float chance = base.GetShotChance(target, shooterX, shooterY, targetX, targetY, targetCoverEdge, bodyPart);
		if (IsUsingRifle)
		{
			chance *= 1.15f;
		}
		else if (IsUsingMachineGun)
		{
			chance *= 1.05f;
		}
		else if (IsUsingShotgun)
		{
			chance *= 1.1f;
		}
		if (Battle.PhaseController.PlayerPhase.NumHealthyUnits >= 6)
		{
			chance += 0.1f;
		}
		else if (Battle.PhaseController.PlayerPhase.NumHealthyUnits <= 3)
		{
			chance -= 0.1f;
		}
		if (Battle.Mission.Location == RiptonMapLocations.GunShop)
		{
			chance *= 0.5f;
		}
		if (GameManager.State.Difficulty == GameDifficulties.Hard && target is Cop)
		{
			chance += 0.15f;
		}
		return Mathf.Clamp01(chance);
	}

	/// <summary>
	/// ContextMenu lets the base Reset be run from the component's menu in the inspector.
	/// </summary>
	[ContextMenu("Setup")]
	public override void Reset()
	{
		base.Reset();
	}

	public bool CheckingSuspicious { get; private set; }

	/// <summary>
	/// The three view distances, in cells, set both the vision bands in GetObjectsDistanceInVision
	/// and the sizes of the debug circles.
	/// </summary>
	public override int MaxViewDistance { get; } = 11;


	public int MediumViewDistance { get; } = 8;


	public int ShortViewDistance { get; } = 3;


	/// <summary>
	/// The first time it is set, the debug circles are loaded asynchronously and SetVisionArea
	/// stores the flag only when loading ends, so the getter reports the old value until then.
	/// </summary>
	public bool VisionAreaVisible
	{
		get
		{
			return visionAreaVisible;
		}
		set
		{
			if (visionAreaVisible != value)
			{
				if (shortViewObject == null || mediumViewObject == null || longViewObject == null)
				{
					StartCoroutine(CreateDebugViews(value));
				}
				else
				{
					SetVisionArea(value);
				}
			}
		}
	}

	private void SetVisionArea(bool value)
	{
		visionAreaVisible = value;
		longViewObject.gameObject.SetActive(value);
		mediumViewObject.gameObject.SetActive(value);
		shortViewObject.gameObject.SetActive(value);
		// Each circle radius is (distance + 0.5) cells, matching the vision ranges. For example,
		// the short view of 3 cells covers 3.5 cells.
		float shortScale = (ShortViewDistance + 0.5f) * CellData.CellSize;
		shortViewObject.transform.localScale = new Vector3(shortScale, shortScale, shortScale);
		float mediumScale = (MediumViewDistance + 0.5f) * CellData.CellSize;
		mediumViewObject.transform.localScale = new Vector3(mediumScale, mediumScale, mediumScale);
		float longScale = (MaxViewDistance + 0.5f) * CellData.CellSize;
		longViewObject.transform.localScale = new Vector3(longScale, longScale, longScale);
	}

	public IEnumerator CreateDebugViews(bool value)
	{
		// The three prefabs are loaded one after another, each after the bundle manager is idle.
		// Each is parented to the unit, raised 0.1 above it, and rotated 90 degrees about X to lie
		// flat.
		yield return GameAssetBundleManager.WaitWhileLoading();
		AssetBundleLoadAssetOperation shortPrefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, "ShortView");
		yield return shortPrefabRequest;
		GameObject shortViewPrefab = shortPrefabRequest.asset as GameObject;
		shortViewObject = UnityEngine.Object.Instantiate(shortViewPrefab);
		shortViewObject.transform.parent = base.gameObject.transform;
		shortViewObject.transform.localPosition = new Vector3(0f, 0.1f, 0f);
		shortViewObject.transform.localRotation = Quaternion.identity;
		shortViewObject.transform.Rotate(90f, 0f, 0f);
		yield return GameAssetBundleManager.WaitWhileLoading();
		AssetBundleLoadAssetOperation mediumPrefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, "MediumView");
		yield return mediumPrefabRequest;
		GameObject mediumViewPrefab = mediumPrefabRequest.asset as GameObject;
		mediumViewObject = UnityEngine.Object.Instantiate(mediumViewPrefab);
		mediumViewObject.transform.parent = base.gameObject.transform;
		mediumViewObject.transform.localPosition = new Vector3(0f, 0.1f, 0f);
		mediumViewObject.transform.localRotation = Quaternion.identity;
		mediumViewObject.transform.Rotate(90f, 0f, 0f);
		yield return GameAssetBundleManager.WaitWhileLoading();
		AssetBundleLoadAssetOperation longPrefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, "LongView");
		yield return longPrefabRequest;
		GameObject longViewPrefab = longPrefabRequest.asset as GameObject;
		longViewObject = UnityEngine.Object.Instantiate(longViewPrefab);
		longViewObject.transform.parent = base.gameObject.transform;
		longViewObject.transform.localPosition = new Vector3(0f, 0.1f, 0f);
		longViewObject.transform.localRotation = Quaternion.identity;
		longViewObject.transform.Rotate(90f, 0f, 0f);
		SetVisionArea(value);
	}

	public bool IsCautious { get; private set; }

	public bool IsInAlert { get; set; }

	public void RegisterSuspiciousActivity(int x, int y, bool doSoundAndMarker = true)
	{
		// A disturbance is ignored when the unit is already alarmed or alerted, unconscious, or
		// more than MaxViewDistance (11) cells away in straight cell distance.
		if (Battle.PhaseController.IsAlarmRaisedFor(this) || IsInAlert || !IsConscious || CellData.DistanceInCells(GridX, GridY, x, y) > MaxViewDistance)
		{
			return;
		}
		// A search result of exactly 0 also ends the check.
		if (Battle.Battleground.PathFinder.Search(GridX, GridY, x, y, int.MaxValue, true, tempPath) == 0f)
		{
			return;
		}
		TacticsObject objectInCell = Battle.Battleground.GetObjectInCell(x, y);
		// The object in the disturbed cell is graded like a sighting; an empty cell gives a null
		// object, and DoAction then does nothing.
		ActionsToTake action = CheckObject(objectInCell);
		DoAction(objectInCell, action, doSoundAndMarker);
	}

	public void PutInAlertState(int suspiciousX, int suspiciousY, bool doSoundAndMarker = true)
	{
		if (!IsConscious)
		{
			return;
		}
		// Cautiousness is cleared even when the unit is already alerted.
		if (IsCautious)
		{
			AnimationLibrary.SetSuspicious(false);
			IsCautious = false;
			UnitOverlayInfoManager.RemovePermanentMarker(base.transform, OverlayMarkers.Suspicious);
		}
		if (IsInAlert || Battle.PhaseController.IsAlarmRaisedFor(this))
		{
			return;
		}
		// The unit turns toward the disturbance only when the position is valid and it is not
		// frozen.
		if (suspiciousX >= 0 && suspiciousY >= 0 && RemainingFreezeTurns == 0)
		{
			LookAtPosition(CellData.GetCellWorldPos3D(suspiciousX, suspiciousY), !IsVisible, true);
		}
		SetToAlerted();
		// A hand-wounded unit keeps its current combat behaviour.
		if (Injury != InjuryBodyParts.Hand)
		{
			CombatBehaviour = AICombatBehaviours.Offensive;
		}
		// SetToAlerted clears CheckingSuspicious, and it is set again here, so an alerted unit
		// still has a spot to check. UpdateOutlineAndMarkers keeps the suspicious marker hidden
		// while in alert.
		CheckingSuspicious = true;
		this.suspiciousX = suspiciousX;
		this.suspiciousY = suspiciousY;
		if (doSoundAndMarker)
		{
			DoAlertSoundAndMarker();
		}
		UpdateVisibility();
		UpdateOutlineAndMarkers();
	}

	public void RegisterCop(Cop cop)
	{
		// A cop's presence is graded only for calm, conscious units with no freeze turns.
		if (!Battle.PhaseController.IsAlarmRaisedFor(this) && !IsInAlert && IsConscious && FreezeTurns <= 0)
		{
			DoAction(cop, CheckObject(cop));
		}
	}

	public void OnAlarmRaised()
	{
		// The alert state is set even for units that are down or off the ground, so they wake up
		// alerted; only those able to act also change pose and cover.
		SetToAlerted();
		if (!IsActiveOnGround || !IsConscious)
		{
			UpdateOutlineAndMarkers();
			return;
		}
		AnimationLibrary.CancelIdleAnimation();
		UpdateVisibility();
		UpdateOutlineAndMarkers();
		Cover.Update();
		if (Cover.IsInHalfCover != AnimationLibrary.InLowCover)
		{
			AnimationLibrary.ChangeCover(Cover.IsInHalfCover, Cover.SuggestedDirection);
		}
	}

	/// <summary>
	/// Classifies a target cell as Near, Medium, Long or None. Ranges are (distance + 0.5) cells,
	/// halved for cops while the unit fights only rivals. The field of view is 135 degrees standing
	/// and 90 moving, narrowed to 90 in the medium band and 60 in the long band, and widened to 95
	/// when moving close by. A lying target is hidden by any cover between.
	/// </summary>
	public EnemyVisionAreas GetObjectsDistanceInVision(int targetX, int targetY, UnitCover targtCover, bool isLyingOnGround, bool isCop)
	{
		float rangeFactor = 1f;
		if (isCop && !IsInAlert && AttackingOtherOpponents)
		{
			rangeFactor = 0.5f;
		}
		float longRange = (MaxViewDistance + 0.5f) * CellData.CellSize * rangeFactor;
		float mediumRange = (MediumViewDistance + 0.5f) * CellData.CellSize * rangeFactor;
		float shortRange = (ShortViewDistance + 0.5f) * CellData.CellSize * rangeFactor;
		Vector3 offset = Battle.grid.GetCellBy2DCoords(targetX, targetY).PositionWorldSpace3D - base.transform.position;
		Vector2 direction = new Vector2(offset.x, offset.z);
		float magnitude = direction.magnitude;
		// This early cut allows 1.4 times the long range, so a target just past the long range
		// still falls in the Long band. With a cell size of 1, the long range is 11.5 and the
		// cut-off 16.1, so a target 14 away is tested as Long.
		if (magnitude > longRange * 1.4f)
		{
			return EnemyVisionAreas.None;
		}
		CoverTypes bestCoverBetweenCells = Battle.Battleground.GetBestCoverBetweenCells(GridX, GridY, targetX, targetY);
		if (isLyingOnGround && bestCoverBetweenCells != CoverTypes.None)
		{
			return EnemyVisionAreas.None;
		}
		direction /= magnitude;
		Vector3 forward3D = base.transform.forward;
		Vector2 from = new Vector2(forward3D.x, forward3D.z);
		float fieldOfView = (IsMoving ? 90f : 135f);
		bool isLongRange = magnitude > mediumRange;
		bool isBeyondShortRange = magnitude > shortRange;
		if (isLongRange)
		{
			fieldOfView = 60f;
		}
		else if (isBeyondShortRange)
		{
			fieldOfView = 90f;
		}
		else if (IsMoving)
		{
			fieldOfView += 5f;
		}
		// Outside its own turn, the unit notices any adjacent cell, diagonals included, whatever
		// its facing, unless cover lies between; the line-of-sight test is skipped for it.
		if (!DoingTurn && Mathf.Abs((float)GridX - (float)targetX) <= 1f + Mathf.Epsilon && Mathf.Abs((float)GridY - (float)targetY) <= 1f + Mathf.Epsilon)
		{
			if (bestCoverBetweenCells != CoverTypes.None)
			{
				return EnemyVisionAreas.None;
			}
		}
		else
		{
			// The half-angle gets a small margin: at 135 degrees a target must be under 67.49
			// degrees off the unit's facing.
			if (Vector2.Angle(direction, from) >= fieldOfView * 0.5f - 0.01f)
			{
				return EnemyVisionAreas.None;
			}
			if (!Battle.Battleground.EnemyCanSee(this, targetX, targetY, targtCover, isLyingOnGround))
			{
				return EnemyVisionAreas.None;
			}
		}
		if (isLongRange)
		{
			return EnemyVisionAreas.Long;
		}
		if (isBeyondShortRange)
		{
			return EnemyVisionAreas.Medium;
		}
		return EnemyVisionAreas.Near;
	}

	/// <summary>
	/// Grades one object into an ActionsToTake level; GetSuspiciousObject relies on the enum order
	/// to rank them. An alerted unit returns Alert for anything but itself. Healthy, free, calm
	/// allies and anything out of sight give Nothing.
	/// </summary>
	private ActionsToTake CheckObject(TacticsObject obj)
	{
		if (obj == this)
		{
			return ActionsToTake.Nothing;
		}
		if (IsInAlert)
		{
			return ActionsToTake.Alert;
		}
		TacticsUnit tacticsUnit = obj as TacticsUnit;
		if (tacticsUnit == null)
		{
			return ActionsToTake.Nothing;
		}
		if (tacticsUnit.Disappeared || tacticsUnit.IsInSafeZone)
		{
			return ActionsToTake.Nothing;
		}
		Enemy enemy = obj as Enemy;
		bool isOpponent = false;
		if (enemy != null)
		{
			if (!enemy.IsActive || enemy.data.InitiallyDead)
			{
				return ActionsToTake.Nothing;
			}
			isOpponent = Battle.PhaseController.EnemyPhase.AreOpponents(this, enemy);
			if (enemy.IsConscious && enemy.Injury == InjuryBodyParts.None && !enemy.IsArrested && enemy.RemainingFreezeTurns == 0 && !isOpponent && !Battle.PhaseController.IsAlarmRaisedFor(enemy))
			{
				return ActionsToTake.Nothing;
			}
		}
		UnitCover cover = tacticsUnit?.Cover;
		bool isLyingOnGround = tacticsUnit != null && tacticsUnit.IsLyingOnGround;
		Cop cop = obj as Cop;
		EnemyVisionAreas objectsDistanceInVision = GetObjectsDistanceInVision(obj.GridX, obj.GridY, cover, isLyingOnGround, cop != null);
		if (objectsDistanceInVision == EnemyVisionAreas.None)
		{
			return ActionsToTake.Nothing;
		}
		if (enemy != null)
		{
			bool hasActiveOpponents = Battle.PhaseController.EnemyPhase.HasAnyActiveOpponents(this);
			// An ally attacked by rivals, or a downed rival, pulls this unit into the fight only
			// if it has active rivals, and wakes that enemy's group.
			if (enemy.AttackedByOtherOpponents && !isOpponent)
			{
				if (hasActiveOpponents)
				{
					Battle.PhaseController.EnemyPhase.ActivateEnemyGroup(enemy.GroupId);
					return ActionsToTake.AttackingOtherEnemies;
				}
				return ActionsToTake.Nothing;
			}
			if (isOpponent && (enemy.IsDead || enemy.Injury == InjuryBodyParts.Torso))
			{
				if (hasActiveOpponents)
				{
					Battle.PhaseController.EnemyPhase.ActivateEnemyGroup(enemy.GroupId);
					return ActionsToTake.AttackingOtherEnemies;
				}
				return ActionsToTake.Nothing;
			}
			if (isOpponent)
			{
				Debug.Log("saw an opponent");
			}
			else
			{
				Debug.Log("Saw a dead/stunned/arrested/injured/opponent enemy");
			}
		}
		if (cop != null)
		{
			Debug.Log("Saw a cop: " + cop.EmployeeData.FullName);
		}
		if (isOpponent)
		{
			Battle.PhaseController.EnemyPhase.ActivateEnemyGroup(enemy.GroupId);
		}
		if (IsCrazy && isOpponent)
		{
			return ActionsToTake.AttackingOtherEnemies;
		}
		// Seeing something again after staying cautious through at least one turn start escalates
		// straight to Alert, or to a fight for a rival.
		if (IsCautious && turnsSinceCautious > 0)
		{
			return isOpponent ? ActionsToTake.AttackingOtherEnemies : ActionsToTake.Alert;
		}
		// Close sightings alert the unit, or start a fight for a rival. In the medium and long
		// bands a unit on its own turn goes to check the spot; a leg-wounded one, or one outside
		// its turn, only becomes cautious.
		if (objectsDistanceInVision == EnemyVisionAreas.Near)
		{
			if (!isOpponent)
			{
				return ActionsToTake.Alert;
			}
			return ActionsToTake.AttackingOtherEnemies;
		}
		if (objectsDistanceInVision == EnemyVisionAreas.Medium)
		{
			if (DoingTurn)
			{
				return (Injury != InjuryBodyParts.Leg) ? ActionsToTake.Suspicious : ActionsToTake.Cautious;
			}
			return ActionsToTake.Cautious;
		}
		if (DoingTurn)
		{
			return (Injury != InjuryBodyParts.Leg) ? ActionsToTake.Suspicious : ActionsToTake.Cautious;
		}
		return ActionsToTake.Cautious;
	}

	/// <summary>
	/// Caution lasts maxCautiousTurns (2) turn starts. At the first, the counter goes 0 to 1 and
	/// the marker counts down from 2 to 1. At the second it reaches 2 and caution clears. When the
	/// player can see the unit, the camera and marker animation play before callback.
	/// </summary>
	protected override void DoActionsOnTurnStart(Action callback)
	{
		if (!IsCautious)
		{
			callback();
			return;
		}
		int oldValue = turnsSinceCautious;
		turnsSinceCautious++;
		if (IsVisible || visibleOutlineCount > 0)
		{
			FocusCamera(delegate
			{
				UnitOverlayInfoManager.AddCautiousMarker(transform, maxCautiousTurns - oldValue, maxCautiousTurns - turnsSinceCautious, maxCautiousTurns, delegate
				{
					CheckCautiousState();
					callback();
				});
			});
		}
		else
		{
			CheckCautiousState();
			callback();
		}
	}

	private void CheckCautiousState()
	{
		if (turnsSinceCautious >= maxCautiousTurns)
		{
			AnimationLibrary.SetSuspicious(false);
			IsCautious = false;
			turnsSinceCautious = 0;
			UnitOverlayInfoManager.RemovePermanentMarker(base.transform, OverlayMarkers.Suspicious);
		}
	}

	/// <summary>
	/// Turns a grade into a state change; a null object or Nothing changes nothing.
	/// </summary>
	private void DoAction(TacticsObject obj, ActionsToTake action, bool doSoundAndMarker = true)
	{
		if (obj == null)
		{
			return;
		}
		switch (action)
		{
		case ActionsToTake.Cautious:
			PutInCautiousState(doSoundAndMarker);
			break;
		case ActionsToTake.Suspicious:
			SetSuspectPlaceToCheck(obj.GridX, obj.GridY, doSoundAndMarker);
			break;
		case ActionsToTake.Alert:
		{
			PutInAlertState(obj.GridX, obj.GridY, doSoundAndMarker);
			Enemy enemy;
			// Alerted by an ally that is itself alarmed and unharmed, the unit joins that ally's
			// group.
			if ((enemy = (obj as Enemy)) != null && IsJustInAlertState(enemy))
			{
				GroupId = enemy.GroupId;
			}
			break;
		}
		case ActionsToTake.AttackingOtherEnemies:
			SetToAttackingOtherEnemies();
			break;
		}
	}

	/// <summary>
	/// True only for an enemy covered by the alarm and not arrested, stunned, injured, dead or
	/// frozen.
	/// </summary>
	private bool IsJustInAlertState(Enemy enemy)
	{
		if (!Battle.PhaseController.IsAlarmRaisedFor(enemy))
		{
			return false;
		}
		if (enemy.IsArrested || enemy.RemainingStunnedTurns > 0 || enemy.Injury != InjuryBodyParts.None || enemy.IsDead || enemy.RemainingFreezeTurns > 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Applies a sighting and then plays it out. It highlights the object, raises the alarm if the
	/// phase controller agrees, and then fights or walks to check the spot. With nothing seen, it
	/// patrols only when asked.
	/// </summary>
	private IEnumerator DoActionCoroutine(TacticsObject obj, ActionsToTake action, bool doPatrolIfNothing)
	{
		if (obj == null || action == ActionsToTake.Nothing)
		{
			if (doPatrolIfNothing)
			{
				yield return StartCoroutine(PatrolCoroutine());
			}
		}
		else
		{
			bool wasAlert = Battle.PhaseController.IsAlarmRaisedFor(this);
			Enemy enemy = obj as Enemy;
			// Alert sounds and markers play only for sightings of non-rivals that are not in a
			// fight with rivals.
			bool doSoundAndMarker = enemy == null || (!Battle.PhaseController.EnemyPhase.AreOpponents(this, enemy) && !enemy.AttackedByOtherOpponents);
			DoAction(obj, action, doSoundAndMarker);
			yield return HighlightSuspiciousObject(obj, action);
			if (action == ActionsToTake.Alert && Battle.PhaseController.ShouldRaiseTheAlarm(this, obj.GridX, obj.GridY))
			{
				yield return StartCoroutine(RaiseAlarmCoroutine(obj.GridX, obj.GridY));
			}
			if (Battle.PhaseController.IsAlarmRaisedFor(this))
			{
				// A unit pulled into a fresh alarm with no points left gets one, so it can respond
				// in the same turn.
				if (!wasAlert && ActionPoints == 0)
				{
					ActionPoints = 1;
				}
				yield return StartCoroutine(CombatCoroutine());
			}
			else if (CheckingSuspicious)
			{
				// Each check call moves by at most one point, so this loop repeats until points
				// run out or the alarm is raised.
				while (ActionPoints > 0 && !Battle.PhaseController.IsAlarmRaisedFor(this))
				{
					yield return StartCoroutine(CheckSuspiciousCoroutine());
				}
				if (Battle.PhaseController.IsAlarmRaisedFor(this))
				{
					yield return StartCoroutine(CombatCoroutine());
				}
			}
		}
	}

	public void SetSuspectPlaceToCheck(int x, int y, bool doSoundAndMarker = true)
	{
		// The trip home records the unit's starting cell only on the first suspicion; a new spot
		// found during a check keeps the original return point.
		if (!CheckingSuspicious || x != suspiciousX || y != suspiciousY)
		{
			suspiciousX = x;
			suspiciousY = y;
			if (!CheckingSuspicious)
			{
				originalX = GridX;
				originalY = GridY;
			}
			CheckingSuspicious = true;
			AnimationLibrary.CancelIdleAnimation();
			if (doSoundAndMarker)
			{
				DoSuspiciousSoundAndMarker();
			}
			UpdateOutlineAndMarkers();
		}
	}

	public void PutInCautiousState(bool doSoundAndMarker = true)
	{
		if (!IsCautious)
		{
			AnimationLibrary.SetSuspicious(true);
			IsCautious = true;
			turnsSinceCautious = 0;
			if (doSoundAndMarker)
			{
				DoSuspiciousSoundAndMarker();
			}
			UpdateOutlineAndMarkers();
		}
	}

	/// <summary>
	/// Returns the object with the highest grade among the phase's interesting objects, keeping the
	/// first one found on a tie. After the alarm it returns nothing unless findInAlarmState is set.
	/// </summary>
	protected TacticsObject GetSuspiciousObject(out ActionsToTake result, bool findInAlarmState = false)
	{
		if (Battle.PhaseController.IsAlarmRaisedFor(this) && !findInAlarmState)
		{
			result = ActionsToTake.Nothing;
			return null;
		}
		TacticsObject suspiciousObject = null;
		result = ActionsToTake.Nothing;
		foreach (TacticsObject interestingObject in Battle.PhaseController.EnemyPhase.InterestingObjects)
		{
			ActionsToTake actionsToTake = CheckObject(interestingObject);
			if (actionsToTake > result)
			{
				result = actionsToTake;
				suspiciousObject = interestingObject;
			}
		}
		return suspiciousObject;
	}

	private IEnumerator HighlightSuspiciousObject(TacticsObject suspiciousObject, ActionsToTake action)
	{
		// Nothing is highlighted once the alarm is raised, for hidden objects, or for the spot
		// already being checked.
		if (suspiciousObject == null || Battle.PhaseController.IsAlarmRaisedFor(this) || !suspiciousObject.IsVisible || (CheckingSuspicious && suspiciousObject.GridX == suspiciousX && suspiciousObject.GridY == suspiciousY))
		{
			yield break;
		}
		bool targeting = true;
		// The camera pans to the object while keeping this unit slightly weighted in frame, blinks
		// an outline on cops, and returns to the unit if visible.
		Battle.CameraController.SetTarget(suspiciousObject.transform, base.transform, 0.1f, Vector2.zero, false, delegate
		{
			targeting = false;
		});
		yield return new WaitWhile(() => targeting);
		if (suspiciousObject is Cop)
		{
			yield return suspiciousObject.ShowBlinkingOutline(OutlineColor);
		}
		if (IsVisible)
		{
			targeting = true;
			Battle.CameraController.SetTarget(base.transform, Vector2.zero, false, delegate
			{
				targeting = false;
			});
			yield return new WaitWhile(() => targeting);
		}
	}

	private IEnumerator CheckSuspiciousCoroutine()
	{
		if (!IsConscious)
		{
			ActionPoints = 0;
			yield break;
		}
		if (IsVisible)
		{
			Battle.CameraController.SetTarget(base.transform, Vector2.zero, false);
		}
		// The check is a two-leg trip. The first call walks toward the spot with a single point
		// and, on arrival, sets goingBack. Later calls walk home and, once there, clear the check
		// and end the turn. Any raised alarm stops the trip.
		if (goingBack)
		{
			yield return MoveToPosition(originalX, originalY, true);
			if (!Battle.PhaseController.IsAlarmRaisedFor(this) && GridX == originalX && GridY == originalY)
			{
				CheckingSuspicious = false;
				goingBack = false;
				ActionPoints = 0;
				UpdateOutlineAndMarkers();
			}
			yield break;
		}
		else
		{
			ActionPoints = 1;
			yield return MoveToPosition(suspiciousX, suspiciousY, true);
			if (!Battle.PhaseController.IsAlarmRaisedFor(this) && GridX == suspiciousX && GridY == suspiciousY)
			{
				goingBack = true;
			}
		}
		Battle.CameraController.ResetTarget();
	}

	private void DoSuspiciousSoundAndMarker()
	{
		// Cautious units keep a permanent marker; others get a brief one. Markers are shown only
		// when the player can see the unit.
		SoundEffectManager.PlaySound3D("TacticsEnemySuspicious", base.transform.position, 10f, true);
		VibrationManager.PlayVibration(VibrationTypes.LightNotice);
		if (IsVisible)
		{
			if (IsCautious)
			{
				UnitOverlayInfoManager.AddPermanentMarker(this, OverlayMarkers.Suspicious);
			}
			else
			{
				UnitOverlayInfoManager.AddMarker(this, OverlayMarkers.Suspicious);
			}
		}
	}

	private void DoAlertSoundAndMarker()
	{
		SoundEffectManager.PlaySound3D("TacticsAlarmed", base.transform.position, 10f, true);
		VibrationManager.PlayVibration(VibrationTypes.HardNotice);
		UpdateOutlineAndMarkers();
	}

	private IEnumerator RaiseAlarmCoroutine(int x, int y)
	{
		// Waits frame by frame until the radio animation chain in RaiseAlarm completes; the alert
		// sound is skipped here.
		SetToAlerted();
		bool waiting = true;
		RaiseAlarm(true, x, y, delegate
		{
			waiting = false;
		}, false);
		while (waiting)
		{
			yield return null;
		}
	}

	private void RaiseAlarm(bool raise, int x, int y, Action callback, bool doSoundAndMarker = true)
	{
		// Nothing needs raising when not asked or when the alarm already covers every enemy, so
		// callback runs at once.
		if (!raise || Battle.PhaseController.AlarmIsRaisedForAll)
		{
			callback();
			return;
		}
		Debug.Log("Raising the alarm!!!!", base.gameObject);
		SetToAlerted();
		if (doSoundAndMarker)
		{
			DoAlertSoundAndMarker();
		}
		if (!animator.enabled)
		{
			animator.enabled = true;
		}
		// The callback chain is camera, stand up, radio call, the phase controller's alarm, and
		// back into pose. callback fires only at the end of it.
		Battle.CameraController.SetTarget(base.transform, Vector2.zero, false, delegate
		{
			StandUpIfNeeded(delegate
			{
				AnimationLibrary.DoRadio(delegate
				{
					Battle.PhaseController.RaiseAlarm(this, x, y, delegate
					{
						SitDownIfNeeded(callback);
					});
				});
			});
		});
	}

	private void StandUpIfNeeded(Action callback)
	{
		// Leg-wounded units are on the ground and must stand; half-cover units only uncrouch.
		if (Injury == InjuryBodyParts.Leg)
		{
			AnimationLibrary.StandUp(callback);
		}
		else if (Cover.IsInHalfCover)
		{
			AnimationLibrary.ChangeCover(false, null, callback);
		}
		else
		{
			callback();
		}
	}

	private void SitDownIfNeeded(Action callback)
	{
		if (Injury == InjuryBodyParts.Leg)
		{
			AnimationLibrary.SitDown(callback);
		}
		else if (Cover.IsInCover)
		{
			// Cover is recomputed after the action. The unit faces the suggested cover direction
			// and crouches only if the cover is half height.
			Cover.Update();
			LookAtPosition(base.transform.position + Cover.SuggestedDirection, false, false, delegate
			{
				if (Cover.IsInHalfCover)
				{
					AnimationLibrary.ChangeCover(true, null, callback);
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

	/// <summary>
	/// Full alert overrides every lesser state: suspicion and caution are cleared and the patrol
	/// animation set is dropped.
	/// </summary>
	public void SetToAlerted()
	{
		IsInAlert = true;
		CheckingSuspicious = false;
		IsCautious = false;
		turnsSinceCautious = 0;
		AnimationLibrary.CancelIdleAnimation();
		UsingNoPatrolAnimations = false;
		UpdateOutlineAndMarkers();
	}

	[SerializeField]
	private bool CanShowIdleAnimations = true;

	[NonSerialized]
	private EnemyData data;

	private Animator animator;

	private string prefabName;

	private int patrolActionIndex;

	private int killHostageWaitTurns;

	/// <summary>
	/// Null means visibility is computed; true or false forces it.
	/// </summary>
	private bool? overrideVisibility;

	private int visibleOutlineCount;

	/// <summary>
	/// Set when the unit may stop animating; OnUpdate acts on it once the unit is also idle, hidden
	/// and faded out.
	/// </summary>
	private bool shouldDisableAnimator;

	private OutlineEffect alertOutline;

	private OutlineEffect lookoutOutline;

	private float timeTillNextIdle;

	private const float minTimeBetweenIdles = 5f;

	private const float maxTimeBetweenIdles = 15f;

	private bool usingNoPatrolAnimations;

	/// <summary>
	/// Points spent on movement this turn, reset by TurnCoroutine and capped by
	/// MaxActionPointsUsedForMovements.
	/// </summary>
	protected int actionPointsUsedForMovement;

	private bool gotVisibleFromShooting;

	protected bool lastShotSuccess;

	private bool visionAreaVisible;

	private GameObject shortViewObject;

	private GameObject mediumViewObject;

	private GameObject longViewObject;

	private const float StandingFoV = 135f;

	private const float MovingFoV = 90f;

	private const float LongRangeFoV = 60f;

	private const int maxCautiousTurns = 2;

	/// <summary>
	/// One scratch path list is shared by every search in this class. The overwatch continuation in
	/// FollowPath reads its last cell as the destination.
	/// </summary>
	private List<CellData> tempPath = new List<CellData>();

	/// <summary>
	/// Counts turn starts spent cautious; CheckObject escalates once it is above 0.
	/// </summary>
	private int turnsSinceCautious;

	/// <summary>
	/// True once the unit has reached the suspicious spot and is walking back to originalX and
	/// originalY.
	/// </summary>
	private bool goingBack;

	private int originalX;

	private int originalY;

	/// <summary>
	/// The controller the model had on Initialize, restored when no-patrol animations are turned
	/// off.
	/// </summary>
	private RuntimeAnimatorController normalAnimationConrtoller;

	[SerializeField]
	private RuntimeAnimatorController NoPatrolAnimationController;

	[SerializeField]
	public bool IsUsingRifle;

	[SerializeField]
	public bool IsUsingMachineGun;

	[SerializeField]
	public bool IsUsingShotgun;

	[SerializeField]
	public bool UsingAx;

	[SerializeField]
	public bool UsingKnife;

	[SerializeField]
	public bool IsCrazy;

	public bool IsLeader;

	public bool IsStrong;

	public bool IsActive { get; private set; } = true;


	[SerializeField]
	public Color OutlineColor = new Color(0.675f, 0.17f, 0.17f, 1f);

	[SerializeField]
	private int MaxActionPointsUsedForMovements = 2;

	private string currentState = "";

	/// <summary>
	/// Starts high, so a unit hidden from the start can move without animation from its first step.
	/// </summary>
	private int numMovesInvisible = 100;

	/// <summary>
	/// Only strong enemies use it, as the stun shield in GetStunned.
	/// </summary>
	private int shield = 2;

	/// <summary>
	/// -1 means no spot set; OnTurnStarted then uses the unit's own cell.
	/// </summary>
	private int suspiciousX = -1;

	private int suspiciousY = -1;

	[SerializeField]
	private string NameTextId = "TacticsGenericEnemyName";

	/// <summary>
	/// A shared pool of arrest effect animators, filled on demand by CreateArrestEffect.
	/// </summary>
	public static List<Animator> AllArrestEffects = new List<Animator>();

	/// <summary>
	/// Declared in order of severity; GetSuspiciousObject keeps the highest value, so reordering
	/// changes which sighting wins.
	/// </summary>
	protected enum ActionsToTake
	{
		Nothing,
		Cautious,
		Suspicious,
		Alert,
		AttackingOtherEnemies
	}

	public enum EnemyVisionAreas
	{
		Near,
		Medium,
		Long,
		None
	}
}
