/*
 * Applies shotgun spread around a main target. GetSecondaryTargets refills one static list with
 * attackable units in the target's neighbouring cells along the line of fire. DoShotgunSpread then
 * rolls a separate shot at each of them, skipping the shooter. Every call shares and clears that
 * same list.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ShotgunUtility
{
	public static void DoShotgunSpread(Battle battle, TacticsUnit shooter, TacticsUnit target, InjuryBodyParts bodyPart)
	{
		ShotgunUtility.GetSecondaryTargets(battle, shooter.GridX, shooter.GridY, target.GridX, target.GridY);
		foreach (TacticsUnit tacticsUnit in ShotgunUtility.secondaryTargets)
		{
			if (!(tacticsUnit == shooter))
			{
				ShotgunUtility.DoTarget(battle, shooter, tacticsUnit, bodyPart);
			}
		}
	}

	private static void DoTarget(Battle battle, TacticsUnit shooter, TacticsUnit target, InjuryBodyParts bodyPart)
	{
		int shooterX;
		int shooterY;
		int shooterCoverEdge;
		int targetX;
		int targetY;
		int targetCoverEdge;
		if (!battle.Battleground.CanShoot(shooter, target, out shooterX, out shooterY, out shooterCoverEdge, out targetX, out targetY, out targetCoverEdge, shooter.CurrentShotRange, false))
		{
			return;
		}
		// Each secondary target needs its own line of fire within the shooter's range, and the
		// roll passes 0.75 to GetActionSuccess. A miss only adds a Miss marker.
		if (shooter.GetActionSuccess(bodyPart.GetAction(), target, shooterX, shooterY, targetX, targetY, targetCoverEdge, 0.75f))
		{
			target.TakeDamage(bodyPart, true, shooter, delegate
			{
			});
		}
		else
		{
			UnitOverlayInfoManager.AddMarker(target, OverlayMarkers.Miss, 0);
		}
	}

	private static void GetSecondaryTargets(Battle battle, int shooterX, int shooterY, int gridX, int gridY)
	{
		int offsetX = gridX - shooterX;
		int offsetY = gridY - shooterY;
		ShotgunUtility.secondaryTargets.Clear();
		// Example: shooter (2,5), target (5,5). offsetX 3 adds (4,5) and (6,5). offsetY 0 fails
		// all vertical tests, so (5,4) and (5,6) are skipped. On each axis the far-side cell is
		// added whenever there is an offset, and the near-side cell only when the offset is at
		// least 2.
		if (offsetX < 0 || gridX - 1 > shooterX)
		{
			ShotgunUtility.AddIfPossibleTarget(ShotgunUtility.secondaryTargets, battle.Battleground.GetObjectInCell(gridX - 1, gridY));
		}
		if (offsetX > 0 || gridX + 1 < shooterX)
		{
			ShotgunUtility.AddIfPossibleTarget(ShotgunUtility.secondaryTargets, battle.Battleground.GetObjectInCell(gridX + 1, gridY));
		}
		if (offsetY < 0 || gridY - 1 > shooterY)
		{
			ShotgunUtility.AddIfPossibleTarget(ShotgunUtility.secondaryTargets, battle.Battleground.GetObjectInCell(gridX, gridY - 1));
		}
		if (offsetY > 0 || gridY + 1 < shooterY)
		{
			ShotgunUtility.AddIfPossibleTarget(ShotgunUtility.secondaryTargets, battle.Battleground.GetObjectInCell(gridX, gridY + 1));
		}
	}

	private static void AddIfPossibleTarget(List<TacticsUnit> secondaryTargets, TacticsObject obj)
	{
		TacticsUnit tacticsUnit = obj as TacticsUnit;
		// Empty cells and objects that are not units are skipped, as are units that cannot be
		// attacked.
		if (tacticsUnit != null && tacticsUnit.CanBeAttacked)
		{
			secondaryTargets.Add(tacticsUnit);
		}
	}

	private static List<TacticsUnit> secondaryTargets = new List<TacticsUnit>();
}
