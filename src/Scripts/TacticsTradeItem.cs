/*
 * A single slot in the trade window that carries one cop item, shows its cooldown, and decides
 * what a drag may drop into it. Initialize takes a callback with two slots. A plain click reports
 * (this, null), and a drop onto a slot that accepts the item reports either (this, null) for
 * stackable items or (this, target) otherwise. The window uses the pair to choose between giving
 * an item away and swapping two items.
 */
using System;
using UnityEngine;

public class TacticsTradeItem : CopItemButton
{
	[SerializeField] private GameObject CoolDownRoot;
	[SerializeField] private TMPro.TextMeshProUGUI CoolDownCount;

	private System.Action<TacticsTradeItem, TacticsTradeItem> clickOrDragCallback;
	private int cooldown = -1;
	/// <summary>
	/// The setter ignores repeated values and returns before storing anything when no CoolDownRoot
	/// is assigned. A value of zero or less hides the badge.
	/// </summary>
	public int CoolDown
	{
		get
		{
			return cooldown;
		}
		set
		{
			if (cooldown == value || CoolDownRoot == null)
			{
				return;
			}
			
			cooldown = value;
			if (cooldown <= 0)
			{
				CoolDownRoot.SetActive(false);
				return;
			}
			
			CoolDownRoot.SetActive(true);
			CoolDownCount.text = GameUtilities.ShortNumberToString(cooldown);
		}
	}

	protected override bool DragBasicElement { get { return false; } }

	public void Initialize(TacticsItem item, System.Action<TacticsTradeItem, TacticsTradeItem> clickOrDragCallback)
	{
		this.clickOrDragCallback = clickOrDragCallback;
		// The base click handler is wrapped so that a click always reports this slot with a null
		// partner.
		Initialize(item, null, i => clickOrDragCallback.Invoke(this, null));
		// An empty slot keeps whatever cooldown it had before.
		if (item != null)
		{
			CoolDown = item.CoolDown;
		}
	}

	public override bool CanAcceptItem(TacticsItems item)
	{
		// These rules apply only to an occupied slot. An empty slot defers to the base rules.
		if (!IsEmpty)
		{
			// Stackable items need to match
			if (item.IsStackable() && Item.Item == item)
			{
				return true;
			}

			// Special case: Weapon slots
			if (AcceptedItems == InventorySlotAcceptedItems.BigWeapons)
			{
				if (item == TacticsItems.Rifle || item == TacticsItems.Shotgun)
				{
					return true;
				}
				return false;
			}
			else if (AcceptedItems == InventorySlotAcceptedItems.SmallWeapons)
			{
				if (item == TacticsItems.Glock || item == TacticsItems.Revolver)
				{
					return true;
				}
				return false;
			}
			
			// Items of the same kind (special or regular) can replace each other
			if (item.IsSpecialItem() && Item.Item.IsSpecialItem())
			{
				return true;
			}
			
			if (!item.IsSpecialItem() && ! Item.Item.IsSpecialItem())
			{
				return true;
			}
			
			return false;
		}
		return base.CanAcceptItem(item);
	}

	protected override void OnPointerEnter()
	{
		// The slot is highlighted only while a trade slot is being dragged and this slot accepts
		// the dragged item.
		if (DragDropIcon.DraggingObject != null)
		{
			var dragItem = DragDropIcon.DraggingObject.GetComponent<TacticsTradeItem>();
			if (dragItem != null && CanAcceptItem(dragItem.Item.Item))
			{
				Animator.SetTrigger(HighlightedHash);
			}
		}
	}

	protected override void OnDrop(GameObject dropTarget)
	{
		var item = dropTarget.GetComponent<TacticsTradeItem>();
		if (item != null)
		{
			// The check is made on the drop target, against the item carried by the slot being
			// dragged.
			if (item.CanAcceptItem(Item.Item))
			{
				// Special case: Stackable
				if (Item.Item.IsStackable())
				{
					clickOrDragCallback?.Invoke(this, null);
				}
				else
				{
					clickOrDragCallback?.Invoke(this, item);
				}
			}
		}
	}
}
