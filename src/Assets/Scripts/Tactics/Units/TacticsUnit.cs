/*
 * Abstract base for tactics units. It holds action points, injury, bloodloss, stun and freeze
 * counters, carrying links and cover, and it drives the callback chains for moving, attacking,
 * carrying and turn-start upkeep. Nearly every operation is asynchronous: a method starts motion
 * through TacticsUnitController or an animation through CharacterAnimation and continues in nested
 * callbacks, so the caller's callback fires only when the whole chain has ended. Initialize must
 * run before gameplay calls, because it creates the weapons and the UnitCover that most methods
 * update or read. Hit chances combine distance curves, cover, fences, skills and a per-turn
 * convergence bonus, and GetActionSuccess rolls against the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class TacticsUnit : TacticsObject
{
    #region references to components on the unit
    /// <summary>
    /// Moves and rotates the unit. Reset finds or adds it, and Initialize hands it the battle, the
    /// animation library and this unit; movement, look-at and body carrying all go through it.
    /// </summary>
    [SerializeField]
    public TacticsUnitController UnitController;

    /// <summary>
    /// Private holder of the animation component; other code reaches it through AnimationLibrary.
    /// </summary>
    [SerializeField]
    private CharacterAnimation CharacterAnimation;

    /// <summary>
    /// Reset assigns it by searching the hierarchy for a child named "Head". Attackers pass a
    /// target's AimTarget to VerticalAim.StartAiming.
    /// </summary>
    [SerializeField, Tooltip("Used for improving the aiming.")]
    public Transform AimTarget;

    [SerializeField]
    public CharacterEffectManager EffectManager;

    /// <summary>
    /// Pitches the upper body toward a target's AimTarget during gun, arrest, surrender and freeze
    /// animations.
    /// </summary>
    [SerializeField]
    public CharacterVerticalAim VerticalAim;

    /// <summary>
    /// Initialized with this unit and the battle at the end of Initialize, and only when present.
    /// </summary>
    [SerializeField]
    private CharacterFootStep FootSteps;

    /// <summary>
    /// For each sibling component the unit depends on, reuses and resets the one already on the
    /// GameObject or adds a new one when it is missing, so calling this repeatedly never stacks
    /// duplicate components.
    /// </summary>
    public override void Reset()
    {
        base.Reset();

        // reset all the references to other TacticsUnit components
        UnitController = GetComponent<TacticsUnitController>();
        if (UnitController == null)
        {
            UnitController = gameObject.AddComponent<TacticsUnitController>();
        }
        else
        {
            UnitController.Reset();
        }

        CharacterAnimation = GetComponent<CharacterAnimation>();
        if (CharacterAnimation == null)
        {
            CharacterAnimation = gameObject.AddComponent<CharacterAnimation>();
        }
        else
        {
            CharacterAnimation.Reset();
        }
        AimTarget = transform.FindChildRecursive("Head");

        EffectManager = GetComponent<CharacterEffectManager>();
        if (EffectManager == null)
        {
            EffectManager = gameObject.AddComponent<CharacterEffectManager>();
        }
        else
        {
            EffectManager.Reset();
        }

        VerticalAim = GetComponent<CharacterVerticalAim>();
        if (VerticalAim == null)
        {
            VerticalAim = gameObject.AddComponent<CharacterVerticalAim>();
        }
        else
        {
            VerticalAim.Reset();
        }

        FootSteps = GetComponent<CharacterFootStep>();
        if (FootSteps == null)
        {
            FootSteps = gameObject.AddComponent<CharacterFootStep>();
        }
        else
        {
            FootSteps.Reset();
        }

        // add an animation sound player to the unit: it is going to be used by many clips
        if (GetComponent<AnimationSoundPlayer>() == null)
        {
            gameObject.AddComponent<AnimationSoundPlayer>();
        }
    }

    /// <summary>
    /// Setting the weapon also switches the hand items: null selects WeaponTypes.EmptyHanded and
    /// any other value selects its WeaponType. When Items is null only the field changes, so assign
    /// through this property rather than the field to keep visuals in sync.
    /// </summary>
    public UnitWeapon ActiveWeapon
    {
        get
        {
            return activeWeapon;
        }

        set
        {
            activeWeapon = value;

            if (AnimationLibrary.Items != null)
            {
                if (value == null)
                {
                    AnimationLibrary.Items.SetWeapons(WeaponTypes.EmptyHanded);
                }
                else
                {
                    AnimationLibrary.Items.SetWeapons(value.WeaponType);
                }
            }
        }
    }
    private UnitWeapon activeWeapon;

    /// <summary>
    /// Both weapon slots are created in Initialize from the same animation library; the boolean
    /// passed to UnitWeapon distinguishes the two slots.
    /// </summary>
    public UnitWeapon SmallWeapon { get; private set; }

    public UnitWeapon BigWeapon { get; private set; }

    /// <summary>
    /// Static, so one evacuation effect instance serves every unit in the scene.
    /// ShowEvacuationEffect creates it on first use and then only moves and retriggers it.
    /// </summary>
    private static Animator safeZoneEffect;
    #endregion

    #region events
    /// <summary>
    /// Raised first thing in OnTurnStarted, even for units that are dead, evacuated or gone.
    /// </summary>
    public event Action<TacticsUnit> TurnStarted;
    /// <summary>
    /// Raised by BeginExecutingAction after the executing flags and ExecutingAction have been set.
    /// </summary>
    public event Action<TacticsUnit, TacticsActions> ActionStarted;
    /// <summary>
    /// Raised by both EndExecutingAction and ClearActionPoints once IsExecutingAction is false.
    /// </summary>
    public event Action<TacticsUnit> ActionDone;
    #endregion

    public string Id
    {
        get; private set;
    }

    public bool HasActionPoints
    {
        get
        {
            return ActionPoints > 0;
        }
    }

    /// <summary>
    /// Copied from ActionPoints in Initialize and in LoadFromSavedState; spending points in this
    /// class does not change it.
    /// </summary>
    public int PrevActionPoints
    {
        get;
        set;
    }

    #region injury
    /// <summary>
    /// Refilled to MaxActionPointsCount at turn start only when the unit is conscious; freezing,
    /// entering the safe zone, a torso wound, death and being put down all set it to 0.
    /// </summary>
    public int ActionPoints
    {
        get; set;
    }

    /// <summary>
    /// Default budget of 2 points per turn, used for the refill in OnTurnStarted and by Heal when
    /// it is asked to restore points.
    /// </summary>
    public virtual int MaxActionPointsCount
    {
        get
        {
            return 2;
        }
    }

    /// <summary>
    /// A single wound slot: while it is not None, any further hit kills (see TakeDamage).
    /// </summary>
    public InjuryBodyParts Injury
    {
        get;
        set;
    }

    /// <summary>
    /// With the base HandsIsAlright and LegsIsAlright this always equals Injury, because a Hand
    /// wound makes HandsIsAlright false and a Leg wound makes LegsIsAlright false. It reports None
    /// only when a subclass overrides those checks to call a limb wound harmless.
    /// LoadFromSavedState passes it to the animation restore.
    /// </summary>
    public InjuryBodyParts EffectiveInjury
    {
        get
        {
            if (Injury == InjuryBodyParts.Hand && HandsIsAlright)
            {
                return InjuryBodyParts.None;
            }
            else if  (Injury == InjuryBodyParts.Leg && LegsIsAlright)
            {
                return InjuryBodyParts.None;
            }
            else
            {
                return Injury;
            }
        }
    }

    /// <summary>
    /// Set from the wounded body part in TakeDamage and decremented at each turn start by DoInjury
    /// while the blood is not stopped; reaching 0 kills the unit.
    /// </summary>
    public int BloodlossTurnsTillDeath
    {
        get;
        private set;
    }

    /// <summary>
    /// Total bloodloss turns at the time of the wound, passed to the bloodloss marker as its
    /// maximum.
    /// </summary>
    public int BloodlossTurns
    {
        get;
        private set;
    }

    public bool IsBloodStopped
    {
        get;
        set;
    }

    /// <summary>
    /// Set by Kill, ForceKill or a loaded state; nothing in this class sets it back to false except
    /// loading.
    /// </summary>
    public bool IsDead
    {
        get;
        private set;
    }

    /// <summary>
    /// Raised to the larger of the current and new value by GetStunned and lowered by one per turn
    /// start in DoStun; any nonzero value makes the unit unconscious.
    /// </summary>
    public int RemainingStunnedTurns
    {
        get;
        set;
    }

    /// <summary>
    /// Length of the latest stun, used as the total on the stun marker.
    /// </summary>
    public int StunnedTurns
    {
        get;
        private set;
    }

    /// <summary>
    /// Set to 2 by Freeze and lowered by DoFreeze. A frozen unit still counts as conscious but
    /// cannot execute actions or shoot.
    /// </summary>
    public int RemainingFreezeTurns
    {
        get;
        private set;
    }

    public int FreezeTurns
    {
        get;
        private set;
    }
    #endregion

    public CharacterAnimation AnimationLibrary
    {
        get
        {
            return CharacterAnimation;
        }
    }

    public UnitCover Cover
    {
        get; private set;
    }

    public virtual int MaxMoveDistance
    {
        get
        {
            return 6;
        }
    }

    public virtual int MaxViewDistance
    {
        get
        {
            return 10;
        }
    }

    public virtual int MaxShotRange
    {
        get
        {
            return 10;
        }
    }

    /// <summary>
    /// Smaller of weapon range and view distance; with the base values both are 10, so it is 10.
    /// Shots beyond it get a 0 distance chance.
    /// </summary>
    public int CurrentShotRange
    {
        get
        {
            return Mathf.Min(MaxShotRange, MaxViewDistance);
        }
    }

    /// <summary>
    /// Range handed to Battleground.CanShoot by DoAction and GetActionChance; subclasses may widen
    /// or narrow it.
    /// </summary>
    public virtual int CurrentInteractionRange
    {
        get
        {
            return CurrentShotRange;
        }
    }

    /// <summary>
    /// Set true by FollowPath and cleared only at the end of FinishFollowPath, after the unit has
    /// settled back into cover; LoadFromSavedState also forces it false.
    /// </summary>
    public bool IsMoving
    {
        get; set;
    }

    public bool IsRotating
    {
        get
        {
            return UnitController.DoingLookAtTarget;
        }
    }

    public TacticsActions ExecutingAction
    {
        get; private set;
    }

    /// <summary>
    /// Set by BeginExecutingAction and cleared by EndExecutingAction, ClearActionPoints or loading.
    /// </summary>
    public bool IsExecutingAction
    {
        get; set;
    }

    /// <summary>
    /// Cleared at turn start only for units still in play, and set by BeginExecutingAction.
    /// </summary>
    public bool ExecutedActionInThisTurn
    {
        get;
        private set;
    }

    public override bool BlocksCell
    {
        get
        {
            // the cell will *not* be blocked if the unit is dead or lying on the ground
            return base.BlocksCell && !IsDead && Injury != InjuryBodyParts.Torso;
        }
    }

    public override bool CanUnitStopOnCell
    {
        get
        {
            // can always stop on the dead body
            return base.CanUnitStopOnCell || IsDead;
        }
    }

    /// <summary>
    /// Freeze is not part of this check, so a frozen unit is conscious; turn-start point refills
    /// depend on this value.
    /// </summary>
    public virtual bool IsConscious
    {
        get
        {
            return !IsDead && RemainingStunnedTurns == 0 && !IsBeingCarried && !IsInSafeZone && Injury != InjuryBodyParts.Torso;
        }
    }

    /// <summary>
    /// Combines consciousness with remaining points and the freeze counter; CanMove builds on it.
    /// </summary>
    public virtual bool CanExecuteActions
    {
        get
        {
            return IsConscious && ActionPoints > 0 && RemainingFreezeTurns == 0;
        }
    }

    public virtual bool IsLyingOnGround
    {
        get
        {
            return IsDead || Injury == InjuryBodyParts.Torso;
        }
    }

    /// <summary>
    /// Does not look at action points, only consciousness, hands and freeze.
    /// </summary>
    public virtual bool CanShootAtAll
    {
        get
        {
            return IsConscious && HandsIsAlright && RemainingFreezeTurns == 0;
        }
    }

    /// <summary>
    /// A leg wound blocks movement even when points remain.
    /// </summary>
    public bool CanMove
    {
        get
        {
            return CanExecuteActions && LegsIsAlright;
        }
    }

    /// <summary>
    /// Stunned, frozen or torso-wounded units stay attackable; only death, evacuation,
    /// disappearance or being carried protect them.
    /// </summary>
    public virtual bool CanBeAttacked
    {
        get
        {
            return !IsDead && !IsInSafeZone && !Disappeared && !IsBeingCarried;
        }
    }

    public virtual bool HasResilienceSkill
    {
        get
        {
            return false;
        }
    }

    public virtual bool NoSignificantInjury
    {
        get { return Injury == InjuryBodyParts.None; }
    }

    public virtual bool HandsIsAlright
    {
        get { return Injury != InjuryBodyParts.Hand; }
    }

    public virtual bool LegsIsAlright
    {
        get { return Injury != InjuryBodyParts.Leg; }
    }

    public virtual bool IsLookoutGuy
    {
        get { return false; }
    }

    public virtual bool ForceRun
    {
        get { return false; }
    }

    public virtual bool IsInvincible
    {
        get { return false; }
    }

    /// <summary>
    /// Read by DoInjury to decide whether an off-screen enemy's animation component stays enabled
    /// after it dies.
    /// </summary>
    public virtual int VisibleOutlineCount { get; set; }

    public int OutlineCount { get; set; }

    /// <summary>
    /// Percentage points that GetActionSuccess adds to any gunshot aimed at this unit. It grows
    /// with each miss and is reset to 0 at the start of this unit's own turn.
    /// </summary>
    public int ConvergenceBonus { get; set; }

    /// <summary>
    /// Adds 10 points for a miss against an uncovered target and 5 when it had any cover; two
    /// misses in the open give 20, i.e. +0.2 on the next shot's chance.
    /// </summary>
    public void AddConvergenceBonus(CoverTypes cover)
    {
        if (cover == CoverTypes.None)
        {
            ConvergenceBonus += 10;
        }
        else
        {
            ConvergenceBonus += 5;
        }
    }

    /// <summary>
    /// Compared with the number of cells in a path: with 4, paths of 5 or more cells are run and
    /// shorter ones walked.
    /// </summary>
    [SerializeField]
    private float MinRunDistance = 4f;

    /// <summary>
    /// Buffer filled by Battleground.RayCast and reused by every GetFenceChance call instead of a
    /// new list per call.
    /// </summary>
    private List<int> rayCastEdges = new List<int>();

    #region lifecycle
    /// <summary>
    /// Order matters: weapons exist before the controller is initialized, and Cover is built after
    /// the controller and before FootSteps, so later gameplay calls can rely on all of them.
    /// </summary>
    protected override void Initialize(Battle battle)
    {
        base.Initialize(battle);

        // has an additonal slow down factor for the animations in Horde mode
        if (battle.Mission.IsHordeMode)
        {
            AnimationLibrary.SetAnimationSpeed(2f);
        }

        // setup weapons
        SmallWeapon = new UnitWeapon(AnimationLibrary, true);
        // Assigning null through the property sets the empty-handed hand items at spawn.
        BigWeapon = new UnitWeapon(AnimationLibrary, false);
        ActiveWeapon = null;

        // setup the controller
        if (UnitController != null)
        {
            UnitController.Initialize(battle, AnimationLibrary, this);
        }

        // start by updating the cover situation
        Cover = new UnitCover(this, battle);

        if (FootSteps != null)
        {
            FootSteps.Initialize(this, battle);
        }

        // Starts the point baseline equal to the current points.
        PrevActionPoints = ActionPoints;
    }

    /// <summary>
    /// Lets the base save shared object data first, then stops for states that are not
    /// TacticsUnitState; otherwise the animation state and every counter go into the same object.
    /// </summary>
    public override void SaveState(TacticsObjectState state)
    {
        base.SaveState(state);
        TacticsUnitState unitState = state as TacticsUnitState;
        if (unitState == null)
        {
            return;
        }

        AnimationLibrary.SaveState(unitState);
        unitState.ActionPoints = ActionPoints;
        unitState.Injury = Injury;
        unitState.BloodlossTurnsTillDeath = BloodlossTurnsTillDeath;
        unitState.BloodlossTurns = BloodlossTurns;
        unitState.IsBloodStopped = IsBloodStopped;
        unitState.IsDead = IsDead;
        unitState.IsInSafeZone = IsInSafeZone;
        unitState.RemainingStunnedTurns = RemainingStunnedTurns;
        unitState.StunnedTurns = StunnedTurns;
        unitState.RemainingFreezeTurns = RemainingFreezeTurns;
        unitState.FreezeTurns = FreezeTurns;
        // Only a flag is stored for carrying. On load the carried unit reattaches itself to its
        // carrier, so the link is rebuilt from the carried side.
        unitState.IsCarrying = IsCarrying;
        unitState.IsLyingOnTheSide = IsLyingOnTheSide;
    }

    /// <summary>
    /// Restores counters into a unit that may be mid-action: executing and moving flags are dropped
    /// and the controller is stopped before any state is applied.
    /// </summary>
    public override void LoadFromSavedState(TacticsObjectState state)
    {
        base.LoadFromSavedState(state);
        TacticsUnitState unitState = state as TacticsUnitState;
        if (unitState == null)
        {
            return;
        }

        // this can be called in the middle of some actions, so just reset them
        IsExecutingAction = false;
        IsMoving = false;

        // stop the controller
        if (UnitController != null)
        {
            UnitController.StopImmediately();
        }

        PrevActionPoints = ActionPoints = unitState.ActionPoints;
        // Injury is assigned before the animation restore because EffectiveInjury, passed to it,
        // is computed from Injury.
        Injury = unitState.Injury;
        AnimationLibrary.LoadFromSavedState(unitState, EffectiveInjury);
        BloodlossTurnsTillDeath = unitState.BloodlossTurnsTillDeath;
        IsBloodStopped = unitState.IsBloodStopped;
        BloodlossTurns = unitState.BloodlossTurns;
        IsDead = unitState.IsDead;
        RemainingStunnedTurns = unitState.RemainingStunnedTurns;
        StunnedTurns = unitState.StunnedTurns;
        RemainingFreezeTurns = unitState.RemainingFreezeTurns;
        FreezeTurns = unitState.FreezeTurns;

        // A carried unit rebinds itself to its carrier's controller and replaces any loot the
        // carrier held, which is how carrier links survive a load.
        if (IsBeingCarried)
        {
            UnitCarryingThis.UnitController.SetCarryingUnit(AnimationLibrary.Animator);
            UnitCarryingThis.CarryingUnit = this;
            UnitCarryingThis.CarryingLoot = null;
        }
        // A unit saved as not carrying drops both carry links, detaches any body from its
        // controller and hides the box hand item.
        if (!unitState.IsCarrying)
        {
            CarryingLoot = null;
            CarryingUnit = null;
            if (UnitController != null)
            {
                UnitController.SetCarryingUnit(null);
            }
            if (AnimationLibrary.Items != null)
            {
                AnimationLibrary.Items.SetItemActive(ItemsInHand.BoxInHand, false);
            }
        }

        IsLyingOnTheSide = unitState.IsLyingOnTheSide;
    }
    #endregion

    /// <summary>
    /// Moves instantly, with no path or animation: the battleground record is updated first, then
    /// the world position is snapped to the cell centre and the crouch animation is matched to the
    /// new cover.
    /// </summary>
    public void TeleportToNewCell(int x, int y)
    {
        // start by establishing the ground
        Battle.Battleground.MoveObjectToNewCell(this, x, y);
        CellData cell = Battle.grid.GetCellBy2DCoords(x, y);
        transform.position = cell.PositionWorldSpace3D;

        // check the cover
        if (Cover != null)
        {
            Cover.Update();
            // ChangeCover runs only when the crouch state differs from the cover, so teleporting
            // between two half-cover cells does not replay the transition.
            if (AnimationLibrary.InLowCover != Cover.IsInHalfCover)
            {
                AnimationLibrary.ChangeCover(Cover.IsInHalfCover, null);
            }
        }
        // A carried body is kept on the carrier after the jump.
        if (CarryingUnit != null)
        {
            UnitController.SyncCarryingUnit();
        }
    }

    // the unit will first think about the actions he can take and after the thinking is over he will
    // execute all the actions in a buffer and finally the callback will get called when the actions are over
    public virtual void OnTurnStarted(Action callback)
    {
        // Subscribers hear about every turn start, including for units that then do nothing.
        if (TurnStarted != null)
        {
            TurnStarted(this);
        }

        if (IsDead || IsInSafeZone || Disappeared)
        {
            // nothing todo, the unit is dead or has already exited
            callback();
        }
        else
        {
            // Clearing the convergence bonus here means misses against this unit raise later shots
            // only until its next turn begins.
            ExecutedActionInThisTurn = false;
            ConvergenceBonus = 0;

            // Subclass hook that runs before upkeep; the base version continues at once.
            DoActionsOnTurnStart(delegate()
            {
                // Upkeep runs as freeze, then bloodloss, then stun, and points are refilled last.
                // A unit stunned for one turn has its counter dropped to 0 by DoStun, is conscious
                // again and gets its full 2 points this same turn; a unit that bleeds out gets
                // none.
                if (Injury != InjuryBodyParts.None || RemainingStunnedTurns > 0 || RemainingFreezeTurns > 0)
                {
                    FocusCamera(delegate()
                    {
                        DoFreeze(delegate
                        {
                            DoInjury(delegate
                            {
                                DoStun(
                                    delegate
                                    {
                                        if (IsConscious)
                                        {
                                            ActionPoints = MaxActionPointsCount;
                                        }

                                        callback();
                                    }
                                );
                            });
                        });
                    });
                }
                else
                {
                    // Healthy units skip the camera and markers and only refill points.
                    if (IsConscious)
                    {
                        ActionPoints = MaxActionPointsCount;
                    }

                    callback();
                }
            });
        }
    }
    #region freeze
    /// <summary>
    /// Freezes this unit for 2 turns and takes its points; the unit argument is the one doing the
    /// freezing and is used only to award experience.
    /// </summary>
    public void Freeze(TacticsUnit unit)
    {
        int previousRemainingFreezeTurns = RemainingFreezeTurns;
        // Idle cancel and the freeze pose happen only on a fresh freeze; freezing an already
        // frozen unit just restarts the counter at 2.
        if (previousRemainingFreezeTurns == 0)
        {
            AnimationLibrary.CancelIdleAnimation();
        }
        FreezeTurns = 2;
        RemainingFreezeTurns = FreezeTurns;
        ActionPoints = 0;

        Cover.Update();

        // Lookout units get no freeze marker, and DoFreeze also returns early for them, so their
        // freeze counter is never lowered during upkeep.
        if (!IsLookoutGuy)
        {
            UnitOverlayInfoManager.AddMarker(this, OverlayMarkers.MisterFreeze, RemainingFreezeTurns);
        }

        if (previousRemainingFreezeTurns == 0)
        {
            AnimationLibrary.SetFreeze(true);
        }

        OnFreeze();

        // A cop that freezes an enemy gains freeze experience and is flagged when the enemy is the
        // lookout.
        Enemy enemy = this as Enemy;
        if (enemy != null)
        {
            Cop cop = unit as Cop;
            if (cop != null)
            {
                cop.GainXP(GameParametersDatabase.Instance.FreezeXP, ActionCategory.Neutral);

                if (enemy.IsLookoutGuy)
                {
                    cop.IsLookingAfterLookoutGuy = true;
                }
            }
        }
    }

    protected virtual void OnFreeze()
    {

    }

    /// <summary>
    /// Clears both freeze counters and the freeze pose, then refreshes cover so a unit standing at
    /// half cover crouches again.
    /// </summary>
    public void CancelFreeze()
    {
        FreezeTurns = 0;
        RemainingFreezeTurns = 0;
        AnimationLibrary.SetFreeze(false);
        Cover.Update();

        if (Cover.IsInHalfCover)
        {
            AnimationLibrary.ChangeCover(true, null);
        }
    }
    #endregion

    #region injury: bloodloss, stun, freeze, etc
    /// <summary>
    /// Subclass hook run before turn-start upkeep; an override must eventually call callback or the
    /// turn stalls.
    /// </summary>
    protected virtual void DoActionsOnTurnStart(Action callback)
    {
        callback();
    }

    /// <summary>
    /// Enemies that are not visible, or horde-mode enemies with only a wound, skip the camera move;
    /// every other unit centres the camera and continues when the camera has arrived.
    /// </summary>
    protected void FocusCamera(Action callback)
    {
        if (this is Enemy)
        {
            if (!IsVisible ||
                (Battle.Mission.IsHordeMode && RemainingFreezeTurns == 0 && RemainingStunnedTurns == 0))
            {
                // no need to focus the camera
                callback();
                return;
            }
        }

        Battle.CameraController.SetTarget(transform, -Battle.TacticsUI.RadialMenu.CenterOffset, false, callback);
    }

    /// <summary>
    /// Runs the bloodloss step of turn-start upkeep: lowers the counter, shows the marker and kills
    /// the unit when it reaches 0.
    /// </summary>
    private void DoInjury(Action callback)
    {
        if (Injury == InjuryBodyParts.None)
        {
            callback();
            return;
        }

        // Stopped bleeding freezes the counter. StopBloodloss also sets it to 0, and that 0 never
        // kills because every death check here needs the blood not to be stopped.
        if (!IsBloodStopped)
        {
            BloodlossTurnsTillDeath--;
        }

        // killed off-screen
        if (this is Enemy)
        {
            if (!IsVisible || Battle.Mission.IsHordeMode)
            {
                if (BloodlossTurnsTillDeath == 0 && !IsBloodStopped)
                {
                    // disable visuals, but leave it alive for a few frames to make sure the shader is turned off
                    AnimationLibrary.Animator.enabled = true;
                    Kill(true);
                    AnimationLibrary.Death(false, delegate
                    {
                        // we need to reactivate the animator so the dead body can be dragged around
                        AnimationLibrary.enabled = IsVisible || VisibleOutlineCount > 0;
                    });
                }
                callback();
                return;
            }
        }

        // The marker animates the count from its old value to the new one, e.g. 3 to 2, with
        // BloodlossTurns as the total, and the death check runs when that marker finishes.
        if (!IsBloodStopped)
        {
            UnitOverlayInfoManager.AddBloodlossMarker(transform, BloodlossTurnsTillDeath + 1, BloodlossTurnsTillDeath, BloodlossTurns,
                delegate
                {
                    if (BloodlossTurnsTillDeath == 0)
                    {
                        Kill();
                        // A carried unit that bleeds out is thrown down by its carrier, and the
                        // carrier's put-down passes callback on, so upkeep resumes only after the
                        // body lands.
                        if (IsBeingCarried)
                        {
                            UnitCarryingThis.ThrowDownBody(callback);
                        }
                        else
                        {
                            // dies...
                            AnimationLibrary.Death(false, delegate
                            {
                                callback();
                            });
                        }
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
    /// Lowers the stun counter once per turn start; on reaching 0 the unit stands up and recrouches
    /// if it is at half cover before callback runs.
    /// </summary>
    private void DoStun(Action callback)
    {
        if (IsDead || RemainingStunnedTurns == 0)
        {
            callback();
            return;
        }

        RemainingStunnedTurns--;

        // Hidden enemies wake without a marker, and the cover transition is not awaited.
        if (this is Enemy && !((Enemy)this).IsVisible)
        {
            if (RemainingStunnedTurns == 0)
            {
                OnStunStateChanged();
                AnimationLibrary.EndStun();
                Cover.Update();
                if (Cover.IsInHalfCover)
                {
                    AnimationLibrary.ChangeCover(true, null);
                }
            }

            callback();
            return;
        }

        // Marker shows the count dropping from Remaining+1 to Remaining against the StunnedTurns
        // total, e.g. 2 to 1 of 2.
        UnitOverlayInfoManager.AddStunMarker(transform, RemainingStunnedTurns + 1, RemainingStunnedTurns, StunnedTurns,
            delegate
            {
                if (RemainingStunnedTurns == 0)
                {
                    OnStunStateChanged();
                    AnimationLibrary.EndStun();
                    Cover.Update();
                    if (Cover.IsInHalfCover)
                    {
                        AnimationLibrary.ChangeCover(true, null, callback);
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

    /// <summary>
    /// Lowers the freeze counter once per turn start and ends the freeze when it reaches 0; dead,
    /// unfrozen and lookout units pass straight through.
    /// </summary>
    private void DoFreeze(Action callback)
    {
        if (IsDead || RemainingFreezeTurns == 0 || IsLookoutGuy)
        {
            callback();
            return;
        }

        if (RemainingFreezeTurns > 0)
        {
            RemainingFreezeTurns--;
        }

        // Hidden enemies thaw without a marker.
        if (this is Enemy && !((Enemy)this).IsVisible)
        {
            if (RemainingFreezeTurns == 0)
            {
                CancelFreeze();
            }

            callback();
            return;
        }

        UnitOverlayInfoManager.AddFreezeMarker(transform, RemainingFreezeTurns + 1, RemainingFreezeTurns, FreezeTurns,
            delegate
            {
                if (RemainingStunnedTurns == 0)
                {
                    if (RemainingFreezeTurns == 0)
                    {
                        CancelFreeze();
                    }
                    callback();
                }
                else
                {
                    callback();
                }
            });
    }

    /// <summary>
    /// Stops bleeding without healing: Injury stays, so the unit keeps its wound effects, but
    /// DoInjury will neither count down nor kill.
    /// </summary>
    public void StopBloodloss()
    {
        IsBloodStopped = true;
        BloodlossTurnsTillDeath = 0;
        BloodlossTurns = 0;
    }

    /// <summary>
    /// Clears the wound and every bloodloss counter; points come back only when asked, and OnHeal
    /// lets subclasses react.
    /// </summary>
    public void Heal(bool ShouldRecoverActionPoints = false)
    {
        Injury = InjuryBodyParts.None;
        IsBloodStopped = false;
        BloodlossTurnsTillDeath = 0;
        BloodlossTurns = 0;
        if (ShouldRecoverActionPoints)
        {
            ActionPoints = MaxActionPointsCount;
        }
        OnHeal();
    }

    protected virtual void OnHeal()
    {

    }

    public virtual void OnTurnEnded()
    {

    }

    /// <summary>
    /// On evacuation the unit loses its points, is greyed out and the mission state is re-checked;
    /// a living cop triggers a callout.
    /// </summary>
    protected override void OnEnterSafeZone()
    {
        // can't make acitons
        ActionPoints = 0;
        SetColor(disabledColor);
        Battle.Mission.CheckMissionState();

        if (this is Cop)
        {
            if (!IsDead)
            {
                // evacuated, say something
                TacticsCallOuts.CopEvacuated(Battle.PhaseController.PlayerPhase.GetCalloutCop(), this as Cop);
            }
        }

        // Whatever the unit carries leaves with it: a carried unit also enters the safe zone, and
        // loot is collected.
        if (CarryingUnit != null)
        {
            CarryingUnit.EnterSafeZone();
        }
        if (CarryingLoot != null)
        {
            CarryingLoot.CollectLoot();
        }

        ShowEvacuationEffect();
    }

    /// <summary>
    /// Places the shared effect at the unit, turns it to face away from the camera on the
    /// horizontal plane, and fires its Play trigger.
    /// </summary>
    private void ShowEvacuationEffect()
    {
        if (safeZoneEffect == null)
        {
            safeZoneEffect = UnityEngine.Object.Instantiate<GameObject>(GameAssetBundleManager.Load<GameObject>(AssetCategory.TacticsShared, "EvacuationEffect")).GetComponent<Animator>();
        }
        safeZoneEffect.transform.position = transform.position;
        // Dropping the vertical part and renormalizing keeps the effect upright when the camera
        // looks down.
        Vector3 direction = Battle.CameraController.GameCamera.transform.forward;
        direction.y = 0f;
        direction.Normalize();
        safeZoneEffect.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
        safeZoneEffect.SetTrigger("Play");
    }

    /// <summary>
    /// Turns the unit into a corpse: state, markers, grid passability, mission check and blood
    /// decal, then the OnDeath hook. It plays no animation; callers start the death animation
    /// themselves.
    /// </summary>
    public void Kill(bool showMarkers = true)
    {
        // Returns on a second call, so no marker, blood or OnDeath repeats.
        if (IsDead)
        {
            return;
        }

        Cover.Update();
        AnimationLibrary.CancelIdleAnimation();

        UnitOverlayInfoManager.RemovePermanentMarker(transform, OverlayMarkers.Suspicious);

        if (showMarkers)
        {
            UnitOverlayInfoManager.AddMarker(this, OverlayMarkers.Death, 0);
        }

        IsDead = true;
        Battle.Mission.CheckMissionState();

        // cells can no longer be blocked
        if (!IsBeingCarried)
        {
            // A carried unit shares its carrier's grid coordinates, so freeing that cell would
            // unblock the living carrier.
            Battle.Battleground.MakeCellPassable(GridX, GridY);
        }

        // Neighbour links are refreshed even for carried units, since BlocksCell now reports false
        // for the corpse.
        Battle.grid.UpdateNeighborsAroundCell(GridX, GridY);

        // showMarkers false (as used for silent deaths elsewhere) also skips the blood decal.
        if (showMarkers)
        {
            // color the cell red
            BattleFieldEffectsManager.AddBlood(GridX, GridY, true, 0);
        }

        OnDeath();
    }

    /// <summary>
    /// Only sets IsDead, with none of Kill's effects on markers, grid, mission state or OnDeath.
    /// </summary>
    public void ForceKill()
    {
        IsDead = true;
    }

    /// <summary>
    /// Moves along a path of cells. Callbacks come from the caller: canMoveFast picks quick
    /// rotation, newCellCallback runs on each cell entry and can end the path, and pathEndCallback
    /// fires once the unit has stopped and settled into cover.
    /// </summary>
    protected void FollowPath(List<CellData> cells, bool canRun,
                              Func<CellData, CellData, bool> canMoveFast,
                              Func<CellData, CellData, PathActions> newCellCallback,
                              Func<PathActions> rotationCallback,
                              Action<CellData, PathActions> pathEndCallback,
                              bool continuing = false)
    {
        // determine if it is is should run
        bool shouldRun = canRun && cells.Count > MinRunDistance;
        // ForceRun overrides the distance rule, enemies walk unless forced, and carrying always
        // walks because that mask is applied last.
        if (ForceRun)
        {
            shouldRun = true;
        }
        if (this is Enemy && !ForceRun)
        {
            shouldRun = false;
        }

        shouldRun &= !IsCarrying;

        // Set before any animation, so other systems see the unit as moving during the cover exit.
        IsMoving = true;

        // take into account the current cover if the unit is in half cover
        if (Cover.IsInHalfCover && !continuing)
        {
            // get current cell
            Vector3 dir = (cells[1].PositionWorldSpace3D - cells[0].PositionWorldSpace3D).normalized;
            // A fresh move from half cover first stands up facing the first step, cells[1] minus
            // cells[0], so such a path needs at least two cells. Continuing moves skip this.
            AnimationLibrary.ChangeCover(false, dir, delegate
            {
                FollowAfterExitingCover(cells, shouldRun, canMoveFast, newCellCallback, rotationCallback, pathEndCallback, continuing);
            });
        }
        else
        {
            FollowAfterExitingCover(cells, shouldRun, canMoveFast, newCellCallback, rotationCallback, pathEndCallback, continuing);
        }
    }

    /// <summary>
    /// Hands the path to the controller and layers bookkeeping on top: per-cell grid updates and
    /// blood trails, then cover settling at the end.
    /// </summary>
    private void FollowAfterExitingCover(List<CellData> cells, bool canRun,
                                         Func<CellData, CellData, bool> canMoveFast,
                                         Func<CellData, CellData, PathActions> newCellCallback,
                                         Func<PathActions> rotationCallback,
                                         Action<CellData, PathActions> pathEndCallback,
                                         bool continuing)
    {
        // Whether the unit is a Cop is passed to the controller as its own flag; canRun here is
        // the already resolved shouldRun.
        UnitController.FollowPath(cells, canRun, this is Cop, canMoveFast,
            delegate(CellData previousCell, CellData newCell)
            {
                // The battleground record follows each step, and a carried body's coordinates
                // follow too, so the pair always shares a cell.
                Battle.Battleground.MoveObjectToNewCell(this, newCell.PositionX, newCell.PositionY);
                if (CarryingUnit != null)
                {
                    CarryingUnit.GridX = GridX;
                    CarryingUnit.GridY = GridY;
                }
                // A hand-wounded mover marks each cell with a trail using its own bloodloss count;
                // otherwise a wounded body being carried leaves the trail.
                if (Injury == InjuryBodyParts.Hand)
                {
                    // draw a blood path
                    BattleFieldEffectsManager.AddBlood(GridX, GridY, false, BloodlossTurnsTillDeath);
                }
                else if (CarryingUnit != null && CarryingUnit.Injury != InjuryBodyParts.None)
                {
                    // draw a blood path
                    BattleFieldEffectsManager.AddBlood(GridX, GridY, false, CarryingUnit.BloodlossTurnsTillDeath);
                }

                // The caller's result is returned to the controller, which uses it to decide how
                // the path continues.
                return newCellCallback(previousCell, newCell);
            },
            rotationCallback,
            delegate(CellData cell, PathActions action)
            {
                // if the path ended because of an abrupt stop, nothing about cover should change
                if (action == PathActions.AbruptStop)
                {
                    pathEndCallback(cell, action);
                }
                else
                {
                    // canMoveFast is asked with the final cell as both arguments to choose the
                    // speed of the closing turn toward cover.
                    FinishFollowPath(canMoveFast(cell, cell),
                    delegate
                    {
                        pathEndCallback(cell, action);
                    });
                }
            },
            continuing);
    }

    /// <summary>
    /// At the destination the unit turns toward Cover.SuggestedDirection and, at half cover,
    /// crouches. IsMoving is cleared only after that, and callback comes last.
    /// </summary>
    public void FinishFollowPath(bool canMoveFast, Action callback)
    {
        // take into account the current cover
        if (Cover.IsInCover)
        {
            UnitController.LookAtPosition(transform.position + Cover.SuggestedDirection, canMoveFast, false, delegate()
            {
                if (Cover.IsInHalfCover)
                {
                    AnimationLibrary.ChangeCover(true, null, delegate()
                    {
                        IsMoving = false;
                        callback();
                    });
                }
                else
                {
                    IsMoving = false;
                    callback();
                }
            });
        }
        else
        {
            IsMoving = false;
            callback();
        }
    }

    /// <summary>
    /// Passes through to the controller; finishCompletely asks it to complete the turn before
    /// callback.
    /// </summary>
    public void LookAtPosition(Vector3 target, bool rotateFast = false, bool finishCompletely = false, Action callback = null)
    {
        UnitController.LookAtPosition(target, rotateFast, finishCompletely, callback);
    }

    /// <summary>
    /// Applies one hit. A head shot on a healthy unit, or any hit on a unit already wounded, kills
    /// at once; otherwise the body part becomes the wound and starts a bloodloss countdown.
    /// </summary>
    public void TakeDamage(InjuryBodyParts bodyPart, bool gunshot, TacticsUnit attacker = null, Action callback = null)
    {
        // dead immediately, either because of a headshot or dead twice
        if (bodyPart == InjuryBodyParts.Head || Injury != InjuryBodyParts.None)
        {
            // A head shot on an unwounded unit lies it on its side and plays the head-hit
            // animation, which adds null-checking around callback.
            if (bodyPart == InjuryBodyParts.Head && Injury == InjuryBodyParts.None)
            {
                IsLyingOnTheSide = true;
                Kill();
                AnimationLibrary.GetInjured(InjuryBodyParts.Head, gunshot, false,
                    delegate
                    {
                        if (callback != null)
                        {
                            callback();
                        }
                    });
            }
            else
            {
                // The second wound, or a head shot on a wounded unit, kills with the death
                // animation, which is handed callback directly.
                Kill();
                AnimationLibrary.Death(gunshot, callback);
            }
        }
        else
        {
            Injury = bodyPart;
            UnitOverlayInfoManager.AddMarkerForInjury(this, bodyPart);
            Cover.Update();
            IsBloodStopped = false;
            // The countdown length depends on the part and on whether the unit is an Enemy;
            // BloodlossTurns keeps the total for the markers.
            BloodlossTurnsTillDeath = bodyPart.GetBloodLossTurns(this is Enemy);
            BloodlossTurns = BloodlossTurnsTillDeath;
            // Resilience is asked for only on limb wounds and is passed to the injury animation.
            bool hasResilience = bodyPart == InjuryBodyParts.Leg ||
                                 bodyPart == InjuryBodyParts.Hand ?
                                 HasResilienceSkill : false;
            AnimationLibrary.GetInjured(bodyPart, gunshot, hasResilience, callback);
            // A torso wound puts the unit on the floor, so its cell becomes passable and the
            // mission may now be won or lost.
            if (Injury == InjuryBodyParts.Torso)
            {
                // unit is lying on the floor
                Battle.Battleground.MakeCellPassable(GridX, GridY);
                Battle.Mission.CheckMissionState();
            }
            Cover.Update();
            OnTakedamage(attacker);
        }

        // Survivors leave a blood decal: the torso kind marks the unit as unable to move and the
        // other kind is a trail, both carrying the remaining bloodloss turns.
        if (!IsDead)
        {
            if (bodyPart == InjuryBodyParts.Torso)
            {
                // draw a blood mark to indicate that the unit can't move now
                BattleFieldEffectsManager.AddBlood(GridX, GridY, true, BloodlossTurnsTillDeath);
            }
            else
            {
                BattleFieldEffectsManager.AddBlood(GridX, GridY, false, BloodlossTurnsTillDeath);
            }
        }

        // Dead or torso-wounded units lose their points; limb wounds keep them.
        if (IsDead || Injury == InjuryBodyParts.Torso)
        {
            // can't move if it is lying on the ground
            ActionPoints = 0;
        }
    }

    /// <summary>
    /// Stuns for at least the given turns: a unit with 1 stunned turn left that is hit for 2 ends
    /// with 2, and StunnedTurns is reset to that value for the marker. Experience is granted only
    /// for stunning an Enemy.
    /// </summary>
    public virtual void GetStunned(int turns, bool isTaser, Cop cop, bool gainXP = true)
    {
        RemainingStunnedTurns = Mathf.Max(RemainingStunnedTurns, turns);
        StunnedTurns = RemainingStunnedTurns;
        UnitOverlayInfoManager.AddMarker(this, OverlayMarkers.Stun, turns);

        // At half cover the unit stands up first; the stun animation is started right away,
        // without waiting for that transition.
        if (Cover.IsInHalfCover)
        {
            AnimationLibrary.ChangeCover(false, null, delegate
            {
            });
        }

        Cover.Update();
        AnimationLibrary.BeginStun(isTaser);
        OnStunStateChanged();
        // A stun ends any freeze, so the two never overlap after this call.
        CancelFreeze();

        Enemy enemyObject = this as Enemy;
        if (enemyObject != null && gainXP)
        {
            // Strong enemies give more experience; gainXP false skips the reward entirely.
            if (enemyObject.IsStrong)
            {
                cop.GainXP(GameParametersDatabase.Instance.StrongStunXP, ActionCategory.Neutral);
            }
            else
            {
                cop.GainXP(GameParametersDatabase.Instance.NormalStunXP, ActionCategory.Neutral);
            }
        }
    }

    /// <summary>
    /// When it has a value GetActionChance returns it unchanged, and GetActionSuccess skips every
    /// bonus and multiplier.
    /// </summary>
    public virtual float? OverrideActionChance { get; set; }

    /// <summary>
    /// While a tutorial action runs, its scripted outcome is forced through OverrideActionChance (1
    /// for success, 0 otherwise) before any roll happens.
    /// </summary>
    public void BeginExecutingAction(TacticsActions action)
    {
        if (Battle.InputManager.ExecutingTutorialAction != null)
        {
            OverrideActionChance = Battle.InputManager.ExecutingTutorialAction.Successful ? 1f : 0f;
        }

        AnimationLibrary.CancelIdleAnimation();
        IsExecutingAction = true;
        ExecutedActionInThisTurn = true;
        ExecutingAction = action;
        OnActionStarted();

        if (ActionStarted != null)
        {
            ActionStarted(this, action);
        }
    }

    /// <summary>
    /// Points are taken only when enough remain: with 1 point and a cost of 2 the unit keeps 1. The
    /// tutorial override is cleared here.
    /// </summary>
    public void EndExecutingAction(int points)
    {
        if (ActionPoints >= points)
        {
            ActionPoints = ActionPoints - points;
        }
        IsExecutingAction = false;
        OverrideActionChance = null;
        OnActionDone();

        if (ActionDone != null)
        {
            ActionDone(this);
        }
    }

    /// <summary>
    /// Ends the unit's activity without a cost calculation: points drop to 0 and the same done
    /// hooks and event fire as in EndExecutingAction.
    /// </summary>
    protected void ClearActionPoints()
    {
        ActionPoints = 0;
        IsExecutingAction = false;
        OnActionDone();

        if (ActionDone != null)
        {
            ActionDone(this);
        }
    }

    /// <summary>
    /// Maps the shot type to a sound name, and an unknown type throws. Sniper reuses the Revolver
    /// sound name.
    /// </summary>
    public void PlayGunshotSound(GunshotSounds sound)
    {
        string soundName;
        switch (sound)
        {
            case GunshotSounds.Revolver:
                soundName = "TacticsGunshot";
                break;
            case GunshotSounds.Glock:
                soundName = "TacticsGlockShot";
                break;
            case GunshotSounds.Silenced:
                soundName = "TacticsSilencedGunshot";
                break;
            case GunshotSounds.Rifle:
                soundName = "TacticsRifleShot";
                break;
            case GunshotSounds.Sniper:
                soundName = "TacticsGunshot";
                break;
            case GunshotSounds.MachineGun:
                soundName = "TacticsMachineGunShot";
                break;
            case GunshotSounds.Shotgun:
                soundName = "TacticsShotgunShot";
                break;
            default:
                throw new Exception("Invalid gun sound: " + sound);
        }

        // Sniper and rifle shots play as non-positional sounds; the others play in 3D at the unit
        // with a range of 100.
        if (sound == GunshotSounds.Sniper || sound == GunshotSounds.Rifle)
        {
            SoundEffectManager.PlaySound(soundName, false, true);
        }
        else
        {
            SoundEffectManager.PlaySound3D(soundName, transform.position, 100f, true);
        }
    }

    protected virtual void OnActionStarted()
    {

    }

    protected virtual void OnActionDone()
    {

    }

    protected virtual void OnStunStateChanged()
    {

    }

    protected virtual void OnTakedamage(TacticsUnit attacker)
    {

    }

    protected virtual void OnDeath()
    {

    }

    #endregion

    #region carrying

    /// <summary>
    /// A body being carried; while set, the carried unit's IsBeingCarried and UnitCarryingThis
    /// point back here.
    /// </summary>
    public TacticsUnit CarryingUnit { get; set; }

    public TacticsLootBox CarryingLoot { get; set; }

    /// <summary>
    /// Carrying either a body or a box counts; FollowPath never runs while this is true.
    /// </summary>
    public bool IsCarrying
    {
        get { return CarryingUnit != null || CarryingLoot != null; }
    }

    public GameObject CarryingGameObject
    {
        get
        {
            if (CarryingUnit != null)
            {
                return CarryingUnit.gameObject;
            }
            if (CarryingLoot != null)
            {
                return CarryingLoot.gameObject;
            }
            return null;
        }
    }

    /// <summary>
    /// Chooses the side-lying lift animation when a body is picked up; set by a head-shot kill and
    /// by throwing down a dead body.
    /// </summary>
    public bool IsLyingOnTheSide { get; set; }

    /// <summary>
    /// Gives the unit a box directly, with no pickup animation or motion, and clears any carried
    /// body.
    /// </summary>
    public void SetCarryingBox(TacticsLootBox lootbox)
    {
        CarryingLoot = lootbox;
        CarryingUnit = null;
        AnimationLibrary.SetCarryingBox(lootbox.transform);
        AnimationLibrary.Items.SetItemActive(ItemsInHand.BoxInHand, true);
    }

    /// <summary>
    /// Lifts a body: the battleground forgets it and both sides of the carry link are set, with the
    /// body on the carrier's coordinates. Lift animations then play on both units while a coroutine
    /// slides the body next to the carrier, and callback runs once the body reaches its carried
    /// pose.
    /// </summary>
    public void PickUpBody(TacticsUnit unit, Action callback)
    {
        Battle.Battleground.OnObjectRemovedFromGround(unit);

        CarryingUnit = unit;
        unit.IsBeingCarried = true;
        unit.UnitCarryingThis = this;
        unit.GridX = GridX;
        unit.GridY = GridY;

        // play animation to pickup
        if (!unit.IsDead && unit.Injury == InjuryBodyParts.Leg)
        {
            AnimationLibrary.Animator.Play("CarryingBody.LiftInjuredLeg", 0);
        }
        else
        {
            AnimationLibrary.Animator.Play("CarryingBody.LiftLying", 0);
        }

        Vector3 initialPos = unit.transform.position;
        // Target point one cell size from the carrier in the body's direction, so the body slides
        // toward the carrier rather than onto it.
        Vector3 position = this.transform.position + (unit.transform.position - this.transform.position).normalized * CellData.CellSize;
        Quaternion initialRot = unit.transform.rotation;
        Quaternion rotation = this.transform.rotation;

        // play animation to pickup
        if (!unit.IsDead && unit.Injury == InjuryBodyParts.Leg)
        {
            unit.AnimationLibrary.Animator.Play("BeingCarried.InjuredLegLift", 0);
            // A leg-wounded unit is lifted facing the other way, so its starting yaw is turned 180
            // degrees.
            initialRot = Quaternion.Euler(0, initialRot.eulerAngles.y + 180, 0);
        }
        else if (unit.IsLyingOnTheSide)
        {
            unit.AnimationLibrary.Animator.Play("BeingCarried.DeadOnSideLift", 0);
        }
        else if (unit.IsDead)
        {
            unit.AnimationLibrary.Animator.Play("BeingCarried.DeadOnBackLift", 0);
        }
        else
        {
            unit.AnimationLibrary.Animator.Play("BeingCarried.InjuredTorsoLift", 0);
        }

        // The coroutine runs on the carrier but moves the carried unit's transform.
        StartCoroutine(unit.MoveToBePickedUp(initialPos, initialRot, position, rotation, 0.5f));

        // When the carried unit's animation enters a state tagged "carrying", the controller takes
        // the body's animator and the body snaps onto the carrier.
        unit.AnimationLibrary.WaitForStateWithTag("carrying", delegate()
        {
            // when the execution of this animation reaches the "carrying" state, the enemy lies down on the actor
            UnitController.SetCarryingUnit(CarryingUnit.AnimationLibrary.Animator);
            unit.transform.position = transform.position;
            unit.transform.rotation = transform.rotation;

            // Civilians run CloseCover when they are picked up.
            Civilian civ = unit as Civilian;
            if (civ != null)
            {
                civ.CloseCover();
            }

            callback();
        });

        Cover.Update();
    }

    /// <summary>
    /// Puts the body at its start pose, waits a fixed 0.5 s, then moves it to the target over
    /// duration.
    /// </summary>
    private IEnumerator MoveToBePickedUp(Vector3 initialPos, Quaternion initialRot, Vector3 position, Quaternion rotation, float duration = 0.5f)
    {
        float t = 0;
        float initialAngle = initialRot.eulerAngles.y;
        float targetAngle = rotation.eulerAngles.y;

        this.transform.position = initialPos;
        this.transform.rotation = Quaternion.Euler(0, initialAngle, 0);

        yield return new WaitForSeconds(0.5f);

        while (t < 1)
        {
            yield return null;

            // At 60 fps and a duration of 0.5, each frame adds about 0.033 to t, so the slide
            // takes about 30 frames after the wait. LerpAngle turns the short way round.
            t = Mathf.Clamp01(t + Time.deltaTime / duration);

            this.transform.position = Vector3.Lerp(initialPos, position, t);
            this.transform.rotation = Quaternion.Euler(0, Mathf.LerpAngle(initialAngle, targetAngle, t), 0);
        }

        // Snaps exactly to the target, so rounding in the last step leaves no offset.
        this.transform.position = position;
        this.transform.rotation = rotation;
    }

    /// <summary>
    /// Asks the battleground for the best drop cell. If it is the unit's own cell it drops at once;
    /// otherwise it first turns fully toward that cell.
    /// </summary>
    public void ThrowDownBody(Action callback)
    {
        int x, y;
        Battle.Battleground.GetBestCellToPutDown(this, out x, out y);
        if (x == GridX && y == GridY)
        {
            PutDownBody(x, y, callback);
        }
        else
        {
            LookAtPosition(CellData.GetCellWorldPos3D(x, y), false, true, delegate
            {
                PutDownBody(x, y, callback);
            });
        }
    }

    /// <summary>
    /// Releases the carried body at cell x,y. Links are cleared before any animation, so other code
    /// already sees the body as free while it falls, and the battleground gets it back when the
    /// landing or put-down finishes.
    /// </summary>
    public void PutDownBody(int x, int y, Action callback)
    {
        TacticsUnit unit = CarryingUnit;
        unit.IsBeingCarried = false;
        unit.UnitCarryingThis = null;
        unit.GridX = x;
        unit.GridY = y;
        UnitController.SetCarryingUnit(null);
        CarryingUnit = null;

        // play animation to throw down
        if (unit.IsDead)
        {
            // Dead bodies always end on their side.
            unit.IsLyingOnTheSide = true;

            // put down the body in a position in range
            if (x == GridX && y == GridY)
            {
                // null in the end means that there are no gameplay effects due to that animation
                AnimationLibrary.ThrowBody(null);

                // play the floor landing: the next few animation calls depend on this one, because looking for the state
                // will make assure that the body has moved to another cell when the other animations are triggered
                unit.AnimationLibrary.ThrowBodyInPlace(delegate()
                {
                    unit.AnimationLibrary.Animator.Play("BeingCarried.DeadOnSide", 0);
                    unit.transform.position = Battle.grid.GetCellBy2DCoords(x, y).PositionWorldSpace3D;
                    Battle.Battleground.OnObjectPutBack(unit);
                    if (callback != null)
                    {
                        callback();
                    }
                });
            }
            else
            {
                // A body thrown to another cell starts at the carrier's cell; when its animation
                // reaches the "putdown" tag it jumps to the target cell and turns 135 degrees.
                unit.transform.position = Battle.grid.GetCellBy2DCoords(GridX, GridY).PositionWorldSpace3D;

                // throw animation
                unit.AnimationLibrary.ThrowBody(null);
                AnimationLibrary.ThrowBody(delegate()
                {
                    // carrier reached throwing state, we can start moving the body
                    unit.AnimationLibrary.Animator.Play("BeingCarried.DeadOnSide", 0);

                    // floor landing animation
                    unit.AnimationLibrary.WaitForStateWithTag("putdown", delegate()
                    {
                        unit.transform.position = Battle.grid.GetCellBy2DCoords(x, y).PositionWorldSpace3D;
                        unit.transform.rotation = Quaternion.Euler(0, unit.transform.rotation.eulerAngles.y + 135, 0);
                        Battle.Battleground.OnObjectPutBack(unit);

                        // null in the end means that there are no gameplay effects due to that animation
                        if (callback != null)
                        {
                            callback();
                        }
                    });
                });
            }
        }
        else
        {
            // Living units are set down with an animation trigger chosen by wound: leg wounds use
            // their own trigger and all others the lying one.
            bool shouldStandUp = !unit.LegsIsAlright;

            string putDownTrigger = "PutDownLyingBody";
            if (unit.Injury == InjuryBodyParts.Leg)
            {
                putDownTrigger = "PutDownInjuredLeg";
            }

            // the previous throw back will set the cell now, so any animation on the carrier after will be using the correct cell
            unit.AnimationLibrary.WaitForStateWithTag("putdown", delegate()
            {
                unit.transform.position = Battle.grid.GetCellBy2DCoords(x, y).PositionWorldSpace3D;
            });
            unit.AnimationLibrary.Animator.SetTrigger(putDownTrigger);

            // put down animation
            AnimationLibrary.PutDownBody(shouldStandUp,
                delegate()
                {
                    // inside state, trigger the next animation
                    if (unit.Injury == InjuryBodyParts.Leg)
                    {
                        unit.AnimationLibrary.Animator.Play("InjuredLeg.Idle", 0);
                        // The leg-wounded unit is turned 180 degrees once it leaves the putdown
                        // state, undoing the flipped lift.
                        unit.AnimationLibrary.WaitForStateWithoutTag("putdown", delegate()
                        {
                            unit.transform.rotation *= Quaternion.Euler(0, 180, 0);
                        });
                    }
                    else
                    {
                        // Arrested enemies go back to the arrested pose rather than the wounded
                        // idle.
                        Enemy enemy = unit as Enemy;
                        if (enemy != null && enemy.IsArrested)
                        {
                            unit.AnimationLibrary.Animator.Play("Arrest.Arrested", 0);
                        }
                        else
                        {
                            unit.AnimationLibrary.Animator.Play("InjuredTorso.Idle", 0);
                        }
                    }
                },
                delegate()
                {
                    // A living unit that has been put down has no points left this turn, and a
                    // leg-wounded one is tinted grey. This callback is run without a null check,
                    // so this branch needs one.
                    unit.ActionPoints = 0;
                    if (unit.Injury == InjuryBodyParts.Leg)
                    {
                        unit.SetColor(new Color(0.25f, 0.25f, 0.25f));
                    }
                    Battle.Battleground.OnObjectPutBack(unit);
                    // put back callback is called outside state
                    callback();
                });
        }
    }

    /// <summary>
    /// Takes a loot box: the battleground forgets it and the carry link is set. A coroutine slides
    /// the box next to the unit while the pickup animation plays, and callback is handed to the
    /// animation.
    /// </summary>
    public void PickUpBox(TacticsLootBox box, Action callback)
    {
        Battle.Battleground.OnObjectRemovedFromGround(box);

        CarryingLoot = box;
        box.IsBeingCarried = true;
        box.UnitCarryingThis = this;

        Vector3 position = this.transform.position + (box.transform.position - this.transform.position).normalized * CellData.CellSize;
        Quaternion rotation = this.transform.rotation;

        StartCoroutine(MoveBoxToBePickedUp(box.transform, position, rotation, 0.25f));

        AnimationLibrary.PickUpBox(CarryingLoot.transform,
            delegate()
            {
                // unit is bending over the box
            }, callback);
    }

    /// <summary>
    /// Waits a fixed 0.5 s, then slides the box over duration; at 60 fps a 0.25 s slide is about 15
    /// frames.
    /// </summary>
    private IEnumerator MoveBoxToBePickedUp(Transform box, Vector3 position, Quaternion rotation, float duration = 0.25f)
    {
        Vector3 initialPos = box.position;
        float initialAngle = box.rotation.eulerAngles.y;
        float targetAngle = rotation.eulerAngles.y;

        yield return new WaitForSeconds(0.5f);
        
        float t = 0;
        while (t < 1)
        {
            yield return null;

            t = Mathf.Clamp01(t + Time.deltaTime / duration);
            box.position = Vector3.Lerp(initialPos, position, t);
            box.rotation = Quaternion.Euler(0, Mathf.LerpAngle(initialAngle, targetAngle, t), 0);
        }

        box.position = position;
        box.rotation = rotation;
    }

    /// <summary>
    /// Puts the box down at cell x,y. When the animation releases it, the box is unparented, placed
    /// at its grid position with a flat rotation and returned to the battleground, and a cop earns
    /// experience if the spot is in the safe zone.
    /// </summary>
    public void PutDownBox(int x, int y, Action callback)
    {
        AnimationLibrary.PutDownBox(CarryingLoot.transform,
            delegate()
            {
                // animation is starting to put the box down
                CarryingLoot.GridX = x;
                CarryingLoot.GridY = y;
                CarryingLoot.transform.SetParent(null);
                CarryingLoot.transform.position = CarryingLoot.GridWorldPosition3D;
                CarryingLoot.transform.rotation = Quaternion.identity;
                CarryingLoot.IsBeingCarried = false;
                Battle.Battleground.OnObjectPutBack(CarryingLoot);

                // XP for getting the loot to safety
                if (CarryingLoot.IsInSafeZone)
                {
                    Cop cop = this as Cop;
                    if (cop != null)
                    {
                        cop.GainXP(GameParametersDatabase.Instance.LootSafeZoneXP, ActionCategory.Neutral);
                    }
                }

                CarryingLoot = null;

                // callback is outside state
                if (callback != null)
                {
                    callback();
                }
            });
    }

    /// <summary>
    /// A thrown box lands on the carrier's own cell and is damaged. Cops then switch back to their
    /// active weapon before callback runs.
    /// </summary>
    public void ThrowBox(Action callback)
    {
        AnimationLibrary.ThrowBox(CarryingLoot.transform, delegate(Transform parent)
        {
            CarryingLoot.GridX = GridX;
            CarryingLoot.GridY = GridY;
            CarryingLoot.GetDamaged();
            CarryingLoot.transform.SetParent(null);
            CarryingLoot.IsBeingCarried = false;
            Battle.Battleground.OnObjectPutBack(CarryingLoot);
            CarryingLoot = null;

            Cop cop = this as Cop;
            if (cop != null)
            {
                cop.SwitchBackToActiveWeapon(callback);
            }
            else
            {
                if (callback != null)
                {
                    callback();
                }
            }
        });
    }

    #endregion

    #region attacking
    /// <summary>
    /// Throws a stun grenade at a cell. The battleground picks the throwing cell and any cover edge
    /// used; facing is the cover's lean direction, or straight at the target when Straight.
    /// actionCallback fires at the release point of the animation and finishCallback after the unit
    /// has returned to cover.
    /// </summary>
    public void DoGrenadeThrow(int targetX, int targetY, int minRange, int maxRange, Action actionCallback, Action finishCallback)
    {
        Vector3 neededDirection;

        int coverEdge;
        int shooterX, shooterY;
        Battle.Battleground.CanThrowTo(this, targetX, targetY, minRange, maxRange, out shooterX, out shooterY, out coverEdge);

        CoverDirections coverDirection = Cover.GetCoverDirection(shooterX, shooterY, coverEdge, out neededDirection);
        if (coverDirection == CoverDirections.Straight)
        {
            neededDirection = (CellData.GetCellWorldPos3D(targetX, targetY) - this.transform.position).normalized;
        }

        // -1 means no cover edge is involved, and then the lean vector is zero.
        Vector3 toCoverDirection = coverEdge != -1 ? Cover.GetUnitToCoverDirection(coverEdge) : Vector3.zero;

        StandUpIfNeeded(transform.position + neededDirection, coverEdge, delegate()
        {
            LookAtPosition(transform.position + neededDirection, false, true, delegate()
            {
                DoActionAnimation(TacticsActions.StunGrenade, null, coverDirection, toCoverDirection, transform.position, CellData.GetCellWorldPos3D(targetX, targetY),
                    delegate()
                    {
                        // attacker's animation has reached the state in which the gameplay action can take place
                        actionCallback();
                    },
                    delegate()
                    {
                        // gameplay animation has ended
                        SitDownIfNeeded(coverEdge, delegate()
                        {
                            finishCallback();
                        });
                    });
            });
        });
    }

    /// <summary>
    /// Throws a clip to a unit, limited to MaxThrowClipRange, with the same cover handling as a
    /// grenade. A Cop target plays its catch animation first and calls actionCallback itself.
    /// </summary>
    public void DoClipThrow(TacticsUnit target, Action actionCallback, Action finishCallback)
    {
        Vector3 neededDirection;
        int coverEdge;
        int shooterX, shooterY, targetX, targetY, targetCoverEdge;
        Battle.Battleground.CanShoot(this, target, out shooterX, out shooterY, out coverEdge, out targetX, out targetY, out targetCoverEdge, TacticsDatabase.Instance.MaxThrowClipRange, true);

        CoverDirections coverDirection = Cover.GetCoverDirection(shooterX, shooterY, coverEdge, out neededDirection);
        if (coverDirection == CoverDirections.Straight)
        {
            neededDirection = (CellData.GetCellWorldPos3D(target.GridX, target.GridY) - this.transform.position).normalized;
        }

        Vector3 toCoverDirection = coverEdge != -1 ? Cover.GetUnitToCoverDirection(coverEdge) : Vector3.zero;

        StandUpIfNeeded(transform.position + neededDirection, coverEdge, delegate()
        {
            LookAtPosition(transform.position + neededDirection, false, true, delegate()
            {
                if (target is Cop)
                {
                    // throw a clip
                    TacticsCallOuts.ThrowClip(this as Cop);
                }
                DoActionAnimation(TacticsActions.ThrowClip, null, coverDirection, toCoverDirection, transform.position, CellData.GetCellWorldPos3D(target.GridX, target.GridY),
                    delegate()
                    {
                        // attacker's animation has reached the state in which the gameplay action can take place
                        if (target is Cop)
                        {
                            (target as Cop).DoClipCatchAnimation(this as Cop, actionCallback);
                        }
                        else
                        {
                            actionCallback();
                        }
                    },
                    delegate()
                    {
                        // gameplay animation has ended
                        SitDownIfNeeded(coverEdge, delegate()
                        {
                            finishCallback();
                        });
                    });
            });
        });
    }

    /// <summary>
    /// Cover edges from the last DoAction, kept so FinishAction and StopEnemyLooking can finish an
    /// action started earlier; -1 means none.
    /// </summary>
    private int lastCoverEdgeUsed;
    private int lastTargetCoverEdgeUsed;

    /// <summary>
    /// Runs one attack or order against a target: the target peeks if it has a cover edge, the
    /// shooter leans or stands up and turns, the animation plays and the outcome is rolled at its
    /// action point. actionCallback gets the outcome and returns a retry multiplier; finishCallback
    /// runs after the shooter is back in cover and the target has stopped peeking.
    /// </summary>
    public void DoAction(TacticsActions action, TacticsUnit target, Func<bool, float> actionCallback, Action finishCallback)
    {
        int range = CurrentInteractionRange;
        int shooterX, shooterY, targetX, targetY, targetCoverEdge, shooterCoverEdge;
        // Tasers get CanShoot's special flag; every other action uses plain shooting rules.
        Battle.Battleground.CanShoot(this, target, out shooterX, out shooterY, out shooterCoverEdge, out targetX, out targetY, out targetCoverEdge, range, action == TacticsActions.Taser);

        Vector3 shooterPosition = CellData.GetCellWorldPos3D(shooterX, shooterY);
        Vector3 targetPosition = CellData.GetCellWorldPos3D(targetX, targetY);
        // The target's cover type is read once here and reused for the convergence bonus on every
        // miss.
        CoverTypes targetCoverType = Battle.grid.GetCoverOnEdge(targetCoverEdge);

        // Captured by both rolls, so a hit on either the first try or the retry counts.
        bool anySuccess = false;

        StartLooking(target, targetX, targetY, targetCoverEdge, delegate()
        {
            Vector3 neededDirection;

            CoverDirections coverDirection = Cover.GetCoverDirection(shooterX, shooterY, shooterCoverEdge, out neededDirection);
            if (coverDirection == CoverDirections.Straight)
            {
                neededDirection = (targetPosition - shooterPosition).normalized;
            }

            Vector3 toCoverDirection = shooterCoverEdge != -1 ? Cover.GetUnitToCoverDirection(shooterCoverEdge) : Vector3.zero;

            // Stored before any animation, so FinishAction can use them even when the end branch
            // below never runs.
            lastCoverEdgeUsed = shooterCoverEdge;
            lastTargetCoverEdgeUsed = targetCoverEdge;
            StandUpIfNeeded(shooterPosition + neededDirection, shooterCoverEdge, delegate()
            {
                // Hidden enemies turn fast.
                LookAtPosition(shooterPosition + neededDirection, this is Enemy && !((Enemy)this).IsVisible, false, delegate()
                {
                    float tryAgain = 0f;
                    DoActionAnimation(action, target, coverDirection, toCoverDirection, shooterPosition, targetPosition,
                        delegate()
                        {
                            // The first roll uses multiplier 1. A missed gunshot raises the
                            // target's convergence bonus, and any gunshot breaks closed windows
                            // along its line.
                            bool success = GetActionSuccess(action, target, shooterX, shooterY, targetX, targetY, targetCoverEdge, 1);
                            if (!success && TacticsActionsExtensions.IsGunshot(action))
                            {
                                target.AddConvergenceBonus(targetCoverType);
                            }

                            // unblock windows in line of shot from this point
                            if (TacticsActionsExtensions.IsGunshot(action))
                            {
                                Battle.Battleground.BreakClosedWindowsInLineOfShot(shooterX, shooterY, targetX, targetY);
                            }

                            // attacker's animation has reached the state in which the gameplay action can take place
                            tryAgain = actionCallback(success);
                            anySuccess |= success;
                        },
                        delegate()
                        {
                            // A positive value from actionCallback schedules, after 0.5 s, one
                            // more animation rolled with that multiplier; a 0.5 multiplier halves
                            // the chance.
                            if (tryAgain > 0)
                            {
                                CoroutineScheduler.Invoke(delegate()
                                {
                                    // retry action
                                    DoActionAnimation(action, target, coverDirection, toCoverDirection, shooterPosition, targetPosition,
                                        delegate()
                                        {
                                            // attacker's animation has reached the state in which the gameplay action can take place
                                            bool tryAgainSuccess = GetActionSuccess(action, target, shooterX, shooterY, targetX, targetY, targetCoverEdge, tryAgain);
                                            // The retry's return value is ignored, so an action
                                            // repeats at most once.
                                            actionCallback(tryAgainSuccess);
                                            if (!tryAgainSuccess && TacticsActionsExtensions.IsGunshot(action))
                                            {
                                                target.AddConvergenceBonus(targetCoverType);
                                            }
                                            anySuccess |= tryAgainSuccess;
                                        },
                                        delegate()
                                        {
                                            // gameplay animation has ended
                                            SitDownIfNeeded(shooterCoverEdge,
                                                delegate()
                                                {
                                                    StopLooking(target, targetCoverEdge, anySuccess, finishCallback);
                                                });
                                        });
                                }, 0.5f);
                            }
                            else
                            {
                                // gameplay animation has ended
                                SitDownIfNeeded(shooterCoverEdge,
                                    delegate()
                                    {
                                        StopLooking(target, targetCoverEdge, anySuccess, finishCallback);
                                    });
                            }
                        });
                });
            });
        });
    }

    /// <summary>
    /// Finishes the most recent DoAction with its stored edges, as long as success is known.
    /// lastCoverEdgeUsed is reset right away; the sit-down has already taken its value.
    /// </summary>
    public void FinishAction(TacticsUnit target, bool success, Action callback)
    {
        SitDownIfNeeded(lastCoverEdgeUsed, delegate()
        {
            StopLooking(target, lastTargetCoverEdgeUsed, success, callback);
        });
        lastCoverEdgeUsed = -1;
    }

    /// <summary>
    /// Ends only the target's peek with the stored target edge, treating the target as not hit.
    /// </summary>
    public void StopEnemyLooking(TacticsUnit target, Action callback)
    {
        StopLooking(target, lastTargetCoverEdgeUsed, false, callback);
    }

    /// <summary>
    /// Convenience overload that gets shooter and target cells and the cover edge from CanShoot
    /// with the current interaction range.
    /// </summary>
    public float GetActionChance(TacticsActions action, TacticsUnit target)
    {
        int range = CurrentInteractionRange;
        int shooterX, shooterY, targetX, targetY, targetCoverEdge, shooterCoverEdge;
        Battle.Battleground.CanShoot(this, target, out shooterX, out shooterY, out shooterCoverEdge, out targetX, out targetY, out targetCoverEdge, range, action == TacticsActions.Taser);

        return GetActionChance(action, target, shooterX, shooterY, targetX, targetY, targetCoverEdge);
    }

    /// <summary>
    /// Chance before randomness, between 0 and 1 for the computed cases. A forced tutorial value
    /// wins, enemies never hit an invincible target, and actions without a formula have chance 1.
    /// </summary>
    public virtual float GetActionChance(TacticsActions action, TacticsUnit target, int shooterX, int shooterY, int targetX, int targetY, int targetCoverEdge)
    {
        if (OverrideActionChance.HasValue)
        {
            return OverrideActionChance.Value;
        }

        if (this is Enemy && target.IsInvincible)
        {
            return 0f;
        }

        float chance = 1;
        if (action.IsGunshot())
        {
            chance = GetShotChance(target, shooterX, shooterY, targetX, targetY, targetCoverEdge, action.GetBodyPart());
        }
        else if (action == TacticsActions.OrderToSurrender)
        {
            chance = GetOrdeToSurrenderChance(target);
        }
        else if (action == TacticsActions.Arrest)
        {
            chance = GetArrestChance(target);
        }
        else if (action == TacticsActions.MisterFreeze)
        {
            chance = GetFreezeChance(target);
        }
        else if (action == TacticsActions.Taser)
        {
            chance = GetTaserChance(target);
        }

        return chance;
    }

    /// <summary>
    /// Rolls one outcome. Without an override, cops get +0.05, gunshots add the target's bonus as a
    /// fraction, and the multiplier scales the result: a cop at 0.6 against a target with bonus 10
    /// rolls at 0.75, or 0.375 on a half-strength retry. The sum is not clamped, so 1 or more
    /// always hits.
    /// </summary>
    public bool GetActionSuccess(TacticsActions action, TacticsUnit target, int shooterX, int shooterY, int targetX, int targetY, int targetCoverEdge, float multiplier)
    {
        if (this is Enemy && target.IsInvincible)
        {
            return false;
        }

        float chance = GetActionChance(action, target, shooterX, shooterY, targetX, targetY, targetCoverEdge);

        if (!OverrideActionChance.HasValue)
        {
            // cops have extra 5% chance to hit
            if (this is Cop)
            {
                chance = chance + 0.05f;
            }

            if (TacticsActionsExtensions.IsGunshot(action))
            {
                // give a bonus to the attacker on successive shots
                chance += target.ConvergenceBonus / 100f;
            }

            chance *= multiplier;
        }

        return UnityEngine.Random.Range(0f, 1f) <= chance;
    }

    /// <summary>
    /// A target with a cover edge turns toward the shooter's opening and then starts its peek
    /// animation, and callback waits for both; without an edge callback runs at once. The hooks
    /// bracket only the turn.
    /// </summary>
    private void StartLooking(TacticsUnit target, int openingX, int openingY, int coverEdge, Action callback)
    {
        if (coverEdge == -1)
        {
            callback();
        }
        else
        {
            Vector3 neededDirection;
            CoverDirections coverDirection = target.Cover.GetCoverDirection(openingX, openingY, coverEdge, out neededDirection);

            target.OnStartRotationForLooking();
            target.LookAtPosition(target.transform.position + neededDirection, false, true, delegate()
            {
                target.OnStopRotationForLooking();
                target.AnimationLibrary.StartLooking(coverDirection, callback);
            });
        }
    }

    protected virtual void OnStartRotationForLooking()
    {

    }

    protected virtual void OnStopRotationForLooking()
    {

    }

    /// <summary>
    /// Ends the target's peek, unless it had no cover edge or was hit; then callback runs at once.
    /// </summary>
    private void StopLooking(TacticsUnit target, int coverEdge, bool gotHit, Action callback)
    {
        if (coverEdge == -1 || gotHit)
        {
            callback();
        }
        else
        {
            target.AnimationLibrary.StopLooking(delegate()
            {
                callback();
            });
        }
    }

    /// <summary>
    /// Before acting: leg-wounded units stand up with their own animation, units at half cover that
    /// are not shooting around an edge leave the crouch facing the target, and everyone else starts
    /// at once.
    /// </summary>
    private void StandUpIfNeeded(Vector3? targetPosition, int coverEdgeUsed, Action callback)
    {
        if (!LegsIsAlright)
        {
            AnimationLibrary.StandUp(callback);
        }
        else if (Cover.IsInHalfCover && coverEdgeUsed == -1)
        {
            // make sure the shooter is not half-covered now
            Vector3? neededDirection = null;
            if (targetPosition.HasValue)
            {
                neededDirection = (targetPosition.Value - transform.position).normalized;
            }
            AnimationLibrary.ChangeCover(false, neededDirection, callback);
        }
        else
        {
            callback();
        }
    }

    /// <summary>
    /// Mirror of StandUpIfNeeded after acting: leg-wounded units sit back down, and units in cover
    /// without an edge turn to the suggested direction and recrouch at half cover. Hidden enemies
    /// turn fast.
    /// </summary>
    private void SitDownIfNeeded(int coverEdgeUsed, Action callback)
    {
        if (!LegsIsAlright)
        {
            AnimationLibrary.SitDown(callback);
        }
        else if (Cover.IsInCover && coverEdgeUsed == -1)
        {
            // put the unit in half cover again, taking also the direction the unit is facing: the LookAt will take
            // care to make sure the direction of the unit is desirable
            Cover.Update();

            LookAtPosition(transform.position + Cover.SuggestedDirection, (this as Enemy != null && !((Enemy)this).IsVisible), false,
                delegate()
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
    /// Chooses and starts the attack animation for the action; actionCallback marks the gameplay
    /// moment and endCallback the end of the animation.
    /// </summary>
    private void DoActionAnimation(TacticsActions action, TacticsUnit target, CoverDirections coverDirection, Vector3 toCoverDirection, Vector3 shooterPosition, Vector3 targetPosition,
        Action actionCallback, Action endCallback)
    {
        Vector3 neededDirection = (targetPosition - shooterPosition).normalized;
        // Only leaning around cover needs an angle, measured between the direction toward the
        // cover and the direction toward the target; straight actions pass 0.
        float angleTowards = coverDirection != CoverDirections.Straight ? MathExtensions.GetAngleTowards(toCoverDirection, neededDirection) : 0f;

        switch (action)
        {
            case TacticsActions.Gun:
            case TacticsActions.ShootHand:
            case TacticsActions.ShootLeg:
            case TacticsActions.ShootTorso:
            case TacticsActions.ShootHead:
            case TacticsActions.AimedShot:
                {
                    // Gun actions need a non-null ActiveWeapon and target. The shoot animation
                    // index depends on the weapon type and on whether the shot is straight, and a
                    // cop may fire several shots.
                    AnimationLibrary.SetShootAnimIndex(ActiveWeapon.WeaponType, coverDirection == CoverDirections.Straight);

                    Cop cop = this as Cop;

                    VerticalAim.StartAiming(target.AimTarget);

                    bool multipleShots = (cop != null && cop.IsDoingMultipleShots);

                    AnimationLibrary.GunAttack(coverDirection, angleTowards, multipleShots, actionCallback, endCallback);
                    break;
                }

            case TacticsActions.Taser:
                {
                    AnimationLibrary.TaserAttack(coverDirection, angleTowards, actionCallback, endCallback);
                    break;
                }

            case TacticsActions.StunGrenade:
                {
                    AnimationLibrary.GrenadeAttack(coverDirection, targetPosition, angleTowards, true, actionCallback, endCallback);
                    break;
                }

            case TacticsActions.ThrowClip:
                {
                    AnimationLibrary.GrenadeAttack(coverDirection, targetPosition, angleTowards, false, actionCallback, endCallback);
                    break;
                }

            // Arrest, surrender and freeze only aim: endCallback is not passed on, so DoAction's
            // end branch never runs for them, and FinishAction can complete the sit-down and peek
            // end with the stored edges.
            case TacticsActions.Arrest:
                {
                    TacticsCallOuts.OrderToSurrender(this as Cop);
                    VerticalAim.StartAiming(target.AimTarget);
                    AnimationLibrary.StartAiming(coverDirection, angleTowards, actionCallback);
                    break;
                }

            case TacticsActions.OrderToSurrender:
                {
                    VerticalAim.StartAiming(target.AimTarget);
                    TacticsCallOuts.OrderToSurrender(this as Cop);
                    AnimationLibrary.StartAiming(coverDirection, angleTowards, actionCallback);
                    break;
                }

            case TacticsActions.MisterFreeze:
                {
                    if (this is Cop)
                    {
                        TacticsCallOuts.Freeze(this as Cop);
                    }

                    VerticalAim.StartAiming(target.AimTarget);
                    AnimationLibrary.StartAiming(coverDirection, angleTowards, actionCallback);
                    break;
                }
        }
    }

    /// <summary>
    /// Base 1, or 2 when the target is stunned, a frozen Enemy or torso-wounded; the switch then
    /// replaces it with 1.5 for a hand wound and 2 for a leg wound. Distance scales it from full at
    /// 0 down to half at 3 and to nothing at 5. SmoothOps adds 0.3, and an alarm or a leader or
    /// strong enemy halves it each time.
    /// </summary>
    public float GetOrdeToSurrenderChance(TacticsUnit target)
    {
        Enemy enemy = target as Enemy;
        float chance = 1f;
        if (target.RemainingStunnedTurns > 0 || (enemy != null && enemy.RemainingFreezeTurns > 0) || target.Injury == InjuryBodyParts.Torso)
        {
            chance = 2f;
        }

        switch (target.Injury)
        {
            case InjuryBodyParts.Hand:
                chance = 1.5f;
                break;
            case InjuryBodyParts.Leg:
                chance = 2f;
                break;
        }

        // Straight-line grid distance, so a diagonal neighbour is about 1.41 away: ×0.76. At 4
        // cells the factor is 0.25; at 5 or more it is 0.
        float distance = Vector2.Distance(new Vector2(GridX, GridY), new Vector2(target.GridX, target.GridY));
        if (distance < 3f)
        {
            chance *= Mathf.Lerp(1f, 0.5f, distance / 3f);
        }
        else
        {
            chance *= Mathf.Lerp(0.5f, 0f, (distance - 3f) / 2f);
        }

        if (this is Cop && (this as Cop).EmployeeData.Stats.Skills.Contains(TacticsSkills.SmoothOps))
        {
            chance += 0.3f;
        }

        // Example: unstunned, healthy enemy leader at 1 cell with the alarm raised: 1 × 0.83 × 0.5
        // × 0.5 ≈ 0.21.
        if (enemy != null)
        {
            if (Battle.PhaseController.IsAlarmRaisedFor(enemy))
            {
                chance *= 0.5f;
            }
            if (enemy.IsLeader || enemy.IsStrong)
            {
                chance *= 0.5f;
            }
        }

        return Mathf.Clamp01(chance);
    }

    /// <summary>
    /// Certain against a stunned, frozen or wounded target and 0.25 otherwise. The target is cast
    /// to Enemy for the freeze check.
    /// </summary>
    public float GetArrestChance(TacticsUnit target)
    {
        if (target.RemainingStunnedTurns > 0 || (target as Enemy).RemainingFreezeTurns > 0 || target.Injury != InjuryBodyParts.None)
        {
            return 1f;
        }
        return 0.25f;
    }

    /// <summary>
    /// Enemies always freeze cops. Otherwise, since Mathf.Lerp clamps its factor, distances up to 2
    /// give 1, 2.5 gives 0.9, 3 gives 0.8, 4.5 gives 0.4 and 6 or more gives 0. SmoothOps adds 0.3,
    /// an alarm halves it and a strong or leader enemy quarters it.
    /// </summary>
    public float GetFreezeChance(TacticsUnit target)
    {
        if (this is Enemy && target is Cop)
        {
            return 1f;
        }

        Enemy enemy = target as Enemy;
        float distance = Vector2.Distance(new Vector2(GridX, GridY), new Vector2(target.GridX, target.GridY));
        float chance = 0f;
        if (distance < 2f)
        {
            chance = 1f;
        }
        if (distance < 3f)
        {
            chance = Mathf.Lerp(1f, 0.8f, distance - 2f);
        }
        else
        {
            chance = Mathf.Lerp(0.8f, 0f, (distance - 3f) / 3f);
        }

        if (this is Cop && (this as Cop).EmployeeData.Stats.Skills.Contains(TacticsSkills.SmoothOps))
        {
            chance += 0.3f;
        }

        if (enemy != null)
        {
            if (Battle.PhaseController.IsAlarmRaisedFor(enemy))
            {
                chance *= 0.5f;
            }
            if (enemy.IsStrong || enemy.IsLeader)
            {
                chance *= 0.25f;
            }
        }

        return Mathf.Clamp01(chance);
    }

    /// <summary>
    /// Looks up the configured curve at distance divided by the maximum taser range. An accuracy
    /// buff adds 20% of the chance times its multiplier, so 0.5 becomes 0.6 with multiplier 1.
    /// </summary>
    public float GetTaserChance(TacticsUnit target)
    {
        float relativeDistance = Vector2.Distance(new Vector2(GridX, GridY), new Vector2(target.GridX, target.GridY)) / TacticsDatabase.Instance.MaxTaserRange;
        float chance = TacticsDatabase.Instance.TaserChance.Evaluate(relativeDistance);
        if (this is Cop && (this as Cop).HasAccuracyBuff)
        {
            chance += chance * 0.2f * (this as Cop).AccuracyBuffMultiplier;
        }
        return Mathf.Clamp01(chance);
    }

    /// <summary>
    /// Multiplies distance, body part, target cover and fence factors, then lets a cop's weapon
    /// override the formula. A target with Fortification loses 0.1.
    /// </summary>
    public virtual float GetShotChance(TacticsUnit target, int shooterX, int shooterY, int targetX, int targetY, int targetCoverEdge, InjuryBodyParts bodyPart)
    {
        float distance = Vector2.Distance(new Vector2(shooterX, shooterY), new Vector2(targetX, targetY));
        float distanceChance = GetShotChanceForDistance(distance, target);
        float bodyPartChance = bodyPart.GetShotChance();
        float coverChance = target.GetShotAtCoverChance(targetCoverEdge);
        float fenceChance = GetFenceChance(shooterX, shooterY, targetX, targetY);
        float chance = distanceChance * bodyPartChance * coverChance * fenceChance;

        // Shotguns hit surely within MaxShotRange, apart from that penalty. Rifles ignore distance
        // and body part, so half cover behind one fence gives 0.75 × 0.75. Glocks treat half cover
        // as 0.6 and gain 5%.
        if (this is Cop && ActiveWeapon != null)
        {
            CoverTypes cover = Battle.Battleground.Grid.GetCoverOnEdge(targetCoverEdge);
            if (ActiveWeapon.WeaponType == WeaponTypes.Shotgun)
            {
                if (distance <= MaxShotRange)
                {
                    chance = 1f;
                }
            }
            else if (ActiveWeapon.WeaponType == WeaponTypes.Rifle)
            {
                if (cover == CoverTypes.Half)
                {
                    coverChance = 0.75f;
                }
                chance = coverChance * fenceChance;
            }
            else if (ActiveWeapon.WeaponType == WeaponTypes.Glock)
            {
                if (cover == CoverTypes.Half)
                {
                    coverChance = 0.6f;
                }
                chance = distanceChance * bodyPartChance * coverChance * fenceChance * 1.05f;
            }
        }

        if (target is Cop && (target as Cop).EmployeeData.Stats.Skills.Contains(TacticsSkills.Fortification))
        {
            chance = Mathf.Clamp01(chance - 0.1f);
        }

        return Mathf.Clamp01(chance);
    }

    /// <summary>
    /// Zero beyond CurrentShotRange and certain within 2 cells. Between those, the curve is read at
    /// distance over MaxShotRange, so 5 cells reads it at 0.5.
    /// </summary>
    private float GetShotChanceForDistance(float distance, TacticsUnit target)
    {
        if (distance > CurrentShotRange)
        {
            return 0f;
        }
        if (distance <= 2f)
        {
            return 1f;
        }

        float relativeDistance = distance / MaxShotRange;
        // Cops, and enemies shooting enemies, use the ShotChance curve; every other pairing uses
        // EnemyShotChance.
        AnimationCurve curve = (this is Cop || (this is Enemy && target is Enemy)) ? TacticsDatabase.Instance.ShotChance : TacticsDatabase.Instance.EnemyShotChance;
        return curve.Evaluate(relativeDistance);
    }

    /// <summary>
    /// Each low or high fence edge on the line of fire costs a quarter, so two give 0.5625; fences
    /// on the edges of the shooter's own cell are ignored.
    /// </summary>
    private float GetFenceChance(int shooterX, int shooterY, int targetX, int targetY)
    {
        float chance = 1f;
        Battle.Battleground.RayCast(shooterX, shooterY, targetX, targetY, rayCastEdges);
        BattleGrid grid = Battle.Battleground.Grid;
        foreach (int edge in rayCastEdges)
        {
            EdgeTypes edgeType = grid.Edges[edge];
            if (edgeType == EdgeTypes.LowFence || edgeType == EdgeTypes.HighFence)
            {
                // fences right next to the shooter don't get in the way
                if (!grid.IsEdgeAroundCell(edge, GridX, GridY))
                {
                    chance *= 0.75f;
                }
            }
        }
        return chance;
    }

    /// <summary>
    /// Turns the target's cover edge into a factor: -1 means exposed (1). A carrying target loses
    /// half cover, and a cop with Fortification upgrades half cover to full.
    /// </summary>
    private float GetShotAtCoverChance(int coverEdge)
    {
        if (coverEdge == -1)
        {
            return 1f;
        }

        CoverTypes cover = Battle.Battleground.Grid.GetCoverOnEdge(coverEdge);
        if (IsCarrying && cover == CoverTypes.Half)
        {
            cover = CoverTypes.None;
        }

        if (cover == CoverTypes.Half)
        {
            Cop cop = this as Cop;
            if (cop != null && cop.EmployeeData.Stats.Skills.Contains(TacticsSkills.Fortification))
            {
                cover = CoverTypes.Full;
            }
        }

        return GetCoverHitChance(cover);
    }

    /// <summary>
    /// Defaults of 1, 0.5 and 0.25 for no, half and full cover; subclasses can override them, and
    /// an unknown type throws.
    /// </summary>
    protected virtual float GetCoverHitChance(CoverTypes cover)
    {
        switch (cover)
        {
            case CoverTypes.None:
                return 1f;
            case CoverTypes.Half:
                return 0.5f;
            case CoverTypes.Full:
                return 0.25f;
            default:
                throw new Exception("Invalid cover type: " + cover);
        }
    }
    #endregion
}
