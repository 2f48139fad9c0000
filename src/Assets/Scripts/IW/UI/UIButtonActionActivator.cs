/*
 * Lets input actions drive a UI Button. If any configured action went down this frame while the
 * button has focus, it invokes OnActionEvent and can also fake a pointer click with the
 * pressed-then-normal animation. It also tracks whether any action is held, and fires OnButtonDown
 * and OnButtonUp on the frames where that state changes. When OnlyIfSelected is set, focus first
 * requires the EventSystem selection to be the target object. After that it follows the focus
 * group, or without a group, requires that no window is open.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Simulates a click on a button when the specific action is performed.
/// </summary>
public class UIButtonActionActivator : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] public InputIcon Icon;
    [SerializeField] public UIFocusGroup FocusGroup;

    // Tap
    [SerializeField] private bool DoClick = true;

    // Action
    [SerializeField] private InputActions[] Actions = new InputActions[1];
    /// <summary>
    /// When false, all actions are ignored while the current device is mouse and keyboard.
    /// </summary>
    [SerializeField] private bool EnabledForKeyboardInput = true;
    [SerializeField] private bool OnlyIfSelected;
    /// <summary>
    /// The object that must be selected when OnlyIfSelected is on. When unset, this component's own
    /// object is used.
    /// </summary>
    [SerializeField, HideInInspectorBasedOn("OnlyIfSelected", true)] private GameObject SelectableTarget;

    [Tooltip("The event that will be invoked when action is activated.")]
    [SerializeField] private UnityEvent OnActionEvent;

    // Changes
    [Tooltip("The event that will be invoked when action button is hold down.")]
    [SerializeField] private UnityEvent OnButtonDown;

    [Tooltip("The event that will be invoked when action button is released.")]
    [SerializeField] private UnityEvent OnButtonUp;
    /// <summary>
    /// Whether any action was held and focused last frame, used to detect press and release edges.
    /// </summary>
    private bool previousState;

    /// <summary>
    /// Shared by all instances and created on the first simulated click from the EventSystem
    /// current at that moment.
    /// </summary>
    private static PointerEventData pointerData;

    /// <summary>
    /// The icon only shows the first action, so when an Icon is assigned the array needs at least
    /// one entry.
    /// </summary>
    public void SetAction(InputActions[] actions)
    {
        this.Actions = actions;
        if (this.Icon != null)
        {
            this.Icon.SetIcon(this.Actions[0]);
        }
    }

    /// <summary>
    /// Editor callback that fills the references when the component is added or reset. Awake
    /// repeats the button and focus group lookups for any that are still empty.
    /// </summary>
    private void Reset()
    {
        this.button = this.GetComponent<Button>();
        this.Icon = this.GetComponentInChildren<InputIcon>();
        this.FocusGroup = this.GetComponentInParent<UIFocusGroup>();
    }

    private void Awake()
    {
        if (this.FocusGroup == null)
        {
            this.FocusGroup = this.GetComponentInParent<UIFocusGroup>();
        }
        if (this.button == null)
        {
            this.button = this.GetComponent<Button>();
        }
        if (Icon != null)
        {
            Icon.SetIcon(this.Actions[0]);
        }
    }

    private void Update()
    {
        // This returns before previousState is updated. A press begun while the overlay is open
        // therefore fires OnButtonDown on the first frame after it closes.
        if (DebugOverlay.IsVisible) { return; }
        bool hasFocus = this.HasFocus;
        // This uses the went-down-this-frame check, so holding an action activates once and does
        // not repeat.
        if (this.IsDown && hasFocus)
        {
            this.ActivateButton();
        }
        bool pressed = this.IsPressed && hasFocus;
        // For example, held on frames 1 to 3 gives OnButtonDown on frame 1 and OnButtonUp on frame
        // 4. Losing focus while held also counts as a release.
        if (pressed && !previousState)
        {
            OnButtonDown.Invoke();
        }
        if (!pressed && previousState)
        {
            OnButtonUp.Invoke();
        }
        previousState = pressed;
    }

    private bool HasFocus
    {
        get
        {
            if (this.OnlyIfSelected)
            {
                GameObject selectable = this.SelectableTarget != null ? SelectableTarget.gameObject : this.gameObject;
                // Without an EventSystem the selection check is skipped and focus falls through to
                // the group or window test.
                if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != selectable)
                {
                    return false;
                }
            }
            if (FocusGroup != null)
            {
                return FocusGroup.HasFocus;
            }
            // Without a focus group, the button is live only while WindowManager reports no open
            // window.
            return !WindowManager.AnyWindowOpen;
        }
    }

    private static bool IsInParent(Transform t, GameObject obj)
    {
        if (t.parent == null) { return false; }

        if (t.parent.gameObject == obj)
        {
            return true;
        }
        return IsInParent(t.parent, obj);
    }

    private bool IsDown
    {
        get
        {
            // Same device and keyboard gate as IsPressed. The difference is that any action going
            // down this frame is enough here, instead of any action being held.
            if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard && !EnabledForKeyboardInput) { return false; }
            for (int i = 0; i < this.Actions.Length; i++)
            {
                if (InputManager.GetButtonDown(this.Actions[i]))
                {
                    return true;
                }
            }
            return false;
        }
    }

    private bool IsPressed
    {
        get
        {
            if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard && !EnabledForKeyboardInput) { return false; }
            for (int i = 0; i < this.Actions.Length; i++)
            {
                if (InputManager.GetButton(this.Actions[i]))
                {
                    return true;
                }
            }
            return false;
        }
    }

    private void ActivateButton()
    {
        // The event fires even when DoClick is off or the button is not interactable.
        this.OnActionEvent.Invoke();

        if (DoClick && this.button != null && this.button.IsInteractable())
        {
            if (pointerData == null)
            {
                pointerData = new PointerEventData(EventSystem.current);
            }

            // The button's click handler is called directly, which runs its onClick listeners the
            // same way a real pointer click would.
            this.button.OnPointerClick(pointerData);

            if (this.button.animator != null)
            {
                this.button.animator.SetTrigger(this.button.animationTriggers.pressedTrigger);

                // The normal trigger is queued 0.1 later through InvokeActionRealtime. It is
                // skipped if by then the button is no longer interactable or its object is
                // inactive.
                this.InvokeActionRealtime(delegate
                {
                    if (this.button.IsInteractable() && this.gameObject.activeInHierarchy) this.button.animator.SetTrigger(this.button.animationTriggers.normalTrigger);
                }, 0.1f);
            }
        }
    }
}
