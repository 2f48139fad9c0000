/*
 * A generic inventory slot that shows one item's icon, stack count, cooldown and loaded or empty
 * firearm badge. It also shows the shared item tooltip on hover or selection. Initialize fills the
 * slot, Clear empties it, and Lock greys it out and disables its button. Initialize with null
 * falls through to Clear. Every optional part (border, button, lock icon, cooldown, loaded badges)
 * is checked for null, so the component works with any subset of them assigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TradeableItem : UIListItem, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    [SerializeField] public Image Border;
    [SerializeField] public Image Icon;
    [SerializeField] public Image LockIcon;
    [SerializeField] public TextMeshProUGUI CountText;
    [SerializeField] private GameObject CoolDownRoot;
    [SerializeField] private TextMeshProUGUI CoolDownCount;
    [SerializeField] private Image LoadedIcon;
    [SerializeField] private Image NotLoadedIcon;
    
    /// <summary>
    /// Set by Initialize and cleared by Clear. Lock leaves it untouched.
    /// </summary>
    public TacticsItem Item { get; private set; }
    public bool IsLocked { get; private set; }

    private int count = -1;
    /// <summary>
    /// Repeated values are ignored, and nothing is stored when no CountText is assigned. Counts of
    /// 1 or less hide the text. For example, 3 shows the short number form of 3.
    /// </summary>
    public int Count
    {
        get
        {
            return count;
        }
        set
        {
            if (count == value || CountText == null)
            {
                return;
            }

            count = value;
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

    protected override void Reset()
    {
        base.Reset();
        // Requires a child object named Icon with an Image on it.
        Icon = transform.Find("Icon").GetComponent<Image>();
    }

    public void Initialize(TacticsItem item)
    {
        if (item == null)
        {
            Clear();
            return;
        }
        
        IsLocked = false;
        if (Border != null)
        {
            Border.color = Color.white;
        }
        if (Button != null)
        {
            Button.interactable = true;
        }
        Icon.enabled = true;
        Icon.sprite = item.Icon;
        if (LockIcon != null)
        {
            LockIcon.enabled = false;
        }
        // Set before Item, so a reused slot always starts at a count of one.
        Count = 1;
        Item = item;

        if (CoolDownRoot != null)
        {
            CoolDownRoot.gameObject.SetActive(item.CoolDown > 0);
            if (item.CoolDown > 0)
            {
                CoolDownCount.text = GameUtilities.ShortNumberToString(item.CoolDown);
            }
        }

        if (LoadedIcon != null)
        {
            // For firearms, a bullet count above zero shows the loaded badge and exactly zero
            // shows the empty badge. Non-firearms show neither.
            LoadedIcon.gameObject.SetActive(Item != null && Item.Item.IsFirearm() && Item.Bullets > 0);
        }
        if (NotLoadedIcon != null)
        {
            NotLoadedIcon.gameObject.SetActive(Item != null && Item.Item.IsFirearm() && Item.Bullets == 0);
        }
    }

    public void Lock()
    {
        IsLocked = true;
        if (LockIcon != null)
        {
            LockIcon.enabled = true;
        }
        Icon.enabled = false;
        // The count is set to zero, which hides the count text. The held Item stays in place.
        Count = 0;
        if (Border != null)
        {
            Border.color = Color.gray;
        }
        if (Button != null)
        {
            Button.interactable = false;
        }
        if (LoadedIcon != null)
        {
            LoadedIcon.gameObject.SetActive(false);
        }
        if (NotLoadedIcon != null)
        {
            NotLoadedIcon.gameObject.SetActive(false);
        }
    }
    
    public void SetColor(Color color)
    {
        Icon.color = color;
        if (CountText != null)
        {
            CountText.color = color;
        }
    }

    public void Clear()
    {
        Item = null;
        Icon.enabled = false;
        // Clear restores the unlocked look (white border, interactable button) and hides every
        // badge, so a previously locked slot is usable again.
        Count = 0;
        if (LockIcon != null)
        {
            LockIcon.enabled = false;
        }
        if (Border != null)
        {
            Border.color = Color.white;
        }
        if (Button != null)
        {
            Button.interactable = true;
        }
        IsLocked = false;
        if (LoadedIcon != null)
        {
            LoadedIcon.gameObject.SetActive(false);
        }
        if (NotLoadedIcon != null)
        {
            NotLoadedIcon.gameObject.SetActive(false);
        }

        if (CoolDownRoot != null)
        {
            CoolDownRoot.SetActive(false);
        }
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
        if (Item != null && ItemToolTip.Instance != null)
        {
            // Null means the loaded state does not apply. Only firearms pass true or false, based
            // on whether the bullet count is above zero.
            bool? showLoaded = null;
            if (Item.Item.IsFirearm())
            {
                showLoaded = Item.Bullets > 0;
            }
            // The item's enum name is passed as the tooltip key.
            ItemToolTip.Instance.ShowItem(transform, Item.Item.ToString(), null, showLoaded, new Vector2(-100, 100));
        }
    }

    private void HideTooltipInternal()
    {
        if (ItemToolTip.Instance != null)
        {
            ItemToolTip.Instance.Hide(transform);
        }
    }
}
