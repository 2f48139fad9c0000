/*
 * Extension methods on SpellBookActions that price each action, check whether the current battle
 * allows it, and apply it. CanBeUsed and Execute both call GetCost with the same battle, so
 * horde-mode prices apply to both the check and the deduction. Titles, descriptions and icons are
 * looked up by keys built from the enum name.
 */
using System;
using UnityEngine;

public static class SpellBookActionsExtensions
{
	/// <summary>
	/// Cost in RebelPoints. Haste and ShockAndAwe depend on horde mode: Haste costs 50 in horde and
	/// 80 otherwise, and ShockAndAwe costs 300 in horde and 200 otherwise.
	/// </summary>
	public static int GetCost(this SpellBookActions action, Battle battle)
	{
		switch(action)
		{
			case SpellBookActions.Overwatch:
				return 20;
			case SpellBookActions.Accuracy:
				return 40;
			case SpellBookActions.Invisibility:
				return 60;
			case SpellBookActions.Haste:
			{
				if(battle.Mission.IsHordeMode)
				{
					return 50;
				}
				return 80;
			}
			case SpellBookActions.PinPoint:
				return 100;
			case SpellBookActions.ShockAndAwe:
			{
				if(battle.Mission.IsHordeMode)
				{
					return 300;
				}
				return 200; 
			}
		}

		// Any enum value without a price throws here, so CanBeUsed and Execute also throw for it.
		throw new Exception("Invalid action: " + action);
	}

	public static bool CanBeUsed(this SpellBookActions action, Battle battle)
	{
		if(battle.RebelPoints < action.GetCost(battle))
		{
			return false;
		}

		// The alarm restriction applies only outside horde mode: once the alarm is raised,
		// Invisibility and ShockAndAwe are refused.
		if(!battle.Mission.IsHordeMode && !action.CanUseInAlarmState() &&  battle.PhaseController.AlarmIsRaised)
		{
			return false;
		}

		// These three actions also need at least one cop with the matching ability. With no cops
		// on the battleground they return false; the other actions pass once the points and alarm
		// checks pass.
		if(action == SpellBookActions.Overwatch)
		{
			foreach(Cop cop in battle.Battleground.Cops)
			{
				if(cop.CanUseOverwatch)
				{
					return true;
				}
			}

			return false;
		}
		else if(action == SpellBookActions.Invisibility)
		{
			foreach(Cop cop in battle.Battleground.Cops)
			{
				if(cop.CanUseInvisibility)
				{
					return true;
				}
			}
			
			return false;
		}
		else if(action == SpellBookActions.Accuracy)
		{
			foreach(Cop cop in battle.Battleground.Cops)
			{
				if(cop.CanUseAccuracy)
				{
					return true;
				}
			}
			
			return false;
		}

		return true; 
	}

	public static bool CanUseInAlarmState(this SpellBookActions action)
	{
		return action != SpellBookActions.Invisibility && action != SpellBookActions.ShockAndAwe;
	}

	public static string GetTitle(this SpellBookActions action)
	{
		// The key comes from the enum name, for example "Haste_Title".
		return TextDatabase.Localize(action + "_Title");
	}

	public static string GetDescription(this SpellBookActions action, bool hordeMode)
	{
		// Horde mode has its own ShockAndAwe text; every other action uses the "_Description" key
		// whatever the mode.
		if(action == SpellBookActions.ShockAndAwe && hordeMode)
		{
			return TextDatabase.Localize("ShockAndAwe_Description_Horde");
		}
		
		return TextDatabase.Localize(action + "_Description");
	}

	public static Sprite GetIcon(this SpellBookActions action)
	{
		return GameAssetBundleManager.Load<Sprite>(AssetCategory.TacticsShared, "SpellBook_" + action);
	}
	public static void Execute(this SpellBookActions action, Battle battle)
	{
		// The cost is subtracted without checking affordability, so CanBeUsed must hold
		// beforehand.
		battle.RebelPoints -= action.GetCost(battle);
		
		switch(action)
		{
			case SpellBookActions.Overwatch:
			case SpellBookActions.Accuracy:
			case SpellBookActions.Invisibility:
			case SpellBookActions.Haste:
				// These four actions are buffs applied to every cop; PinPoint and ShockAndAwe go
				// to phase-specific handlers.
				battle.PhaseController.PlayerPhase.AddBuffToAllCops(action);
				return;
			
			case SpellBookActions.PinPoint:
				battle.PhaseController.PinPointEnemies();
				return;
			case SpellBookActions.ShockAndAwe:
				battle.PhaseController.EnemyPhase.ShockAndAwe();
				return;
		}

		throw new Exception("Invalid action: " + action);
	}
}
