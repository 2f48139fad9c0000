/*
 * Shows one cop's perks and equipment in armor, gun and general item cells, and keeps the cop's
 * Items list matching the cells. Initialize must run with the cop and storage panel before AddItem
 * or a cell click. It clears the cells, locks both gun cells at the Mines location, sorts each
 * carried item into cells, then locks the extra cells unless extra inventory was bought. AddItem
 * places a new item, or uses ammunition or an attachment on a gun already equipped. RemoveItem,
 * the click callback of every cell, takes one piece off the cop and gives it to the storage panel.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class CopDetailedInfoInventoryPanel : MonoBehaviour
{
    [SerializeField]
    private List<CopPerkItem> Perks;

    [SerializeField]
    private List<CopItemButton> ItemCells;

    [SerializeField]
    private CopItemButton BodyArmorCell;

    [SerializeField]
    private CopItemButton HelmetCell;

    [SerializeField]
    private CopItemButton GunOneCell;

    [SerializeField]
    private CopItemButton GunTwoCell;

    private Employee cop;

    private CopDetailedInfoStoragePanel storagePanel;

    public void Initialize(Employee cop, CopDetailedInfoStoragePanel storage)
    {
        this.cop = cop;
        this.storagePanel = storage;

        InitializePerks();

        InitializeItems();
    }

    private void InitializePerks()
    {
        // Perks needs one entry for each TacticsSkills value except None, in enum order, each
        // marked with whether the cop has the skill.
        var i = 0;
        foreach (TacticsSkills skill in Enum.GetValues(typeof(TacticsSkills)))
        {
            if (skill == TacticsSkills.None)
            {
                continue;
            }
            Perks[i].Initialize(skill, cop.Stats.Skills.Contains(skill));
            i++;
        }
    }

    private void InitializeItems()
    {
        ClearItems();

        // Locked gun cells refuse firearms in AddToGunCells, and its result is not checked here,
        // so at the Mines carried firearms get no cell.
        if (GameManager.State.Tactics.Location == RiptonMapLocations.Mines)
        {
            GunOneCell.Lock();
            GunTwoCell.Lock();
        }

        foreach (var item in cop.Items)
        {
            if (item.Item.IsArmor())
            {
                AddToArmorCell(item);
            }
            else if (item.Item.IsFirearm())
            {
                AddToGunCells(item);
            }
            else
            {
                AddToItemCells(item);
            }
        }

        if (!GameManager.State.Inventory.BoughtExtraInventory)
        {
            // Locked after items are placed, so only cells 0 to 2 take new items.
            for (var i = 3; i < ItemCells.Count; i++)
            {
                ItemCells[i].Lock();
            }
        }
    }

    private void ClearItems()
    {
        BodyArmorCell.ClearItem();
        HelmetCell.ClearItem();
        
        foreach (var item in ItemCells)
        {
            item.ClearItem();
        }
        
        GunOneCell.ClearItem();
        GunTwoCell.ClearItem();
    }

    public bool AddItem(TacticsItems item)
    {
        var added = false;
        var tacticsItem = new TacticsItem(item);

        // Armor goes only into its matching empty slot and never to the item cells.
        if (item.IsArmor())
        {
            added = AddToArmorCell(tacticsItem);
            if (added)
            {
                cop.Items.Add(tacticsItem);
            }
            return added;
        }
        else if (item.IsFirearm() || item.IsAmmunition() || item.IsAttachment())
        {
            added = AddToGunCells(tacticsItem);
            if (added)
            {
                // Ammunition loaded into a gun or an attachment fitted to one is used up, so it is
                // not added to cop.Items.
                if (item.IsAmmunition() || item.IsAttachment())
                {
                    return true;
                }
            }
            else if (item.IsFirearm())
            {
                // If the new gun cannot fit in the gun cells, can't add to item cells.
                return false;
            }
        }

        // Reached by non-gun items and by ammunition or attachments that no gun took; a firearm
        // that got a gun cell skips this and is only added to cop.Items.
        if (!added)
        {
            added = AddToItemCells(tacticsItem);
        }

        if (added)
        {
            cop.Items.Add(tacticsItem);
        }

       return added;
    }

    private bool AddToArmorCell(TacticsItem item)
    {
        if (item.Item == TacticsItems.Helmet && HelmetCell.IsEmpty)
        {
            HelmetCell.Initialize(item, null, RemoveItem);
            return true;
        }
        else if (item.Item == TacticsItems.BodyArmor && BodyArmorCell.IsEmpty)
        {
            BodyArmorCell.Initialize(item, null, RemoveItem);
            return true;
        }
        else
        {
            return false;
        }
    }

    private bool AddToGunCells(TacticsItem item)
    {
        // One-cell items, plus ammunition and attachments, try GunOneCell; an empty unlocked cell
        // takes a firearm, an empty gun whose ammunition matches is reloaded, and a gun without an
        // attachment takes one it accepts.
        if (item.Item.OccupiesOneCell() || item.Item.IsAmmunition() || item.Item.IsAttachment())
        {
            if (GunOneCell.IsEmpty && !GunOneCell.IsLocked && item.Item.IsFirearm())
            {
                GunOneCell.Initialize(item, null, RemoveItem);
                return true;
            }
            else if (!GunOneCell.IsEmpty && GunOneCell.Item.Bullets == 0 && GunOneCell.Item.Item.GetAmmunitionItem() == item.Item)
            {
                SoundEffectManager.PlaySound("LoadingGunInventory", false, true);
                GunOneCell.Item.LoadAmmunition();
                GunOneCell.UpdateButton();
                return true;
            }
            else if (!GunOneCell.IsEmpty && GunOneCell.Item.Attachment == TacticsItems.None && GunOneCell.Item.Item.CanAcceptAttachment(item.Item))
            {
                SoundEffectManager.PlaySound("AttachingSilencerOrScope", false, true);
                GunOneCell.Item.Attachment = item.Item;
                GunOneCell.UpdateButton();
                return true;
            }
        }

        // Two-cell items, plus ammunition and attachments that GunOneCell refused, try GunTwoCell
        // under the same three rules.
        if (!item.Item.OccupiesOneCell() || item.Item.IsAmmunition() || item.Item.IsAttachment())
        {
            if (GunTwoCell.IsEmpty && !GunTwoCell.IsLocked && item.Item.IsFirearm())
            {
                GunTwoCell.Initialize(item, null, RemoveItem);
                return true;
            }
            else if (!GunTwoCell.IsEmpty && GunTwoCell.Item.Bullets == 0 && GunTwoCell.Item.Item.GetAmmunitionItem() == item.Item)
            {
                SoundEffectManager.PlaySound("LoadingGunInventory", false, true);
                GunTwoCell.Item.LoadAmmunition();
                GunTwoCell.UpdateButton();
                return true;
            }
            else if (!GunTwoCell.IsEmpty && GunTwoCell.Item.Attachment == TacticsItems.None && GunTwoCell.Item.Item.CanAcceptAttachment(item.Item))
            {
                SoundEffectManager.PlaySound("AttachingSilencerOrScope", false, true);
                GunTwoCell.Item.Attachment = item.Item;
                GunTwoCell.UpdateButton();
                return true;
            }
        }

        return false;
    }

    private bool AddToItemCells(TacticsItem item)
    {
        if (item.Item.IsStackable())
        {
            // At most the first six cells are used; a stackable item first joins a cell already
            // holding it, for example a second grenade raises that cell's Count from 1 to 2.
            for (var i = 0; i < ItemCells.Count && i < 6; i++)
            {
                if (!ItemCells[i].IsEmpty && ItemCells[i].Item.Item == item.Item)
                {
                    ItemCells[i].Count++;
                    return true;
                }
            }
        }

        for (var i = 0; i < ItemCells.Count && i < 6; i++)
        {
            if (ItemCells[i].IsEmpty && !ItemCells[i].IsLocked)
            {
                ItemCells[i].Initialize(item, null, RemoveItem);
                return true;
            }
        }

        return false;
    }

    private void RemoveItem(BaseItemButton button)
    {
        var item = button.Item;

        var isFirearm = item.Item.IsFirearm();

        // Read before anything changes, since it decides which piece leaves the cop and goes to
        // storage.
        var removedItem = item.GetFirstBasicItemToRemove();

        if (item.Item.IsStackable() && button.Count > 1)
        {
            button.Count--;
        }

        cop.Items.Remove(removedItem, isFirearm);

        // UpdateButton clears the button if the removal left it empty; the unlocked item cells are
        // refreshed too.
        button.UpdateButton();
        foreach (var i in ItemCells)
        {
            if (!i.IsLocked)
            {
                i.UpdateButton();
            }
        }

        // The removed piece goes to storage as a new TacticsItem.
        storagePanel.AddItem(new TacticsItem(removedItem), null, true);
    }
}
