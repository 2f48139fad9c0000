/*
 * A player-controlled police unit on the tactics battlefield, built on TacticsUnit. Initialize
 * copies an Employee's items, XP and tokens into battle state. Movement, view, shot and
 * interaction limits are then derived from stats, skills, injuries, weather and equipment, and
 * ApplyChangesToMainGame writes the results back to the employee. FollowPath's per-cell callback
 * updates fog of war, traps, tripwires and mission pauses, and can cut a walk short; after the
 * camera shows what was found, the walk resumes on the trimmed path. One action list is filled by
 * InitializeSkills and shared by every GetActions overload. SaveState and LoadFromSavedState
 * mirror each other over CopTacticsState, storing weapons as item indices, and the turn hooks tick
 * cooldowns, clear buffs and register overwatch.
 */
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Cop : TacticsUnit
{
	/// <summary>
	/// Returned by MaxViewDistance whenever the cop stands in a dark room, whatever the skills or
	/// weather.
	/// </summary>
	public const int CopViewDistanceInDark = 2;

	/// <summary>
	/// Armor points given when Initialize finds body armor; SavedByBodyArmor counts down from here,
	/// marking damage at 1 and removing the armor item at 0.
	/// </summary>
	public const int InitialArmorPoints = 2;

	/// <summary>
	/// Largest CellData.DistanceInCells at which another cop still counts as watching this one in
	/// UpdateBeingWatched.
	/// </summary>
	private const float MaxWatchDistanceInCells = 12;

	/// <summary>
	/// This class handles all the movement and animation related work for a cop.
	/// </summary>
	[SerializeField]
	public UnitCoverMesh CoverMesh;

	/// <summary>
	/// Assigned only in Initialize. Every member that reads stats, skills, invincibility or the
	/// surname dereferences it, so those members need Initialize to have run first.
	/// </summary>
	[NonSerialized]
	private Employee data;

	/// <summary>
	/// Remembers whether Initialize found a helmet, so LoadFromSavedState can tell a helmet lost in
	/// battle (hide it) from one the cop never had.
	/// </summary>
	private bool startedWithHelmet = false;

	/// <summary>
	/// Seconds left before UpdateIdleAnimation may play another idle; it is rerolled between the
	/// two bounds below in Initialize and after each idle.
	/// </summary>
	private float timeTillNextIdle = 0;
	private const float minTimeBetweenIdles = 5;
	private const float maxTimeBetweenIdles = 15;

	/// <summary>
	/// Outline added by OnActionDone once the cop has no action points left. It is cleared at turn
	/// end or when the game ends, and while it is set no second outline is made.
	/// </summary>
	private OutlineEffect doneOutline;

	[ContextMenu("Setup")]
	public override void Reset()
	{
		base.Reset();
		// Expects a descendant named "Covers" that carries a UnitCoverMesh; the same setup also
		// runs from the inspector context menu.
		CoverMesh = transform.FindChildRecursive("Covers").GetComponent<UnitCoverMesh>();
	}

	public Employee EmployeeData
	{
		get
		{
			return data;
		}
	}

	public override string Name
	{
		get
		{
			// Needs data, so reading Name before Initialize dereferences a null employee.
			return EmployeeData.Surname;
		}
	}

	public bool IsSelected { get; set; }

	/// <summary>
	/// Read on other cops by UpdateBeingWatched. Each turn start resets it to true, or to false in
	/// horde mode. A guardian signal, a torso injury or death turns it off.
	/// </summary>
	public bool CanWatchOtherCops { get; set; } = true;

	/// <summary>
	/// How many bullets the cop has in his current gun
	/// </summary>
	public int NumBulletsInGun
	{
		get
		{
			// Delegates to the active weapon; with none the getter gives 0 and the setter does
			// nothing.
			if (ActiveWeapon != null)
			{
				return ActiveWeapon.NumBulletsInGun;
			}

			return 0;
		}
		set
		{
			if (ActiveWeapon != null)
			{
				ActiveWeapon.NumBulletsInGun = value;
			}
		}
	}

	/// <summary>
	/// How many bullets the cop has in his small weapon
	/// </summary>
	public int NumBulletsInSmallWeapon
	{
		get
		{
			// Gives 0 for an empty-handed small slot; otherwise it gives the bullet count stored
			// on the slot's item.
			if (SmallWeapon.WeaponType != WeaponTypes.EmptyHanded)
			{
				return SmallWeapon.Item.Bullets;
			}
			return 0;
		}
	}

	/// <summary>
	/// How many bullets the cop has in his big weapon
	/// </summary>
	public int NumBulletsInBigWeapon
	{
		get
		{
			// Gives 0 for an empty-handed big slot; otherwise it gives the big weapon's own
			// NumBulletsInGun.
			if (BigWeapon.WeaponType != WeaponTypes.EmptyHanded)
			{
				return BigWeapon.NumBulletsInGun;
			}
			return 0;
		}
	}

	/// <summary>
	/// Does the cop have a helmet?
	/// </summary>
	public bool HasHelmet { get; set; }

	/// <summary>
	/// Does the cop have body armor?
	/// </summary>
	public bool HasBodyArmor { get; set; }

	/// <summary>
	/// How many times can the cop take damage and not die?
	/// </summary>
	public int BodyArmorPoints { get; set; }

	/// <summary>
	/// True if the cop can reload his weapon
	/// </summary>
	public bool CanReload
	{
		get
		{
			// A cop with no active weapon can never reload, which is why Initialize checks this
			// before calling Reload.
			if (ActiveWeapon == null)
			{
				return false;
			}
			return ActiveWeapon.CanReload;
		}
	}

	/// <summary>
	/// How much the cop adds to their stun roll
	/// </summary>
	public int AdditionalStun
	{
		get
		{
			// AdditionalStun and CarryFarther both equal the employee's Strength, so one level-up
			// point in Strength raises both.
			return data.Stats.Strength;
		}
	}

	/// <summary>
	/// How much extra weight the cop can carry before being slowed when carrying bodies
	/// </summary>
	public int CarryFarther
	{
		get
		{
			return data.Stats.Strength;
		}
	}

	public int XP { get; private set; }

	public int Level
	{
		get
		{
			// Worked out from XP on every read through UnitStats and never stored, so it follows
			// GainXP at once.
			return UnitStats.GetLevelForXP(XP);
		}
	}

	/// <summary>
	/// ViolentTokens and StealthTokens are seeded from the employee in Initialize and raised by one
	/// in GainXP, depending on the action category; PerkRewardCategory compares the two.
	/// </summary>
	public int ViolentTokens { get; private set; }

	public int StealthTokens { get; private set; }

	public bool XPChanged { get; set; }

	/// <summary>
	/// True if the cop can see farther than usual
	/// </summary>
	public bool HasSeeFarSkill
	{
		get
		{
			return data.Stats.Skills.Contains(TacticsSkills.SeeFar);
		}
	}

	public override bool HasResilienceSkill
	{
		get
		{
			return data.Stats.Skills.Contains(TacticsSkills.Resilience);
		}
	}

	public override bool NoSignificantInjury
	{
		get
		{
			// A torso injury, or hands or legs that are not alright, counts as significant. With
			// Resilience the hands and legs checks always pass, so only a torso injury remains.
			return Injury != InjuryBodyParts.Torso && HandsIsAlright && LegsIsAlright;
		}
	}

	public override bool HandsIsAlright
	{
		get
		{
			// Resilience makes the hands count as alright even when the base check fails;
			// LegsIsAlright below does the same for legs.
			return base.HandsIsAlright || HasResilienceSkill;
		}
	}

	public override bool LegsIsAlright
	{
		get
		{
			return base.LegsIsAlright || HasResilienceSkill;
		}
	}

	/// <summary>
	/// Items this cop can keep between missions.
	/// </summary>
	public List<TacticsItem> Items { get; private set; }

	public bool UsedPatience { get; set; }

	public override int MaxActionPointsCount
	{
		get
		{
			// Gives 2, or 3 while UsedPatience is set. OnTurnEnded sets that flag when a cop with
			// Bide ends the turn with points left.
			int result = 2;
			if (UsedPatience)
			{
				result++;
			}
			return result;
		}
	}

	public int ActionPointToSpend { get; set; }

	/// <summary>
	/// True if the player can select this cop in its turn
	/// </summary>
	public bool CanBeSelectedByPlayer
	{
		get
		{
			// Needs the cop to be able to act and the player phase to be active; a cop looking
			// after a lookout guy fails the first check.
			return CanExecuteActions && Battle.PhaseController.PlayerPhase.IsActive;
		}
	}

	public override int MaxMoveDistance
	{
		get
		{
			// Base 5, minus 1 when tired. When carrying, integer-halve it and add Strength;
			// otherwise add Speed. Example: tired with Strength 2 gives 4/2+2 = 4 while carrying,
			// and tired with Speed 1 gives 4+1 = 5 when not carrying.
			int maxMoveDistance = 5;

			if (data.Stats.IsTired)
			{
				maxMoveDistance -= 1;
			}

			if (IsCarrying)
			{
				maxMoveDistance = maxMoveDistance / 2 + CarryFarther;
			}
			else
			{
				maxMoveDistance += data.Stats.Speed;
			}

			return maxMoveDistance;
		}
	}

	public override int MaxShotRange
	{
		get
		{
			if (ActiveWeapon != null)
			{
				return ActiveWeapon.MaxShotRange;
			}
			// Range used when the cop holds no active weapon.
			return 2;
		}
	}
	

	public override int CurrentInteractionRange
	{
		get
		{
			// Starts from the current shot range. A Taser item whose cooldown has reached 0 raises
			// it to at least MaxTaserRange; for example, shot range 3 with taser range 5 gives 5.
			int result = CurrentShotRange;

			var item = Items.GetItem(TacticsItems.Taser);
			if (item != null && item.CoolDown == 0)
			{
				result = Mathf.Max(result, TacticsDatabase.Instance.MaxTaserRange);
			}

			return result;
		}
	}

	public bool IsDoingAimedShot { get; set; }

	public bool IsDoingMultipleShots { get; set; }

	public override int MaxViewDistance
	{
		get
		{
			// A dark room gives CopViewDistanceInDark. Otherwise the base is 16, or 20 with See
			// Far, and bad weather takes 7 off, giving 9 or 13.
			if (Battle.Battleground.IsInDarkRoom(GridX, GridY))
				return CopViewDistanceInDark;

			var this_cop_view_bonus_in_tiles = HasSeeFarSkill ? 20 : 16;

			if (Battle.BadWeather)
				this_cop_view_bonus_in_tiles = this_cop_view_bonus_in_tiles - 7;

			return this_cop_view_bonus_in_tiles;
		}
	}

	public ActionCategory PerkRewardCategory
	{
		get
		{
			// Whichever token count is strictly larger picks the category; any tie, including 0
			// and 0, gives Neutral.
			if (StealthTokens > ViolentTokens)
			{
				return ActionCategory.Stealthy;
			}
			if (ViolentTokens > StealthTokens)
			{
				return ActionCategory.Violent;
			}
			return ActionCategory.Neutral;
		}
	}

	public bool CanSwitchWeapon
	{
		get
		{
			// Can switch weapon if has a pistol and a big weapon
			bool hasPistol = Items.Contains(TacticsItems.Revolver) || Items.Contains(TacticsItems.Glock);
			// Looks only at the inventory, not at the equipped slots: one of the two pistols and
			// one of the two big guns must both be present.
			bool hasBig = Items.Contains(TacticsItems.Shotgun) || Items.Contains(TacticsItems.Rifle);

			return hasPistol && hasBig;
		}
	}

	public override bool CanExecuteActions
	{
		get
		{
			// A cop looking after a lookout guy cannot act even when the base rules allow it.
			return base.CanExecuteActions && !IsLookingAfterLookoutGuy;
		}
	}

	public bool CanCarry
	{
		get
		{
			// Carrying needs a free cop that can act and has no significant injury, so a carrier
			// cannot pick up a second body.
			return CanExecuteActions && NoSignificantInjury && !IsCarrying;
		}
	}

	public override bool CanBePickedUp
	{
		get
		{
			// Only a unit lying on the ground that is dead, has legs that are not alright, or has
			// a torso injury can be picked up.
			return IsActiveOnGround && (IsDead || !LegsIsAlright || Injury == InjuryBodyParts.Torso);
		}
	}

	public bool CanUseSecondCheek
	{
		get
		{
			// Needs the Second Cheek skill, a conscious, uncarrying cop on the ground, working
			// hands and at least one bullet. OnTurnEnded uses it to register overwatch when there
			// is no overwatch buff.
			return data.Stats.Skills.Contains(TacticsSkills.SecondCheek) && IsConscious && IsActiveOnGround && !IsCarrying && HandsIsAlright && NumBulletsInGun > 0;
		}
	}

	public bool HasOverwatchBuff { get; set; }

	public bool HasAccuracyBuff { get; set; }

	public int AccuracyBuffMultiplier { get; set; }

	public bool HasInvisibilityBuff { get; set; }

	public bool CanUseOverwatch
	{
		get
		{
			// Unlike CanUseSecondCheek, overwatch also needs an action point left.
			return IsConscious && IsActiveOnGround && !IsCarrying && HandsIsAlright && NumBulletsInGun > 0 && ActionPoints > 0;
		}
	}

	public bool CanUseInvisibility
	{
		get
		{
			// Invisibility needs working legs and an action point; accuracy, below, needs working
			// hands and no action point.
			return IsConscious && IsActiveOnGround && LegsIsAlright && ActionPoints > 0;
		}
	}

	public bool CanUseAccuracy
	{
		get
		{
			return IsConscious && IsActiveOnGround && HandsIsAlright;
		}
	}

	public override bool CanEnterSafeZone
	{
		get
		{
			// Only injured or dead cops may enter the safe zone,
			// unless the mission lets any cop exit through it
			return base.CanEnterSafeZone && (Injury != InjuryBodyParts.None || Battle.Battleground.AnyCopCanExitThroughSafeZone || IsDead);
		}
	}

	/// <summary>
	/// Written only by UpdateBeingWatched; null in horde mode or when no eligible cop is within
	/// range.
	/// </summary>
	public Cop CopWatchingThisUnit { get; private set; }

	public bool WantsToLeave { get; set; }

	/// <summary>
	/// True if the cop (a lookout guy) is currently not watching for enemies
	/// </summary>
	public bool IsLookingAfterLookoutGuy { get; set; }

	public bool DoingOverwatch { get; set; }

	public override bool IsInvincible
	{
		get
		{
			// Also true for every cop whenever Enemy.ForceEasyEnemies is set.
			return data.IsInvincible || Enemy.ForceEasyEnemies;
		}
	}

	/// <summary>
	/// Filled by InitializeSkills. Every GetActions overload overwrites the target of each action
	/// in place and returns this same list, so a later call retargets actions an earlier caller
	/// still holds.
	/// </summary>
	private List<TacticsAction> actions = new List<TacticsAction>();

	/// <summary>
	/// Prepare a cop for battle
	/// </summary>
	/// <param name="battle"></param>
	/// <param name="data"></param>
	public void Initialize(Battle battle, Employee data)
	{
		// The base is initialized before data is set; the rest of this method reads data and
		// Items.
		base.Initialize(battle);

		this.data = data;

		IsVisible = true;

		// A fresh list built with new TacticsItem(item) for each employee item. Battle changes act
		// on this list until ApplyChangesToMainGame assigns it back to data.Items.
		Items = new List<TacticsItem>();
		foreach (TacticsItem item in data.Items)
		{
			Items.Add(new TacticsItem(item));
		}
		HasHelmet = Items.Contains(TacticsItems.Helmet);
		startedWithHelmet = HasHelmet;
		HasBodyArmor = Items.Contains(TacticsItems.BodyArmor);
		// Armor points exist only when the armor item is present; otherwise 0.
		BodyArmorPoints = HasBodyArmor ? InitialArmorPoints : 0;
		XP = data.Stats.XP;
		StealthTokens = data.Stats.StealthTokens;
		ViolentTokens = data.Stats.ViolentTokens;

		CoverMesh.Initialize(this);

		timeTillNextIdle = UnityEngine.Random.Range(minTimeBetweenIdles, maxTimeBetweenIdles);
		// Both slots must see the inventory before SetupWeapons picks their items from it.
		SmallWeapon.SetUnitInventory(Items);
		BigWeapon.SetUnitInventory(Items);
		SetupWeapons();
		// Loads the active weapon at battle start when it allows reloading; Reload needs a
		// non-null ActiveWeapon, and CanReload is false without one.
		if (CanReload)
		{
			Reload();
		}
		// Replaces any earlier item-visibility callback with one that refreshes interactive-object
		// outlines through this battle's input manager.
		AnimationLibrary.ItemVisibilityChanged = () =>
		{
			battle.InputManager.InteractiveObjects.UpdateOutlinesForCop();
		}; 
	}

	public void SetVisibility(bool visible)
	{
		IsVisible = visible;
	}

	public void MoveToPositionInstantly(int x, int y)
	{
		// Places the cop on the cell without a path: it sets the transform from the cell,
		// registers the new cell with the battleground, refreshes cover, and switches the
		// low-cover animation only when the half-cover state differs from the animation's.
		CellData newCell = Battle.grid.GetCellBy2DCoords(x, y);
		transform.position = newCell.PositionWorldSpace3D;
		transform.rotation = newCell.ContentRotation;
		Battle.Battleground.MoveObjectToNewCell(this, x, y);
		Cover.Update();
		if (Cover.IsInHalfCover != AnimationLibrary.InLowCover)
		{
			AnimationLibrary.ChangeCover(Cover.IsInHalfCover);
		}
		// Also update the cover mesh
		CoverMesh.UpdateCoverMesh(false);
	}

	public void DoGuardianAnimation(Cop guardedCop, Action callback)
	{
		CanWatchOtherCops = false;
		// Callbacks run in a chain: stand up, sound and marker, turn toward the guarded cop,
		// signal, then callout, XP and sitting back down. IsExecutingAction stays true until the
		// end, so UpdateIdleAnimation does not start an idle mid-sequence, and callback runs last.
		IsExecutingAction = true;
		AnimationLibrary.CancelIdleAnimation();
		StandUpIfNeeded(() =>
		{
			SoundEffectManager.PlaySound("BuddyWarning");
			UnitOverlayInfoManager.AddMarker(this, OverlayMarkers.Signal);
			LookAtPosition(guardedCop.transform.position, false, true, () =>
			{
				AnimationLibrary.Signal(() =>
				{
					TacticsCallOuts.Guardian(this);
					GainXP(GameParametersDatabase.Instance.BuddyXP);
					CanWatchOtherCops = false;
					SitDownIfNeeded(() =>
					{
						IsExecutingAction = false;
						callback.Invoke();
					});
				});
			});
		});
	}

	public void DoClipCatchAnimation(Cop throwingCop, Action callback)
	{
		// Same stand, turn, signal and sit chain as the guardian animation, but without XP or
		// action flags; cover is refreshed before callback.
		AnimationLibrary.CancelIdleAnimation();
		StandUpIfNeeded(() =>
		{
			LookAtPosition(throwingCop.transform.position, false, true, () =>
			{
				AnimationLibrary.Signal(() =>
				{
					SitDownIfNeeded(() =>
					{
						Cover.Update();
						callback.Invoke();
					});
				});
			});
		});
	}

	private void StandUpIfNeeded(Action callback)
	{
		// A leg injury means the cop is sitting and must stand up. Half cover means a crouch to
		// leave. Otherwise callback runs at once.
		if (Injury == InjuryBodyParts.Leg)
		{
			AnimationLibrary.StandUp(callback);
		}
		else if (Cover.IsInHalfCover)
		{
			AnimationLibrary.ChangeCover(false, callback: callback);
		}
		else
		{
			callback.Invoke();
		}
	}

	private void SitDownIfNeeded(Action callback)
	{
		// Legs that are not alright make the cop sit. In cover, the cop first turns toward the
		// cover's suggested direction and crouches again only for half cover. Otherwise callback
		// runs at once.
		if (!LegsIsAlright)
		{
			AnimationLibrary.SitDown(callback);
		}
		else if (Cover.IsInCover)
		{
			Cover.Update();
			LookAtPosition(transform.position + Cover.SuggestedDirection, false, false, () =>
			{
				if (Cover.IsInHalfCover)
				{
					AnimationLibrary.ChangeCover(true, callback: callback);
				}
				else
				{
					callback.Invoke();
				}
			});
		}
		else
		{
			callback.Invoke();
		}
	}

	/// <summary>
	/// Selects the main and small weapon types from the item list in gameData
	/// </summary>
	public void SetupWeapons()
	{
		// Find out what weapons this cop has
		HasHelmet = Items.Contains(TacticsItems.Helmet);
		// The helmet flag is re-read from Items here, so inventory changes show as helmet or hat.
		if (HasHelmet)
		{
			AnimationLibrary.Items.ShowHelmet();
		}
		else
		{
			AnimationLibrary.Items.ShowHat();
		}

		// Each slot keeps its item only while that item is still in Items; an emptied slot is
		// refilled, with Revolver before Glock for the small slot and Rifle before Shotgun for the
		// big one.
		if (SmallWeapon.Item != null && !Items.Contains(SmallWeapon.Item))
		{
			SmallWeapon.Item = null;
		}
		if (SmallWeapon.Item == null)
		{
			var revolver = Items.GetItem(TacticsItems.Revolver);
			var glock = Items.GetItem(TacticsItems.Glock);
			if (revolver != null)
			{
				SmallWeapon.Item = revolver;
			}
			else if (glock != null)
			{
				SmallWeapon.Item = glock;
			}
			else
			{
				SmallWeapon.Item = null;
			}
		}

		if (BigWeapon.Item != null && !Items.Contains(BigWeapon.Item))
		{
			BigWeapon.Item = null;
		}
		if (BigWeapon.Item == null)
		{
			var rifle = Items.GetItem(TacticsItems.Rifle);
			var shotgun = Items.GetItem(TacticsItems.Shotgun);
			if (rifle != null)
			{
				BigWeapon.Item = rifle;
			}
			else if (shotgun != null)
			{
				BigWeapon.Item = shotgun;
			}
			else
			{
				BigWeapon.Item = null;
			}
		}

		// Choose the active weapon
		if (SmallWeapon.Item != null)
		{
			// Active weapon priority is the small slot, then the big slot, then a standalone
			// weapon holding the Taser, else null. Example: a cop with a Glock and a Shotgun ends
			// with Glock active.
			ActiveWeapon = SmallWeapon;
		}
		else if (BigWeapon.Item != null)
		{
			ActiveWeapon = BigWeapon;
		}
		else
		{
			ActiveWeapon = null;

			var taser = Items.GetItem(TacticsItems.Taser);
			if (taser != null)
			{
				var unitWeapon = new UnitWeapon(AnimationLibrary, true);
				unitWeapon.SetUnitInventory(Items);
				unitWeapon.Item = taser;
				ActiveWeapon = unitWeapon;
			}			
		}
	}

	public void SwitchToEmptyHanded(Action callback)
	{
		// With nothing to holster, callback runs at once; callback may be null here.
		if (ActiveWeapon == null
			|| ActiveWeapon.Item == null
			|| ActiveWeapon.Item.Item == TacticsItems.None)
		{
			callback?.Invoke();
			return;
		}

		AnimationLibrary.SwitchWeapon(ActiveWeapon.WeaponType, WeaponTypes.EmptyHanded, callback);
	}

	public void SwitchBackToActiveWeapon(Action callback)
	{
		if (ActiveWeapon == null
			|| ActiveWeapon.Item == null
			|| ActiveWeapon.Item.Item == TacticsItems.None)
		{
			callback?.Invoke();
			return;
		}

		AnimationLibrary.SwitchWeapon(WeaponTypes.EmptyHanded, ActiveWeapon.WeaponType, callback);
	}

	public override void SaveState(TacticsObjectState state)
	{
		// state must really be a CopTacticsState, since every cast below uses as and then writes
		// through the result. An absent weapon is saved as index -1.
		base.SaveState(state);

		(state as CopTacticsState).Id = data.Id;
		(state as CopTacticsState).IsSelected = IsSelected;
		(state as CopTacticsState).NumBulletsInGun = NumBulletsInGun;
		(state as CopTacticsState).ArmorPoints = BodyArmorPoints;
		(state as CopTacticsState).XP = XP;
		(state as CopTacticsState).ViolentTokens = ViolentTokens;
		(state as CopTacticsState).StealthTokens = StealthTokens;

		var copState = state as CopTacticsState;
		copState.Items.CopyFrom(this.Items);
		copState.ActiveWeaponIndex = ActiveWeapon == null ? -1 : ActiveWeapon.ItemIndex;
		copState.SmallWeaponIndex = SmallWeapon == null ? -1 : SmallWeapon.ItemIndex;
		copState.BigWeaponIndex = BigWeapon == null ? -1 : BigWeapon.ItemIndex;
		copState.UsedPatience = UsedPatience;
		copState.IsLookingAfterLookoutGuy = IsLookingAfterLookoutGuy;
		copState.HasOverwatchBuff = HasOverwatchBuff;
		copState.HasAccuracyBuff = HasAccuracyBuff;
		copState.AccuracyBuffMultiplier = AccuracyBuffMultiplier;
		copState.HasInvisibilityBuff = HasInvisibilityBuff;
		copState.CanWatchOtherCops = CanWatchOtherCops;
		copState.WantsToLeave = WantsToLeave;
	}

	public override void LoadFromSavedState(TacticsObjectState state)
	{
		// Must be given a CopTacticsState, the counterpart of SaveState.
		base.LoadFromSavedState(state);

		var copState = state as CopTacticsState;
		IsSelected = copState.IsSelected;
		NumBulletsInGun = copState.NumBulletsInGun;
		XP = copState.XP;
		ViolentTokens = copState.ViolentTokens;
		StealthTokens = copState.StealthTokens;
		UsedPatience = copState.UsedPatience;
		BodyArmorPoints = copState.ArmorPoints;
		IsLookingAfterLookoutGuy = copState.IsLookingAfterLookoutGuy;
		// Items is restored before the weapon indices are applied and before a standalone weapon
		// is given the inventory.
		Items.CopyFrom(copState.Items);

		if (SmallWeapon != null)
		{
			SmallWeapon.ItemIndex = copState.SmallWeaponIndex;
		}
		if (BigWeapon != null)
		{
			BigWeapon.ItemIndex = copState.BigWeaponIndex;
		}

		// The active weapon is matched by index against the small slot, then the big slot. -1
		// means none, and any other index gets a standalone weapon, as SetupWeapons builds for a
		// Taser.
		if (copState.ActiveWeaponIndex == copState.SmallWeaponIndex)
		{
			ActiveWeapon = SmallWeapon;
		}
		else if (copState.ActiveWeaponIndex == copState.BigWeaponIndex)
		{
			ActiveWeapon = BigWeapon;
		}
		else if (copState.ActiveWeaponIndex == -1)
		{
			ActiveWeapon = null;
		}
		else
		{
			var unitWeapon = new UnitWeapon(AnimationLibrary, true);
			unitWeapon.SetUnitInventory(Items);
			unitWeapon.ItemIndex = copState.ActiveWeaponIndex;
			ActiveWeapon = unitWeapon;
		}

		// Hides the helmet when the cop started with one and it is gone, and shows it when
		// present; a cop that never had one keeps the current look.
		HasHelmet = Items.Contains(TacticsItems.Helmet);
		if (startedWithHelmet && !HasHelmet)
		{
			AnimationLibrary.Items.RemoveHelmet();
		}
		else if (HasHelmet)
		{
			AnimationLibrary.Items.ShowHelmet();
		}

		Cover.Update();

		// Buff flags are restored before UpdateBuffMarkers so the overlay markers match them.
		HasOverwatchBuff = copState.HasOverwatchBuff;
		HasAccuracyBuff = copState.HasAccuracyBuff;
		AccuracyBuffMultiplier = copState.AccuracyBuffMultiplier;
		HasInvisibilityBuff = copState.HasInvisibilityBuff;
		UpdateBuffMarkers();

		CanWatchOtherCops = copState.CanWatchOtherCops;
		WantsToLeave = copState.WantsToLeave;
	}

	public void UpdateBeingWatched()
	{
		// Picks the nearest other cop on the ground that may watch, within
		// MaxWatchDistanceInCells. Because the test is <=, a tie goes to the cop later in
		// Battleground.Cops; for example, two cops each 5 cells away leave the second one
		// watching.
		CopWatchingThisUnit = null;
		if (Battle.Mission.IsHordeMode)
			return;
		float nearestCopDistance = float.MaxValue;
		foreach (Cop cop in Battle.Battleground.Cops)
		{
			if (cop.IsActiveOnGround && cop.CanWatchOtherCops && cop != this)
			{
				float distance = CellData.DistanceInCells(GridX, GridY, cop.GridX, cop.GridY);
				if (distance <= MaxWatchDistanceInCells && distance <= nearestCopDistance)
				{
					CopWatchingThisUnit = cop;
					nearestCopDistance = distance;
				}
			}
		}
	}

	public void ApplyChangesToMainGame()
	{
		// Special items are dropped first. A firearm with bullets left is refilled to a full clip,
		// while an empty one stays at 0. Uses and cooldowns are reset before the list is handed to
		// the employee.
		Items.RemoveAll(i => i.Item.IsSpecialItem());

		foreach (var item in Items)
		{
			if (item.Item.IsFirearm() && item.Bullets > 0)
			{
				item.Bullets = item.Item.GetWeaponType().NumBulletsInClip();
			}

			// Reset cool downs and uses 
			item.Uses = 0;
			item.CoolDown = 0;
		}

		data.Items = Items;
		// A dead cop is killed on the employee record; otherwise only the injured flag is copied,
		// with no body part.
		if (IsDead)
		{
			data.Kill();
		}
		else
		{
			data.Injured = Injury != InjuryBodyParts.None;
		}
		data.IsInSafeZone = IsInSafeZone;
		data.WantsToLeave = WantsToLeave;
	}

	public void InitializeSkills()
	{
		// Clears and rebuilds the shared action list; the order added here is the order GetActions
		// returns and AnyInteractActionIsAvailable scans. Calling it again discards earlier action
		// objects and their cooldowns.
		actions.Clear();
		actions.Add(new GunshotTacticsAction(this, Battle, false, false));
		actions.Add(new GunshotTacticsAction(this, Battle, true, false));
		actions.Add(new KnifeAttackTacticsAction(this, Battle));
		actions.Add(new ArrestTacticsAction(this, Battle));
		actions.Add(new BatonAttackTacticsAction(this, Battle));
		actions.Add(new TaserAttackTacticsAction(this, Battle));
		actions.Add(new OrderToSurrenderTacticsAction(this, Battle));
		actions.Add(new ReloadTacticsAction(this, Battle, true));
		actions.Add(new CarryTacticsAction(this, Battle));
		actions.Add(new PutDownTacticsAction(this, Battle));
		actions.Add(new OpenBackdoorTacticsAction(this, Battle));
		actions.Add(new LightSwitchTacticsAction(this, Battle));
		actions.Add(new CameraFeedTacticsAction(this, Battle));
		actions.Add(new DiffuseBombTacticsAction(this, Battle));
		actions.Add(new InteractTacticsAction(this, Battle));
		actions.Add(new EmptyInteractTacticsAction(this, Battle));
		actions.Add(new GrenadeTacticsAction(this, Battle));
		actions.Add(new MisterFreezeTacticsAction(this, Battle));
		actions.Add(new TradeTacticsAction(this, Battle));
		actions.Add(new MedkitSmallTacticsAction(this, Battle));
		actions.Add(new MedkitBigTacticsAction(this, Battle));
		actions.Add(new CollectLootAction(this, Battle));
		actions.Add(new UncoverCivilianAction(this, Battle));
		actions.Add(new OpenDoorWindowTacticsAction(this, Battle));
		actions.Add(new BreakDoorWindowTacticsAction(this, Battle));
		actions.Add(new SwitchWeaponTacticsAction(this, Battle));
		actions.Add(new SaveHostageTacticsAction(this, Battle));
		actions.Add(new HealCivilianAction(this, Battle));
		actions.Add(new ThrowClipTacticsAction(this, Battle));
		actions.Add(new HordeLootAction(this, Battle));

		Cover.Update();
	}

	public void GainXP(int change, ActionCategory actionType = ActionCategory.Neutral)
	{
		// No XP in the testing location or in horde mode, and none for a zero or negative change;
		// tokens are left unchanged in these cases too.
		if (GameManager.State.Tactics.Location == RiptonMapLocations.Testing || Battle.Mission.IsHordeMode)
		{
			return;
		}
		if (change <= 0)
		{
			return;
		}
		if (GameManager.State.Difficulty == GameDifficulties.Easy)
		{
			// Easy difficulty multiplies by 1.5 and rounds: 5 becomes 7.5, which Mathf.RoundToInt
			// rounds to 8.
			change = Mathf.RoundToInt(change * 1.5f);
		}

		DoXPTutorial();

		if(!Battle.Mission.GameEnded && !Disappeared)
			UnitOverlayInfoManager.AddPointsMarker(this, change, PointsMarkerIcons.XP);
		// XP is clamped to UnitStats.GetMaxXP, but the token below is still added once XP is
		// capped.
		XP = Mathf.Clamp(XP + change, 0, UnitStats.GetMaxXP());
		switch (actionType)
		{
			case ActionCategory.Violent:
				ViolentTokens++;
				break;
			case ActionCategory.Stealthy:
				StealthTokens++;
				break;
			default:
				break;
		}
	}

	private void DoXPTutorial()
	{
		// Shown once overall: only in the Railways mission, outside horde mode and before the game
		// ends. The flag is saved at once, so the tutorial does not repeat in later sessions.
		if (GameSettings.Current.Tutorial.XPTutorial || Battle.Mission.IsHordeMode || Battle.Mission.Location != RiptonMapLocations.Railways || Battle.Mission.GameEnded)
		{
			return;
		}
		GameSettings.Current.Tutorial.XPTutorial = true;
		GameSettings.Current.Save();
		BaseWindowSingleton<TutorialWithPictureWindow>.Instance.ShowSingle("Tutorial_XP", "Tutorial_XP");
	}

	/// <summary>
	/// Give the cop a characteristic point
	/// </summary>
	/// <param name="c"></param>
	public void UseLevelUpPoint(Characteristics c)
	{
		// Writes straight into the employee's stats, so movement, shot chance and stun pick up the
		// new value at once. Any characteristic other than these three throws.
		switch (c)
		{
			case Characteristics.Strength:
				data.Stats.Strength += 1;
				break;
			case Characteristics.Shooting:
				data.Stats.Shooting += 1;
				break;
			case Characteristics.Speed:
				data.Stats.Speed += 1;
				break;
			default:
				throw new Exception("Invalid characteristic: " + c);
		}
	}

	public int GetCharacteristic(Characteristics c)
	{
		switch (c)
		{
			case Characteristics.Strength:
				return data.Stats.Strength;
			case Characteristics.Shooting:
				return data.Stats.Shooting;
			case Characteristics.Speed:
				return data.Stats.Speed;
			default:
				throw new Exception("Invalid characteristic: " + c);
		}
	}

	/// <summary>
	/// Start moving along a path
	/// </summary>
	/// <param name="path"></param>
	public void FollowPathSimple(List<CellData> path, Action newCellCallback, Action endCallback)
	{
		// A bare walk: it never stops early and has no action bookkeeping, fog, trap or safe-zone
		// handling, unlike the FollowPath overload below.
		AnimationLibrary.CancelIdleAnimation();
		
		FollowPath(path, true,
			(CellData previousCell, CellData currentCell) =>
			{// ShouldStop
				return false;
			},
			(CellData previousCell, CellData currentCell) =>
			{// NewCell
				newCellCallback();
				return PathActions.Continue;
			},
			null,
			(CellData cell, PathActions action) =>
			{// FollowPathFinished
				endCallback();
			});
	}
	public void FollowPath(List<CellData> path, int actionPoints, Action newCellCallback, Action endCallback, bool continuing = false)
	{
		// A Move action is begun only on the first call; the recursive continuations pass
		// continuing = true so it is not begun twice. The three locals below carry what the
		// per-cell callback found to the finish callback.
		if (!continuing)
		{
			BeginExecutingAction(TacticsActions.Move);
		}
		List<TacticsObject> discoveredObjects = null;
		TacticsTrap trap = null;
		bool shouldPauseForMission = false;
		FollowPath(path, true,
			(CellData previousCell, CellData currentCell) =>
			{// ShouldStop
				return false;
			},
			(CellData previousCell, CellData currentCell) =>
			{// NewCell
				// Reaching the safe zone on the final cell ends the walk at once, before fog or
				// traps are checked.
				if (TryEnterSafeZone(path, currentCell))
				{
					return PathActions.Stop;
				}

				// The fog update returns newly revealed objects, and CleanupDiscoveredObjects
				// removes those that should not interrupt the walk.
				discoveredObjects = Battle.Battleground.FogOfWar.ApplyUpdateForCop();
				CleanupDiscoveredObjects(discoveredObjects, path);
				trap = Battle.Battleground.RegisterCopMovement(this);
				Battle.Battleground.CheckForTripWire(previousCell, currentCell);
				newCellCallback();

				shouldPauseForMission = Battle.Mission.ShouldPauseForMission(this);

				// Stop moving if we found an unexpected an event
				if (trap != null || discoveredObjects.Count > 0 || shouldPauseForMission)
				{
					// A trap, something newly revealed or a mission pause halts the walk on this
					// cell; the finish callback below decides what follows.
					return PathActions.AbruptStop;
				}
				return PathActions.Continue;
			},
			null,
			(CellData cell, PathActions action) =>
			{// FollowPathFinished
				// A mission pause takes priority over the other outcomes. The flag is cleared
				// before the pause so a resumed walk starts clean.
				if (shouldPauseForMission)
				{
					shouldPauseForMission = false;
					Battle.Mission.CopMissionPause(this, () =>
					{
						Battle.CameraController.SetTarget(transform, -Battle.TacticsUI.RadialMenu.CenterOffset, false, null, 0.1f);
						// On the final cell the walk finishes; otherwise the path is trimmed to
						// start at the current cell and FollowPath continues on it.
						if (cell == path[path.Count - 1])
						{
							FinishFollowPath(false, () =>
							{
								EndExecutingAction(actionPoints);
								if (ActionPoints > 0)
								{
									Battle.Battleground.UpdateGridForCharacter(this);
								}
								endCallback();
							});
						}
						else
						{
							Battle.Battleground.UpdateGridForCharacter(this);
							// Continue following the path (as long as we are on it)
							for (int i = 0; i < path.Count; i++)
							{
								// Drops every cell before the current one, so the current cell
								// becomes the first; if the cell is not on the path, the path
								// stays as it is.
								if (path[i] == cell)
								{
									path.RemoveRange(0, i);
									break;
								}
							}
							FollowPath(path, actionPoints, newCellCallback, endCallback, true);
						}
					});
				}
				// We found something, maybe we want to go back in the path
				else if (trap != null)
				{
					// A trap gives a callout, closes the trap, marks the cop and injures a leg;
					// the action ends only after the damage callback runs.
					TacticsCallOuts.TrapSpotted(this);
					trap.Close();
					UnitOverlayInfoManager.AddMarker(this, OverlayMarkers.Trap);
					TakeDamage(InjuryBodyParts.Leg, false, callback: () =>
					{
						IsMoving = false;
						EndExecutingAction(actionPoints);
						endCallback();
					});
				}
				else if (IsInSafeZone)
				{
					// Entering the safe zone ends the action after a scheduled delay of 1 and
					// spends all remaining ActionPoints rather than the path's cost.
					CoroutineScheduler.Invoke(() =>
					{
						EndExecutingAction(ActionPoints);
						endCallback();
					}, 1);
				}
				else if (discoveredObjects != null && discoveredObjects.Count > 0)
				{
					// The camera shows the revealed objects first. The walk then finishes if it
					// was on its last cell or if a revealed object blocks the remaining path;
					// otherwise it continues on the trimmed path.
					IsMoving = true;
					Battle.CameraController.ShowObjects(this, discoveredObjects, () =>
					{
						bool objectsInCurrentPath = SomethingInTheWay(path, discoveredObjects);
						discoveredObjects = null;
						if (objectsInCurrentPath)
						{
							Battle.Battleground.UpdateGridForCharacter(this);
						}
						if (cell == path[path.Count - 1] || objectsInCurrentPath)
						{
							FinishFollowPath(false, () =>
							{
								EndExecutingAction(actionPoints);
								if (ActionPoints > 0)
								{
									Battle.Battleground.UpdateGridForCharacter(this);
								}
								endCallback();
							});
						}
						else
						{
							Battle.Battleground.UpdateGridForCharacter(this);
							// Continue following the path (as long as we are on it)
							for (int i = 0; i < path.Count; i++)
							{
								if (path[i] == cell)
								{
									path.RemoveRange(0, i);
									break;
								}
							}
							FollowPath(path, actionPoints, newCellCallback, endCallback, true);
						}
					});
				}
				else
				{
					// Normal arrival: the path's action points are spent and endCallback runs.
					EndExecutingAction(actionPoints);
					endCallback();
				}
			},
			continuing);
	}

	private void CleanupDiscoveredObjects(List<TacticsObject> list, List<CellData> path)
	{
		List<Enemy> guardianList = Battle.InputManager.EnemiesByGuardian;
		// Objects blocking the remaining path always stay. Off-path objects are dropped if they
		// were already visible this turn, or if they are enemies already alerted or in the
		// guardian list. Other new objects stay and still halt the walk; i is decreased after each
		// removal so no entry is skipped.
		for (int i = 0; i < list.Count; i++)
		{
			var obj = list[i];
			if (!IsObjectInThePath(obj, path))
			{
				if (Battle.PhaseController.PlayerPhase.VisibleDuringTurn.Contains(obj))
				{
					list.RemoveAt(i);
					i--;
				}
				else
				{
					Enemy enemy = obj as Enemy;
					if (enemy != null)
					{
						if (enemy.IsInAlert || guardianList.Contains(enemy))
						{
							list.RemoveAt(i);
							i--;
						}
					}
				}
			}
		}
	}

	private bool TryEnterSafeZone(List<CellData> path, CellData currentCell)
	{
		// Succeeds only when the current cell matches the path's last cell by coordinates and the
		// cop's grid position is an active safe zone.
		if (!CanEnterSafeZone)
		{
			return false;
		}
		if(currentCell.PositionX != path[path.Count-1].PositionX || currentCell.PositionY != path[path.Count - 1].PositionY
			|| !Battle.Battleground.IsActiveSafeZone(GridX, GridY))
		{
			return false;
		}

		AnimationLibrary.CancelIdleAnimation();
		EnterSafeZone();
		// The fog is updated right after entering so the view matches the cop's new state.
		Battle.Battleground.FogOfWar.ApplyUpdateForCop();
		return true;
	}

	protected override void OnEnterSafeZone()
	{
		base.OnEnterSafeZone();
		Cover.Update();
	}

	protected override void OnStartRotationForLooking()
	{
	}

	protected override void OnStopRotationForLooking()
	{
		// Cover and its mesh depend on facing, so both are refreshed when a turn finishes.
		Cover.Update();
		CoverMesh.UpdateCoverMesh(false);
	}

	private void UpdateIdleAnimation()
	{
		// Idles play only for an uninjured, conscious cop that is idle, not moving, not acting and
		// not on overwatch. The countdown pauses while another idle is playing.
		if (Injury != InjuryBodyParts.None
			|| !IsConscious
			|| IsMoving
			|| IsExecutingAction
			|| DoingOverwatch)
		{
			return;
		}
		if (AnimationLibrary.IsPlayingAnimationWithTag("idling"))
		{
			return;
		}

		timeTillNextIdle -= Time.deltaTime;
		if (timeTillNextIdle > 0)
		{
			return;
		}

		// Play a random idle animation
		AnimationLibrary.PlayIdleAnimation(UnityEngine.Random.Range(1, 5));
		// The integer Random.Range(1, 5) above picks idle 1 to 4, since its upper bound is
		// exclusive; the float Range here gives a new wait of 5 to 15 seconds.
		timeTillNextIdle = UnityEngine.Random.Range(minTimeBetweenIdles, maxTimeBetweenIdles);
	}
    
	private bool SomethingInTheWay(List<CellData> path, List<TacticsObject> objects)
	{
		// Scans only the cells after the cop's current cell. It is true when one holds a listed
		// object that blocks the cell or, on the final cell, cannot be stood on. If the cop's cell
		// is not on the path, the result is false.
		bool foundStart = false;
		for (int i = 0; i < path.Count; i++)
		{
			CellData cell = path[i];
			if (cell.PositionX == GridX && cell.PositionY == GridY)
			{
				foundStart = true;
			}
			else if (foundStart)
			{
				TacticsObject obj = Battle.Battleground.GetObjectInCell(cell.PositionX, cell.PositionY);
				if (objects.Contains(obj))
				{
					if (obj.BlocksCell || (!obj.CanUnitStopOnCell && i == path.Count - 1))
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	private bool IsObjectInThePath(TacticsObject obj, List<CellData> path)
	{
		// Same test as SomethingInTheWay, but for a single object.
		bool foundStart = false;
		for (int i = 0; i < path.Count; i++)
		{
			CellData cell = path[i];
			if (cell.PositionX == GridX && cell.PositionY == GridY)
			{
				foundStart = true;
			}
			else if (foundStart)
			{
				TacticsObject pathObject = Battle.Battleground.GetObjectInCell(cell.PositionX, cell.PositionY);
				if (pathObject != null && pathObject == obj)
				{
					if (obj.BlocksCell || (!obj.CanUnitStopOnCell && i == path.Count - 1))
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Actions to execute when the state changes to this cop's turn
	/// This is specially important for the player cops that control when the player can control their movements
	/// </summary>
	public override void OnTurnStarted(Action callback)
	{
		// Item cooldowns drop by one and stop at 0. Buffs and their markers are cleared. Action
		// cooldowns drop only after the base turn start completes, just before callback.
		foreach (TacticsItem item in Items)
		{
			if (item.CoolDown > 0)
			{
				item.CoolDown--;
			}
		}
		// Buffs last a single turn; the multiplier returns to 0, so GetShotChance adds nothing
		// until a new accuracy buff is set.
		HasAccuracyBuff = HasInvisibilityBuff = HasOverwatchBuff = false;
		AccuracyBuffMultiplier = 0;
		UpdateBuffMarkers();
		CanWatchOtherCops = !Battle.Mission.IsHordeMode;

		base.OnTurnStarted(() =>
		{
			foreach(var action in actions)
			{
				action.ReduceCoolDown();
			}
			callback?.Invoke();
		});
	}

	/// <summary>
	/// Actions to execute when the cop's turn ends
	/// </summary>
	public override void OnTurnEnded()
	{
		base.OnTurnEnded();

		// Change colors to the default
		SetColor(Color.white);
		// Any carried loot gets its tint reset along with the cop.
		if (CarryingLoot != null)
		{
			CarryingLoot.SetColor(Color.white);
		}

		// If the doneOutline is set, reset it
		if (doneOutline != null)
		{
			doneOutline.ClearOutline();
			doneOutline = null;
		}

		// Patience comes only from the Bide skill with points left over, and raises
		// MaxActionPointsCount to 3 while set.
		UsedPatience = ActionPoints > 0 ? data.Stats.Skills.Contains(TacticsSkills.Bide) : false;
		if (HasOverwatchBuff)
		{
			// An overwatch buff takes priority; otherwise Second Cheek registers overwatch with
			// the second argument true.
			Battle.PhaseController.RegisterOverwatch(this, false, () => { });
		}
		else if (CanUseSecondCheek)
		{
			Battle.PhaseController.RegisterOverwatch(this, true, () => { });
		}
	}

	public void UpdateBuffMarkers()
	{
		if (HasOverwatchBuff)
		{
			// The overwatch marker is kept in step with HasOverwatchBuff, and the hidden-movement
			// marker with HasInvisibilityBuff.
			UnitOverlayInfoManager.AddPermanentMarker(this, OverlayMarkers.Overwatch);
		}
		else
		{
			UnitOverlayInfoManager.RemovePermanentMarker(transform, OverlayMarkers.Overwatch);
		}

		if (HasInvisibilityBuff)
		{
			UnitOverlayInfoManager.AddPermanentMarker(transform, OverlayMarkers.MoveHidden);
		}
		else
		{
			UnitOverlayInfoManager.RemovePermanentMarker(transform, OverlayMarkers.MoveHidden);
		}
	}

	/// <summary>
	/// Reload the cop's weapon
	/// </summary>
	public void Reload()
	{
		// Needs a non-null ActiveWeapon; callers check CanReload first.
		ActiveWeapon.Reload();
	}

	public List<TacticsAction> GetActions(TacticsObject target)
	{
		foreach (TacticsAction action in actions)
		{
			action.SetTarget(target);
		}
		return actions;
	}

	public List<TacticsAction> GetActions(CellData cell)
	{
		foreach (TacticsAction action in actions)
		{
			action.SetTarget(cell);
		}
		return actions;
	}

	public void SavedByHelmet(Action callback)
	{
		// The helmet item and flag are removed first. An unconscious cop only loses the helmet
		// visual; a conscious one gets a callout and the drop animation, then sits back down if a
		// leg is injured.
		HasHelmet = false;
		Items.Remove(TacticsItems.Helmet);

		// If it didn't get shot on the body, just show an empty hat
		if (!IsConscious)
		{
			AnimationLibrary.Items.RemoveHelmet();
			callback?.Invoke();
			return;
		}

		TacticsCallOuts.ArmorShot(this);

		AnimationLibrary.DropHelmet(() =>
		{
			if (Injury == InjuryBodyParts.Leg)
			{
				AnimationLibrary.SitDown(callback);
			}
			else
			{
				callback?.Invoke();
			}
		});
	}

	public void SavedByBodyArmor()
	{
		TacticsCallOuts.ArmorShot(this);
		// The hit animation is skipped while carrying or with a torso injury.
		if (!IsCarrying && Injury != InjuryBodyParts.Torso)
		{
			AnimationLibrary.BodyArmorDamage();
		}
		// Starting from 2, the first hit leaves 1 and shows the damaged marker; the second leaves
		// 0, shows the destroyed marker and removes the armor item.
		BodyArmorPoints--;
		if (BodyArmorPoints == 1)
		{
			UnitOverlayInfoManager.AddMarker(this, OverlayMarkers.ArmorDamaged);
		}
		else if (BodyArmorPoints == 0)
		{
			UnitOverlayInfoManager.AddMarker(this, OverlayMarkers.ArmorDestroyed);
			Items.Remove(TacticsItems.BodyArmor);
		}
	}

	public List<TacticsAction> GetActions(int edgeIndex)
	{
		foreach (TacticsAction action in actions)
		{
			// Like the other overloads, this sets the target on every action in the shared list
			// and returns that list.
			action.SetTarget(edgeIndex);
		}
		return actions;
	}

	public override float GetActionChance(TacticsActions action, TacticsUnit target,
		int shooterX, int shooterY, int targetX, int targetY, int targetCoverEdge)
	{
		float result = base.GetActionChance(action, target, shooterX, shooterY, targetX, targetY, targetCoverEdge);
		// Tiredness takes 0.15 off the base chance for every action except arrest and aimed shots;
		// this value is not clamped here.
		if (data.Stats.IsTired)
		{
			if(action != TacticsActions.Arrest && !IsDoingAimedShot)
				result -= 0.15f;
		}
		return result;
	}

	public override float GetShotChance(
		TacticsUnit target,
		int shooterX,
		int shooterY,
		int targetX,
		int targetY,
		int targetCoverEdge,
		InjuryBodyParts bodyPart)
	{
		// Example: base 0.6 with multiple shots gives 0.3. Shooting 2 gives a bonus of 1 + 0.10 +
		// 0.05 = 1.15, so 0.345. An accuracy buff with multiplier 1 adds 20%, giving 0.414. A last
		// bullet adds 0.25, giving 0.664, and the result is clamped to 0 to 1.
		float result = base.GetShotChance(target, shooterX, shooterY, targetX, targetY, targetCoverEdge, bodyPart);
		// An aimed shot always hits when a shot is possible at all
		if(result > 0f && IsDoingAimedShot)
		{
			return 1;
		}
		if (IsDoingMultipleShots)
		{
			result *= 0.5f;
		}

		// Add Shooting skill bonus percentage
		float shootingSkillBonus = 1 + 0.05f * data.Stats.Shooting;
		// Any Shooting above 0 earns an extra flat 5% on top of 5% per point.
		if(data.Stats.Shooting > 0)
		{
			shootingSkillBonus += 0.05f;
		}
		result *= shootingSkillBonus;

		if (HasAccuracyBuff)
		{
			result += result * 0.2f * AccuracyBuffMultiplier;
		}

		if (NumBulletsInGun == 1)
		{
			result += 0.25f;
		}

		return Mathf.Clamp01(result);
	}

	protected override void OnActionStarted()
	{
		// Hide the covers in cells so they don't get in the way.
		CoverMesh.HideCoverMeshes();
		// Every visible object is recorded in VisibleDuringTurn, so CleanupDiscoveredObjects will
		// not let it halt a later move this turn.
		for (int i = 0; i < Battle.Battleground.Objects.Count; i++)
		{
			TacticsObject obj = Battle.Battleground.Objects[i];
			if (obj != null && obj.IsVisible)
			{
				Battle.PhaseController.PlayerPhase.VisibleDuringTurn.Add(obj);
			}
		}
	}

	protected override void OnActionDone()
	{
		// At zero action points, outside the safe zone and while still present, the cop and
		// anything it carries are tinted disabled and outlined once. The cover mesh is refreshed
		// either way.
		if (ActionPoints == 0 && !IsInSafeZone && !Disappeared)
		{
			SetColor(disabledColor);
			if (CarryingUnit != null)
			{
				CarryingUnit.SetColor(disabledColor);
			}
			if (CarryingLoot != null)
			{
				CarryingLoot.SetColor(disabledColor);
			}
			GameObject crItem = CarryingUnit != null ? CarryingUnit.gameObject : (CarryingLoot != null ? CarryingLoot.gameObject : null);
			if (doneOutline == null && !Battle.Mission.GameEnded)
			{
				doneOutline = OutlineEffectManager.SetOutline(gameObject, crItem, TacticsDatabase.Instance.CopWithoutActionPointsOutlineColor, true);
			}
		}
		CoverMesh.UpdateCoverMesh(false);
	}

	protected override void OnStunStateChanged()
	{
		// A stun change refreshes the fog for this cop's view.
		Battle.Battleground.FogOfWar.UpdateForCop(this);
	}

	protected override void OnTakedamage(TacticsUnit attacker)
	{
		// A torso injury changes what the cop sees and stops it watching others. A heavy-losses
		// callout from a random uninjured cop replaces this cop's own injury callout.
		if (Injury == InjuryBodyParts.Torso)
		{
			Battle.Battleground.FogOfWar.UpdateForCop(this);
			CanWatchOtherCops = false;
		}
		CoverMesh.UpdateCoverMesh(false);
		if (Battle.PhaseController.PlayerPhase.HeavyLosses)
		{
			TacticsCallOuts.HeavyLosses(Battle.PhaseController.PlayerPhase.GetRandomUninjured());
		}
		else if (!IsDead)
		{
			TacticsCallOuts.Injury(this);
		}
	}

	protected override void OnDeath()
	{
		// A dead cop stops watching others and its view is removed from the fog.
		CanWatchOtherCops = false;
		Battle.Battleground.FogOfWar.UpdateForCop(this);
		CoverMesh.UpdateCoverMesh(false);
	}

	protected override float GetCoverHitChance(CoverTypes cover)
	{
		// Fortification makes half cover give the full-cover hit chance.
		if (cover == CoverTypes.Half && data.Stats.Skills.Contains(TacticsSkills.Fortification))
		{
			return base.GetCoverHitChance(CoverTypes.Full);
		}
		return base.GetCoverHitChance(cover);
	}

	protected override void OnUpdate()
	{
		// Nothing runs until a battle is set. At game end the leftover outline is cleared before
		// idles are checked.
		if (Battle == null)
		{
			return;
		}

		if (Battle.Mission.GameEnded && doneOutline != null)
		{
			doneOutline.ClearOutline();
			doneOutline = null;
		}
		UpdateIdleAnimation();
	}

	public void SetTutorialAction(TacticsActions allowedAction)
	{
		// Applies the allowed tutorial action to every action in the list; ClearTutorialAction
		// undoes it.
		foreach (var action in actions)
		{
			action.SetTutorialAction(allowedAction);
		}
	}

	public void ClearTutorialAction()
	{
		foreach (var action in actions)
		{
			action.ClearTutorialAction();
		}
	}

	public bool AnyInteractActionIsAvailable()
	{
		// Skips the empty interact action and any non-interact type, and is true on the first
		// available one; availability depends on the targets last set through GetActions.
		for (int i = 0; i < actions.Count; i++)
		{
			if (actions[i] is EmptyInteractTacticsAction)
				continue;
			if (!actions[i].ActionType.IsInteractAction())
				continue;
			if (actions[i].IsAvailable)
				return true;
		}

		return false;
	}
}
