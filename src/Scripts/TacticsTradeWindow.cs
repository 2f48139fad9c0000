using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A two-cop trade screen that shows each cop's weapons, regular items and special items in fixed
/// slots and moves items between the two lists. Show stores both cops and the callback, opens the
/// window and fills every slot from the cops' item lists. Each click or drop reports two slots. It
/// then either swaps the items or gives one to the other cop, edits cop1.Items and cop2.Items
/// directly, rebuilds all slots and marks the trade as changed. On close, empty entries are purged,
/// both cops re-run SetupWeapons, and the callback receives whether anything changed.
/// </summary>
public class TacticsTradeWindow : BaseWindowSingleton<TacticsTradeWindow>
{
	[Space]
	[SerializeField] public UnityEngine.UI.Image Portrait1;
	[SerializeField] public UnityEngine.UI.Image Portrait2;
	[SerializeField] private UnityEngine.UI.Button TradeButton;
	[SerializeField] public UIGroupNavigation GridGroup;
	
	[Space]
	[SerializeField] private TacticsTradeItem BigWeapon1;
	[SerializeField] private TacticsTradeItem SmallWeapon1;
	[SerializeField] public List<TacticsTradeItem> Items1;
	[SerializeField] public List<TacticsTradeItem> SpecialItems1;
	
	[Space]
	[SerializeField] private TacticsTradeItem BigWeapon2;
	[SerializeField] private TacticsTradeItem SmallWeapon2;
	[SerializeField] public List<TacticsTradeItem> Items2;
	[SerializeField] public List<TacticsTradeItem> SpecialItems2;
	
	[Space]
	[SerializeField] private Material GrayscaleMaterial;

	private System.Action<bool> callback;
	private Cop cop1;
	private Cop cop2;
	/// <summary>
	/// Reset after Initialize in Show, and set by every successful move. It is reported to the
	/// callback on close.
	/// </summary>
	private bool itemsChanged;
	
	public void Show(Cop leftCop, Cop rightCop, System.Action<bool> callback)
	{
		InputManager.CurrentMapCategory = InputMapCategories.Default;
		this.callback = callback;
		cop1 = leftCop;
		cop2 = rightCop;
		Open();
		Initialize();
		itemsChanged = false;
	}

	private void Initialize()
	{
		Portrait1.sprite = cop1.EmployeeData.PortraitBig;
		SetPortraitInjuryOrDeath(Portrait1, cop1);
		Portrait2.sprite = cop2.EmployeeData.PortraitBig;
		SetPortraitInjuryOrDeath(Portrait2, cop2);
		
		InitializeLists();

		GridGroup.SelectFirstItem();
		UpdateTradeButton();
	}

	private void SetPortraitInjuryOrDeath(Image Portrait, Cop cop)
	{
		// A cop counts as healthy only while alive with zero bloodloss turns left. Dead cops get
		// the grayscale material, bleeding cops get the injured tint, and all others are shown
		// plain.
		var isHealthy = cop.BloodlossTurnsTillDeath == 0 && !cop.IsDead;
		if (cop.IsDead)
		{
			Portrait.color = Color.white;
			Portrait.material = GrayscaleMaterial;
		}
		else if (!isHealthy)
		{
			Portrait.color = EmployeeDatabase.Instance.PortraitColorInjured ;
			Portrait.material = null;
		}
		else
		{
			Portrait.color = Color.white;
			Portrait.material = null;
		}
	}

	private void InitializeLists()
	{
		// Both lists are sorted in place before filling, so the cops' own item order changes too.
		// Every move rebuilds all of the slots this way.
		cop1.Items.Sort();
		InitializeWeapons(cop1.Items, BigWeapon1, SmallWeapon1);
		InitializeItems(cop1.Items, Items1);
		InitializeSpecialItems(cop1.Items, SpecialItems1);
		cop2.Items.Sort();
		InitializeWeapons(cop2.Items, BigWeapon2, SmallWeapon2);
		InitializeItems(cop2.Items, Items2);
		InitializeSpecialItems(cop2.Items, SpecialItems2);
	}

	private void InitializeWeapons(List<TacticsItem> copItems, TacticsTradeItem bigWeaponSlot, TacticsTradeItem smallWeaponSlot)
	{
		// A Glock takes priority over a Revolver, and a Rifle over a Shotgun. A null result leaves
		// the slot empty.
		var item = copItems.GetItem(TacticsItems.Glock);
		if (item == null)
		{
			item = copItems.GetItem(TacticsItems.Revolver);
		}
		smallWeaponSlot.Initialize(item, OnSmallWeaponClicked);
		
		item = copItems.GetItem(TacticsItems.Rifle);
		if (item == null)
		{
			item = copItems.GetItem(TacticsItems.Shotgun);
		}
		bigWeaponSlot.Initialize(item, OnBigWeaponClicked);
	}

	private void InitializeItems(List<TacticsItem> copItems, List<TacticsTradeItem> itemSlots)
	{
		// Clear all slots
		foreach (var slot in itemSlots)
		{
			slot.ClearItem();
		}

		// Determine number of usable slots
		var numSlots = itemSlots.Count;
		if (!GameManager.State.Inventory.BoughtExtraInventory)
		{
			// Without the extra inventory, slots 3 to 5 are locked and only the first three are
			// filled.
			for (int i = 3; i < 6; i++)
			{
				itemSlots[i].Lock();
			}

			numSlots = 3;
		}
		
		// Update item count: one slot per non-stackable item, stackable items share a slot
		var currentSlot = 0;
		foreach (var item in copItems)
		{
			// Armor, firearms and special items are skipped here, because they have their own
			// slots.
			if (!item.Item.IsArmor() && !item.Item.IsFirearm() && !item.Item.IsSpecialItem())
			{
				if (item.Item.IsStackable())
				{
					var stackSlot = -1;
					// Example: two of the same stackable item use one slot. The first copy takes
					// the next free slot, and the second raises that slot's Count by one. Items
					// beyond the usable slots are not shown.
					for (int i = 0; i < numSlots; i++)
					{
						if (itemSlots[i].Item != null && itemSlots[i].Item.Item == item.Item)
						{
							stackSlot = i;
							break;
						}
					}

					if (stackSlot != -1)
					{
						itemSlots[stackSlot].Count += 1;
					}
					else if (currentSlot < numSlots)
					{
						itemSlots[currentSlot].Initialize(item, OnItemClicked);
						currentSlot++;
					}
				}
				else if (currentSlot < numSlots)
				{
					itemSlots[currentSlot].Initialize(item, OnItemClicked);
					currentSlot++;
				}
			}
		}
	}

	private void InitializeSpecialItems(List<TacticsItem> copItems, List<TacticsTradeItem> itemSlots)
	{
		// Clear all slots
		foreach (var slot in itemSlots)
		{
			slot.ClearItem();
		}

		// Only initialize specials
		var currentSlot = 0;
		foreach (var item in copItems)
		{
			// Special items fill the slots in list order until the slots run out.
			if (item.Item.IsSpecialItem() && currentSlot < itemSlots.Count)
			{
				itemSlots[currentSlot].Initialize(item, OnSpecialItemClicked);
				currentSlot++;
			}
		}
	}

	private bool HasFreeSlots(TacticsTradeItem[] items)
	{
		foreach (var item in items)
		{
			if (item.Item == null && !item.IsLocked)
			{
				return true;
			}
		}
		return false;
	}

	private void UpdateTradeButton()
	{
		TradeButton.interactable = true;
	}
	
	public void OnYes()
	{
		Close();
	}

	protected override void OnClose()
	{
		// Removes null entries and None items from both lists before weapons are set up again from
		// the final lists.
		cop1.Items.RemoveAll(i => i == null || i.Item == TacticsItems.None);
		cop2.Items.RemoveAll(i => i == null || i.Item == TacticsItems.None);
		cop1.SetupWeapons();
		cop2.SetupWeapons();
		
		// The callback is cleared before it is invoked, so it runs once per Show even if the
		// callback opens the window again.
		var tempCallback = callback;
		if (tempCallback != null)
		{
			callback = null;
			tempCallback(itemsChanged);
		}
	}

	private void OnSmallWeaponClicked(TacticsTradeItem slot, TacticsTradeItem otherSlot)
	{
		// Weapon slots always swap with their counterpart, no matter which side was clicked or
		// which slot was passed in.
		SwitchItems(SmallWeapon1, SmallWeapon2);
	}

	private void OnBigWeaponClicked(TacticsTradeItem slot, TacticsTradeItem otherSlot)
	{
		SwitchItems(BigWeapon1, BigWeapon2);
	}

	private void OnItemClicked(TacticsTradeItem slot, TacticsTradeItem otherSlot)
	{
		if (otherSlot != null)
		{
			// The pair is ordered so that the left cop's slot comes first, as SwitchItems
			// requires.
			if (Items1.Contains(slot))
			{
				SwitchItems(slot, otherSlot);
			}
			else
			{
				SwitchItems(otherSlot, slot);
			}
		}
		else
		{
			GiveItemToOtherCop(slot);
		}
	}

	private void OnSpecialItemClicked(TacticsTradeItem slot, TacticsTradeItem otherSlot)
	{
		if (otherSlot != null)
		{
			if (SpecialItems1.Contains(slot))
			{
				SwitchItems(slot, otherSlot);
			}
			else
			{
				SwitchItems(otherSlot, slot);
			}
		}
		else
		{
			GiveItemToOtherCop(slot);
		}
	}

	private void GiveItemToOtherCop(TacticsTradeItem slot)
	{
		if (slot.Item == null)
		{
			return;
		}

		var item = slot.Item;
		var isSpecialItem = slot.Item.Item.IsSpecialItem();
		
		// Two special slots, otherwise six or three regular slots depending on the bought
		// inventory upgrade.
		var totalSlots = isSpecialItem ? 2 : GameManager.State.Inventory.BoughtExtraInventory ? 6 : 3;
		if (cop1.Items.Contains(item))
		{
			// A transfer needs a free slot on the receiving side, or a stackable item the receiver
			// already holds. Example: without the upgrade, a receiver with three slots in use
			// fails the 3 < 3 test and can only take a stackable item it already has.
			if ((isSpecialItem ? cop2.Items.GetSpecialItemCount() : cop2.Items.GetItemSlotCount()) < totalSlots
				|| (item.Item.IsStackable() && cop2.Items.Contains(item.Item)))
			{
				cop1.Items.Remove(item);
				cop2.Items.Add(item);
				InitializeLists();
				itemsChanged = true;
			}
		}
		else
		{
			if ((isSpecialItem ? cop1.Items.GetSpecialItemCount() : cop1.Items.GetItemSlotCount()) < totalSlots
			    || (item.Item.IsStackable() && cop1.Items.Contains(item.Item)))
			{
				cop2.Items.Remove(item);
				cop1.Items.Add(item);
				InitializeLists();
				itemsChanged = true;
			}
		}
		
		GridGroup.SetDirty();
	}

	private void SwitchItems(TacticsTradeItem slot1, TacticsTradeItem slot2)
	{
		if (slot1.Item == null && slot2.Item == null)
		{
			return;
		}

		var item1 = slot1.Item;
		var item2 = slot2.Item;

		// The first slot is treated as cop1's and the second as cop2's. If both items belong to
		// the same cop, nothing moves.
		if (item1 != null && item2 != null && cop1.Items.Contains(item1) == cop1.Items.Contains(item2))
		{
			return;
		}
		
		if (item1 != null)
		{
			cop1.Items.Remove(item1);
			cop2.Items.Add(item1);
		}

		if (item2 != null)
		{
			cop2.Items.Remove(item2);
			cop1.Items.Add(item2);
		}
		
		InitializeLists();
		GridGroup.SetDirty();
		itemsChanged = true;
	}
}
