/*
 * Shows a select hint or a continue hint through animator flags. Each method sets both flags, so
 * at most one hint is visible at a time.
 */
using UnityEngine;

public class ListHint : MonoBehaviour
{
    private static int IsVisibleHash = Animator.StringToHash("IsVisible");

    [SerializeField]
    private Animator SelectAnimator;
    [SerializeField]
    private Animator ContinueAnimator;

    public void ShowSelectHint()
    {
        SelectAnimator.SetBool(IsVisibleHash, true);
        ContinueAnimator.SetBool(IsVisibleHash, false);
    }

    public void ShowContinueHint()
    {
        SelectAnimator.SetBool(IsVisibleHash, false);
        ContinueAnimator.SetBool(IsVisibleHash, true);
    }

    public void HideHints()
    {
        SelectAnimator.SetBool(IsVisibleHash, false);
        ContinueAnimator.SetBool(IsVisibleHash, false);
    }
}
