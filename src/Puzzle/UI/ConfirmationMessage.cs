/*
 * A two-step confirmation dialog: a prompt answered with yes or no, then an optional result
 * message closed with OK. Show takes exclusive input focus and stores the accept and close
 * callbacks. OnYes runs the accept callback and then either reveals the result message or releases
 * focus and runs the close callback. OnNo and OnOK hide everything and run the close callback. The
 * isShowing flags gate each button handler, so a button only acts while its panel is the one on
 * screen.
 */
using UnityEngine;
using System;
using TMPro;

public class ConfirmationMessage : MonoBehaviour
{
    private static int IsVisibleHash = Animator.StringToHash("IsVisible");

    [SerializeField]
    private Animator ConfirmationMessageAnimator;
    [SerializeField]
    private TextMeshProUGUI ConfirmationMessageText;

    [SerializeField]
    private Animator ResultMessageAnimator;
    [SerializeField]
    private TextMeshProUGUI ResultMessageText;

    private bool isShowingConfirmation;
    private bool isShowingResult;
    /// <summary>
    /// Fixed by Show: true only when a non-empty result message was given, which decides whether
    /// OnYes moves on to the result panel or closes at once.
    /// </summary>
    private bool shouldShowResult;

    /// <summary>
    /// Both callbacks fire at most once per Show because RaiseCallback clears the field before
    /// invoking it.
    /// </summary>
    private Action acceptCallback;
    private Action closeCallback;

    public void Show(string confirmationMessage, string resultMessage, Action acceptCallback, Action closeCallback)
    {
        InputManager.GetExclusiveFocus(gameObject);

        this.acceptCallback = acceptCallback;
        this.closeCallback = closeCallback;

        isShowingConfirmation = true;
        isShowingResult = false;

        ConfirmationMessageText.text = confirmationMessage;
        ConfirmationMessageAnimator.SetBool(IsVisibleHash, true);

        // A null or empty result message skips the result stage; the old result text is then left
        // as it was, but the result panel is never made visible.
        shouldShowResult = !string.IsNullOrEmpty(resultMessage);
        if (shouldShowResult)
        {
            ResultMessageText.text = resultMessage;
        }
        // Hides any result panel left over from a previous round, so a new prompt always starts on
        // the confirmation stage.
        ResultMessageAnimator.SetBool(IsVisibleHash, false);
    }

    public void Hide()
    {
        // Returning early when nothing is shown keeps focus from being released twice; OnEnable
        // and OnDisable call this even when the dialog was never opened.
        if (!isShowingConfirmation && !isShowingResult)
        {
            return;
        }

        InputManager.ReleaseExclusiveFocus();
        ConfirmationMessageAnimator.SetBool(IsVisibleHash, false);
        ResultMessageAnimator.SetBool(IsVisibleHash, false);

        isShowingConfirmation = false;
        isShowingResult = false;
    }

    public void OnYes()
    {
        if (!isShowingConfirmation)
        {
            return;
        }

        // Cleared before the callback runs, so a repeated OnYes, including one made from inside
        // the callback, returns at the guard.
        isShowingConfirmation = false;

        RaiseCallback(ref acceptCallback);

        ConfirmationMessageAnimator.SetBool(IsVisibleHash, false);

        if (shouldShowResult)
        {
            ResultMessageAnimator.SetBool(IsVisibleHash, true);
            isShowingResult = true;
        }
        else
        {
            // Without a result stage the dialog is finished here, so focus is released without
            // going through Hide.
            InputManager.ReleaseExclusiveFocus();
            RaiseCallback(ref closeCallback);
        }
    }

    public void OnNo()
    {
        if (!isShowingConfirmation)
        {
            return;
        }
        Hide();
        RaiseCallback(ref closeCallback);
    }

    public void OnOK()
    {
        if (!isShowingResult)
        {
            return;
        }
        Hide();
        RaiseCallback(ref closeCallback);
    }

    private void OnEnable()
    {
        Hide();
    }

    private void OnDisable()
    {
        Hide();
    }

    /// <summary>
    /// Takes the field by reference and nulls it before invoking. If the callback calls Show again,
    /// the new callback it stores is not wiped, and the old one cannot fire twice.
    /// </summary>
    private void RaiseCallback(ref Action callback)
    {
        var temp = callback;
        callback = null;
        if (temp != null)
        {
            temp();
        }
    }
}
