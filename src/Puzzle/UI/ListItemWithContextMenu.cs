/*
 * A list entry that opens its context menu when clicked. While the menu is open, it disables the
 * buttons of other list items under the same parent and keeps its own highlight. It closes the
 * menu on Cancel, on scrolling, when a menu item is chosen, or on a mouse click outside the menu.
 * A click on one of the disabled items closes this menu and opens that item's menu instead.
 * deactivatedItems records exactly which items this entry disabled, so only those are re-enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ListItemWithContextMenu : ListUIItem
{
    private static int isActivatedHandle = Animator.StringToHash("IsActivated");

    [SerializeField]
    private Animator ButtonAnimator;
    [SerializeField]
    private Button Button;
    [SerializeField]
    private ListItemContextMenu ContextMenu;
    [SerializeField]
    private UnityEvent OnMenuOpen;

    /// <summary>
    /// Lets other code turn off menu opening without disabling the button.
    /// </summary>
    public bool IgnoreClick { get; set; }

    private bool menuActivated;
    /// <summary>
    /// Set when another item re-enables this one, so the mouse click that caused that is not taken
    /// as a new outside click in the same frame.
    /// </summary>
    private bool justEnabled;
    private List<ListItemWithContextMenu> deactivatedItems = new List<ListItemWithContextMenu>();
    private PointerEventData rayCastPointer;
    /// <summary>
    /// The pointer and result list are reused for every raycast to avoid allocating on each click.
    /// </summary>
    private List<RaycastResult> raycastResults = new List<RaycastResult>(10);

    protected override void Awake()
    {
        base.Awake();

        var scrollRect = GetComponentInParent<ScrollRect>();
        if (scrollRect != null)
        {
            scrollRect.onValueChanged.AddListener(OnScroll);
        }
    }

    protected override void OnClick()
    {
        // The menu can still be marked visible during its hide animation; opening again is refused
        // until it has fully closed.
        if (menuActivated || ContextMenu.IsVisisble || IgnoreClick)
        {
            return;
        }

        menuActivated = true;
        ContextMenu.gameObject.SetActive(true);
        ContextMenu.Show();
        OnMenuOpen.Invoke();
        if (ButtonAnimator != null)
        {
            ButtonAnimator.SetBool(isActivatedHandle, true);
        }

        deactivatedItems.Clear();
        // Searches all descendants of the parent, including this item. Items already
        // non-interactable are skipped, so closing the menu will not turn on items it never turned
        // off.
        foreach (var item in transform.parent.GetComponentsInChildren<ListItemWithContextMenu>())
        {
            if (item != this)
            {
                if (item.Button.interactable)
                {
                    item.DisbleItem();
                    deactivatedItems.Add(item);
                }
            }
        }

        // Forces the hover highlight on its own button while the menu is open.
        Button.OnPointerEnter(new PointerEventData(EventSystem.current));
    }

    internal void OnItemSelected()
    {
        DeactivateMenu();
        // Gives selection back to this item for keyboard or gamepad navigation, but only when it
        // can actually be selected.
        if (gameObject.activeInHierarchy && Button.interactable)
        {
            Button.Select();
        }
    }

    protected override void OnPointerEnter()
    {
        // While the menu is open, hovering does not move selection away from this item.
        if (menuActivated || ContextMenu.IsVisisble)
        {
            return;
        }

        base.OnPointerEnter();
    }

    protected override void OnPointerExit()
    {
        if (menuActivated || ContextMenu.IsVisisble)
        {
            // Sends pointer-enter again instead of exit, so the highlight stays on while the
            // pointer is over the menu.
            GetComponent<Button>().OnPointerEnter(new PointerEventData(EventSystem.current));
            return;
        }

        base.OnPointerExit();
    }

    private void OnScroll(Vector2 value)
    {
        if (menuActivated)
        {
            DeactivateMenu();
        }
    }

    private void DisbleItem()
    {
        Button.interactable = false;
    }

    private void EnabledItem()
    {
        Button.interactable = true;
        justEnabled = true;
    }

    private void Update()
    {
        // Both flags are needed: after DeactivateMenu the menu is still marked visible until its
        // hide finishes, but menuActivated is already false.
        if (!menuActivated || !ContextMenu.IsVisisble)
        {
            return;
        }

        if (InputManager.GetButtonDown(InputActions.Cancel))
        {
            DeactivateMenu();
            IsSelected = true;
        }

        // A match with this item means the click landed on its own menu, which the menu items
        // handle. Otherwise the menu closes, and a click on a disabled sibling opens that
        // sibling's menu.
        if (Input.GetMouseButtonDown(0) && !justEnabled)
        {
            var item = GetItemUnderMouse();
            if (item != this)
            {
                DeactivateMenu();
                if (item != null)
                {
                    item.OnClick();
                }
                else
                {
                    // Might have moved onto this item
                    var item2 = GetItemUnderMouse();
                    if (item2 != null)
                    {
                        item2.OnClick();
                    }
                }
            }
        }

        // Example: A closes its menu on a click over B, re-enables B and opens B's menu. When B's
        // Update runs in that same frame, justEnabled stops the same click from being treated as
        // outside B's menu. The flag is then cleared.
        justEnabled = false;
    }

    /// <summary>
    /// Also re-enables the disabled items and sends each a pointer exit to clear leftover
    /// highlight. Navigation is then marked dirty, since the set of interactable items has changed.
    /// </summary>
    private void DeactivateMenu()
    {
        menuActivated = false;
        if (ButtonAnimator != null)
        {
            ButtonAnimator.SetBool(isActivatedHandle, false);
        }
        ContextMenu.Hide();
        foreach (var item in deactivatedItems)
        {
            item.EnabledItem();
            item.Button.OnPointerExit(new PointerEventData(EventSystem.current));
        }
        deactivatedItems.Clear();
        var nav = GetComponentInParent<UIGroupNavigation>();
        if (nav != null)
        {
            nav.SetDirty();
        }
    }

    /// <summary>
    /// Raycast results come in front-to-back order. Any hit inside this item's menu returns this
    /// item. A hit on an item this one disabled returns that item. Other hits are skipped, and null
    /// means the click landed on none of them.
    /// </summary>
    private ListItemWithContextMenu GetItemUnderMouse()
    {

        if (rayCastPointer == null)
        {
            rayCastPointer = new PointerEventData(EventSystem.current);
        }
        rayCastPointer.position = Input.mousePosition;

        raycastResults.Clear();

        EventSystem.current.RaycastAll(rayCastPointer, raycastResults);

        foreach (var g in raycastResults)
        {
            if (g.gameObject.GetComponentInParent<ListItemContextMenu>() == ContextMenu)
            {
                return this;
            }

            var item = g.gameObject.GetComponentInParent<ListItemWithContextMenu>();
            if (item != null)
            {
                if (deactivatedItems.Contains(item))
                {
                    return item;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Walks parent by parent up to the root; true when g is this object or one of its descendants.
    /// </summary>
    private bool IsThisObjectHierarchy(GameObject g)
    {
        if (g == gameObject)
        {
            return true;
        }

        if (g.transform.parent != null)
        {
            return IsThisObjectHierarchy(g.transform.parent.gameObject);
        }
        return false;
    }

    /// <summary>
    /// Editor Reset hook: wires the animator and button on the same object.
    /// </summary>
    private void Reset()
    {
        ButtonAnimator = GetComponent<Animator>();
        Button = GetComponent<Button>();
    }
}
