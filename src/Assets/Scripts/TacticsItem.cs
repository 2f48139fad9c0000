/*
 * Describes one inventory entry: a base item with an optional attachment, a bullet count and a use
 * counter. An entry can be broken down into basic items (the item, a full clip of its ammunition
 * and the attachment), queried for them, and have them removed one by one. Entries sort by the
 * order value of their base item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TacticsItem : IComparable, IComparable<TacticsItem>
{
    #region Properties
    public TacticsItems Item { get; set; }
    public TacticsItems Attachment { get; set; }
    public TacticsActions Action
    {
        get
        {
            // Any attachment other than None or Silencer is treated as a scope, so the action
            // becomes RifleWithScope.
            switch (Attachment)
            {
                case TacticsItems.None:
                    return Item.GetAction();
                case TacticsItems.Silencer:
                    return TacticsActions.GlockWithSilencer;
                default:
                    return TacticsActions.RifleWithScope;
            }
        }
    }
    public Sprite Icon
    {
        get
        {
            return TacticsDatabase.GetActionIcon(Action);
        }
    }
    public int Bullets { get; set; }
    public int CoolDown { get; set; }
    public int Uses { get; set; }
    public int ClipSize
    {
        get
        {
            // Non-firearms have a clip size of 0, so LoadAmmunition leaves them with 0 bullets.
            if (Item.IsFirearm())
            {
                return Item.GetWeaponType().NumBulletsInClip();
            }
            return 0;
        }
    }
    #endregion

    #region Constructors
    public TacticsItem()
    {
    }

    public TacticsItem(TacticsItems item)
    {
        Item = item;
    }

    public TacticsItem(TacticsItem other)
    {
        Item = other.Item;
        Attachment = other.Attachment;
        Bullets = other.Bullets;
        CoolDown = other.CoolDown;
        Uses = other.Uses;
    }
    #endregion

    #region Methods
    public void OnUsed(Cop cop)
    {
        // Each use counts toward the silencer's wear. At the configured maximum, the silencer is
        // taken off and a marker and a sound are played.
        Uses++;
        if (Attachment == TacticsItems.Silencer && Uses >= GameParametersDatabase.Instance.SilencerMaxUses)
        {
            Attachment = TacticsItems.None;
            UnitOverlayInfoManager.AddMarker(cop, OverlayMarkers.SilencerDestroyed, 0);
            SoundEffectManager.PlaySound3D("SilencerBroken", cop.transform.position, 50f, true);
        }
    }

    public void LoadAmmunition()
    {
        Bullets = ClipSize;
    }

    /// <summary>
    /// Fills items with this entry's basic items: the base item, its ammunition item only when the
    /// clip is full, and the attachment. A partly loaded weapon reports no ammunition.
    /// </summary>
    public void GetBasicItems(List<TacticsItems> items)
    {
        items.Clear();
        items.Add(Item);
        if (Bullets > 0 && Bullets == ClipSize)
        {
            items.Add(Item.GetAmmunitionItem());
        }
        if (Attachment != TacticsItems.None)
        {
            items.Add(Attachment);
        }
    }

    public bool ContainsBasicItem(TacticsItems item)
    {
        if (Item == item)
        {
            return true;
        }
        if (Attachment == item)
        {
            return true;
        }
        // Same full-clip rule as GetBasicItems: with a clip of 6 and 4 bullets loaded, the
        // ammunition item is not contained.
        if (Bullets > 0 && Bullets == ClipSize)
        {
            TacticsItems ammunitionItem = Item.GetAmmunitionItem();
            if (ammunitionItem == item)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Attachment comes first, then ammunition, then the base item. Unlike GetBasicItems, any
    /// bullet count above zero counts as ammunition here.
    /// </summary>
    public TacticsItems GetFirstBasicItemToRemove()
    {
        if (Attachment != TacticsItems.None)
        {
            return Attachment;
        }
        if (Item.IsFirearm() && Bullets > 0)
        {
            return Item.GetAmmunitionItem();
        }
        return Item;
    }

    public bool RemoveBasicItem(TacticsItems item)
    {
        if (Item == item)
        {
            Item = TacticsItems.None;
            return true;
        }
        if (item == Attachment)
        {
            // Removing the attachment also resets Uses, so a newly fitted silencer starts unworn.
            Attachment = TacticsItems.None;
            Uses = 0;
            return true;
        }
        TacticsItems ammunitionItem = Item.GetAmmunitionItem();
        if (item == ammunitionItem)
        {
            Bullets = 0;
            return true;
        }
        return false;
    }

    public void ClearItem()
    {
        Item = TacticsItems.None;
        Bullets = 0;
        Attachment = TacticsItems.None;
        Uses = 0;
    }

    public int CompareTo(object obj)
    {
        // Objects that are not a TacticsItem compare as equal.
        if (!(obj is TacticsItem))
        {
            return 0;
        }
        TacticsItem tacticsItem = obj as TacticsItem;
        return Item.GetOrder().CompareTo(tacticsItem.Item.GetOrder());
    }

    int IComparable<TacticsItem>.CompareTo(TacticsItem item)
    {
        return Item.GetOrder().CompareTo(item.Item.GetOrder());
    }
    #endregion
}
