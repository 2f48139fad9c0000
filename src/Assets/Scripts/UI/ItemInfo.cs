using System;
using UnityEngine;
using UnityEngine.UI;

// A component on a button that shows info about an item available on a shop.
public class ItemInfo : UIListItem
{
    // Some useful references.
    [SerializeField]
    public Image Icon;

    // This item.
    public TacticsSkills Item
    {
        get;
        private set;
    }

    // Callback when an item is highlighted.
    Action<ItemInfo> highlightCallback;

    // Fixes the references.
    protected override void Reset()
    {
        base.Reset();
        // Editor reset only. It needs a child named "Icon" with an Image, or it throws.
        Icon = transform.Find("Icon").GetComponent<Image>();
    }

    public void Initialize(TacticsSkills item, Action<ItemInfo> highlightCallback, bool contains)
    {
        // Items not contained are drawn at quarter opacity.
        if(contains)
            Icon.color = new Color(1, 1, 1, 1);
        else
            Icon.color = new Color(1, 1, 1, 0.25f);
        this.highlightCallback = highlightCallback;
        Icon.sprite = TacticsDatabase.GetActionIcon(item.GetAction());
        Item = item;
    }

    protected override void OnHighlight()
    {
        // The callback is optional; when null, highlighting notifies no one.
        if (highlightCallback != null)
        {
            highlightCallback(this);
        }
    }
}
