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
		int num;
		int num2;
		int num3;
		int num4;
		int num5;
		int num6;
		if (!battle.Battleground.CanShoot(shooter, target, out num, out num2, out num3, out num4, out num5, out num6, shooter.CurrentShotRange, false))
		{
			return;
		}
		if (shooter.GetActionSuccess(bodyPart.GetAction(), target, num, num2, num4, num5, num6, 0.75f))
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
		int num = gridX - shooterX;
		int num2 = gridY - shooterY;
		ShotgunUtility.secondaryTargets.Clear();
		if (num < 0 || gridX - 1 > shooterX)
		{
			ShotgunUtility.AddIfPossibleTarget(ShotgunUtility.secondaryTargets, battle.Battleground.GetObjectInCell(gridX - 1, gridY));
		}
		if (num > 0 || gridX + 1 < shooterX)
		{
			ShotgunUtility.AddIfPossibleTarget(ShotgunUtility.secondaryTargets, battle.Battleground.GetObjectInCell(gridX + 1, gridY));
		}
		if (num2 < 0 || gridY - 1 > shooterY)
		{
			ShotgunUtility.AddIfPossibleTarget(ShotgunUtility.secondaryTargets, battle.Battleground.GetObjectInCell(gridX, gridY - 1));
		}
		if (num2 > 0 || gridY + 1 < shooterY)
		{
			ShotgunUtility.AddIfPossibleTarget(ShotgunUtility.secondaryTargets, battle.Battleground.GetObjectInCell(gridX, gridY + 1));
		}
	}

	private static void AddIfPossibleTarget(List<TacticsUnit> secondaryTargets, TacticsObject obj)
	{
		TacticsUnit tacticsUnit = obj as TacticsUnit;
		if (tacticsUnit != null && tacticsUnit.CanBeAttacked)
		{
			secondaryTargets.Add(tacticsUnit);
		}
	}

	private static List<TacticsUnit> secondaryTargets = new List<TacticsUnit>();
}
