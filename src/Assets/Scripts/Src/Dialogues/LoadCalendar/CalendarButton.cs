/*
 * A day button in the load calendar that reports its fixed Day number to callbacks on highlight
 * and click, and mirrors its selection state into an animator bool.
 */
using System;
using UnityEngine;

public class CalendarButton : UIListItem
{
    [SerializeField]
    private Animator Animator;
    [SerializeField]
    private int Day = 1;

    /// <summary>
    /// Hashed once and shared, so the setter does not hash the parameter name each time it runs.
    /// </summary>
    private static int IsSelectedHash = Animator.StringToHash("IsSelected");

    private bool isSelected;
    private Action<int> highlightCallback;
    private Action<int> selectCallback;

    public bool IsSelected
    {
        get
        {
            return this.isSelected;
        }
        set
        {
            this.isSelected = value;
            this.Animator.SetBool(IsSelectedHash, value);
        }
    }

    public void Initialize(Action<int> highlightCallback, Action<int> selectCallback)
    {
        this.highlightCallback = highlightCallback;
        this.selectCallback = selectCallback;
    }

    protected override void OnHighlight()
    {
        if (this.highlightCallback != null)
        {
            this.highlightCallback(this.Day);
        }
    }

    protected override void OnClick()
    {
        if (this.selectCallback != null)
        {
            this.selectCallback(this.Day);
        }
    }

    private void OnDisable()
    {
        // Only the field is reset here. The animator parameter keeps its value until IsSelected is
        // set again.
        this.isSelected = false;
    }
}
