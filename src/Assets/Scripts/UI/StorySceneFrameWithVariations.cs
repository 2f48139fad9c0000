/*
 * Cycles through the Variations images in order, wrapping to the first, with currentIndex -1
 * meaning that nothing is shown. ShowNextVariation activates the next image on top and resets the
 * motion unless it continues a running shot. It then starts a transition that later deactivates
 * the replaced image. Hide transitions the current image out. Update advances the motion time, and
 * UpdateMotion applies the scale and offset to the current image only.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A frame of a story page. Its variations (pictures) are shown one after the other, each coming in with an entry
// animation (a fade, or a wipe along the fill direction its image is set up with). The frame's motion (zoom or pan)
// runs over the whole shot: a variation that comes in without an entry animation goes on with it.
public class StorySceneFrameWithVariations : MonoBehaviour
{
    /// <summary>
    /// The shader property on each variation's material that receives the mask texture.
    /// </summary>
    private const string MaskTextureName = "_MaskTex";
    /// <summary>
    /// The extra scale at full motion; with multiplier 1, a zoom-in ends at scale 1.1.
    /// </summary>
    private const float ZoomAmount = 0.1f;
    /// <summary>
    /// The offset, in local units, at full motion of a pan.
    /// </summary>
    private const float PanDistance = 50f;

    public List<Image> Variations = new List<Image>();

    /// <summary>
    /// This is -1 while hidden, and Update and Hide then do nothing.
    /// </summary>
    private int currentIndex = -1;
    private StoryFrameAnimationTypes animationType;
    private float animationMultiplier;
    private float animationDuration;
    private float animationTime;

    /// <summary>
    /// True while any variation object is active, which includes a variation still going out after
    /// Hide.
    /// </summary>
    public bool HasActiveVariant
    {
        get
        {
            for (int i = 0; i < Variations.Count; i++)
            {
                if (Variations[i].gameObject.activeSelf == true)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public void Hide(StoryFrameEntryAnimations entryAnimation, float fadeSpeed)
    {
        if (currentIndex < 0)
        {
            return;
        }

        StartCoroutine(TransitionCoroutine(Variations[currentIndex], null, entryAnimation, fadeSpeed, false));
        // The index is reset at once, so a later ShowNextVariation starts again from variation 0
        // even while the old one is still going out.
        currentIndex = -1;
    }

    public void ShowNextVariation(
        float time, float duration,
        StoryFrameEntryAnimations entryAnimation, StoryFrameAnimationTypes animation, Texture maskTexture,
        float multiplier, float fadeSpeed)
    {
        // Captured before the index moves on, so that the transition can deactivate it once the
        // new image is in.
        Image replaced = currentIndex >= 0 ? Variations[currentIndex] : null;
        // Starting from -1 this gives 0; with three variations the order runs 0, 1, 2, 0.
        // Variations must not be empty, or the modulo by zero throws.
        currentIndex = (currentIndex + 1) % Variations.Count;
        Image variation = Variations[currentIndex];

        variation.material.SetTexture(MaskTextureName, maskTexture);
        // Drawn last among its siblings, so it covers the image it replaces while it comes in.
        variation.transform.SetAsLastSibling();
        variation.gameObject.SetActive(true);

        // Otherwise the animation, multiplier and duration arguments are ignored, and the running
        // motion keeps its elapsed time.
        if (replaced == null || entryAnimation != StoryFrameEntryAnimations.None)
        {
            animationType = animation;
            animationMultiplier = multiplier;
            animationDuration = duration;
            animationTime = 0f;
        }
        // Applied at once, so the new image does not show for a frame at its old scale or
        // position.
        UpdateMotion();

        StartCoroutine(TransitionCoroutine(variation, replaced, entryAnimation, fadeSpeed, true));
    }

    private void Update()
    {
        if (currentIndex < 0)
        {
            return;
        }

        animationTime += Time.deltaTime;
        UpdateMotion();
    }

    private void UpdateMotion()
    {
        // amount rises from 0 to the multiplier over the duration and then holds; a zero duration
        // jumps straight to the end. For example, with multiplier 2 and duration 4, after 1 second
        // amount is 2 × 0.25 = 0.5.
        float amount = animationMultiplier * (animationDuration > 0f ? Mathf.Clamp01(animationTime / animationDuration) : 1f);
        float zoom = 1f;
        Vector3 offset = Vector3.zero;
        switch (animationType)
        {
            case StoryFrameAnimationTypes.ZoomIn:
                zoom += ZoomAmount * amount;
                break;
            case StoryFrameAnimationTypes.ZoomOut:
                // Zoom-out runs backwards: it starts at 1 + ZoomAmount × multiplier and ends at 1,
                // so with multiplier 1 it goes from 1.1 to 1.
                zoom += ZoomAmount * (animationMultiplier - amount);
                break;
            case StoryFrameAnimationTypes.PanLeft:
                offset.x = -PanDistance * amount;
                break;
            case StoryFrameAnimationTypes.PanRight:
                offset.x = PanDistance * amount;
                break;
            case StoryFrameAnimationTypes.PanUp:
                offset.y = PanDistance * amount;
                break;
            case StoryFrameAnimationTypes.PanDown:
                offset.y = -PanDistance * amount;
                break;
        }

        // Only the current variation is moved; a replaced image keeps the transform it had.
        Transform picture = Variations[currentIndex].transform;
        picture.localScale = new Vector3(zoom, zoom, 1f);
        picture.localPosition = offset;
    }

    // Brings a variation in, or takes it out; the variation it replaces goes once it is in.
    private IEnumerator TransitionCoroutine(
        Image variation, Image replaced, StoryFrameEntryAnimations entryAnimation, float fadeSpeed, bool entering)
    {
        if (entryAnimation != StoryFrameEntryAnimations.None)
        {
            // shown climbs from 0 at fadeSpeed per second, so fadeSpeed 2 takes half a second. The
            // loop exits before reaching 1, so the end state is set after it.
            for (float shown = 0f; shown < 1f; shown += Time.deltaTime * fadeSpeed)
            {
                SetShown(variation, entryAnimation, entering ? shown : 1f - shown);
                yield return null;
            }
        }
        // Sets the exact end state, including when there is no entry animation and the loop was
        // skipped.
        SetShown(variation, entryAnimation, entering ? 1f : 0f);

        if (!entering)
        {
            // An outgoing variation is deactivated only after its fade or wipe has finished.
            variation.gameObject.SetActive(false);
        }
        // The replaced image stays underneath until the new one fully covers it. With one
        // variation, both are the same image and it stays active.
        if (replaced != null && replaced != variation)
        {
            replaced.gameObject.SetActive(false);
        }
    }

    private static void SetShown(Image variation, StoryFrameEntryAnimations entryAnimation, float shown)
    {
        Color color = variation.color;
        // Fade drives the alpha, while Vertical and Horizontal drive fillAmount, whose direction
        // comes from the Image's fill setup. None leaves both at full.
        color.a = entryAnimation == StoryFrameEntryAnimations.Fade ? shown : 1f;
        variation.color = color;
        variation.fillAmount = entryAnimation == StoryFrameEntryAnimations.Vertical || entryAnimation == StoryFrameEntryAnimations.Horizontal ? shown : 1f;
    }
}
