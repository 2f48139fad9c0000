/*
 * A sell-side shop card that also shows the employee who owns the item. It shows or hides the item
 * tooltip both on pointer hover and on UI selection.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShopSellItem : ShopItem, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
	[SerializeField]
	private GameObject CopRoot;

	[SerializeField]
	private Image Portrait;

	[SerializeField]
	private TextMeshProUGUI Surname;

	public Employee Owner
	{
		get;
		private set;
	}

	public void Initialize(TacticsItem item, Employee owner, Action onSelectionChanged)
	{
		// The base initializer runs first, and since this card is not a ShopBuyItem it gets the
		// sell price.
		Initialize(item, onSelectionChanged);
		Owner = owner;
		// The owner section appears only when there is an owner; ShopSellPanel passes null for
		// shared-inventory items.
		CopRoot.SetActive(owner != null);
		if (owner != null)
		{
			Portrait.sprite = owner.Portrait;
			Surname.text = owner.Surname;
		}
	}

	public override void Initialize(string lootId, Action onSelectionChanged)
	{
		base.Initialize(lootId, onSelectionChanged);
		CopRoot.SetActive(value: false);
	}

	void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
	{
		ShowTooltipInternal();
	}

	void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
	{
		HideTooltipInternal();
	}

	void ISelectHandler.OnSelect(BaseEventData eventData)
	{
		ShowTooltipInternal();
	}

	void IDeselectHandler.OnDeselect(BaseEventData eventData)
	{
		HideTooltipInternal();
	}

	private void ShowTooltipInternal()
	{
		// Loot cards have no Item, so they never get a tooltip, while hiding runs whatever the
		// card holds.
		if (Item != null && ItemToolTip.Instance != null)
		{
			ItemToolTip.Instance.ShowShopItem(base.transform, Item.Item.ToString());
		}
	}

	private void HideTooltipInternal()
	{
		if (ItemToolTip.Instance != null)
		{
			ItemToolTip.Instance.HideShopItem();
		}
	}
}
