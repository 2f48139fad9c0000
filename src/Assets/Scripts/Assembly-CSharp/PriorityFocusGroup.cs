// A focus group that registers with the WindowManager when it opens: of the open groups, the one of highest
// priority gets the focus.
public abstract class PriorityFocusGroup : UIFocusGroup
{
    private UIElementPriority priority;

    public virtual UIElementPriority Priority => priority;

    public bool ShouldGetFocus { get; set; }

    public override bool HasFocus => ShouldGetFocus;

    // The window layers are the lowest priorities, in the same order.
    protected void InitializePriority(WindowsLayers layer)
    {
        priority = (UIElementPriority)layer;
    }
}
