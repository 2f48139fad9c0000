/*
 * Extension methods on the TacticsActions enum that classify actions and look up their data. They
 * cover gunshot and body-part grouping, whether a hit chance is shown, XP amounts, the violent,
 * stealthy or neutral category, the related skill, localized text and rebel points. TacticsAction
 * uses these to fill its UI properties and to decide what GainXP awards. Several lookups throw for
 * any value their switch does not list.
 */
using UnityEngine;

public static class TacticsActionsExtensions
{
	/// <summary>
	/// The four body-part shots plus a plain Gun shot. IsBodyPartSelection below leaves out Gun.
	/// </summary>
	public static bool IsGunshot(this TacticsActions action)
	{
		return action == TacticsActions.Gun || action == TacticsActions.ShootHand
			|| action == TacticsActions.ShootHead || action == TacticsActions.ShootLeg
			|| action == TacticsActions.ShootTorso;
	}

	public static bool IsBodyPartSelection(this TacticsActions action)
	{
		return action == TacticsActions.ShootHand || action == TacticsActions.ShootHead ||
			action == TacticsActions.ShootLeg || action == TacticsActions.ShootTorso;
	}

	public static bool IsInteractAction(this TacticsActions action)
	{
		return action == TacticsActions.Interact || action == TacticsActions.OpenBackDoor ||
			action == TacticsActions.LightSwitch || action == TacticsActions.CameraFeed || action == TacticsActions.DiffuseBomb;
	}

	public static bool ShouldBeInRadialMenu(this TacticsActions action)
	{
		if (action == TacticsActions.Interact)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Only valid for the four body-part shots. Every other action throws, so call it only after
	/// IsBodyPartSelection returns true.
	/// </summary>
	public static InjuryBodyParts GetBodyPart(this TacticsActions action)
	{
		switch (action)
		{
			case TacticsActions.ShootHand: return InjuryBodyParts.Hand;
			case TacticsActions.ShootLeg: return InjuryBodyParts.Leg;
			case TacticsActions.ShootTorso: return InjuryBodyParts.Torso;
			case TacticsActions.ShootHead: return InjuryBodyParts.Head;
		}

		throw new System.Exception("Invalid action: " + action);
	}

	/// <summary>
	/// Drives TacticsAction.ChanceVisible. Actions not listed, such as Move or Reload, never show a
	/// hit chance.
	/// </summary>
	public static bool HasChance(this TacticsActions action)
	{
		switch (action)
		{
			case TacticsActions.Baton:
			case TacticsActions.Knife:
			case TacticsActions.Taser:
			case TacticsActions.StunGrenade:
			case TacticsActions.Arrest:
			case TacticsActions.Gun:
			case TacticsActions.ShootHand:
			case TacticsActions.ShootLeg:
			case TacticsActions.ShootTorso:
			case TacticsActions.ShootHead:
			case TacticsActions.KillOff:
			case TacticsActions.MisterFreeze:
			case TacticsActions.LockPick:
			case TacticsActions.MultipleGunshots:
			case TacticsActions.AimedShot:
			case TacticsActions.OrderToSurrender:
			case TacticsActions.DiffuseBomb:
				return true;

			default: return false;
		}
	}

	/// <summary>
	/// Unlisted actions throw, so adding an enum value means adding a case here. HealCivilian
	/// reuses the small medkit XP amount.
	/// </summary>
	public static int XPForAction(this TacticsActions action)
	{
		switch (action)
		{
			case TacticsActions.ShootHand: return GameParametersDatabase.Instance.HandshotXP;
			case TacticsActions.ShootLeg: return GameParametersDatabase.Instance.LegshotXP;
			case TacticsActions.ShootTorso: return GameParametersDatabase.Instance.TorsoshotXP;
			case TacticsActions.ShootHead: return GameParametersDatabase.Instance.HeadshotXP;

			case TacticsActions.Knife: return GameParametersDatabase.Instance.KnifeKillXP;

			case TacticsActions.Baton:
			case TacticsActions.Taser:
			case TacticsActions.StunGrenade:
			case TacticsActions.Arrest:
			case TacticsActions.MisterFreeze:
				return 0;

			case TacticsActions.MedKitSmall: return GameParametersDatabase.Instance.HealSmallMedKitXP;
			case TacticsActions.MedKitBig: return GameParametersDatabase.Instance.HealBigMedKitXP;
			case TacticsActions.HealCivilian: return GameParametersDatabase.Instance.HealSmallMedKitXP;
			case TacticsActions.SaveHostage: return GameParametersDatabase.Instance.SaveHostageXP;
			case TacticsActions.ThrowClip: return GameParametersDatabase.Instance.GiveAmmoXP;

			case TacticsActions.Move:
			case TacticsActions.Gun:
			case TacticsActions.Reload:
			case TacticsActions.Carry:
			case TacticsActions.LockPick:
			case TacticsActions.MultipleGunshots:
			case TacticsActions.Perks:
			case TacticsActions.AimedShot:
			case TacticsActions.OrderToSurrender:
			case TacticsActions.PutDown:
			case TacticsActions.Interact:
			case TacticsActions.OpenBackDoor:
			case TacticsActions.LightSwitch:
			case TacticsActions.CameraFeed:
			case TacticsActions.DiffuseBomb:
			case TacticsActions.CollectLoot:
			case TacticsActions.OpenDoorWindow:
			case TacticsActions.BreakDoorWindow:
			case TacticsActions.Trade:
			case TacticsActions.SwitchWeapon:
			case TacticsActions.HordeLoot:
				return 0;
		}
		throw new System.Exception("Invalid action: " + action);
	}

	/// <summary>
	/// Like XPForAction, this throws for any action without a case. Its result is passed to
	/// Cop.GainXP along with the XP amount.
	/// </summary>
	public static ActionCategory GetCategory(this TacticsActions action)
	{
		switch (action)
		{
			case TacticsActions.Knife:
			case TacticsActions.Gun:
			case TacticsActions.ShootHand:
			case TacticsActions.ShootLeg:
			case TacticsActions.ShootTorso:
			case TacticsActions.ShootHead:
			case TacticsActions.KillOff:
			case TacticsActions.MultipleGunshots:
			case TacticsActions.AimedShot:
				return ActionCategory.Violent;

			case TacticsActions.Baton:
			case TacticsActions.Taser:
			case TacticsActions.StunGrenade:
			case TacticsActions.Arrest:
			case TacticsActions.MedKitSmall:
			case TacticsActions.MedKitBig:
			case TacticsActions.Trade:
			case TacticsActions.SaveHostage:
			case TacticsActions.HealCivilian:
			case TacticsActions.ThrowClip:
				return ActionCategory.Stealthy;

			case TacticsActions.Move:
			case TacticsActions.Reload:
			case TacticsActions.Carry:
			case TacticsActions.MisterFreeze:
			case TacticsActions.LockPick:
			case TacticsActions.Perks:
			case TacticsActions.OrderToSurrender:
			case TacticsActions.PutDown:
			case TacticsActions.Interact:
			case TacticsActions.OpenBackDoor:
			case TacticsActions.LightSwitch:
			case TacticsActions.CameraFeed:
			case TacticsActions.DiffuseBomb:
			case TacticsActions.CollectLoot:
			case TacticsActions.OpenDoorWindow:
			case TacticsActions.BreakDoorWindow:
			case TacticsActions.SwitchWeapon:
			case TacticsActions.HordeLoot:
				return ActionCategory.Neutral;
		}
		throw new System.Exception("Invalid action: " + action);
	}

	public static TacticsSkills GetSkill(this TacticsActions action)
	{
		// Relies on skills and actions sharing an order offset by 18. For example, an action with
		// value 20 maps to skill value 2.
		return (TacticsSkills)((int)action - 17 - 1);
	}

	public static string GetName(this TacticsActions action)
	{
		// Builds the localization key from the enum name, for example "Taser_ActionName".
		return TextDatabase.Localize(action + "_ActionName");
	}

	public static string GetDescription(this TacticsActions action)
	{
		return TextDatabase.Localize(action + "_ActionDescription");
	}

	/// <summary>
	/// Only Arrest and OrderToSurrender earn rebel points, and horde missions use a separate
	/// amount.
	/// </summary>
	public static int GetRebelPoints(this TacticsActions action, Battle battle)
	{
		switch (action)
		{
			case TacticsActions.Arrest:
			case TacticsActions.OrderToSurrender:
				if (battle.Mission.IsHordeMode)
				{
					return GameParametersDatabase.Instance.ArrestRebelPointsHorde;
				}
				return GameParametersDatabase.Instance.ArrestRebelPoints;
		}

		return 0;
	}
}
