/*
 * Drives the blur Animator's IsBlurred bool from two flags, blurring when either is set; each
 * setter reapplies at once.
 */
using UnityEngine;

public class ScreenBlurEffect : MonoBehaviour
{
    [SerializeField] Animator ScreenBlur;

    static int IsBlurredHash = Animator.StringToHash("IsBlurred");

    bool isBlurred;
    public bool IsBlurred
    {
        get
        {
            return isBlurred;
        }
        set
        {
            isBlurred = value;
            UpdateBlur();
        }
    }

    bool overrideBlurred;
    public bool OverrideBlurred
    {
        get
        {
            return overrideBlurred;
        }
        set
        {
            overrideBlurred = value;
            UpdateBlur();
        }
    }

    void Awake()
    {
        // Unscaled time lets the blur animate while the game is paused.
        ScreenBlur.updateMode = AnimatorUpdateMode.UnscaledTime;
    }

    private void UpdateBlur()
    {
        ScreenBlur.SetBool(IsBlurredHash, isBlurred || OverrideBlurred);
    }

    private void Reset()
    {
        ScreenBlur = GetComponent<Animator>();
    }
}
