/*
 * Defines each day's shop stock from sheet rows. Each ShopData row reads numbered "item" columns
 * into its fixed stock. Rows other than the three special ids also fill a separate list of random
 * candidates. The lazily loaded ShopDatabase then picks a row by day through an index offset.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class ShopDatabase : BaseDatabase<ShopDatabase, ShopData>
{
    public const string PlayerInventoryId = "PlayerInventory";
    public const string AssistedModeId = "AssistMode";
    public const string IntialShopId = "November1";

    private const string AssetName = "ShopDatabase";
    private const string MenuName = "This is the Police/Data/Shop Database...";
    private static ShopDatabase instance;

    public static ShopDatabase Instance
    {
        get
        {
            if (instance == null)
            {
                instance = DataAssetManager.LoadOrCreateDataAsset<ShopDatabase>(AssetName);
            }

            return instance;
        }
    }

    public ShopData GetShopItemsForDay(int day)
    {
        // Day 0 reads the second entry and the last reachable day is Items.Length - 2; a day
        // outside that range throws IndexOutOfRangeException.
        return Items[day + 1];
    }
}

[System.Serializable]
public class ShopData : BaseData
{
    public List<TacticsItems> Items = new List<TacticsItems>();
    public List<TacticsItems> ItemsToAddRandolmy = new List<TacticsItems>();

    protected override void LoadFromJson(JsonData data)
    {
        // The player inventory, initial shop and assisted-mode rows read all columns item1 to
        // item34 into Items and get no random pool.
        if (this.Id == ShopDatabase.PlayerInventoryId || this.Id == ShopDatabase.IntialShopId || this.Id == ShopDatabase.AssistedModeId)
        {
            for (int i = 1; i <= 34; i++)
            {
                TacticsItems item = this.GetItem(data, i);
                if (item != TacticsItems.None)
                {
                    this.Items.Add(item);
                }
            }
        }
        else
        {
            for (int i = 1; i <= 14; i++)
            {
                TacticsItems item = this.GetItem(data, i);
                if (item != TacticsItems.None)
                {
                    this.Items.Add(item);
                }
            }

            // Column 15 is read by neither loop: items 1 to 14 are fixed stock and items 16 to 34
            // form the random pool.
            for (int i = 16; i <= 34; i++)
            {
                TacticsItems item = this.GetItem(data, i);
                if (item != TacticsItems.None)
                {
                    this.ItemsToAddRandolmy.Add(item);
                }
            }
        }
    }

    private TacticsItems GetItem(JsonData data, int index)
    {
        TacticsItems itemIndex = TacticsItems.None;
        TryParseEnum<TacticsItems>(data, "item" + index, out itemIndex);
        return itemIndex;
    }
}
