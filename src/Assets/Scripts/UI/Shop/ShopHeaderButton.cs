/*
 * Tab-style header button paired with one other. Clicking selects this one and deselects its
 * partner, and each change drives the Animator's IsSelected parameter.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShopHeaderButton : NoFocusButton
{
    [SerializeField]
    protected Animator Animator;

    [SerializeField]
    private ShopHeaderButton OtherButton;

    private bool isSelected;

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
        }
        get { return isSelected; }
    }

    protected override void OnClick()
    {
        IsSelected = true;
        OtherButton.IsSelected = false;
    }

    private static readonly int IsSelectedHash = Animator.StringToHash("IsSelected");

    /// <summary>
    /// Only the backing field is cleared, so the next IsSelected = true is not skipped as
    /// unchanged.
    /// </summary>
    private void OnDisable()
    {
        isSelected = false;
    }
}
