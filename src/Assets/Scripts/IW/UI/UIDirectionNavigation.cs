/*
 * Moves the selection among Selectables found under its direct children, choosing the candidate
 * that best matches the stick or arrow direction. It turns off Unity's own navigation on each
 * child. Most of Update runs only while the focus group has focus. SetDirty schedules a rebuild of
 * the child list that waits a frame for layout and then restores or picks a selection. Regaining
 * focus or switching device re-applies the selection, and losing focus clears it. After each
 * selection change, UpdateNavigation prunes which children can be reached from the selected one,
 * and UpdateInput picks among them with a 0.3 second repeat delay. All of this is skipped when no
 * gamepad is in use, unless SupportKeyboardInput is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Selects buttons in its transform based on direction input.
/// </summary>
public class UIDirectionNavigation : MonoBehaviour
{
    [SerializeField]
    private UIFocusGroup FocusGroup;
    private List<Selectable> children = new List<Selectable>();

    [SerializeField]
    private bool SupportKeyboardInput;

    /// <summary>
    /// The subset of children that direction input may reach from the current selection.
    /// UpdateNavigation rebuilds it.
    /// </summary>
    private List<Selectable> accessibleButtons = new List<Selectable>();

    /// <summary>
    /// Seconds until another move is allowed. It keeps counting down while idle and can go
    /// negative.
    /// </summary>
    private float delay;
    private Selectable selectedButton;

    private void UpdateInput()
    {
        if (!InputManager.UsingGamepad && !SupportKeyboardInput) { return; }
        Vector2 stickDir;
        stickDir.x = InputManager.GetAxisRaw(InputActions.Horizontal);
        stickDir.y = InputManager.GetAxisRaw(InputActions.Vertical);

        // Input has to pass half deflection, so (0.4, 0.4) with magnitude 0.57 moves but (0.3,
        // 0.3) with 0.42 does not. The delay is only set after a successful move, so a push with
        // no target tries again next frame.
        if (stickDir.magnitude > 0.5f && delay <= 0 && SelectItemByDirection(stickDir.normalized))
        {
            delay = 0.3f;
        }
        delay -= Time.deltaTime;
    }

    private bool SelectItemByDirection(Vector2 direction)
    {
        // Each candidate is scored by the dot product of the input direction with the unit vector
        // toward it, and the highest positive score wins. Angle counts, not distance: for right
        // input, a child straight right scores 1, one up-right at 45 degrees scores 0.71, and one
        // to the left is rejected.
        float maxDot = float.MinValue;
        Selectable selectedObject = null;

        for (int i = 0; i < accessibleButtons.Count; i++)
        {
            Selectable child = this.accessibleButtons[i];
            if (this.selectedButton == child) { continue; }

            Vector3 delta = (child.transform.position - this.selectedButton.transform.position).normalized;
            float dot = Vector2.Dot(direction, delta);
            if (dot > maxDot && dot > 0)
            {
                maxDot = dot;
                selectedObject = child;
            }
        }

        if (selectedObject != null)
        {
            SelectItem(selectedObject);
        }

        return selectedObject != null;
    }

    protected void FixNavigation()
    {
        if (UnityEngine.EventSystems.EventSystem.current == null) { return; }

        // HACK: Need to delay selection by one frame, 
        // to give the layout system a chance to update when displaying new menus.
        if (shouldWaitWhileLayoutUpdates)
        {
            // The flag starts true and is set again after every rebuild. Each rebuild therefore
            // takes two calls: the first only clears the flag and the second does the work.
            shouldWaitWhileLayoutUpdates = false;
            return;
        }

        this.children.Clear();

        // Get all children (shallow)
        for (int i = 0; i < this.transform.childCount; ++i)
        {
            // Each direct child contributes at most the first Selectable on itself or below it.
            // Inactive ones and ones carrying NoFocusButton are skipped.
            Selectable child = this.transform.GetChild(i).GetComponentInChildren<Selectable>();

            if (child == null || !child.gameObject.activeInHierarchy) { continue; }
            if (child.GetComponent<NoFocusButton>() != null) { continue; }
            this.children.Add(child);
        }

        // First, disable all navigation. 
        for (int i = 0; i < this.children.Count; i++)
        {
            if (children[i].navigation.mode != Navigation.Mode.None)
            {
                // Unity's automatic navigation is switched off so only this script moves the
                // selection. Non-interactable children are switched off too before they are
                // dropped from the list.
                children[i].navigation = new Navigation() { mode = Navigation.Mode.None };
            }
        }
        // Then remove it for disabled children.
        this.children.RemoveAll(b => !b.interactable);

        FixSelection();

        // Then, set up custom navigation.
        UpdateNavigation();
        // Clearing this lets Update resume input and pruning from the next frame.
        isDirty = false;
        // Skip a frame after setting navigation.
        shouldWaitWhileLayoutUpdates = true;
    }

    /// <summary>
    /// Keeps the remembered selectedButton if it is still in the list and interactable, and selects
    /// it again. Otherwise it falls back to the first interactable child.
    /// </summary>
    private void FixSelection()
    {
        // Fix selection
        bool hasFound = false;
        for (int i = 0; i < this.children.Count; i++)
        {
            if (children[i].interactable && children[i] == selectedButton)
            {
                this.SelectItem(children[i]);
                hasFound = true;
                break;
            }
        }
        if (!hasFound)
        {
            this.SelectFirstItem();
        }
    }

    private void SelectItem(Selectable item)
    {
        if (!InputManager.UsingGamepad && !SupportKeyboardInput) { return; }
        // Clearing first makes the object get a fresh select event even if it was already
        // selected.
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(item.gameObject);
        // When input is not supported, the early return leaves selectedButton unchanged.
        this.selectedButton = item;
    }

    /// <summary>
    /// Only clears the EventSystem selection when it belongs to one of this group's children, so a
    /// selection elsewhere is left alone.
    /// </summary>
    private void RemoveSelection()
    {
        for (int i = 0; i < this.children.Count; i++)
        {
            if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == this.children[i].gameObject)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                return;
            }
        }
    }

    public void SelectFirstItem()
    {
        for (int i = 0; i < this.children.Count; i++)
        {
            if (this.children[i].interactable)
            {
                this.SelectItem(this.children[i]);
                return;
            }
        }
    }

    public void SelectLastItem()
    {
        for (int i = this.children.Count - 1; i >= 0; i--)
        {
            if (this.children[i].interactable)
            {
                this.SelectItem(this.children[i]);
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
    public void SetDirty()
    {
        this.isDirty = true;
    }
    private bool isDirty = false;

    private bool hadFocus;
    /// <summary>
    /// Starts true so that the very first rebuild also waits a frame.
    /// </summary>
    private bool shouldWaitWhileLayoutUpdates = true;
    /// <summary>
    /// False until the first focused frame after enabling. OnDisable resets it, so every re-enable
    /// triggers a full rebuild.
    /// </summary>
    private bool initialized;


    private InputDevices previousDevice;
    /// <summary>
    /// The selection that UpdateNavigation last pruned for. A difference from selectedButton means
    /// the selection has moved.
    /// </summary>
    private Selectable previousSelectedButton;

    private void Update()
    {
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
                // The first focus after enabling only marks the list dirty, and the rebuild
                // happens over the following frames.
                if (!initialized)
                {
                    this.SetDirty();
                    initialized = true;
                }
                else
                {
                    this.FixSelection();
                }
            }
            // If device changed, handle input supported or not.
            else if (InputManager.CurrentDevice != previousDevice)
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
            // If navigation changed, update group.
            if (previousSelectedButton != selectedButton)
            {
                // While dirty, pruning waits, because children may be out of date.
                if (!isDirty)
                {
                    previousSelectedButton = selectedButton;
                    UpdateNavigation();
                }
            }

            // Conditional update...
            if (!this.isDirty)
            {
                this.UpdateInput();
            }
        }
        // Remove selection if no more focus.
        if (!FocusGroup.HasFocus && this.hadFocus)
        {
            this.RemoveSelection();
        }
        // Recorded every frame, even without focus, so the next frame can detect device switches
        // and focus changes.
        this.previousDevice = InputManager.CurrentDevice;
        this.hadFocus = this.FocusGroup.HasFocus;
    }
    /// <summary>
    /// Starts from all children, then for each non-selected child removes every neighbour on the
    /// far side of that child as seen from the selection. For example, with the selection at (0,0),
    /// a child at (1,0) and a neighbour at (2,0), the dot of (-1,0) and (1,0) is -1, so the
    /// neighbour is removed and right input reaches only (1,0). The Vector2 dot ignores z.
    /// </summary>
    private void UpdateNavigation()
    {
        if (!InputManager.UsingGamepad && !SupportKeyboardInput) { return; }
        this.accessibleButtons = new List<Selectable>(this.children);

        for (int i = 0; i < this.children.Count; i++)
        {
            Selectable child = this.children[i];
            if (child == this.selectedButton) { continue; }
            else
            {
                Vector3 deltaCurrent = this.selectedButton.transform.position - child.transform.position;

                for (int k = 0; k < this.children.Count; k++)
                {
                    Selectable neighbour = this.children[k];
                    if (child == neighbour || neighbour == this.selectedButton) { continue; }

                    Vector3 deltaChild = neighbour.transform.position - child.transform.position;
                    if (Vector2.Dot(deltaCurrent, deltaChild) < 0)
                    {
                        accessibleButtons.Remove(neighbour);
                    }
                }
            }
        }
    }

    private void OnDisable()
    {
        // This makes the next focused frame after re-enabling mark the group dirty again.
        this.initialized = false;
    }
}
