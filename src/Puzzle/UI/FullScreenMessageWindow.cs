/*
 * A modal full-screen message with up to two option buttons. It registers with WindowManager as a
 * focus group at system full-screen priority. Show activates the object, switches to the default
 * input map and stores a one-shot callback. SelectOption passes the chosen option index to that
 * callback. Hide unregisters the window and plays the hide animation. Half a second of real time
 * later it marks the window closed, and Update then deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class FullScreenMessageWindow : PriorityFocusGroup
{
    [SerializeField]
    private Animator Animator;
    [SerializeField]
    private TextMeshProUGUI MessageText;
    [SerializeField]
    private Button Option1Button;
    [SerializeField]
    private TextMeshProUGUI Option1Text;
    [SerializeField]
    private Button Option2Button;
    [SerializeField]
    private TextMeshProUGUI Option2Text;
    [SerializeField]
    private UIGroupNavigation Navigation;

    private Action<int> callback;
    /// <summary>
    /// Real time since the window stopped being open; Show sets it back to zero.
    /// </summary>
    private float timeClosed;

    public bool IsOpen
    {
        get;
        private set;
    }

    public override UIElementPriority Priority
    {
        get { return UIElementPriority.SystemFullScreenMessage; }
    }

    public void Show(string message, string option1, string option2, Action<int> callback)
    {
        // The object is activated first, because Update switches it off whenever IsOpen is false.
        gameObject.SetActive(true);
        Animator.SetBool("IsVisible", true);
        WindowManager.OnFocusGroupOpened(this);
        InputManager.CurrentMapCategory = InputMapCategories.Default;
        // Drops any exclusive input action so the window's buttons can receive input.
        InputManager.ReleaseExclusiveActionId();
        IsOpen = true;
        timeClosed = 0;

        this.callback = callback;
        MessageText.text = message;

        // A null or empty option text hides that button entirely.
        if (string.IsNullOrEmpty(option1))
        {
            Option1Button.gameObject.SetActive(false);
        }
        else
        {
            Option1Button.gameObject.SetActive(true);
            Option1Text.text = option1;
        }

        if (string.IsNullOrEmpty(option2))
        {
            Option2Button.gameObject.SetActive(false);
        }
        else
        {
            Option2Button.gameObject.SetActive(true);
            Option2Text.text = option2;
        }

        // Marks navigation dirty, since the set of active buttons may have changed.
        Navigation.SetDirty();
    }

    public void Hide(Action callback)
    {
        WindowManager.OnFocusGroupClosed(this);
        Animator.SetBool("IsVisible", false);
        // Uses realtime so closing still finishes while game time is stopped; IsOpen stays true
        // during the 0.5 s animation.
        this.InvokeActionRealtime(() =>
        {
            IsOpen = false;
            if (callback != null)
            {
                callback();
            }
        }, 0.5f);
    }

    private void Update()
    {
        if (IsOpen)
        {
            return;
        }

        timeClosed += Time.unscaledDeltaTime;

        // The first frame with a positive unscaled delta after closing deactivates the object.
        // This also happens if the object is active without Show ever being called.
        if (timeClosed > 0)
        {
            gameObject.SetActive(false);
        }
    }

    public void SelectOption(int option)
    {
        // The callback is cleared before it runs, so only the first selection per Show is
        // reported; Hide does not clear it.
        var temp = callback;
        callback = null;
        if (temp != null)
        {
            temp(option);
        }
    }
}
