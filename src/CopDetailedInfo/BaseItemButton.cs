/*
 * Shows one TacticsItem as a clickable, draggable inventory cell, with its icon, stack count,
 * loaded or empty-gun marker, owner tint, lock state and a tooltip on hover or selection.
 * Initialize fills the cell, ClearItem empties it, and UpdateButton refreshes it after the item
 * was changed elsewhere. A drag starts DragDropIcon and takes the dragged part out of the cell's
 * display: one stack unit, one basic part, or the whole cell. When the drag ends, by a drop
 * callback or by releasing the mouse, RestoreVisualsAfterDrop puts the display back. Only after
 * that can OnDrop hand the button to the click callback, so the owning panel moves the item.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;

public class BaseItemButton : RingCursorInteractible, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, ISelectHandler, IDeselectHandler
{
    /// <summary>
    /// Animator parameter hashes are computed once: Size takes 1 or 2 and Visible drives the show
    /// and hide animation.
    /// </summary>
    private static readonly int SizeHash = Animator.StringToHash("Size");
    private static readonly int VisibleHash = Animator.StringToHash("Visible");

    [SerializeField]
    protected Button Button;

    [SerializeField]
    protected Animator Animator;

    [SerializeField]
    private Image Icon;

    [SerializeField]
    public Image LockIcon;

    [SerializeField]
    public Image Border;

    [SerializeField]
    private Color DifferentOwnerColor = Color.red;

    /// <summary>
    /// Set by Initialize and invoked with this button on click and on some drops, so the owning
    /// panel decides what moving the item means; ClearItem sets it back to null.
    /// </summary>
    private Action<BaseItemButton> clickCallback;

    public TacticsItem Item { get; private set; }

    public int Size { get; private set; }

    public bool IsEmpty
    {
        // A cell counts as empty with no item, a None item, or a count of zero; ClearItem relies
        // on the zero count.
        get { return Item == null || Item.Item == TacticsItems.None || Count == 0; }
    }

    private bool disabled;
    public bool Disabled
    {
        get { return disabled; }
        set
        {
            disabled = value;
            // Equal values mean the button is out of step with the new state, so interactable is
            // written only when it has to change.
            if (Button.interactable == disabled)
            {
                Button.interactable = !disabled;
            }
        }
    }

    public bool IsLocked { get; private set; }

    private bool visible;
    public bool Visible
    {
        get { return visible; }
        set
        {
            if (visible == value)
            {
                return;
            }

            visible = value;
            Animator.SetBool(VisibleHash, visible);
        }
    }

    public Employee Owner { get; private set; }

    [SerializeField]
    private TextMeshProUGUI CountText;
    /// <summary>
    /// Starts at -1 so that the first assignment of any real count, such as the 1 from Initialize,
    /// passes the equality check and updates the label.
    /// </summary>
    private int count = -1;
    public int Count
    {
        get { return count; }
        set
        {
            if (count == value)
            {
                return;
            }

            count = value;

            // A count of 0 or 1 hides the label; a stack of 1200, for example, shows
            // ShortNumberToString(1200).
            if (count <= 1)
            {
                CountText.enabled = false;
            }
            else
            {
                CountText.enabled = true;
                CountText.text = GameUtilities.ShortNumberToString(count);
            }
        }
    }

    [SerializeField]
    private Image LoadedIcon;
    [SerializeField]
    private Image NotLoadedIcon;

    /// <summary>
    /// Subclasses return false to drag the whole item with its own sprite instead of its first
    /// removable basic part.
    /// </summary>
    virtual protected bool DragBasicElement
    {
        get
        {
            return true;
        }
    }

    public void Initialize(TacticsItem item, Employee owner, Action<BaseItemButton> clickCallback)
    {
        this.clickCallback = clickCallback;
        // ClearItem also nulls clickCallback, so the callback stored just above is dropped for a
        // null item.
        if (item == null)
        {
            ClearItem();
            return;
        }

        Item = item;
        Count = 1;
        Owner = owner;
        Size = item.Item.OccupiesOneCell() ? 1 : 2;
        Animator.SetInteger(SizeHash, Size);
        Visible = true;
        // Count is 1 at this point, so the button is disabled only when item.Item is None.
        Disabled = IsEmpty;

        var color = owner == null ? Color.white : DifferentOwnerColor;

        if (Border != null)
        {
            Border.color = color;
        }
        Icon.color = owner == null ? Color.white : DifferentOwnerColor;

        if (LoadedIcon != null)
        {
            // CopItemButton colors its loaded and not-loaded markers with its own green and red;
            // other buttons use the owner tint.
            if (this is CopItemButton)
            {
                LoadedIcon.color = (this as CopItemButton).GreenColor;
            }
            else
            {
                LoadedIcon.color = color;
            }
        }
        if (NotLoadedIcon != null)
        {
            if (this is CopItemButton)
            {
                NotLoadedIcon.color = (this as CopItemButton).RedColor;
            }
            else
            {
                NotLoadedIcon.color = color;
            }
        }

        UpdateIcon();
    }

    /// <summary>
    /// Hides the item icon, shows the lock icon, greys the border and blocks clicks; ClearItem
    /// resets IsLocked and hides the lock icon again.
    /// </summary>
    public void Lock()
    {
        IsLocked = true;
        LockIcon.enabled = true;
        Icon.enabled = false;
        Border.color = Color.gray;
        if (Button != null)
        {
            Button.interactable = false;
        }
        Button.interactable = false;
    }

    private bool mouseOver;
    private bool dragging;

    public void OnClick()
    {
        // Clicks are ignored while empty, hidden or dragging, so releasing a drag is not also
        // taken as a click.
        if (IsEmpty || !visible || dragging)
        {
            return;
        }
        
        clickCallback?.Invoke(this);

        // Clearing the selection triggers OnDeselect, which hides the tooltip.
        EventSystem.current.SetSelectedGameObject(null);
    }

    private void UpdateIcon()
    {
        Icon.sprite = IsEmpty ? null : Item.Icon;
        Icon.enabled = !IsEmpty;

        if (LoadedIcon != null)
        {
            // Firearms show the loaded marker with Bullets above 0 and the not-loaded marker at
            // exactly 0; other items show neither.
            LoadedIcon.gameObject.SetActive(!IsEmpty && Item.Item.IsFirearm() && Item.Bullets > 0);
        }
        if (NotLoadedIcon != null)
        {
            NotLoadedIcon.gameObject.SetActive(!IsEmpty && Item.Item.IsFirearm() && Item.Bullets == 0);
        }
    }

    public void ClearItem()
    {
        IsLocked = false;

        if (Border != null)
        {
            Border.color = Color.white;
        }

        if (LockIcon != null)
        {
            LockIcon.enabled = false;
        }
        Item = null;
        Disabled = IsEmpty;
        clickCallback = null;
        CountText.enabled = false;
        // Written to the field rather than the setter, so the label is hidden explicitly on the
        // line above, and the next Count = 1 still differs and refreshes it.
        count = 0;
        UpdateIcon();
    }

    public void UpdateButton()
    {
        // Used after the item was changed from outside, for example ammunition loaded or a stack
        // reduced; an item that is now empty gets a full clear.
        if (IsEmpty)
        {
            ClearItem();
        }
        else
        {
            UpdateIcon();
        }

        UpdateTooltip();
    }

    public void HideButton(Action removeCallback)
    {
        Visible = false;
        
        if (removeCallback != null)
        {
            // The remove callback runs 0.5 seconds after the hide starts, through
            // CoroutineScheduler.
            CoroutineScheduler.Invoke(removeCallback, 0.5f);
        }
        
        UpdateTooltip();
    }

    private void UpdateTooltip()
    {
        if (IsEmpty || !gameObject.activeInHierarchy || !visible)
        {
            HideTooltipInternal();
            return;
        }

        // The tooltip is shown again only while the pointer or the selection is on the cell.
        if (mouseOver)
        {
            ShowTooltipInternal();
        }
    }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor; it takes Button from
    /// this object and Icon from the first child.
    /// </summary>
    private void Reset()
    {
        var button = base.GetComponent<Button>();
        Button = button;

        var icon = base.transform.GetChild(0).GetComponent<Image>();
        Icon = icon;
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        mouseOver = true;
        ShowTooltipInternal();
        OnPointerEnter();
    }

    virtual protected void OnPointerEnter()
    {
        
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        mouseOver = false;
        HideTooltipInternal();
        OnPointerExit();
    }

    virtual protected void OnPointerExit()
    {

    }

    void ISelectHandler.OnSelect(BaseEventData eventData)
    {
        // Selection sets the same flag as the pointer, so UpdateTooltip also restores the tooltip
        // for a selected cell.
        mouseOver = true;
        ShowTooltipInternal();
       
    }

    void IDeselectHandler.OnDeselect(BaseEventData eventData)
    {
        mouseOver = false;
        HideTooltipInternal();
    }

    private void ShowTooltipInternal()
    {
        if (Item != null && ItemToolTip.Instance != null)
        {
            // Null for non-firearms, otherwise whether the clip holds bullets; Owner?.Id passes
            // null for an unowned item.
            bool? bulletsInClipOrNull = null;
            if (Item.Item.IsFirearm())
            {
                bulletsInClipOrNull = Item.Bullets > 0;
            }
            ItemToolTip.Instance.ShowItem(transform, Item.Item.ToString(), Owner?.Id, bulletsInClipOrNull);
        }
    }

    private void HideTooltipInternal()
    {
        if (ItemToolTip.Instance != null)
        {
            ItemToolTip.Instance.Hide(transform);
        }
    }

    private void OnDisable()
    {
        mouseOver = false;
        // Writes the field, not the property, so the next Visible = true after re-enabling passes
        // the equality check and sets the animator again.
        visible = false;
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        if (IsEmpty)
        {
            return;
        }

        if (eventData.enterEventCamera == null) // fix for cursor not using mounserPointer
        {
            return;
        }

        if (dragging)
        {
            return;
        }
        dragging = true;

        // With DragBasicElement the drag shows the action icon of the part that would come off
        // first; otherwise it shows the item's own sprite.
        if (DragBasicElement)
        {
            var subIcon = TacticsDatabase.GetActionIcon(Item.GetFirstBasicItemToRemove().GetAction());
            DragDropIcon.BeginDrag(gameObject, Icon, subIcon, eventData.enterEventCamera, OnDropInternal);
        }
        else
        {
            DragDropIcon.BeginDrag(gameObject, Icon, Icon.sprite, eventData.enterEventCamera, OnDropInternal);
        }
       
        UpdateVisualsForDragging();
    }

    void Update()
    {
        DropIfNotHolding();
    }

    private void DropIfNotHolding()
    {
        if (!dragging)
        {
            return;
        }

        // If the button was released while dragging, an end-drag event at the mouse position is
        // built and sent, so a drag without an EndDrag event still ends.
        if (!Input.GetMouseButton(0))
        {
            var data = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
            data.position = Input.mousePosition;
            (this as IEndDragHandler).OnEndDrag(data);
        }
    }

    /// <summary>
    /// Makes sure the display is changed once per drag and restored only if it was changed.
    /// </summary>
    private bool updatedForDraggin;
    /// <summary>
    /// The basic part taken off Item for the drag, or None when the whole cell was hidden instead.
    /// </summary>
    private TacticsItems removedItemForDragging;

    private void UpdateVisualsForDragging()
    {
        if (updatedForDraggin)
        {
            return;
        }
        updatedForDraggin = true;

        if (Item.Item.IsStackable())
        {
            // One unit leaves the stack: 3 becomes 2, and 1 becomes 0, which also hides the cell.
            Count--;
            if (count == 0)
            {
                Visible = false;
            }
        }
        else // keep 1
        {
            var removedItem = Item.GetFirstBasicItemToRemove();
            // If the first removable part is the item itself, or the whole item is dragged, the
            // cell is hidden; otherwise that part is stripped so the cell shows the item without
            // it.
            if (removedItem == Item.Item || !DragBasicElement)
            {
                removedItemForDragging = TacticsItems.None;
                Visible = false;
            }
            else
            {
                removedItemForDragging = removedItem;
                Item.RemoveBasicItem(removedItem);
                UpdateIcon();
            }
        }
    }

    private void RestoreVisualsAfterDrop()
    {
        if (!updatedForDraggin)
        {
            return;
        }
        updatedForDraggin = false;

        // Reverses UpdateVisualsForDragging: the stack unit comes back, stripped ammunition is
        // reloaded, or the stripped attachment is set again.
        Visible = true;
        if (Item.Item.IsStackable())
        {
            Count++;
        }
        else
        {
            if (removedItemForDragging != TacticsItems.None)
            {
                if (removedItemForDragging.IsAmmunition())
                {
                    Item.LoadAmmunition();
                }
                else
                {
                    Item.Attachment = removedItemForDragging;
                }
            }
            UpdateIcon();
        }

        removedItemForDragging = TacticsItems.None;
    }

    private void OnDropInternal(GameObject dropTarget)
    {
        // The display is restored before OnDrop, so the callback sees the item as it was before
        // the drag.
        RestoreVisualsAfterDrop();
        OnDrop(dropTarget);
    }

    virtual protected void OnDrop(GameObject dropTarget)
    {
        var item = dropTarget.GetComponent<CopItemButton>();
        // A storage button dropped on a cop cell that accepts the item, or a cop button dropped on
        // the storage panel, invokes the callback; other drops only restore the display.
        if (item != null && item.CanAcceptItem(Item.Item) && this is StorageItemButton)
        {
            clickCallback?.Invoke(this);
        }
        
        var storage = dropTarget.GetComponent<CopDetailedInfoStoragePanel>();
        if (storage != null && this is CopItemButton)
        {
            clickCallback?.Invoke(this);
        }
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        if (!dragging)
        {
            return;
        }
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        if (!dragging)
        {
            return;
        }
        // Cleared before restoring, so a second end, from the Update poll and the event system,
        // returns early.
        dragging = false;
        
        RestoreVisualsAfterDrop();
       
        DragDropIcon.EndDrag();
    }
}
