/*
 * Marker for one cop in the navigation strip. Its colour shows whether the cop carries any items;
 * selection stretches it vertically and switches to the selected colours; a click forwards to the
 * supplied callback. Initialize must run before IsSelected is set, because the setter reads the
 * cop's items.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InventoryNavigationItem : MonoBehaviour
{
    [SerializeField]
    private Image Image;

    [SerializeField]
    private Color WithItemColor = Color.black;

    [SerializeField]
    private Color WithoutItemColor = Color.gray;

    [SerializeField]
    private Color SelectedWithItemColor = Color.black;

    [SerializeField]
    private Color SelectedWithoutItemColor = Color.gray;

    private bool isSelected;

    private Action onClick;

    private Employee cop;

    public bool IsSelected
    {
        get
        {
            return isSelected;
        }
        set
        {
            isSelected = value;
            base.transform.localScale = (value ? new Vector3(1f, 1.75f, 1f) : Vector3.one);
            if (isSelected)
            {
                base.transform.localScale = new Vector3(1f, 1.75f, 1f);
                // A selected cop with no items gets SelectedWithoutItemColor and a vertical scale
                // of 1.75.
                Image.color = ((cop.Items.Count == 0) ? SelectedWithoutItemColor : SelectedWithItemColor);
            }
            else
            {
                base.transform.localScale = Vector3.one;
                Image.color = ((cop.Items.Count == 0) ? WithoutItemColor : WithItemColor);
            }
        }
    }

    public void Initialize(Employee cop, Action onClick)
    {
        this.onClick = onClick;
        this.cop = cop;
        // Sets only the unselected colour; the scale is left as it is.
        Image.color = ((cop.Items.Count == 0) ? WithoutItemColor : WithItemColor);
    }

    public void OnClick()
    {
        onClick?.Invoke();
    }
}
