/*
 * Base for list entries that carry an item of type T. The public Initialize records the item,
 * hands the focus group to the button action activator and stores a submit callback. It then calls
 * the subclass's Initialize(T) to fill in the visuals. Submit only forwards to the stored
 * callback. Reset wires the title, description and icon by child name, and the activator from the
 * same GameObject.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class SubmitButtonBase<T> : UIListItem
{
    [SerializeField]
    protected TextMeshProUGUI Title;

    [SerializeField]
    protected TextMeshProUGUI Description;

    [SerializeField]
    protected Image Icon;

    [SerializeField]
    private UIButtonActionActivator ActionActivator;

    public T ItemType { get; private set; }

    private System.Action submitCallback;

    public void Initialize(T type, UIFocusGroup focusGroup, System.Action submitCallback)
    {
        this.ItemType = type;
        ActionActivator.FocusGroup = focusGroup;
        this.submitCallback = submitCallback;

        // This runs last, so a subclass already sees ItemType and the focus group.
        Initialize(type);
    }

    public void Submit()
    {
        submitCallback?.Invoke();
    }

    protected override void Reset()
    {
        base.Reset();

        Title = transform.FindChildRecursive("Title").GetComponent<TextMeshProUGUI>();
        Description = transform.FindChildRecursive("Description").GetComponent<TextMeshProUGUI>();
        Icon = transform.FindChildRecursive("Icon").GetComponent<Image>();
        ActionActivator = GetComponent<UIButtonActionActivator>();
    }

    protected abstract void Initialize(T type);
}
