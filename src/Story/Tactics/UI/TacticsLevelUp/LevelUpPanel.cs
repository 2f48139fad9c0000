/*
 * Builds a list of level-up choices from a template item. Each item reports its value to the
 * callback given to Show. The first accepted selection runs that callback once, clears it and
 * hides the panel. Visibility is kept in an animator bool, and IsVisible is what callers poll to
 * wait for a choice. IsEnabled spreads to every item, so one disable blocks both the panel and its
 * items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class LevelUpPanel<UIT, U> : SimpleFocusGroup where UIT : LevelUpItemBase<U>
{
    [SerializeField] private Animator Animator = null;
    [SerializeField] private Transform List = null;
    [SerializeField] private UIT ItemTemplate = null;
    [SerializeField] private UIGroupNavigation Navigation = null;

    private static int IsVisibleHash = Animator.StringToHash("IsVisible");
    
    private bool isEnabled = true;
    private bool isVisible = false;
    private System.Action<U> callback = null;
    private List<UIT> items = new List<UIT>(); 

    public bool IsEnabled
    {
        get => isEnabled;
        set
        {
            isEnabled = value;
            foreach (var item in items)
                item.IsEnabled = value;
        }
    }
    
    public bool IsVisible
    {
        get => isVisible;
        set
        {
            // The animator is only touched when the visibility actually changes.
            if (isVisible == value)
                return;

            isVisible = value;
            Animator.SetBool(IsVisibleHash, isVisible);
        }
    }

    public int Count => items.Count;
    
    public void AddItem(U type)
    {
        var item = Instantiate(ItemTemplate, List);
        // Each item captures its own value, so selection reports the value that item was built
        // with.
        item.Initialize(type, () => OnItemSelected(type));
        items.Add(item);

        Navigation.SetDirty();
    }

    public void Show(Action<U> callback)
    {
        this.callback = callback;

        IsActive = true;
        IsVisible = true;
        // Only the field is set here, so the items' own IsEnabled flags stay as they were.
        isEnabled = true;
    }

    private void OnItemSelected(U type)
    {
        if (!IsEnabled)
            return;

        // The callback is cleared after its first use, so a second selection before hiding runs
        // nothing.
        callback?.Invoke(type);
        callback = null;

        Hide();
    }

    private void Hide()
    {
        IsActive = false;
        IsVisible = false;
    }

    public void ClearItems()
    {
        foreach (var item in items)
            Destroy(item.gameObject);

        items.Clear();
    }

    private void OnDisable()
    {
        // This resets only the field, so the next Show, seeing a change, writes the animator bool
        // again.
        isVisible = false;
    }
}
