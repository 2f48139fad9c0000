/*
 * Buy tab of the shop. Initialize rebuilds the item grid from the game's shop list, and
 * OnDoTransaction charges the total and moves bought items into the inventory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShopBuyPanel : ShopPanel
{
    [SerializeField]
    private TradeAnimatedGrid ItemGrid;

    [SerializeField]
    private GameObject NothingToBuy;

    /// <summary>
    /// A purchase is allowed when the total does not exceed the money, so a total of 100 with 100
    /// money passes.
    /// </summary>
    protected override bool CanDoTransaction
    {
        get { return TotalPrice <= GameManager.State.Money; }
    }

    public void Initialize()
    {
        ClearItems();

        ItemGrid.gameObject.SetActive(true);
        ItemGrid.Clear();

        // The extra inventory offer is listed first until it has been bought.
        if (!GameManager.State.Inventory.BoughtExtraInventory)
        {
            AddExtraInventory(ItemGrid);
        }

        // Sorts the game state's shop list in place, so the grid follows item order.
        GameManager.State.Shop.Items.Sort(TacticsItemsExtensions.ItemOrderComparer);
        foreach (TacticsItems item in GameManager.State.Shop.Items)
        {
            AddItem(new TacticsItem() { Item = item }, null, ItemGrid);
        }

        DirtyNavigation();

        NothingToBuy.SetActive(ItemGrid.VisibleCount == 0);
    }

    protected override void OnDoTransaction(List<ShopItem> items)
    {
        StartCoroutine(ItemGrid.ShowVisible(() => { }));

        SoundEffectManager.PlaySound("SpendMoney");

        // Money is charged once for the whole selection. Extra inventory sets its flag and
        // achievement, and other items move from the shop list into the inventory.
        GameManager.State.Money -= TotalPrice;
        foreach (ShopItem shopItem in items)
        {
            if (shopItem.IsExtraInventory)
            {
                AchievementsManager.UnlockAchievement(Achievements.DeepPockets);
                GameManager.State.Inventory.BoughtExtraInventory = true;
            }
            else
            {
                GameManager.State.Inventory.Items.Add(shopItem.Item.Item);
                GameManager.State.Shop.Items.Remove(shopItem.Item.Item);
            }
        }

        NothingToBuy.SetActive(ItemGrid.VisibleCount == 0);

        // Emptying the grid by buying everything unlocks RainingMoney.
        if (ItemGrid.VisibleCount == 0)
        {
            AchievementsManager.UnlockAchievement(Achievements.RainingMoney);
        }
    }
}
