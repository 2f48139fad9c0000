/*
 * Maps each TacticsItems value to its gameplay data: range, inventory sort rank, the
 * TacticsActions it triggers, classification flags, weapon type, localized text, image and prices.
 * Most lookups are exhaustive switches that throw on any unlisted value, so a new enum member
 * needs a case in every switch that should accept it. The boolean checks use plain comparisons and
 * return false for anything not listed, with OccupiesOneCell returning true instead. GetBasePrice
 * falls back to 0, and buy and sell prices pass that base price through the current shop state.
 */
using System;

public static class TacticsItemsExtensions
{
	/// <summary>
	/// Only Baton, Taser and StunGrenade have a range, and Baton's is 0. Any other item, firearms
	/// included, throws, so callers must limit this to those three.
	/// </summary>
	public static int GetMaxRange(this TacticsItems item)
	{
		switch (item)
		{
		case TacticsItems.Baton:
			return 0;
		case TacticsItems.Taser:
			return 7;
		case TacticsItems.StunGrenade:
			return 5;
		default:
			throw new Exception("Invalid item: " + item);
		}
	}

	/// <summary>
	/// Gives each item a distinct rank from 0 to 23: firearms first, then armor, attachments,
	/// non-lethal and melee weapons, medkits, the lock pick, ammunition, and the special items
	/// last. A new item must get an unused rank, or it compares equal to the item it shares with.
	/// </summary>
	public static int GetOrder(this TacticsItems item)
	{
		switch (item)
		{
		case TacticsItems.Rifle:
			return 0;
		case TacticsItems.Shotgun:
			return 1;
		case TacticsItems.Glock:
			return 2;
		case TacticsItems.Revolver:
			return 3;
		case TacticsItems.Helmet:
			return 4;
		case TacticsItems.BodyArmor:
			return 5;
		case TacticsItems.Silencer:
			return 6;
		case TacticsItems.RifleScope:
			return 7;
		case TacticsItems.Taser:
			return 8;
		case TacticsItems.StunGrenade:
			return 9;
		case TacticsItems.Baton:
			return 10;
		case TacticsItems.Knife:
			return 11;
		case TacticsItems.MedKitBig:
			return 12;
		case TacticsItems.MedKitSmall:
			return 13;
		case TacticsItems.LockPick:
			return 14;
		case TacticsItems.RifleBullet:
			return 15;
		case TacticsItems.ShotgunBullet:
			return 16;
		case TacticsItems.GlockClip:
			return 17;
		case TacticsItems.RevolverClip:
			return 18;
		case TacticsItems.Explosives:
			return 19;
		case TacticsItems.KeyCard:
			return 20;
		case TacticsItems.Battery:
			return 21;
		case TacticsItems.Key:
			return 22;
		case TacticsItems.RepairKit:
			return 23;
		default:
			throw new Exception("Invalid item: " + item);
		}
	}

	/// <summary>
	/// Has the shape of Comparison&lt;TacticsItems&gt;, so it can be passed straight to List.Sort.
	/// Example: Rifle (rank 0) against Knife (rank 11) gives a negative result, so Rifle sorts
	/// first. An item without a rank makes the comparison throw.
	/// </summary>
	public static int ItemOrderComparer(TacticsItems item1, TacticsItems item2)
	{
		return item1.GetOrder().CompareTo(item2.GetOrder());
	}

	/// <summary>
	/// One action per item. BodyArmor is the one case whose action name differs, mapping to
	/// TacticsActions.Armor.
	/// </summary>
	public static TacticsActions GetAction(this TacticsItems item)
	{
		switch (item)
		{
		case TacticsItems.Baton:
			return TacticsActions.Baton;
		case TacticsItems.Taser:
			return TacticsActions.Taser;
		case TacticsItems.StunGrenade:
			return TacticsActions.StunGrenade;
		case TacticsItems.MedKitSmall:
			return TacticsActions.MedKitSmall;
		case TacticsItems.MedKitBig:
			return TacticsActions.MedKitBig;
		case TacticsItems.Helmet:
			return TacticsActions.Helmet;
		case TacticsItems.BodyArmor:
			return TacticsActions.Armor;
		case TacticsItems.Revolver:
			return TacticsActions.Revolver;
		case TacticsItems.Glock:
			return TacticsActions.Glock;
		case TacticsItems.Rifle:
			return TacticsActions.Rifle;
		case TacticsItems.Shotgun:
			return TacticsActions.Shotgun;
		case TacticsItems.RevolverClip:
			return TacticsActions.RevolverClip;
		case TacticsItems.GlockClip:
			return TacticsActions.GlockClip;
		case TacticsItems.RifleBullet:
			return TacticsActions.RifleBullet;
		case TacticsItems.ShotgunBullet:
			return TacticsActions.ShotgunBullet;
		case TacticsItems.RifleScope:
			return TacticsActions.RifleScope;
		case TacticsItems.Explosives:
			return TacticsActions.Explosives;
		case TacticsItems.LockPick:
			return TacticsActions.LockPick;
		case TacticsItems.KeyCard:
			return TacticsActions.KeyCard;
		case TacticsItems.Battery:
			return TacticsActions.Battery;
		case TacticsItems.Knife:
			return TacticsActions.Knife;
		case TacticsItems.Silencer:
			return TacticsActions.Silencer;
		case TacticsItems.Key:
			return TacticsActions.Key;
		case TacticsItems.RepairKit:
			return TacticsActions.RepairKit;
		default:
			throw new Exception("Invalid item: " + item);
		}
	}

	/// <summary>
	/// The five items that return true are exactly the ones GetBasePrice has no case for, so each
	/// of them is priced at 0. StunGrenade, Taser and the other tools count as regular items.
	/// </summary>
	public static bool IsSpecialItem(this TacticsItems item)
	{
		switch (item)
		{
		case TacticsItems.Explosives:
		case TacticsItems.KeyCard:
		case TacticsItems.Battery:
		case TacticsItems.Key:
		case TacticsItems.RepairKit:
			return true;
		case TacticsItems.Baton:
		case TacticsItems.Taser:
		case TacticsItems.StunGrenade:
		case TacticsItems.MedKitSmall:
		case TacticsItems.MedKitBig:
		case TacticsItems.Helmet:
		case TacticsItems.BodyArmor:
		case TacticsItems.Revolver:
		case TacticsItems.Rifle:
		case TacticsItems.Shotgun:
		case TacticsItems.RevolverClip:
		case TacticsItems.RifleBullet:
		case TacticsItems.ShotgunBullet:
		case TacticsItems.RifleScope:
		case TacticsItems.Glock:
		case TacticsItems.GlockClip:
		case TacticsItems.LockPick:
		case TacticsItems.Knife:
		case TacticsItems.Silencer:
			return false;
		default:
			throw new Exception("Invalid item: " + item);
		}
	}

	/// <summary>
	/// Lists the same four ammunition items as IsAmmunition.
	/// </summary>
	public static bool IsStackable(this TacticsItems item)
	{
		if (item == TacticsItems.RevolverClip || item == TacticsItems.RifleBullet || item == TacticsItems.ShotgunBullet || item == TacticsItems.GlockClip)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Rifle and Shotgun are the only items that take more than one cell. Every other value returns
	/// true.
	/// </summary>
	public static bool OccupiesOneCell(this TacticsItems item)
	{
		if (item == TacticsItems.Rifle || item == TacticsItems.Shotgun)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Taser is not counted as a firearm here, even though GetWeaponType accepts it.
	/// </summary>
	public static bool IsFirearm(this TacticsItems item)
	{
		if (item == TacticsItems.Revolver || item == TacticsItems.Rifle || item == TacticsItems.Shotgun || item == TacticsItems.Glock)
		{
			return true;
		}

		return false;
	}

	public static bool IsAmmunition(this TacticsItems item)
	{
		if (item == TacticsItems.RevolverClip || item == TacticsItems.RifleBullet || item == TacticsItems.ShotgunBullet || item == TacticsItems.GlockClip)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Accepts the four firearms plus Taser and throws for anything else. Callers should check
	/// IsFirearm or Taser first.
	/// </summary>
	public static WeaponTypes GetWeaponType(this TacticsItems item)
	{
		switch (item)
		{
		case TacticsItems.Revolver:
			return WeaponTypes.Revolver;
		case TacticsItems.Rifle:
			return WeaponTypes.Rifle;
		case TacticsItems.Shotgun:
			return WeaponTypes.Shotgun;
		case TacticsItems.Glock:
			return WeaponTypes.Glock;
		case TacticsItems.Taser:
			return WeaponTypes.Taser;
		default:
			throw new Exception("Invalid weapon item: " + item);
		}
	}

	public static bool IsArmor(this TacticsItems item)
	{
		if (item == TacticsItems.Helmet || item == TacticsItems.BodyArmor)
		{
			return true;
		}

		return false;
	}

    /// <summary>
    /// The image is looked up by the enum member's name, so renaming a member changes the lookup
    /// key. toBuy is passed through unchanged.
    /// </summary>
    public static UnityEngine.Sprite GetBigImage(this TacticsItems item, bool toBuy)
	{
		return LootDatabase.GetItemImage(item.ToString(), toBuy);
	}

	/// <summary>
	/// string.Concat uses the enum name, so Knife becomes the key "Knife_ItemName". GetDescription
	/// builds its key the same way with "_ItemDescription".
	/// </summary>
	public static string GetName(this TacticsItems item)
	{
		return TextDatabase.Localize(string.Concat(item, "_ItemName"), true);
	}

	public static string GetDescription(this TacticsItems item)
	{
		return TextDatabase.Localize(string.Concat(item, "_ItemDescription"), true);
	}

	/// <summary>
	/// Prices come from the GameParametersDatabase singleton. Items without a case, the special
	/// items, return 0 instead of throwing.
	/// </summary>
	public static int GetBasePrice(this TacticsItems item)
	{
		switch (item)
		{
		case TacticsItems.Baton:
			return GameParametersDatabase.Instance.Baton;
		case TacticsItems.Taser:
			return GameParametersDatabase.Instance.Taser;
		case TacticsItems.StunGrenade:
			return GameParametersDatabase.Instance.StunGrenade;
		case TacticsItems.MedKitSmall:
			return GameParametersDatabase.Instance.MedkitSmall;
		case TacticsItems.MedKitBig:
			return GameParametersDatabase.Instance.MedKitBig;
		case TacticsItems.Helmet:
			return GameParametersDatabase.Instance.Helmet;
		case TacticsItems.BodyArmor:
			return GameParametersDatabase.Instance.BodyArmor;
		case TacticsItems.Revolver:
			return GameParametersDatabase.Instance.Revolver;
		case TacticsItems.Rifle:
			return GameParametersDatabase.Instance.Rifle;
		case TacticsItems.Shotgun:
			return GameParametersDatabase.Instance.Shotgun;
		case TacticsItems.RevolverClip:
			return GameParametersDatabase.Instance.RevolverClip;
		case TacticsItems.RifleBullet:
			return GameParametersDatabase.Instance.RifleBullet;
		case TacticsItems.ShotgunBullet:
			return GameParametersDatabase.Instance.ShotgunBullet;
		case TacticsItems.RifleScope:
			return GameParametersDatabase.Instance.RifleScope;
		case TacticsItems.Glock:
			return GameParametersDatabase.Instance.Glock;
		case TacticsItems.GlockClip:
			return GameParametersDatabase.Instance.GlockClip;
		case TacticsItems.LockPick:
			return GameParametersDatabase.Instance.LockPick;
		case TacticsItems.Knife:
			return GameParametersDatabase.Instance.Knife;
		case TacticsItems.Silencer:
			return GameParametersDatabase.Instance.Silencer;
		default:
			return 0;
		}
	}

	/// <summary>
	/// The shop in the current game state turns the base price into a buy price. GetSellPrice does
	/// the same for selling.
	/// </summary>
	public static int GetBuyPrice(this TacticsItems item, int streetCred)
	{
		return GameManager.State.Shop.GetBuyPrice(item.GetBasePrice());
	}

	public static int GetSellPrice(this TacticsItems item, int streetCred)
	{
		return GameManager.State.Shop.GetSellPrice(item.GetBasePrice());
	}
}
