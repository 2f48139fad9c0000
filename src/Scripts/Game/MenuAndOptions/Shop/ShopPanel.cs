/*
 * Base for one side of the shop. It keeps its cards in items, recycles removed cards through pool,
 * and totals the price of cards that are both selected and visible. Subclasses call ClearItems,
 * then the Add methods, and override OnShow, OnDoTransaction and CanDoTransaction. Each card
 * reports selection changes to OnSelectionChanged, and DoTransaction hides the selected cards and
 * hands them to OnDoTransaction.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopPanel : SimpleFocusGroup
{
	[SerializeField]
	private ShopItem ItemTemplate;

	[SerializeField]
	private Button ShopButton;

	[SerializeField]
	private TextMeshProUGUI TotalPriceText;

	[SerializeField]
	private Animator Animator;

	[SerializeField]
	private UIGroupNavigation Navigation;

	/// <summary>
	/// Reused by every DoTransaction and cleared at its start, so OnDoTransaction should not keep a
	/// reference to the list.
	/// </summary>
	private List<ShopItem> transactionItems = new List<ShopItem>();

	private List<ShopItem> items = new List<ShopItem>();

	private List<ShopItem> pool = new List<ShopItem>();

	public int TotalPrice
	{
		get;
		private set;
	}

	public bool IsVisible
	{
		get;
		private set;
	}

	protected virtual bool CanDoTransaction => true;

	public void Show()
	{
		Animator.SetBool("IsVisible", value: true);
		IsVisible = true;
		IsActive = true;
		// The button stays disabled until a selection produces a positive total.
		ShopButton.interactable = false;
		foreach (ShopItem item in items)
		{
			item.IsSelected = false;
		}
		Navigation.SetDirty();
		Navigation.SelectedChildIndex = 0;
		OnShow();
	}

	public void Hide()
	{
		Animator.SetBool("IsVisible", value: false);
		IsVisible = false;
		IsActive = false;
	}

	public void UpdatePrices()
	{
		foreach (ShopItem item in items)
		{
			item.UpdatePrice();
		}
	}

	public void DoTransaction()
	{
		transactionItems.Clear();
		for (int i = 0; i < items.Count; i++)
		{
			// Cards hidden by an earlier transaction stay in items until the grid animation
			// removes them, so the visibility check keeps them from being sold again.
			if (items[i].IsSelected && items[i].IsVisible)
			{
				items[i].IsVisible = false;
				transactionItems.Add(items[i]);
			}
		}
		ShopButton.interactable = false;
		OnDoTransaction(transactionItems);
		// Reset only after OnDoTransaction, so overrides still read the sold total from
		// TotalPrice.
		TotalPrice = 0;
		TotalPriceText.text = "$0";
		DirtyNavigation();
	}

	protected void DirtyNavigation()
	{
		Navigation.SetDirty();
		// A second SetDirty is scheduled through CoroutineScheduler with 1f, so navigation is
		// rebuilt again after the cards have moved.
		CoroutineScheduler.Invoke(delegate
		{
			Navigation.SetDirty();
		}, 1f);
	}

	protected virtual void OnShow()
	{
	}

	protected void AddExtraInventory(TradeAnimatedGrid grid)
	{
		AddItem(grid, inventoryExtender: true).InitializeExtraInventory(OnSelectionChanged);
	}

	protected void AddItem(TacticsItem item, Employee owner, TradeAnimatedGrid grid)
	{
		AddItem(grid).Initialize(item, OnSelectionChanged);
	}

	protected void AddSellItem(TacticsItem item, Employee owner, TradeAnimatedGrid grid)
	{
		(AddItem(grid) as ShopSellItem).Initialize(item, owner, OnSelectionChanged);
	}

	protected void AddLoot(string lootId, TradeAnimatedGrid grid)
	{
		LootData lootData = LootDatabase.Instance[lootId];
		if (lootData != null)
		{
			AddItem(grid).Initialize(lootId, OnSelectionChanged);
		}
		else
		{
			Debug.LogError("There is no loot with this ID in DB: " + lootId);
		}
	}

	private ShopItem AddItem(TradeAnimatedGrid grid, bool inventoryExtender = false)
	{
		// A pooled card is reused when one is available; otherwise the template is instantiated.
		// For AddSellItem the template must therefore be a ShopSellItem, or its as-cast yields
		// null.
		ShopItem shopItem = pool.PopItem();
		if (shopItem == null)
		{
			shopItem = UnityEngine.Object.Instantiate(ItemTemplate);
		}
		shopItem.gameObject.SetActive(value: true);
		// Set before grid.AddItem, because the grid reads NumCells, which depends on this flag, to
		// size the card.
		shopItem.IsExtraInventory = inventoryExtender;
		shopItem.IsVisible = true;
		grid.AddItem(shopItem);
		items.Add(shopItem);
		return shopItem;
	}

	protected void ClearItems()
	{
		for (int i = 0; i < items.Count; i++)
		{
			items[i].gameObject.SetActive(value: false);
			// Cleared so a pooled extender comes back as a single-cell card.
			items[i].IsExtraInventory = false;
		}
		pool.AddRange(items);
		items.Clear();
		TotalPrice = 0;
		TotalPriceText.text = GameUtilities.FormatMoney(TotalPrice);
	}

	protected virtual void OnDoTransaction(List<ShopItem> items)
	{
	}

	private void OnSelectionChanged()
	{
		TotalPrice = 0;
		for (int i = 0; i < items.Count; i++)
		{
			// Example: selected visible cards priced 100 and 250 give 350. The button is enabled
			// only if CanDoTransaction also holds, and the total turns red when it does not.
			if (items[i].IsSelected && items[i].IsVisible)
			{
				TotalPrice += items[i].Price;
			}
		}
		ShopButton.interactable = (TotalPrice > 0 && CanDoTransaction);
		TotalPriceText.text = GameUtilities.FormatMoney(TotalPrice);
		TotalPriceText.color = (CanDoTransaction ? Color.white : Color.red);
		ShowSelectionTutorial();
	}

	private void ShowSelectionTutorial()
	{
		// Shown only on the first selection change ever, and the flag is saved before the window
		// opens.
		if (!GameSettings.Current.Tutorial.Shop2Tutorial)
		{
			GameSettings.Current.Tutorial.Shop2Tutorial = true;
			GameSettings.Current.Save();
			BaseWindowSingleton<TutorialWithPictureWindow>.Instance.ShowSingle("Tutorial_Shop1", "Tutorial_Shop1", null);
		}
	}

	private void OnDisable()
	{
		IsVisible = false;
	}
}
