/*
 * Maps the IsVisible property onto the Animator's IsVisible bool, reacting only to changes.
 * Becoming visible also activates the GameObject, while hiding leaves deactivation to others.
 */
using UnityEngine;

public class SirenAnimation : MonoBehaviour
{
    [SerializeField]
    private Animator Animator;

    private bool isVisible;
    public bool IsVisible
    {
        get => isVisible;
        set
        {
            if (isVisible == value)
            {
                return;
            }
            isVisible = value;

            SetVisibility();
        }
    }

    private static int IsVisibleHash = Animator.StringToHash("IsVisible");

    private void Reset()
    {
        Animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        // Resets only the field, so setting true afterwards counts as a change and pushes the bool
        // again.
        isVisible = false;
    }

    private void SetVisibility()
    {
        if (isVisible)
        {
            gameObject.SetActive(true);
        }
        Animator.SetBool(IsVisibleHash, isVisible);
    }
}
