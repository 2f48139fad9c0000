/*
 * Holds the shop's current stock and the day it was built for. InitializeForDay rebuilds the stock
 * once per calendar day from ShopDatabase. Buy and sell prices come from GetAdjustedPrice, which
 * scales a base price by a percentage chosen by the player's street cred. Selling applies a
 * further cut that grows as street cred falls.
 */
using System;
using System.Collections.Generic;

public class Shop
{
    public List<TacticsItems> Items { get; set; } = new List<TacticsItems>();
    public int InitializedDay { get; set; }

    public void InitializeForDay(int day, GameDifficulties difficulty)
    {
        // Guards against rebuilding stock twice for the same day.
        if (InitializedDay == day)
            return;

        InitializedDay = day;
        var data = ShopDatabase.Instance.GetShopItemsForDay(day);

        // Day 1 only appends the fixed items. Later days first churn the existing stock.
        if (day > 1)
        {
            // Remove randomly up to 10 items
            for (var i = 0; i < 10; i++)
            {
                // Stops early when fewer than 10 items remain.
                if (Items.Count <= 0)
                    break;

                Items.PopRandomItem();
            }

            // Add random items
            var randomItemCount = data.ItemsToAddRandolmy.Count / 2;
            if (difficulty == GameDifficulties.Hard)
                randomItemCount -= 3;

            // Draws from a copy so the database pool stays intact, and each pool entry can be
            // drawn at most once per day.
            var itemsToAdd = new List<TacticsItems>(data.ItemsToAddRandolmy);
            for (var i = 0; i < randomItemCount; i++)
                Items.Add(itemsToAdd.PopRandomItem());
        }

        // The fixed items for the day are always appended after the random ones.
        Items.AddRange(data.Items);
    }

    public int GetBuyPrice(int basePrice)
    {
        return GetAdjustedPrice(basePrice);
    }

    /// <summary>
    /// Tiers on street cred. At 6 or more the adjusted price is paid in full. From 0 to 5 it pays
    /// 75%, from -5 to -1 one fifth, and below -5 one twentieth, all with integer truncation. For
    /// example, an adjusted price of 100 sells for 75 at cred 3, 20 at cred -3 and 5 at cred -8.
    /// </summary>
    public int GetSellPrice(int basePrice)
    {
        var cred = GameManager.State.StreetCred;
        var price = GetAdjustedPrice(basePrice);

        if (cred >= 6)
            return price;

        if (cred >= 0)
            return price * 75 / 100;

        if (cred >= -5)
            return price / 5;

        return price / 20;
    }

    /// <summary>
    /// Street cred from -10 to 10 selects a percentage parameter. For example, base 200 with a
    /// parameter of 110 gives 220. Any cred outside that range returns the base price unchanged.
    /// </summary>
    private int GetAdjustedPrice(int basePrice)
    {
        switch (GameManager.State.StreetCred)
        {
            case -10: return basePrice * GameParametersDatabase.Instance.PriceCredMinus10 / 100;
            case -9: return basePrice * GameParametersDatabase.Instance.PriceCredMinus09 / 100;
            case -8: return basePrice * GameParametersDatabase.Instance.PriceCredMinus08 / 100;
            case -7: return basePrice * GameParametersDatabase.Instance.PriceCredMinus07 / 100;
            case -6: return basePrice * GameParametersDatabase.Instance.PriceCredMinus06 / 100;
            case -5: return basePrice * GameParametersDatabase.Instance.PriceCredMinus05 / 100;
            case -4: return basePrice * GameParametersDatabase.Instance.PriceCredMinus04 / 100;
            case -3: return basePrice * GameParametersDatabase.Instance.PriceCredMinus03 / 100;
            case -2: return basePrice * GameParametersDatabase.Instance.PriceCredMinus02 / 100;
            case -1: return basePrice * GameParametersDatabase.Instance.PriceCredMinus01 / 100;
            case 0: return basePrice * GameParametersDatabase.Instance.PriceCredZero / 100;
            case 1: return basePrice * GameParametersDatabase.Instance.PriceCredPlus01 / 100;
            case 2: return basePrice * GameParametersDatabase.Instance.PriceCredPlus02 / 100;
            case 3: return basePrice * GameParametersDatabase.Instance.PriceCredPlus03 / 100;
            case 4: return basePrice * GameParametersDatabase.Instance.PriceCredPlus04 / 100;
            case 5: return basePrice * GameParametersDatabase.Instance.PriceCredPlus05 / 100;
            case 6: return basePrice * GameParametersDatabase.Instance.PriceCredPlus06 / 100;
            case 7: return basePrice * GameParametersDatabase.Instance.PriceCredPlus07 / 100;
            case 8: return basePrice * GameParametersDatabase.Instance.PriceCredPlus08 / 100;
            case 9: return basePrice * GameParametersDatabase.Instance.PriceCredPlus09 / 100;
            case 10: return basePrice * GameParametersDatabase.Instance.PriceCredPlus10 / 100;
        }

        return basePrice;
    }
}
