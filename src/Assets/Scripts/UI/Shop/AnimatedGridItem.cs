/*
 * Shop grid cell whose visibility and selection are mirrored into Animator bool parameters.
 * Clicking toggles selection when the item is visible and selectable. Subclasses react through
 * OnSelectionChanged or occupy more cells through NumCells.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedGridItem : UIListItem
{
    [SerializeField]
    public RectTransform RectTransform;

    [SerializeField]
    protected Animator Animator;

    private bool isVisible;

    public bool IsVisible
    {
        set
        {
            if (isVisible == value)
            {
                return;
            }

            isVisible = value;
            Animator.SetBool(IsVisibleHash, isVisible);
        }
        get { return isVisible; }
    }

    /// <summary>
    /// Number of grid cells the item occupies; 1 unless overridden.
    /// </summary>
    public virtual int NumCells
    {
        get { return 1; }
    }

    public bool CanBeSelected { get; set; } = true;

    private bool isSelected;

    /// <summary>
    /// Unchanged values return early, so the Animator is set and OnSelectionChanged runs only on a
    /// real change.
    /// </summary>
    public bool IsSelected
    {
        set
        {
            if (isSelected == value)
            {
                return;
            }

            isSelected = value;
            Animator.SetBool(IsSelectedHash, isSelected);
            OnSelectionChanged();
        }
        get { return isSelected; }
    }




    protected override void OnClick()
    {
        if (!isVisible || !CanBeSelected)
        {
            return;
        }

        IsSelected = !IsSelected;
    }

    protected virtual void OnSelectionChanged()
    {

    }





    private void Rest()
    {
        RectTransform = GetComponent<RectTransform>();
        Animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Re-enabling resets the backing fields to visible and unselected without touching the
    /// Animator.
    /// </summary>
    private void OnEnable()
    {
        isVisible = true;
        isSelected = false;
    }
    private static readonly int IsVisibleHash = Animator.StringToHash("IsVisible");
    private static readonly int IsSelectedHash = Animator.StringToHash("IsSelected");
}
