/*
 * Builds explicit up, down, left and right links between the Selectables it owns, and keeps the
 * EventSystem selection on one of them, tracked by SelectedChildIndex, while its focus group has
 * focus. SetDirty waits a number of frames for layout, then collects the children, wires their
 * navigation unless ManualNavigation is set, sorts them if asked, and selects again. Enable and
 * the first focused frame after enabling also call SetDirty. On other focused frames it copies the
 * current EventSystem selection back into the index, and picks a valid child again if the
 * selection has left the group. Losing focus or calling Disable clears the selection when it is
 * one of the children. Selection only changes with a gamepad or when SupportKeyboardInput is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Automatically generates navigation links between the children of this object.
/// Also takes care of controller navigation.
/// </summary>
public class UIGroupNavigation : MonoBehaviour
{
    private delegate bool ComparePositon(Vector3 a, Vector3 b);
    [SerializeField]
    private UIFocusGroup FocusGroup;
    [SerializeField]
    private bool SupportKeyboardInput;
    /// <summary>
    /// When set, only the first Selectable under each direct child is taken. Otherwise every active
    /// Selectable below is taken, except those owned by a nested group.
    /// </summary>
    [SerializeField]
    private bool ShallowList;
    /// <summary>
    /// Leaves each child's navigation as authored instead of replacing it with explicit links.
    /// </summary>
    [SerializeField]
    private bool ManualNavigation;
    /// <summary>
    /// Orders the children top to bottom and left to right, and renames each GameObject to its
    /// index.
    /// </summary>
    [SerializeField]
    private bool SortByPosition;
    [SerializeField]
    private bool IsHorizontal = true;
    [SerializeField]
    private bool IsVertical = true;
    [SerializeField]
    private bool ResetIndexOnDisable = true;

    private List<Selectable> children = new List<Selectable>();
    /// <summary>
    /// How many frames FixNavigation still has to skip before rebuilding. SetDirty sets it, and it
    /// drops by one on each focused dirty frame.
    /// </summary>
    private int waitFrames = 1;

    private bool isDirty;
    private bool hadFocus;

    private bool initialized;

    private InputDevices previousDevice;
    public bool IsDisabled { get; private set; }

    /// <summary>
    /// The setter does not check the value. FixSelection and UpdateSelectedChildIndex clamp it
    /// before using it.
    /// </summary>
    public int SelectedChildIndex { get; set; }
    
    public bool SupportKeyboard { get { return this.SupportKeyboardInput; } }

    /// <summary>
    /// Clamps the index, then selects the first selectable child at or after it, or failing that
    /// the nearest one before it. For example, with 5 children an index of 7 becomes 4, and if
    /// child 4 is disabled and 3 is usable, 3 is chosen. If none qualify, nothing is selected.
    /// </summary>
    public void FixSelection()
    {
        if (children.Count == 0) { return; }
        this.SelectedChildIndex = Mathf.Clamp(SelectedChildIndex, 0, children.Count - 1);

        for (int i = this.SelectedChildIndex; i < children.Count; i++)
        {
            if (CanBeSelected(children[i]))
            {
                this.SelectedChildIndex = i;
                this.SelectItem(i);
                return;
            }
        }
        for (int i = this.SelectedChildIndex - 1; i >= 0; i--)
        {
            if (this.CanBeSelected(children[i]))
            {
                this.SelectedChildIndex = i;
                this.SelectItem(i);
                return;
            }
        }
    }

    /// <summary>
    /// Rebuilds at once, skipping the frame wait. If obj is not one of the children, the selection
    /// is left as the rebuild's FixSelection set it.
    /// </summary>
    public void SelectObject(GameObject obj)
    {
        DoFixNavigation();
        for (int i = 0; i < children.Count; ++i)
        {
            if (this.children[i].gameObject == obj)
            {
                this.SelectedChildIndex = i;
                this.SelectItem(i);
                return;
            }
        }
    }

    private bool CanBeSelected(Selectable item)
    {
        return item != null && item.interactable && item.gameObject.activeInHierarchy;
    }

    private void SelectItem(int i)
    {
        // Without a gamepad or keyboard support nothing is selected, but callers have already
        // stored the new index.
        if (!InputManager.UsingGamepad && !SupportKeyboardInput) { return; }
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(this.children[i].gameObject);
    }

    private void RemoveSelection()
    {
        for (int i = 0; i < children.Count; i++)
        {
            if (children[i] == null) continue;
            if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == children[i].gameObject)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                return;
            }
        }
    }

    public void SelectFirstItem()
    {
        // The index is reset to 0 even when the list is empty or no child can be selected.
        this.SelectedChildIndex = 0;
        if (children.Count == 0) { return; }
        for (int i = 0; i < children.Count; ++i)
        {
            if (this.CanBeSelected(children[i]))
            {
                this.SelectedChildIndex = i;
                this.SelectItem(this.SelectedChildIndex);
                return;
            }
        }
    }

    public void SelectLastItem()
    {
        if (children.Count == 0) { return; }
        for (int i = children.Count - 1; i >= 0; i--)
        {
            if (this.CanBeSelected(children[i]))
            {
                this.SelectedChildIndex = i;
                this.SelectItem(this.SelectedChildIndex);
                return;
            }
        }
    }

    private void Reset()
    {
        this.FocusGroup = this.GetComponentInParent<UIFocusGroup>();
    }


    private void Start()
    {
        if (this.FocusGroup == null)
        {
            this.FocusGroup = this.GetComponentInParent<UIFocusGroup>();
        }
    }

    public void SetDirty(int waitFrames = 1)
    {
        // Calling again before the rebuild replaces the remaining wait. A value of 0 rebuilds on
        // the next focused frame.
        this.waitFrames = waitFrames;
        this.isDirty = true;
    }

    private void Update()
    {
        if (IsDisabled)
        {
            // A disabled group skips all work, including the focus and device tracking at the end.
            return;
        }
        if (this.FocusGroup.HasFocus)
        {
            // If dirty, fix before doing anything else as this is data changes that will invalidate everything.
            // Note that this will trigger wait for one frame due to UI changing and requiring layout update.
            if (this.isDirty)
            {
                this.FixNavigation();
            }
            // If previously lost focus, select first selected again. 
            else if (!this.hadFocus)
            {
                if (!initialized)
                {
                    // The first focus after enabling only schedules a rebuild one frame later.
                    this.SetDirty(1);
                    initialized = true;
                }
                else
                {
                    this.FixSelection();
                }
            }
            // If device changed, handle input supported or not.
            else if (InputManager.CurrentDevice != this.previousDevice)
            {
                if (InputManager.UsingGamepad || this.SupportKeyboardInput)
                {
                    this.FixSelection();
                }
                // If not supporting input, just remove selection.
                else
                {
                    this.RemoveSelection();
                }
            }
            // Conditional update...
            if (!this.isDirty)
            {
                // Picks up moves made by Unity's own navigation before checking that the indexed
                // child is the one selected.
                this.UpdateSelectedChildIndex();

                if (UnityEngine.EventSystems.EventSystem.current != null && children.Count > 0)
                {
                    GameObject selectedObject = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
                    GameObject selectableObject = children[this.SelectedChildIndex].gameObject;

                    if (InputManager.UsingGamepad || this.SupportKeyboardInput)
                    {
                        // If the selection is empty or outside the group, a child is selected
                        // again, so a focused group always holds the selection.
                        if (selectedObject == null || selectedObject != selectableObject)
                        {
                            this.FixSelection();
                        }
                    }
                }
            }
        }
        // Remove selection if the group has lost focus and this is the object with selection.
        if (!this.FocusGroup.HasFocus && this.hadFocus)
        {
            this.RemoveSelection();
        }
        this.previousDevice = InputManager.CurrentDevice;
        this.hadFocus = this.FocusGroup.HasFocus;
    }

    /// <summary>
    /// Only acts when something is selected. If the selection is the indexed child and that child
    /// is usable, nothing changes. Otherwise, if another usable child is selected, the index
    /// follows it (for example, navigation moving to child 2 sets the index to 2). Failing that,
    /// the nearest usable child at or after the index is chosen, then the nearest one before it.
    /// </summary>
    private void UpdateSelectedChildIndex()
    {
        if (children.Count == 0 || UnityEngine.EventSystems.EventSystem.current == null || UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null) { return; }
        this.SelectedChildIndex = Mathf.Clamp(this.SelectedChildIndex, 0, children.Count - 1);

        // Update SelectedChildIndex if doesn't fit anymore...
        if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != children[this.SelectedChildIndex].gameObject || !CanBeSelected(this.children[this.SelectedChildIndex]))
        {
            // Find new index that fits...
            for (int i = 0; i < children.Count; ++i)
            {
                if (this.CanBeSelected(children[i]) && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == children[i].gameObject)
                {
                    this.SelectedChildIndex = i;
                    this.SelectItem(i);
                    return;
                }
            }
            // Find next index down the line... 
            for (int i = this.SelectedChildIndex; i < children.Count; i++)
            {
                if (this.CanBeSelected(children[i]))
                {
                    this.SelectedChildIndex = i;
                    this.SelectItem(i);
                    return;
                }
            }
            // Find previous index above...
            for (int i = this.SelectedChildIndex - 1; i >= 0; i--)
            {
                if (this.CanBeSelected(children[i]))
                {
                    this.SelectedChildIndex = i;
                    this.SelectItem(i);
                    return;
                }
            }
        }
    }

    private void OnDisable()
    {
        this.initialized = false;
        // With ResetIndexOnDisable off, the group remembers its position across disable and
        // enable.
        if (this.ResetIndexOnDisable)
        {
            this.SelectedChildIndex = 0;
        }
        // Clearing this makes the next focused frame count as a focus gain, which marks the group
        // dirty.
        this.hadFocus = false;
    }

    private void FixNavigation()
    {
        if (UnityEngine.EventSystems.EventSystem.current == null) { return; }

        // HACK: Need to delay selection by one frame, 
        // to give the layout system a chance to update when displaying new menus.
        if (this.waitFrames > 0)
        {
            // For example, SetDirty(2) skips two focused frames and rebuilds on the third.
            this.waitFrames--;
            return;
        }

        this.DoFixNavigation();
    }

    private void DoFixNavigation()
    {
        // Get all children (shallow)
        this.CollectChildren();

        if (!ManualNavigation)
        {
            // If using manual navigation, we're relying on user to set navigation per widget.
            // The auto set navigation on a new frame would override that...
            for (int i = 0; i < this.children.Count; ++i)
            {
                Selectable child = this.children[i];

                // Set up automatic navigation... 
                // This could later be changed to more dynamic setup, and allow for other group types.
                Navigation navigation;
                navigation = new Navigation();
                navigation.mode = Navigation.Mode.Explicit;

                if (IsVertical)
                {
                    navigation.selectOnUp = this.GetObjectOn(child, Up);
                    navigation.selectOnDown = this.GetObjectOn(child, Down);
                }
                if (IsHorizontal)
                {
                    // With both axes on, left and right only link to children within 1 unit of the
                    // same y, so a row in a grid does not jump to a diagonal item. Up and down
                    // have no such limit.
                    if (IsVertical)
                    {
                        navigation.selectOnLeft = this.GetObjectOn(child, Left, IsSameY);
                        navigation.selectOnRight = this.GetObjectOn(child, Right, IsSameY);
                    }
                    else
                    {
                        navigation.selectOnLeft = this.GetObjectOn(child, Left);
                        navigation.selectOnRight = this.GetObjectOn(child, Right);
                    }
                }
                child.navigation = navigation;
            }
        }
        if (this.SortByPosition)
        {
            this.SortItemsByPosition();
        }
        // The index is synced to the current selection before FixSelection, because sorting or
        // collecting may have moved the selected item to another position.
        this.UpdateSelectedChildIndex();
        this.isDirty = false;
        this.FixSelection();
    }

    /// <summary>
    /// The 0.01 tolerance keeps items at almost the same coordinate from counting as above, below
    /// or beside each other.
    /// </summary>
    private static bool Up(Vector3 a, Vector3 b) { return a.y > b.y + 0.01f; }
    private static bool Down(Vector3 a, Vector3 b) { return a.y < b.y - 0.01f; }
    private static bool Left(Vector3 a, Vector3 b) { return a.x < b.x - 0.01f; }
    private static bool Right(Vector3 a, Vector3 b) { return a.x > b.x + 0.01f; }

    private static bool IsSameX(Vector3 a, Vector3 b) { return Mathf.Abs(a.x - b.x) < 1; }
    private static bool IsSameY(Vector3 a, Vector3 b) { return Mathf.Abs(a.y - b.y) < 1; }

    /// <summary>
    /// Returns the nearest interactable other child for which compare holds and, if given,
    /// compatible also holds. Distance is full 3D squared distance. Returns null when nothing
    /// qualifies, which leaves that direction empty.
    /// </summary>
    private Selectable GetObjectOn(Selectable s, ComparePositon compare, ComparePositon compatible = null)
    {
        Selectable best = null;
        Vector3 bestPos = Vector3.zero;

        for (int i = 0; i < this.children.Count; ++i)
        {
            Selectable child = this.children[i];
            if (child == s) { continue; }
            if (!child.interactable) { continue; }
            Vector3 pos = child.transform.position;
            Vector3 myPos = s.transform.position;
            if (compare(pos, myPos))
            {
                if (compatible == null || compatible(pos, myPos))
                {
                    if (best == null || (pos - myPos).sqrMagnitude < (bestPos - myPos).sqrMagnitude)
                    {
                        best = child;
                        bestPos = pos;
                    }
                }
            }
        }
        return best;
    }

    private void CollectChildren()
    {
        this.children.Clear();
        if (this.ShallowList)
        {
            // Get all children (shallow).
            for (int i = 0; i < this.transform.childCount; ++i)
            {
                Selectable child = this.transform.GetChild(i).GetComponentInChildren<Selectable>();

                if (child == null || !child.gameObject.activeInHierarchy) { continue; }
                if (child.GetComponent<NoFocusButton>() != null) { continue; }

                this.children.Add(child);
            }
        }
        else
        {
            // Get all children...
            Selectable[] selectables = this.transform.GetComponentsInChildren<Selectable>();
            foreach (Selectable selectable in selectables)
            {
                if (!selectable.gameObject.activeInHierarchy) { continue; }
                if (selectable.GetComponent<NoFocusButton>() != null) { continue; }
                // Belongs to this even if in another group...
                UIGroupNavigation parentGroup = selectable.GetComponentInParent<UIGroupNavigation>();
                if (parentGroup == this || parentGroup == null)
                {
                    this.children.Add(selectable);
                }
            }
        }
    }

    private void SortItemsByPosition()
    {
        this.children.Sort(this.ItemComparer);
        for (int i = 0; i < this.children.Count; ++i)
        {
            // For example, the top-left item becomes "0" and the next one to its right becomes
            // "1".
            this.children[i].gameObject.name = i.ToString();
        }
    }

    /// <summary>
    /// Higher y sorts first, then smaller x, so rows read top to bottom and left to right.
    /// Positions are compared exactly, so a small y difference puts items on separate rows.
    /// </summary>
    private int ItemComparer(Selectable item1, Selectable item2)
    {
        Vector3 pos1 = item1.transform.position;
        Vector3 pos2 = item2.transform.position;
        if (pos1.y > pos2.y)
        {
            return -1;
        }
        if (pos1.y < pos2.y)
        {
            return 1;
        }
        if (pos1.x < pos2.x)
        {
            return -1;
        }
        if (pos1.x > pos2.x)
        {
            return 1;
        }
        return 0;
    }

    private static bool AlmostSame(float a, float b)
    {
        return Mathf.Abs(a - b) < 1f;
    }

    public void Disable()
    {
        // Clears the selection only if a child of this group holds it. Update does nothing until
        // Enable is called.
        this.IsDisabled = true;
        this.RemoveSelection();
    }

    public void Enable()
    {
        this.IsDisabled = false;
        // Enabling again always rebuilds one frame later, since the children may have changed
        // while disabled.
        this.SetDirty(1);
    }
}
