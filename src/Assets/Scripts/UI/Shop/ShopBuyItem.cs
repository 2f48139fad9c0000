/*
 * Shop entry that shows the item tooltip on pointer hover or UI selection and hides it on exit or
 * deselection, so mouse and navigation input behave alike.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShopBuyItem : ShopItem, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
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

    /// <summary>
    /// Skipped when no item is set or no tooltip exists; the tooltip is looked up by the item
    /// enum's name.
    /// </summary>
    private void ShowTooltipInternal()
    {
        if (Item != null && ItemToolTip.Instance != null)
        {
            ItemToolTip.Instance.ShowShopItem(transform, Item.Item.ToString());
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
