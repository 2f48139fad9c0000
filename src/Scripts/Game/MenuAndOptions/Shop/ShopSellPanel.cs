/*
 * Sell side of the shop, rebuilt on each show. ItemGrid is filled from every employee's items,
 * split into basic items, plus the shared inventory, and LootGrid from the owned loot. Selling
 * credits the total and removes each sold thing from game state. It then animates the grids closed
 * over the sold cards and, for totals at or above the threshold, offers the money share window.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopSellPanel : ShopPanel
{
	[SerializeField]
	private TradeAnimatedGrid ItemGrid;

	[SerializeField]
	private TradeAnimatedGrid LootGrid;

	[SerializeField]
	private GameObject LootSeparator;

	[SerializeField]
	private GameObject NothingToSell;

	public bool HasThingsToSell => LootGrid.Count > 0 || ItemGrid.Count > 0;

	public void Initialize()
	{
		ClearItems();
		ItemGrid.gameObject.SetActive(value: true);
		ItemGrid.Clear();
		List<TacticsItems> list = new List<TacticsItems>();
		foreach (Employee employee in GameManager.State.Employees.Employees)
		{
			foreach (TacticsItem item in employee.Items)
			{
				// One card is added per basic item that GetBasicItems puts in list, each with the
				// employee as its owner.
				item.GetBasicItems(list);
				foreach (TacticsItems item2 in list)
				{
					AddSellItem(new TacticsItem(item2), employee, ItemGrid);
				}
			}
		}
		foreach (TacticsItems item3 in GameManager.State.Inventory.Items)
		{
			AddSellItem(new TacticsItem(item3), null, ItemGrid);
		}
		ItemGrid.gameObject.SetActive(ItemGrid.Count > 0);
		// Only the item grid is sorted; loot keeps the order of GameManager.State.Loot.
		ItemGrid.SortItems();
		LootGrid.gameObject.SetActive(value: true);
		LootGrid.Clear();
		foreach (string item4 in GameManager.State.Loot)
		{
			AddLoot(item4, LootGrid);
		}
		LootGrid.gameObject.SetActive(LootGrid.Count > 0);
		LootSeparator.SetActive(LootGrid.Count > 0 && ItemGrid.Count > 0);
		NothingToSell.SetActive(LootGrid.Count == 0 && ItemGrid.Count == 0);
		DirtyNavigation();
	}

	protected override void OnShow()
	{
		Initialize();
	}

	protected override void OnDoTransaction(List<ShopItem> items)
	{
		StartCoroutine(ItemGrid.ShowVisible(delegate
		{
		}));
		StartCoroutine(LootGrid.ShowVisible(delegate
		{
		}));
		GameManager.State.Money += base.TotalPrice;
		SoundEffectManager.PlaySound("SpendMoney");
		// The total is captured in locals because DoTransaction zeroes TotalPrice right after this
		// method returns.
		bool offerMoneyShare = base.TotalPrice >= GameParametersDatabase.Instance.MoneyShareThreshold;
		int price = base.TotalPrice;
		foreach (ShopItem item in items)
		{
			ShopSellItem shopSellItem = item as ShopSellItem;
			if (item.Item != null)
			{
				if (shopSellItem.Owner != null)
				{
					shopSellItem.Owner.Items.Remove(item.Item.Item, false);
				}
				else
				{
					GameManager.State.Inventory.Items.Remove(item.Item.Item);
				}
			}
			else
			{
				GameManager.State.Loot.Remove(item.LootId);
			}
		}
		// VisibleCount is used because sold cards stay in the grids, hidden, until ShowVisible
		// finishes.
		LootSeparator.SetActive(LootGrid.VisibleCount > 0 && ItemGrid.VisibleCount > 0);
		if (offerMoneyShare)
		{
			BaseWindowSingleton<MoneyShareWindow>.Instance.Show(price, delegate(int choice)
			{
				// Prices depend on StreetCred, so a share choice that changed it reprices both
				// panels after the change window.
				if (GameManager.State.MoneyShareStreetCredChange != 0)
				{
					BaseWindowSingleton<TacticsStreetCredWindow>.Instance.ShowSpecificChange(delegate
					{
						BaseWindowSingleton<ShopWindow>.Instance.UpdatePrices();
					});
				}
			});
		}
	}
}
