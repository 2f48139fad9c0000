/*
 * Builds the list of items a selected cop can take: everything in shared storage, plus the basic
 * items held by every other employee. Items are sorted into gun, armor and other grids. Stackable
 * storage items collapse into one counted button, while items owned by another cop get their own
 * button tagged with that owner. Clicking a button tries to move the item into the cop's inventory
 * panel, asking for confirmation first when another cop owns it. On success the item leaves
 * storage or its owner, and the button goes back to a pool for reuse instead of being destroyed.
 * Initialize must run before any click, because it sets the inventory panel the transfer relies
 * on.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CopDetailedInfoStoragePanel : MonoBehaviour, IDropHandler
{
    [SerializeField]
    private StorageItemButton ItemTemplate;

    [SerializeField]
    private ScrollRect Scroll;

    [SerializeField]
    private ItemsAnimatedGrid GunsAnimatedGrid;

    [SerializeField]
    private ItemsAnimatedGrid ArmorAnimatedGrid;

    [SerializeField]
    private ItemsAnimatedGrid ItemsAnimatedGrid;

    [SerializeField]
    private GameObject GunsRoot;

    [SerializeField]
    private GameObject ArmorRoot;

    [SerializeField]
    private GameObject ItemsRoot;

    [SerializeField]
    private GameObject NoItemsMessage;

    /// <summary>
    /// Buttons currently handed out; ClearItems moves all of them into buttonsPool.
    /// </summary>
    private List<StorageItemButton> buttons = new List<StorageItemButton>();

    private List<StorageItemButton> buttonsPool = new List<StorageItemButton>();

    /// <summary>
    /// One button per stackable item kind that comes from storage (no owner); the button's Count
    /// holds how many of that kind are stacked.
    /// </summary>
    private Dictionary<TacticsItems, StorageItemButton> stackableItems = new Dictionary<TacticsItems, StorageItemButton>();

    private CopDetailedInfoInventoryPanel inventoryPanel;

    public void Initialize(CopDetailedInfoInventoryPanel inventory, List<Employee> units, Employee selectedCop)
    {
        // Returns the previous cop's buttons to the pool and empties the grids and the stack map
        // before rebuilding.
        ClearItems();
        inventoryPanel = inventory;
        foreach (TacticsItems item in GameManager.State.Inventory.Items)
        {
            // Storage items have no owner, and removedFromCop is false, so they are not animated
            // and not re-added to the inventory.
            AddItem(new TacticsItem(item), null, false);
        }
        // One list is passed to GetBasicItems for every item, and whatever it holds after each
        // call is added as separate owned buttons.
        List<TacticsItems> list = new List<TacticsItems>();
        foreach (Employee unit in units)
        {
            // The selected cop's own items are left out of the storage panel.
            if (unit.Equals(selectedCop))
            {
                continue;
            }
            foreach (TacticsItem item2 in unit.Items)
            {
                item2.GetBasicItems(list);
                foreach (TacticsItems item3 in list)
                {
                    AddItem(new TacticsItem(item3), unit, false);
                }
            }
        }
        // Hides empty sections and shows the no-items message when all three grids are empty.
        UpdateItemLists();
        // 1 is the top of a ScrollRect, so the list opens scrolled to the start.
        Scroll.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// With removedFromCop true, the insert is animated and the item's kind is appended to the
    /// storage inventory.
    /// </summary>
    public void AddItem(TacticsItem item, Employee owner, bool removedFromCop)
    {
        bool isFirearm = item.Item.IsFirearm();
        bool isArmor = item.Item.IsArmor();
        // Firearm is tested before armor, so an item reporting both goes to the guns grid.
        ItemsAnimatedGrid grid = (isFirearm ? GunsAnimatedGrid : (isArmor ? ArmorAnimatedGrid : ItemsAnimatedGrid));
        (isFirearm ? GunsRoot : (isArmor ? ArmorRoot : ItemsRoot)).SetActive(value: true);
        // Only ownerless items stack; owned items stay separate so each can later be removed from
        // its specific owner.
        if (owner == null && item.Item.IsStackable())
        {
            AddStackableButton(item, grid, removedFromCop);
        }
        else
        {
            StorageItemButton itemButton = GetNewButton();
            itemButton.Initialize(item, owner, delegate
            {
                AddItemToCop(grid, itemButton);
            });
            grid.AddItem(itemButton, removedFromCop);
        }
        if (removedFromCop)
        {
            GameManager.State.Inventory.Items.Add(item.Item);
        }
    }

    private StorageItemButton GetNewButton()
    {
        StorageItemButton storageItemButton;
        // A pooled entry that pops as null falls through to Instantiate.
        if (buttonsPool.Count > 0 && (storageItemButton = buttonsPool.PopItem()) != null)
        {
            storageItemButton.gameObject.SetActive(value: true);
        }
        else
        {
            storageItemButton = UnityEngine.Object.Instantiate(ItemTemplate);
        }
        // Every button given out is recorded here, so ClearItems can pool it later.
        buttons.Add(storageItemButton);
        return storageItemButton;
    }

    /// <summary>
    /// The first item of a kind creates a button and registers it; each later one only increments
    /// Count. Storage holding the same stackable kind three times gives one button whose Count was
    /// incremented twice.
    /// </summary>
    private void AddStackableButton(TacticsItem item, ItemsAnimatedGrid grid, bool animate)
    {
        if (!stackableItems.TryGetValue(item.Item, out var value))
        {
            value = GetNewButton();
            value.Initialize(item, null, delegate
            {
                AddItemToCop(grid, value);
            });
            stackableItems[item.Item] = value;
            grid.AddItem(value, animate);
        }
        else
        {
            value.Count++;
        }
    }

    /// <summary>
    /// An owned item returns false at once, because the transfer happens later in the confirmation
    /// callback. A storage item is moved immediately, and one entry of its kind leaves the storage
    /// inventory.
    /// </summary>
    private bool AddItemToCop(ItemsAnimatedGrid grid, StorageItemButton button)
    {
        if (button.Owner != null)
        {
            OtherCopItemConfirmationWindow.Instance.ShowCop(button.Owner, delegate(bool accepted)
            {
                if (accepted && TryToAddItemToCop(grid, button))
                {
                    // The owner loses the item only if the player accepted and the cop's inventory
                    // took it.
                    RemoveItemFromOwner(button.Owner, button.Item);
                }
            });
            return false;
        }
        bool added = TryToAddItemToCop(grid, button);
        if (added)
        {
            GameManager.State.Inventory.Items.Remove(button.Item.Item);
        }
        return added;
    }

    private void RemoveItemFromOwner(Employee owner, TacticsItem item)
    {
        // Removal is by item kind (item.Item), not by the TacticsItem instance on the button.
        owner.Items.Remove(item.Item);
    }

    private bool TryToAddItemToCop(ItemsAnimatedGrid grid, StorageItemButton button)
    {
        // If the inventory panel refuses the item, nothing changes and false is returned.
        if (inventoryPanel.AddItem(button.Item.Item))
        {
            if (button.Owner == null && button.Item.Item.IsStackable())
            {
                // A stack of 2 drops to 1 and keeps its button. At 1, the map entry is removed as
                // well, so the next item of that kind creates a fresh button.
                if (button.Count > 1)
                {
                    button.Count--;
                }
                else
                {
                    stackableItems.Remove(button.Item.Item);
                    RemoveButton(grid, button);
                }
            }
            else
            {
                RemoveButton(grid, button);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// The button leaves the active list at once, but it is pooled, deactivated and the sections
    /// refreshed only after its hide animation ends. As a result, a section disappears after its
    /// last button fades.
    /// </summary>
    private void RemoveButton(ItemsAnimatedGrid grid, StorageItemButton button)
    {
        buttons.Remove(button);
        button.HideButton(delegate
        {
            buttonsPool.Add(button);
            button.gameObject.SetActive(value: false);
            UpdateItemLists();
        });
        grid.RemoveItem(button, animate: true);
    }

    private void UpdateItemLists()
    {
        GunsRoot.SetActive(GunsAnimatedGrid.Count > 0);
        ItemsRoot.SetActive(ItemsAnimatedGrid.Count > 0);
        ArmorRoot.SetActive(ArmorAnimatedGrid.Count > 0);
        NoItemsMessage.SetActive(GunsAnimatedGrid.Count == 0 && ItemsAnimatedGrid.Count == 0 && ArmorAnimatedGrid.Count == 0);
    }

    private void ClearItems()
    {
        foreach (StorageItemButton button in buttons)
        {
            buttonsPool.Add(button);
        }
        // Every pooled button is hidden, including ones that were already in the pool.
        foreach (StorageItemButton item in buttonsPool)
        {
            item.Visible = false;
            item.gameObject.SetActive(value: false);
        }
        GunsAnimatedGrid.Clear();
        ArmorAnimatedGrid.Clear();
        ItemsAnimatedGrid.Clear();
        buttons.Clear();
        stackableItems.Clear();
    }

    /// <summary>
    /// A drop on the panel background is handed to DragDropIcon with this panel as the target.
    /// </summary>
    void IDropHandler.OnDrop(PointerEventData eventData)
    {
        DragDropIcon.OnDrop(base.gameObject);
    }
}
