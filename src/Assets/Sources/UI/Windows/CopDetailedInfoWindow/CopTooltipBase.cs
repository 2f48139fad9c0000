/*
 * Two-stage tooltip: a short input hint that can expand into full details. Show and Hide calls
 * only set flags, and Update moves the alphas and the size toward them every frame using unscaled
 * time. Hide calls naming a cop other than the stored one are ignored. Subclasses can override
 * ShowDetails, Start and Update, and report a new expanded size through UpdateFullTooltipSize.
 */
using UnityEngine;

public class CopTooltipBase : MonoBehaviour
{
    [SerializeField]
    public CanvasGroup InputHintGroup;

    [SerializeField]
    public RectTransform InputHintRect;

    [SerializeField]
    public CanvasGroup CanvasGroup;

    [SerializeField]
    public CanvasGroup DetailsGroup;

    [SerializeField]
    public RectTransform RectTransform;

    [SerializeField]
    public float InputHintFadeSpeed = 4f;

    [SerializeField]
    public float FadeSpeed = 4f;

    private bool inputHintVisible;

    /// <summary>
    /// Only ShowDetails stores the cop; it is cleared once both the hint and the details are
    /// hidden.
    /// </summary>
    private Employee cop;

    protected bool detailsVisible;

    /// <summary>
    /// Size when the details are fully visible; Start captures it from the initial sizeDelta.
    /// </summary>
    private Vector2 fullSize;

    private float detailsVisibility;

    /// <summary>
    /// Showing the hint collapses the details.
    /// </summary>
    public void ShowInputHint(Employee cop)
    {
        base.gameObject.SetActive(value: true);
        inputHintVisible = true;
        detailsVisible = false;
    }

    public virtual void ShowDetails(Employee cop)
    {
        this.cop = cop;
        base.gameObject.SetActive(value: true);
        detailsVisible = true;
    }

    public void HideDetails(Employee cop)
    {
        // Applies when the cop matches the stored one or none is stored.
        if (this.cop == cop || this.cop == null)
        {
            detailsVisible = false;
            if (!inputHintVisible)
            {
                this.cop = null;
            }
        }
    }

    public void HideInputHint(Employee cop)
    {
        if (this.cop == cop || this.cop == null)
        {
            inputHintVisible = false;
            if (!detailsVisible)
            {
                this.cop = null;
            }
        }
    }

    public virtual void Start()
    {
        fullSize = RectTransform.sizeDelta;
        CanvasGroup.alpha = 0f;
        InputHintGroup.alpha = 0f;
        DetailsGroup.alpha = 0f;
    }

    protected void UpdateFullTooltipSize(Vector2 newSize)
    {
        fullSize = newSize;
    }

    public virtual void Update()
    {
        if (detailsVisible)
        {
            // detailsVisibility stays within 0..1; at FadeSpeed 4 a full fade takes 0.25 seconds.
            detailsVisibility = Mathf.Clamp01(detailsVisibility + FadeSpeed * Time.unscaledDeltaTime);
        }
        else
        {
            detailsVisibility = Mathf.Clamp01(detailsVisibility - FadeSpeed * Time.unscaledDeltaTime);
        }
        DetailsGroup.alpha = detailsVisibility;
        // The squared factor makes growth start slowly: at visibility 0.5 the size has moved only
        // 25% from the hint size toward fullSize.
        RectTransform.sizeDelta = Vector2.Lerp(InputHintRect.sizeDelta, fullSize, detailsVisibility * detailsVisibility);
        if (inputHintVisible && !detailsVisible)
        {
            InputHintGroup.alpha += InputHintFadeSpeed * Time.unscaledDeltaTime;
        }
        else
        {
            InputHintGroup.alpha -= FadeSpeed * Time.unscaledDeltaTime;
        }
        // The root group fades in while either part is visible, and the object is deactivated once
        // its alpha reaches 0.
        if (detailsVisible || inputHintVisible)
        {
            CanvasGroup.alpha += FadeSpeed * Time.unscaledDeltaTime;
            return;
        }
        CanvasGroup.alpha -= FadeSpeed * Time.unscaledDeltaTime;
        if (CanvasGroup.alpha == 0f)
        {
            base.gameObject.SetActive(value: false);
        }
    }
}
