/*
 * Lists the items collected during a tactics mission as rows that can't be selected. With no
 * items, the callback runs at once and the window never opens. Otherwise the rows are built after
 * Open and destroyed in OnClose, before the callback runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class TacticsCollectedItemsWindow : BaseWindowSingleton<TacticsCollectedItemsWindow>
{
	[SerializeField]
	private Transform ItemGrid;
	[SerializeField]
	private ShopSellItem ItemTemplate;

	private System.Action closeCallback;
	private List<ShopItem> items = new List<ShopItem>();

	public void Show(System.Action callback)
	{
		if (GameManager.State.Tactics.CollectedItems.Count == 0) // autoskip the item window if there aren't any items
		{
			callback();
			return;
		}

		this.closeCallback = callback;
		base.Open();

		foreach (TacticsItems i in GameManager.State.Tactics.CollectedItems)
		{
			AddItem(i);
		}
	}

	protected override void OnClose()
	{
		foreach (ShopItem i in items)
		{
			Destroy(i.gameObject);
		}
		items.Clear();

		closeCallback();
	}

	private void AddItem(TacticsItems i)
	{
		ShopSellItem item = Instantiate(ItemTemplate, ItemGrid);
		item.gameObject.SetActive(true);

		// Rows are for display only: they get no selection callbacks and selection is turned off.
		item.Initialize(new TacticsItem(i), null, null);
		item.CanBeSelected = false;

		items.Add(item);
	}
}
