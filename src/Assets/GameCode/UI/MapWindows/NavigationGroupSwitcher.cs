/*
 * Steps an index through the serialized navigation groups on Next and Previous presses, wrapping
 * at both ends. It reacts only while HasFocus holds, which depends on the owning window, the
 * fullscreen message, a closing window and exclusive input focus. Enabling the component always
 * starts again from the first group.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavigationGroupSwitcher : MonoBehaviour
{
    [SerializeField]
    UIGroupNavigation[] Groups;

    BaseWindow window;

    int index;

	void Awake()
	{
        // The window is looked up on this object first and then on its parents; it may stay null,
        // and HasFocus then uses the no-window rule.
        window = GetComponent<BaseWindow>();
        if (window == null)
        {
            window = GetComponentInParent<BaseWindow>();
        }
	}

    void OnEnable()
    {
        index = 0;
    }

    void Update()
    {
        if (!HasFocus)
        {
            return;
        }

        if (InputManager.GetButtonDown(InputActions.Next))
        {
            DeactivateCurrentGroup();
            ++index;
            // Wraps forward, e.g. with 3 groups, index 2 becomes 3 and is reset to 0.
            if (index > Groups.Length - 1)
            {
                index = 0;
            }
            ActivateCurrentGroup();
        }
        else if (InputManager.GetButtonDown(InputActions.Previous))
        {
            DeactivateCurrentGroup();
            --index;
            if (index < 0)
            {
                // Wraps backward, e.g. with 3 groups, index 0 becomes -1 and is set to 2.
                index = Groups.Length - 1;
            }
            ActivateCurrentGroup();
        }
    }

    void DeactivateCurrentGroup()
    {
    }

    void ActivateCurrentGroup()
    {
    }

    bool HasFocus
    {
        get
        {
            if (ScreenFade.FullscreenMessageVisible)
            {
                return false;
            }
            // A window still running its close keeps focus away until it has completely closed.
            if ((WindowManager.LastWindowClosing != null) && !WindowManager.LastWindowClosing.CompletelyClosed)
            {
                return false;
            }
            if (InputManager.ExclusiveFocusHolder != null)
            {
                return false;
            }

            if (window != null)
            {
                return window.HasFocus && window.CompletelyOpen;
            }

            // Without an owning window, this counts as focused only while no window is open at
            // all.
            return !WindowManager.AnyWindowOpen;
        }
    }
}
