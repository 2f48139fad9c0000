/*
 * Slot button in a cop's inventory that takes drops and lights up when a compatible storage item
 * is dragged over it. CanAcceptItem decides compatibility. A filled slot accepts only more of the
 * same stackable kind, ammunition for a firearm with no bullets, or a fitting attachment when none
 * is mounted. An empty slot accepts by its category.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CopItemButton : BaseItemButton, IDropHandler
{
    public Color RedColor = Color.red;

    public Color GreenColor = Color.green;

    [SerializeField]
    protected InventorySlotAcceptedItems AcceptedItems;

    /// <summary>
    /// Animator trigger hashes are computed once and shared by all instances.
    /// </summary>
    protected static int HighlightedHash = Animator.StringToHash("Highlighted");

    private static int NormalHash = Animator.StringToHash("Normal");

    private static int DisabledHash = Animator.StringToHash("Disabled");

    void IDropHandler.OnDrop(PointerEventData eventData)
    {
        // Locked slots and slots of category None ignore drops; the rest go to DragDropIcon with
        // this slot as the target.
        if (!IsLocked && AcceptedItems != InventorySlotAcceptedItems.None)
        {
            DragDropIcon.OnDrop(base.gameObject);
        }
    }

    protected override void OnPointerEnter()
    {
        // Highlights only while a storage button is being dragged and this slot can take its item.
        if (DragDropIcon.DraggingObject != null)
        {
            StorageItemButton component = DragDropIcon.DraggingObject.GetComponent<StorageItemButton>();
            if (component != null && CanAcceptItem(component.Item.Item))
            {
                Animator.SetTrigger(HighlightedHash);
            }
        }
    }

    protected override void OnPointerExit()
    {
        // On exit the state follows interactability: Normal when interactable, Disabled otherwise.
        if (Button.interactable)
        {
            Animator.SetTrigger(NormalHash);
        }
        else
        {
            Animator.SetTrigger(DisabledHash);
        }
    }

    public virtual bool CanAcceptItem(TacticsItems item)
    {
        if (IsLocked)
        {
            return false;
        }
        if (!IsEmpty)
        {
            if (item.IsStackable() && Item.Item == item)
            {
                return true;
            }
            if (Item.Item.IsFirearm())
            {
                // Ammunition is accepted only into a firearm whose Bullets count is exactly 0.
                if (Item.Item.GetAmmunitionItem() == item && Item.Bullets == 0)
                {
                    return true;
                }
                if (Item.Item.CanAcceptAttachment(item) && Item.Attachment == TacticsItems.None)
                {
                    return true;
                }
            }
            return false;
        }
        // Empty-slot rules by category: a Glock fits a SmallWeapons slot but not a BigWeapons one.
        if (AcceptedItems == InventorySlotAcceptedItems.BigWeapons)
        {
            if (item == TacticsItems.Rifle || item == TacticsItems.Shotgun)
            {
                return true;
            }
        }
        if (AcceptedItems == InventorySlotAcceptedItems.SmallWeapons)
        {
            if (item == TacticsItems.Revolver || item == TacticsItems.Glock)
            {
                return true;
            }
        }
        if (AcceptedItems == InventorySlotAcceptedItems.Helmet && item == TacticsItems.Helmet)
        {
            return true;
        }
        if (AcceptedItems == InventorySlotAcceptedItems.BodyArmor && item == TacticsItems.BodyArmor)
        {
            return true;
        }
        if (AcceptedItems == InventorySlotAcceptedItems.Specials && item.IsSpecialItem())
        {
            return true;
        }
        // AllOther takes anything that is not a firearm, armor or special item.
        if (AcceptedItems == InventorySlotAcceptedItems.AllOther && !item.IsFirearm() && !item.IsArmor() && !item.IsSpecialItem())
        {
            return true;
        }
        return false;
    }
}
