/*
 * Replaces the Button's built-in selection transition with an animation of an overlay image's
 * color and the button's uniform scale. DoStateTransition records the current color and scale,
 * picks targets for the new state and raises a flag. LateUpdate then interpolates toward the
 * targets over BlendTime. When the time runs out it snaps to the targets and deactivates the
 * overlay if its alpha is zero. Only the x scale is read as the starting scale, so the transform
 * is treated as uniform.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardButton : Button
{
    [SerializeField] private Image Overlay;
    [SerializeField] private float BlendTime = 0.2f;
    [SerializeField] private float HighlightedScale = 1.1f;
    [SerializeField] private float HighlightedOverlay = 0.2f;
    [SerializeField] private float DisabledOverlay = 0.4f;

    SelectionState cState;
    Color initialColor;
    float initialScale;
    Color targetColor;
    float targetScale;
    bool transitioning;
    float duration;

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        if (Overlay == null)
            return;

        // Repeating the current state is ignored so a running blend is not restarted; cState
        // starts at the enum's default value, so a first transition to that value is skipped too.
        if (state == cState)
            return;

        cState = state;

        // An instant transition gets zero duration, so the next LateUpdate goes straight to the
        // snap branch.
        duration = instant ? 0 : BlendTime;
        // Starting from the overlay's present color and scale lets an interrupted blend continue
        // smoothly from wherever it had reached.
        initialColor = Overlay.color;
        initialScale = transform.localScale.x;
        transitioning = true;

        // States without a case keep the previous targets, but transitioning is still set, so they
        // blend toward whatever was last chosen.
        switch (state)
        {
            case SelectionState.Normal:
                targetColor = new Color(1, 1, 1, 0);
                targetScale = 1;
                break;

            case SelectionState.Highlighted:
                targetColor = new Color(1, 1, 1, HighlightedOverlay);
                targetScale = HighlightedScale;
                break;
            case SelectionState.Pressed:
                targetColor = new Color(1, 1, 1, HighlightedOverlay);
                targetScale = HighlightedScale;
                break;

            case SelectionState.Disabled:
                targetColor = new Color(0, 0, 0, DisabledOverlay);
                targetScale = 1;
                break;
        }
    }

    private void LateUpdate()
    {
        if (!transitioning)
            return;

        duration -= Time.deltaTime;

        if (duration <= 0)
        {
            transform.localScale = new Vector3(targetScale, targetScale, targetScale);
            Overlay.color = targetColor;
            Overlay.gameObject.SetActive(targetColor.a > 0);
            transitioning = false;
            return;
        }
        else
        {
            // factor falls from 1 to 0 as time passes, so the lerps run from the initial value to
            // the target. Example: BlendTime 0.2 with 0.05 elapsed leaves duration 0.15 and factor
            // 0.75; scaling from 1 to 1.1 then gives 1.025.
            float factor = duration / BlendTime;

            var actualScale = Mathf.Lerp(targetScale, initialScale, factor);
            transform.localScale = new Vector3(actualScale, actualScale, actualScale);

            var actualColor = Color.Lerp(targetColor, initialColor, factor);
            Overlay.color = actualColor;
            Overlay.gameObject.SetActive(actualColor.a > 0);
        }
    }
}
