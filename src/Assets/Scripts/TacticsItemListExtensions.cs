/*
 * Extension helpers for inventories held as List<TacticsItem> and List<TacticsItems>: counting,
 * lookup, copying and slot counting. Remove can take an item either as an entry's base item or out
 * of another entry as its attachment or ammunition. Removing a base item splits the entry's
 * remaining basic items back into the list as new entries. Two static scratch lists are shared by
 * all calls.
 */
using System;
using System.Collections.Generic;

public static class TacticsItemListExtensions
{
    #region Fields
    /// <summary>
    /// Scratch lists reused between calls: slotCountList is cleared before and after use, and
    /// GetBasicItems clears tempList each time it fills it.
    /// </summary>
    private static List<TacticsItems> slotCountList = new List<TacticsItems>();
    private static List<TacticsItems> tempList = new List<TacticsItems>();
    #endregion

    #region Methods
    public static int GetItemCount(this List<TacticsItem> list, TacticsItems item)
    {
        int count = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Item == item)
            {
                count++;
            }
        }
        return count;
    }

    public static int GetItemCount(this List<TacticsItems> list, TacticsItems item)
    {
        int count = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] == item)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Returns the index-th matching entry, counting from 0, or null when there are fewer matches.
    /// </summary>
    public static TacticsItem GetItemOfIndex(this List<TacticsItem> list, TacticsItems item, int index)
    {
        int matchIndex = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Item == item)
            {
                if (matchIndex == index)
                {
                    return list[i];
                }
                matchIndex++;
            }
        }
        return null;
    }

    /// <summary>
    /// Counts inventory slots for ordinary items only, so armour, firearms and special items take
    /// no slot here. Each non-stackable entry takes its own slot, while a stackable type takes one
    /// slot however many entries it has. Two entries of one stackable type plus two of a
    /// non-stackable type give 3.
    /// </summary>
    public static int GetItemSlotCount(this List<TacticsItem> list)
    {
        slotCountList.Clear();
        foreach (TacticsItem tacticsItem in list)
        {
            if (!tacticsItem.Item.IsArmor() && !tacticsItem.Item.IsFirearm() && !tacticsItem.Item.IsSpecialItem())
            {
                if (!tacticsItem.Item.IsStackable() || !slotCountList.Contains(tacticsItem.Item))
                {
                    slotCountList.Add(tacticsItem.Item);
                }
            }
        }
        int count = slotCountList.Count;
        slotCountList.Clear();
        return count;
    }

    public static int GetSpecialItemCount(this List<TacticsItem> list)
    {
        int count = 0;
        foreach (TacticsItem tacticsItem in list)
        {
            if (tacticsItem.Item.IsSpecialItem())
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Appends every entry's basic items to items without clearing it first, then empties the
    /// source list.
    /// </summary>
    public static void MoveAllBasicItemsToAnother(this List<TacticsItem> list, List<TacticsItems> items)
    {
        foreach (TacticsItem tacticsItem in list)
        {
            tacticsItem.GetBasicItems(tempList);
            items.AddRange(tempList);
        }
        list.Clear();
    }

    public static bool Remove(this List<TacticsItem> list, TacticsItems item, bool preferAttachedItem = false)
    {
        // preferAttachedItem decides which lookup runs first: an attachment or ammunition held by
        // another entry, or an entry whose base item matches. The other lookup runs only if the
        // first finds nothing.
        if (preferAttachedItem)
        {
            bool removed = RemoveAttachedItem(list, item);
            if (!removed)
            {
                removed = RemoveRootItem(list, item);
            }
            return removed;
        }
        else
        {
            bool removed = RemoveRootItem(list, item);
            if (!removed)
            {
                removed = RemoveAttachedItem(list, item);
            }
            return removed;
        }
    }

    /// <summary>
    /// Searches from the end, so the last matching entry is removed. Its other basic items are
    /// added back as new entries; for example, a rifle with a full clip and a scope leaves separate
    /// RifleBullet and RifleScope entries.
    /// </summary>
    private static bool RemoveRootItem(List<TacticsItem> list, TacticsItems item)
    {
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (list[i].Item == item)
            {
                list[i].GetBasicItems(tempList);
                tempList.Remove(item);
                list[i].ClearItem();
                list.RemoveAt(i);
                list.AddRange(tempList);
                return true;
            }
        }
        return false;
    }

    private static bool RemoveAttachedItem(List<TacticsItem> list, TacticsItems item)
    {
        for (int i = 0; i < list.Count; i++)
        {
            // Entries whose base item is the searched item are skipped, so this only takes the
            // item out of another entry's attachment or full ammunition. The first such entry from
            // the start is used.
            if (list[i].Item != item && list[i].ContainsBasicItem(item))
            {
                list[i].RemoveBasicItem(item);
                if (list[i].Item == TacticsItems.None)
                {
                    list.RemoveAt(i);
                }
                return true;
            }
        }
        return false;
    }

    public static bool Contains(this List<TacticsItem> list, TacticsItems item)
    {
        bool result = false;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Item == item)
            {
                result = true;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Entries are compared by reference, since TacticsItem does not override Equals, so two lists
    /// of separate copies with the same contents do not match.
    /// </summary>
    public static bool HasSameItems(this List<TacticsItem> x, List<TacticsItem> y)
    {
        if (x.Count != y.Count)
        {
            return false;
        }
        foreach (TacticsItem tacticsItem in x)
        {
            if (!y.Contains(tacticsItem))
            {
                return false;
            }
        }
        foreach (TacticsItem tacticsItem2 in y)
        {
            if (!x.Contains(tacticsItem2))
            {
                return false;
            }
        }
        return true;
    }

    public static TacticsItem GetItem(this List<TacticsItem> list, TacticsItems item)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Item == item)
            {
                return list[i];
            }
        }
        return null;
    }

    public static void AddRange(this List<TacticsItem> list, List<TacticsItems> items)
    {
        for (int i = 0; i < items.Count; i++)
        {
            // Each item becomes a new entry with only Item set; this Add resolves to the extension
            // below.
            list.Add(items[i]);
        }
    }

    public static void Add(this List<TacticsItem> list, TacticsItems item)
    {
        TacticsItem tacticsItem = new TacticsItem();
        tacticsItem.Item = item;
        list.Add(tacticsItem);
    }

    /// <summary>
    /// Makes a deep copy: dest is cleared and filled with new TacticsItem instances, so later
    /// changes to either list's entries leave the other alone. CopyFrom does the same in the other
    /// direction.
    /// </summary>
    public static void CopyTo(this List<TacticsItem> list, List<TacticsItem> dest)
    {
        dest.Clear();
        for (int i = 0; i < list.Count; i++)
        {
            TacticsItem item = new TacticsItem(list[i]);
            dest.Add(item);
        }
    }

    public static void CopyFrom(this List<TacticsItem> list, List<TacticsItem> source)
    {
        list.Clear();
        for (int i = 0; i < source.Count; i++)
        {
            TacticsItem item = new TacticsItem(source[i]);
            list.Add(item);
        }
    }

    public static bool IsAttachment(this TacticsItems item)
    {
        if (item == TacticsItems.RifleScope)
        {
            return true;
        }
        if (item == TacticsItems.Silencer)
        {
            return true;
        }
        return false;
    }

    public static bool CanAcceptAttachment(this TacticsItems item, TacticsItems attachment)
    {
        // Only a Glock takes a Silencer and only a Rifle takes a RifleScope.
        switch (item)
        {
            case TacticsItems.Glock:
                return attachment == TacticsItems.Silencer;
            case TacticsItems.Rifle:
                return attachment == TacticsItems.RifleScope;
            default:
                return false;
        }
    }

    public static TacticsItems GetAmmunitionItem(this TacticsItems item)
    {
        // Throws for any item other than the four firearms listed.
        switch (item)
        {
            case TacticsItems.Revolver:
                return TacticsItems.RevolverClip;
            case TacticsItems.Rifle:
                return TacticsItems.RifleBullet;
            case TacticsItems.Shotgun:
                return TacticsItems.ShotgunBullet;
            case TacticsItems.Glock:
                return TacticsItems.GlockClip;
            default:
                throw new Exception("Invalid item: " + item);
        }
    }
    #endregion
}
