/*
 * Plain data classes holding the state of blood stains, civilians, cops and enemies during tactics
 * play. They have no behaviour of their own. The two unit classes extend TacticsUnitState with
 * their own fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class BloodStainState
{
	public bool IsLarge { get; set; }
	public Vector3 Position { get; set; }
	public float Scale { get; set; }
}

public class CivilianState : TacticsUnitState
{
	public bool IsCovered { get; set; }
	public bool IsHealed { get; set; }
}

public class CopTacticsState : TacticsUnitState
{
	public string Id { get; set; }
	public bool IsSelected { get; set; }
	public int NumBulletsInGun { get; set; }
	public int ArmorPoints { get; set; }
	public int XP { get; set; }
	public int ViolentTokens { get; set; }
	public int StealthTokens { get; set; }
	public int Strength { get; set; }
	public int Shooting { get; set; }
    public int Speed { get; set; }
    /// <summary>
    /// The lists start empty rather than null, so a fresh state can be added to right away.
    /// </summary>
    public List<TacticsSkills> Skills { get; set; } = new List<TacticsSkills>();
	public List<TacticsItem> Items  { get; set; } = new List<TacticsItem>();
    public int SmallWeaponIndex { get; set; }
	public int BigWeaponIndex { get; set; }
	public int ActiveWeaponIndex { get; set; }
	public bool UsedPatience { get; set; }
	public bool IsLookingAfterLookoutGuy { get; set; }
	public bool HasOverwatchBuff { get; set; }
	public bool HasAccuracyBuff { get; set; }
	public int AccuracyBuffMultiplier { get; set; }
    public bool HasInvisibilityBuff { get; set; }
    public bool CanWatchOtherCops { get; set; }
    public bool WantsToLeave { get; set; }
}

public class EnemyTacticsState : TacticsUnitState
{
	public string PrefabName { get; set; }
	public bool IsActive { get; set; }
	public bool GoneToPost { get; set; }
	public int GroupId { get; set; }
	public bool IsArrested { get; set; }
	public bool IsInterrogated { get; set; }
	public bool IsCautious { get; set; }
	public int TurnsSinceCautious { get; set; }
	public bool IsInAlert { get; set; }
	/// <summary>
	/// Nullable, so it holds three states: no override, forced true or forced false.
	/// </summary>
	public bool? VisbilityOverride { get; set; }
	public int PatrolActionIndex { get; set; }
	public bool CheckingSuspicious { get; set; }
	/// <summary>
	/// These two start at -1, unlike the other integers, which start at 0.
	/// </summary>
	public int SuspiciousX { get; set; } = -1;
	public int SuspiciousY { get; set; } = -1;
	public int OriginalX { get; set; }
	public int OriginalY { get; set; }
	public bool GoingBack { get; set; }
	public int FreezeCount { get; set; }
	public AICombatBehaviours CombatBehaviour { get; set; }
	public bool UsingNoPatrolAnimations { get; set; }
	public bool AttackingOtherOpponents { get; set; }
	public bool AttackedByOtherOpponents { get; set; }
	public bool IsEscaping { get; set; }
}
