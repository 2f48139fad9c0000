/*
 * Holds every animator parameter and layer the tactics units use. Each parameter name is hashed
 * once with Animator.StringToHash when the static class is first used, and the stored id is then
 * passed wherever the animator expects an int. Animator parameters are matched by this string, not
 * by the field name, so the strings must match the controller exactly, including case.
 */
using UnityEngine;

/// <summary>
/// Pairs an animator parameter name with its hash; both are set only in the constructor, so an
/// instance never changes after it is built.
/// </summary>
public class MecanimParameter {
	public int Id { get; private set; }
	public string Name { get; private set; }

	/// <summary>
	/// Hashes once here so later animator calls avoid hashing the string every frame; Name is kept
	/// alongside the id for readable output.
	/// </summary>
	public MecanimParameter(string parameterName) {
		this.Id = Animator.StringToHash(parameterName);
		this.Name = parameterName;
	}

	/// <summary>
	/// Lets a parameter be passed directly to Animator methods that take an int id; a null instance
	/// throws NullReferenceException here because Id is read from it.
	/// </summary>
	public static implicit operator int(MecanimParameter mecanimParameter) {
		return mecanimParameter.Id;
	}
}

/// <summary>
/// The mecanim parameters to be used by the Tactics unit state machines.
/// </summary>
public static class MecanimParameters {
	#region Layers

	/// <summary>
	/// Layer positions in the controller, kept as plain ints rather than hashed, so they must
	/// follow the controller's layer order from 0 to 4.
	/// </summary>
	public static readonly int BaseLayer = 0;
	public static readonly int HandInjuryLayer = 1;
	public static readonly int LootLayer = 2;
	public static readonly int RifleLayer = 3;
	public static readonly int RifleHandInjuryLayer = 4;

	#endregion

	#region Base Layer Parameters

	/// <summary>
	/// Every string in this class is distinct, so each field maps to its own hash.
	/// </summary>
	public static readonly MecanimParameter CoverIndex = new MecanimParameter("CoverIndex");
	public static readonly MecanimParameter IsInLowCover = new MecanimParameter("IsInLowCover");
	public static readonly MecanimParameter StartLooking = new MecanimParameter("StartLooking");
	public static readonly MecanimParameter StopLooking = new MecanimParameter("StopLooking");
	/// <summary>
	/// The four shoot directions are separate parameters, each with its own hash.
	/// </summary>
	public static readonly MecanimParameter Shoot = new MecanimParameter("Shoot");
	public static readonly MecanimParameter ActionAnimIndex = new MecanimParameter("ActionAnimIndex");
	public static readonly MecanimParameter ShootOutLeft = new MecanimParameter("ShootOutLeft");
	public static readonly MecanimParameter ShootOutRight = new MecanimParameter("ShootOutRight");
	public static readonly MecanimParameter ShootUpLeft = new MecanimParameter("ShootUpLeft");
	public static readonly MecanimParameter ShootUpRight = new MecanimParameter("ShootUpRight");
	public static readonly MecanimParameter Reload = new MecanimParameter("Reload");


	public static readonly MecanimParameter IsMultipleShots = new MecanimParameter("IsMultipleShots");

	/// <summary>
	/// Start and stop are two separate parameters rather than one value.
	/// </summary>
	public static readonly MecanimParameter StartAiming = new MecanimParameter("StartAiming");
	public static readonly MecanimParameter StopAiming = new MecanimParameter("StopAiming");

	public static readonly MecanimParameter KnifeAttack = new MecanimParameter("KnifeAttack");
	public static readonly MecanimParameter KnifeAttackBack = new MecanimParameter("KnifeAttackBack");
	public static readonly MecanimParameter BatonAttack = new MecanimParameter("BatonAttack");
	public static readonly MecanimParameter ShockerAttack = new MecanimParameter("ShockerAttack");
	public static readonly MecanimParameter PepperSprayAttack = new MecanimParameter("PepperSprayAttack");
	public static readonly MecanimParameter TaserAttack = new MecanimParameter("TaserAttack");
	public static readonly MecanimParameter TaserAttackSimple = new MecanimParameter("TaserAttackSimple");
	public static readonly MecanimParameter GrenadeAttack = new MecanimParameter("GrenadeAttack");

	public static readonly MecanimParameter ClimbLow = new MecanimParameter("ClimbLow");
	public static readonly MecanimParameter ClimbMid = new MecanimParameter("ClimbMid");

	public static readonly MecanimParameter InjuryHand = new MecanimParameter("InjuryHand");
	public static readonly MecanimParameter InjuryLeg = new MecanimParameter("InjuryLeg");
	public static readonly MecanimParameter InjuryTorso = new MecanimParameter("InjuryTorso");
	public static readonly MecanimParameter BeginStun = new MecanimParameter("BeginStun");
	public static readonly MecanimParameter EndStun = new MecanimParameter("EndStun");
	public static readonly MecanimParameter HalfStun = new MecanimParameter("HalfStun");
	public static readonly MecanimParameter Arrest = new MecanimParameter("Arrest");
	public static readonly MecanimParameter FinishArrest = new MecanimParameter("FinishArrest");
	public static readonly MecanimParameter FinishArrestDiagonally = new MecanimParameter("FinishArrestDiagonally");
	public static readonly MecanimParameter Surrender = new MecanimParameter("Surrender");
	public static readonly MecanimParameter Death = new MecanimParameter("Death");
	public static readonly MecanimParameter DeathWithoutAnimation = new MecanimParameter("DeathWithoutAnimation");
	public static readonly MecanimParameter IsDead = new MecanimParameter("IsDead");
	public static readonly MecanimParameter Headshot = new MecanimParameter("Headshot");
	public static readonly MecanimParameter StandUp = new MecanimParameter("StandUp");
	/// <summary>
	/// The field name differs from the animator name "Heal"; renaming the field is harmless, but
	/// changing the string requires the controller to change too.
	/// </summary>
	public static readonly MecanimParameter StandUpFromTorsoInjury = new MecanimParameter("Heal");

	public static readonly MecanimParameter SitDown = new MecanimParameter("SitDown");

	/// <summary>
	/// The animator name here is "Speed", not the field name.
	/// </summary>
	public static readonly MecanimParameter RootMotionSpeed = new MecanimParameter("Speed");
	public static readonly MecanimParameter TurnIndex = new MecanimParameter("TurnIndex");

	public static readonly MecanimParameter IsCarryingBody = new MecanimParameter("IsCarryingBody");
	public static readonly MecanimParameter IsBeingCarried = new MecanimParameter("IsBeingCarried");
	public static readonly MecanimParameter BeingCarriedDead = new MecanimParameter("BeingCarriedDead");
	public static readonly MecanimParameter ThrowBody = new MecanimParameter("ThrowBody");
	public static readonly MecanimParameter ThrowBodyInPlace = new MecanimParameter("ThrowBodyInPlace");

	public static readonly MecanimParameter PutDownLyingBody = new MecanimParameter("PutDownLyingBody");
	public static readonly MecanimParameter PutDownInjuredLeg = new MecanimParameter("PutDownInjuredLeg");

	public static readonly MecanimParameter Interact = new MecanimParameter("Interact");
	public static readonly MecanimParameter BreakWindow = new MecanimParameter("BreakWindow");
	public static readonly MecanimParameter BreakDoor = new MecanimParameter("BreakDoor");
	public static readonly MecanimParameter OpenDoorWindow = new MecanimParameter("OpenDoorWindow");

	public static readonly MecanimParameter IsOnFreeze = new MecanimParameter("IsOnFreeze");
	public static readonly MecanimParameter Radio = new MecanimParameter("Radio");

	public static readonly MecanimParameter PickUpBox = new MecanimParameter("PickUpBox");
	public static readonly MecanimParameter PutDownBox = new MecanimParameter("PutDownBox");
	/// <summary>
	/// The animator name here is "DropBox"; callers refer to the ThrowBox field.
	/// </summary>
	public static readonly MecanimParameter ThrowBox = new MecanimParameter("DropBox");
	public static readonly MecanimParameter IsHoldingBox = new MecanimParameter("IsHoldingBox");

	public static readonly MecanimParameter PlayIdle = new MecanimParameter("PlayIdle");
	public static readonly MecanimParameter IdleIndex = new MecanimParameter("IdleIndex");
	public static readonly MecanimParameter Suspicious = new MecanimParameter("Suspicious");
	public static readonly MecanimParameter InteractWithDoorWindowDirection = new MecanimParameter("InteractWithDoorWindowDirection");

	public static readonly MecanimParameter MoveIndex = new MecanimParameter("MoveIndex");

	#endregion // Base Layer Parameters

	#region Hand Injury Layer Parameters

	/// <summary>
	/// These are placed in the hand injury region but are hashed in the same way as the base layer
	/// parameters.
	/// </summary>
	public static readonly MecanimParameter DropHelmet = new MecanimParameter("DropHelmet");
	public static readonly MecanimParameter BodyArmorDamage = new MecanimParameter("BodyArmorDamage");

	#endregion // Hand Injury Layer Parameters

	#region Weapon Layer Parameters
	/// <summary>
	/// The current weapon, the weapon to switch to and the switch request are three distinct
	/// parameters.
	/// </summary>
	public static readonly MecanimParameter Weapon = new MecanimParameter("Weapon");
	public static readonly MecanimParameter WeaponToSwitchTo = new MecanimParameter("WeaponToSwitchTo");
	public static readonly MecanimParameter SwitchWeapon = new MecanimParameter("SwitchWeapon");
	public static readonly MecanimParameter EmptyHanded = new MecanimParameter("EmptyHanded");

	#endregion // Weapon Layer Parameters

	#region Monster Parameters

	/// <summary>
	/// These are kept separate from the base layer's KnifeAttack, so "EnemyKnifeAttack" has a hash
	/// of its own.
	/// </summary>
	public static readonly MecanimParameter AxAttack = new MecanimParameter("AxAttack");
	public static readonly MecanimParameter EnemyKnifeAttack = new MecanimParameter("EnemyKnifeAttack");

	#endregion

	#region Crew Leader Parameters

	/// <summary>
	/// These are listed with the crew leader parameters and hashed like every other entry.
	/// </summary>
	public static readonly MecanimParameter Signal = new MecanimParameter("Signal");
	public static readonly MecanimParameter IsKneeling = new MecanimParameter("IsKneeling");

	#endregion
}
