/*
 * Tracks the weapon held in one of a unit's two hand slots and answers the questions combat code
 * asks about it: weapon type, ammunition, reload eligibility, range and gunshot sound. Assigning
 * Item, directly or through ItemIndex, also writes the weapon type into the animation library's
 * small or big weapon slot, chosen once by the constructor flag. Ammunition logic reads and edits
 * the shared unit inventory list handed in through SetUnitInventory, so that call must come before
 * ItemIndex, rifle or shotgun bullet counts, CanReload or Reload are used.
 */
using System;
using Rewired;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-weapon rules come from the WeaponTypesExtensions switches, and a null item is treated as
/// empty handed.
/// </summary>
public class UnitWeapon {
    private TacticsItem item;
    public WeaponTypes WeaponType {
        get {
            if (Item != null) {
                return Item.Item.GetWeaponType();
            } else {
                return WeaponTypes.EmptyHanded;
            }
        }
    }

    private CharacterAnimation animationLibrary;
    private bool isSmallWeapon;
    public TacticsItem Item {
        get { return item; }
        set {
            // Returning early on the same item skips rewriting the animation slot.
            if (item == value) {
                return;
            }
            item = value;

            WeaponTypes weapon = value == null ? WeaponTypes.EmptyHanded : value.Item.GetWeaponType();
            if (isSmallWeapon) {
                animationLibrary.Items.SmallWeapon = weapon;
            } else {
                animationLibrary.Items.BigWeapon = weapon;
            }
        }
    }
    private System.Collections.Generic.List<TacticsItem> inventory;
    public int ItemIndex {
        get {
            // An item whose Item is TacticsItems.None counts as holding nothing, so it reports -1
            // just like a null item.
            if (item == null || item.Item == TacticsItems.None) {
                return -1;
            }
            if (inventory == null) {
                Debug.LogError("No inventory is set for this weapon.");
                return -1;
            }
            // The search compares with ==, so it finds the equipped entry itself rather than any
            // other entry of the same kind.
            for (int i = 0; i < inventory.Count; ++i) {
				if (inventory[i] == item) {
					return i;
				}
			}
            Debug.LogError("Couldn't find the item in the inventory.");
            return -1;
        }
        set {
            // -1 is the same marker the getter returns, so it round-trips to an empty hand.
            if (value == -1) {
                Item = null;
                return;
            }
            if (value < inventory.Count) {
                Item = inventory[value];
            } else {
                Debug.LogError("Invalid item index");
            }
        }
    }
    public int NumBulletsInGun {
        get {
        switch (WeaponType) {
        case WeaponTypes.EmptyHanded:
        case WeaponTypes.Taser:
            return 0;
        case WeaponTypes.Revolver:
        case WeaponTypes.Glock:
            return Item.Bullets;
        case WeaponTypes.Rifle:
            // Rifles and shotguns count the matching bullet items carried in the inventory plus
            // the item's own Bullets, while pistols count only the Bullets loaded in the item.
            return inventory.GetItemCount(TacticsItems.RifleBullet) + item.Bullets;
        case WeaponTypes.Shotgun:
            return inventory.GetItemCount(TacticsItems.ShotgunBullet) + item.Bullets;
        default:
            throw new System.Exception("Invalid equipped weapon: " + WeaponType);
        }
    }
        set {
            switch (WeaponType) {
			case WeaponTypes.Revolver:
			case WeaponTypes.Glock:
				Item.Bullets = value;
				break;
			case WeaponTypes.Rifle:
				// Bullets in the inventory are removed first, until the total falls to value or
				// none are left; for example, 3 in the inventory, 1 in the gun and value 2 removes
				// two. Only a value of 0 then empties the gun itself, and the last loop adds
				// inventory bullets to cover any shortfall.
				while (value < inventory.GetItemCount(TacticsItems.RifleBullet) + Item.Bullets && inventory.GetItemCount(TacticsItems.RifleBullet) > 0) {
					inventory.Remove(TacticsItems.RifleBullet);
				}
				if (value == 0) {
					Item.Bullets = 0;
				}
				while (value > inventory.GetItemCount(TacticsItems.RifleBullet) + item.Bullets) {
					inventory.Add(TacticsItems.RifleBullet);
				}
				break;
			case WeaponTypes.Shotgun:
				while (value < inventory.GetItemCount(TacticsItems.ShotgunBullet) + item.Bullets && inventory.GetItemCount(TacticsItems.ShotgunBullet) > 0) {
					inventory.Remove(TacticsItems.ShotgunBullet);
				}
				if (value == 0) {
					Item.Bullets = 0;
				}
				while (value > inventory.GetItemCount(TacticsItems.ShotgunBullet) + item.Bullets) {
					inventory.Add(TacticsItems.ShotgunBullet);
				}
				break;
            case WeaponTypes.EmptyHanded:
            case WeaponTypes.Taser:
                if (value != 0) {
                    Debug.LogError("Trying to set the number of bullets to anything other than zero for empty handed unit.");
                }
                break;
			default:
				throw new System.Exception("Cannot change number of bullets for equipped weapon: " + WeaponType);
			}
        }
    }
    public bool CanReload {
        get {
        // Only Revolver and Glock pass this check, which also keeps NumBulletsInClip below from
        // throwing for types it has no clip size for.
        if (!WeaponType.CanBeReloaded()) {
            return false;
        }
        if (!inventory.Contains(Item.Item.GetAmmunitionItem())) {
            return false;
        }
        // A Glock holding 5 of its 9 can reload if its ammunition item is in the inventory; a full
        // 9 cannot.
        return NumBulletsInGun < WeaponType.NumBulletsInClip();
    }
    }
    public int MaxShotRange {
        get {
            if (Item != null) {
                // A scope action overrides the rifle's range of 17 with 22, and a missing item
                // gives 2 rather than the empty-handed value of 10.
                if (Item.Action == TacticsActions.RifleWithScope) {
                    return 22;
                } else {
                    return WeaponType.MaxShotRange();
                }
            } else {
                return 2;
            }
        }
    }
    public GunshotSounds Sound {
        get {
            // A silencer attachment takes precedence over the weapon type.
            if (item.Attachment == TacticsItems.Silencer) {
            return GunshotSounds.Silenced;
        }
        switch (WeaponType) {
        case WeaponTypes.Revolver:
            return GunshotSounds.Revolver;
        case WeaponTypes.Glock:
            return GunshotSounds.Glock;
        case WeaponTypes.Rifle:
            return GunshotSounds.Rifle;
        case WeaponTypes.Shotgun:
            return GunshotSounds.Shotgun;
        default:
            throw new System.Exception("Invalid weapon type: " + WeaponType);
        }
        }
    }

    public UnitWeapon(CharacterAnimation animationLibrary, bool isSmallWeapon) {
        this.animationLibrary = animationLibrary;
        this.isSmallWeapon = isSmallWeapon;
    }

    public void SetUnitInventory(System.Collections.Generic.List<TacticsItem> inventory) {
        this.inventory = inventory;
    }
    /// <summary>
    /// Consumes one ammunition entry and fills the gun to the item's ClipSize; CanReload holds the
    /// checks this method does not make.
    /// </summary>
    public void Reload() {
        inventory.Remove(Item.Item.GetAmmunitionItem());
        Item.Bullets = Item.ClipSize;
    }
}
