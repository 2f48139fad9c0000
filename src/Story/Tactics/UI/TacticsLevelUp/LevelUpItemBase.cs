/*
 * Base for a selectable level-up choice that holds one value of type T, a title, a description and
 * an icon. Initialize stores the value and the selection callback and enables the item. SelectItem
 * plays the selected animation and runs the callback unless the item is disabled.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class LevelUpItemBase<T> : UIListItem
{
    [SerializeField] private Animator Animator = null;
    [SerializeField] protected TextMeshProUGUI Title = null;
    [SerializeField] protected TextMeshProUGUI Description = null;
    [SerializeField] protected Image Icon = null;

    private Action callback;

    private static int IsSelectedHash = Animator.StringToHash("IsSelected");

    public T ItemType
    {
        get;
        private set;
    }
    
    public virtual void Initialize(T type, Action callback)
    {
        ItemType = type;
        this.callback = callback;
        IsEnabled = true;
    }

    protected override void Reset()
    {
        base.Reset();

        // In the editor, Reset binds the fields to child objects named "Title", "Description" and
        // "Icon".
        Title = transform.FindChildRecursive("Title").GetComponent<TextMeshProUGUI>();
        Description = transform.FindChildRecursive("Description").GetComponent<TextMeshProUGUI>();
        Icon = transform.FindChildRecursive("Icon").GetComponent<Image>();
    }
    
    public void SelectItem()
    {
        // A disabled item ignores selection entirely: there is no animation and no callback.
        if (!IsEnabled)
            return;

        Animator.SetBool(IsSelectedHash, true);
        callback?.Invoke();
    }

    public bool IsEnabled { get; set; } = true;
}
