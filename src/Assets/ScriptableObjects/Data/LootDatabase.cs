/*
 * Serves loot entries and their assets. Static helpers build sprite and localization keys from an
 * item id, the lazily loaded singleton holds the item array, and post-processing warns about
 * entries whose id has no matching loot asset.
 */
using System.Collections.Generic;
using UnityEngine;

public class LootDatabase : BaseDatabase<LootDatabase, LootData>
{
    private const string AssetName = "LootDatabase";
    private const string MenuName = "This is the Police/Data/Loot Database...";
    private static LootDatabase instance;

    public static Sprite GetImage(string id)
    {
        return GameAssetBundleManager.Load<Sprite>(AssetCategory.Loots, id);
    }

    public static string GetName(string id)
    {
        return TextDatabase.Localize(id + "_NAME");
    }

    public static Sprite GetItemImage(string id, bool toBuy)
    {
        // The key adds a prefix and a buy or sell suffix to the id: for id "X", toBuy true loads
        // "TACTICSITEM_X_BUY" and false loads "TACTICSITEM_X_SELL".
        return GameAssetBundleManager.Load<Sprite>(AssetCategory.Loots, "TACTICSITEM_" + id + (toBuy ? "_BUY" : "_SELL"));
    }

    public static string GetRandomId()
    {
        List<string> ids = new List<string>();
        for (int i = 0; i < Instance.Items.Length; i++)
        {
            ids.Add(Instance.Items[i].Id);
        }

        return ids.GetRandomItem();
    }

    /// <summary>
    /// Scans the items in order and returns the first match, so a later entry with the same id is
    /// ignored; an unknown id yields 0 rather than an error.
    /// </summary>
    public int GetSellPrice(string id)
    {
        for (int i = 0; i < Items.Length; i++)
        {
            LootData item = Items[i];
            if (item.Id == id)
            {
                return item.SellPrice;
            }
        }

        return 0;
    }

    public static LootDatabase Instance
    {
        get
        {
            // The asset is loaded on first access and cached in the static field for every later
            // call.
            if (instance == null)
            {
                instance = DataAssetManager.LoadOrCreateDataAsset<LootDatabase>(AssetName);
            }
            return instance;
        }
    }

    protected override void DoPostProcess()
    {
        for (int i = 0; i < Items.Length; i++)
        {
            LootData data = Items[i];

            var asset = GameAssetBundleManager.HasAsset(AssetCategory.Loots, data.Id);
            // A missing asset only logs a warning, and the entry stays in Items.
            if (!asset)
            {
                Debug.LogWarning("There is no loot file with the name: " + data.Id);
            }
        }
    }
}

[System.Serializable]
public class LootData : BaseData
{
    public int SellPrice;

    protected override void LoadFromJson(LitJson.JsonData data)
    {
        data.TryGetValue("price", out this.SellPrice);
    }
}
