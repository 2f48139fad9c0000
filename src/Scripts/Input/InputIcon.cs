/*
 * Shows the sprite for one input action on the current device. It refreshes when the device
 * changes or when its optional focus group gains or loses focus.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputIcon : MonoBehaviour
{
    [SerializeField] private Image Image;

    [SerializeField] private InputActions Action = InputActions.None;
    [SerializeField] private bool ShowForMouseAndKeyboard;
    [SerializeField] private GameObject AdditionalHintObject;
    [SerializeField] public UIFocusGroup FocusGroup;
    [SerializeField] private LayoutElement LayoutElement;
    
    InputActions action = InputActions.None;
    InputDevices device;

    public void SetIcon(InputActions action) {
        this.action = action;
        device = InputManager.CurrentDevice;
        Image.sprite = action.GetIcon(device);
        
            // Visible when a sprite exists and the device is a controller, or on mouse/keyboard
            // and touch when ShowForMouseAndKeyboard is set.
            bool visible = Image.sprite != null && ((InputManager.CurrentDevice != InputDevices.MouseAndKeyboard &&
                                                      InputManager.CurrentDevice != InputDevices.TouchScreen) ||
                                                     ShowForMouseAndKeyboard);
            Image.enabled = visible && (FocusGroup ? FocusGroup.HasFocus : true);
            if(LayoutElement != null)
            {
                // Layout follows visibility alone, so an unfocused but visible icon keeps its
                // space.
                LayoutElement.ignoreLayout = !visible;
            }

            if (AdditionalHintObject != null)
            {
                AdditionalHintObject.SetActive(visible && (FocusGroup ? FocusGroup.HasFocus : true));
            }

            if (FocusGroup != null)
            {
                focusHad = FocusGroup.HasFocus;
            }
        
        
    }

    /// <summary>
    /// Editor-time defaults taken from this object and its parents.
    /// </summary>
    private void Reset()
    {
        Image = GetComponent<Image>();
        LayoutElement = GetComponent<LayoutElement>();
        FocusGroup = GetComponentInParent<UIFocusGroup>();
    }

    private void Awake()
    {
        // Falls back to the serialized action only if SetIcon was not already called before Awake.
        if (action == InputActions.None) {
            SetIcon(Action);
        }
    }

    private bool focusHad;
    void Update()
    {
        // Rebuilds when the device or the focus state differs from what the last SetIcon recorded.
        if (InputManager.CurrentDevice != device || (FocusGroup != null && FocusGroup.HasFocus != focusHad))
        {
            SetIcon(action);
        }
    }
}
