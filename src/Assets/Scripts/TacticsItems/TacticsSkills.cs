/*
 * Static lookup tables for TacticsSkills: whether a skill is passive, its cooldown, the
 * TacticsActions it maps to, its ActionCategory, and a list of every skill. Each switch covers the
 * same nine skills and throws for any other value, None included, so a new skill needs a case in
 * each one. AimedShot and OrderToSurrender are the only active skills and the only ones with a
 * nonzero cooldown, which is 1.
 */
using System;
using System.Collections.Generic;

public static class TacticsSkillsExtensions
{
	public static bool IsPassive(this TacticsSkills skill)
	{
		switch (skill)
		{
		case TacticsSkills.AimedShot:
		case TacticsSkills.OrderToSurrender:
			return false;
		case TacticsSkills.SeeFar:
		case TacticsSkills.Fortification:
		case TacticsSkills.SecondCheek:
		case TacticsSkills.AdrenalineRush:
		case TacticsSkills.Bide:
		case TacticsSkills.SmoothOps:
		case TacticsSkills.Resilience:
			return true;
		default:
			throw new Exception("Invalid skill: " + skill);
		}
	}

	/// <summary>
	/// Passive skills always return 0.
	/// </summary>
	public static int GetCoolDown(this TacticsSkills skill)
	{
		switch (skill)
		{
		case TacticsSkills.AimedShot:
			return 1;
		case TacticsSkills.OrderToSurrender:
			return 1;
		case TacticsSkills.SeeFar:
		case TacticsSkills.Fortification:
		case TacticsSkills.SecondCheek:
		case TacticsSkills.AdrenalineRush:
		case TacticsSkills.Bide:
		case TacticsSkills.SmoothOps:
		case TacticsSkills.Resilience:
			return 0;
		default:
			throw new Exception("Invalid skill: " + skill);
		}
	}

	public static TacticsActions GetAction(this TacticsSkills skill)
	{
		switch (skill)
		{
		case TacticsSkills.AimedShot:
			return TacticsActions.AimedShot;
		case TacticsSkills.OrderToSurrender:
			return TacticsActions.OrderToSurrender;
		case TacticsSkills.SeeFar:
			return TacticsActions.SeeFar;
		case TacticsSkills.Fortification:
			return TacticsActions.Fortification;
		case TacticsSkills.SecondCheek:
			return TacticsActions.SecondCheek;
		case TacticsSkills.AdrenalineRush:
			return TacticsActions.AdrenalineRush;
		case TacticsSkills.Bide:
			return TacticsActions.Bide;
		case TacticsSkills.SmoothOps:
			return TacticsActions.SmoothOps;
		case TacticsSkills.Resilience:
			return TacticsActions.Resilience;
		default:
			throw new Exception("Invalid skill: " + skill);
		}
	}

	/// <summary>
	/// OrderToSurrender, Bide and SmoothOps are stealthy, SeeFar is neutral, and the remaining five
	/// are violent.
	/// </summary>
	public static ActionCategory GetCategory(this TacticsSkills skill)
	{
		switch (skill)
		{
		case TacticsSkills.OrderToSurrender:
		case TacticsSkills.Bide:
		case TacticsSkills.SmoothOps:
			return ActionCategory.Stealthy;
		case TacticsSkills.AimedShot:
		case TacticsSkills.Fortification:
		case TacticsSkills.SecondCheek:
		case TacticsSkills.AdrenalineRush:
		case TacticsSkills.Resilience:
			return ActionCategory.Violent;
		case TacticsSkills.SeeFar:
			return ActionCategory.Neutral;
		default:
			throw new Exception("Invalid skill: " + skill);
		}
	}

	/// <summary>
	/// Built from Enum.GetValues in enum value order, skipping None. Every other member is
	/// returned, so each one needs a case in the switches above or those lookups throw.
	/// </summary>
	public static List<TacticsSkills> SkillsList()
	{
		List<TacticsSkills> list = new List<TacticsSkills>();
		foreach (TacticsSkills value in Enum.GetValues(typeof(TacticsSkills)))
		{
			if (value == TacticsSkills.None)
			{
				continue;
			}
			list.Add(value);
		}
		return list;
	}
}
