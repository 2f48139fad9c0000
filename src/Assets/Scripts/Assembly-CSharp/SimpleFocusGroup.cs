using UnityEngine;

// A focus group inside another one: it has the focus while it is active and its parent group has it.
public class SimpleFocusGroup : UIFocusGroup
{
    [SerializeField]
    private UIFocusGroup parentFocusGroup;

    public bool IsActive { get; set; }

    public UIFocusGroup ParentFocusGroup
    {
        get { return parentFocusGroup; }
        set { parentFocusGroup = value; }
    }

    public override bool HasFocus => IsActive && (parentFocusGroup == null || parentFocusGroup.HasFocus);
}
