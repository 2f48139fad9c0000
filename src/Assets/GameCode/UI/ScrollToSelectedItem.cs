/*
 * On selection, scrolls the enclosing ScrollRect through SmoothScroll so this item plus Padding
 * comes into view. Layout data such as the components and heights is cached and rebuilt lazily,
 * when enabled or when the content height changes by 0.1 or more. Positions are measured in canvas
 * units down from the content top. Targets within SnapPixels of either end are pushed to that end.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollToSelectedItem : MonoBehaviour, ISelectHandler
{
    [SerializeField]
    [Tooltip("How many pixels in the top or bottom of the scroll area will be snapped when scrolling to this item.")]
    float SnapPixels = 50f;

    [SerializeField]
    [Tooltip("How many pixels around this item sould also be visible when selected.")]
    float Padding = 10f;

    float h;
    RectTransform rect;
    Canvas canvas;
    Camera uiCamera;
    ScrollRect scroll;
    SmoothScroll smoothScroll;

    float hContent;
    float hScroll;
    float hDelta;
    bool dataNeedsUpdate = true;

    void ISelectHandler.OnSelect(BaseEventData eventData) 
    {
        ScrollToThis();
    }

	void Update()
	{
        if (scroll == null)
        {
            return;
        }

        // A content height change invalidates the cache, so the next selection measures again.
        if (!AlmostTheSame(hContent, scroll.content.rect.height))
        {
            dataNeedsUpdate = true;
        }
	}

	void OnEnable()
	{
        dataNeedsUpdate = true;
	}

	void ScrollToThis()
    {
        UpdateScrollData();

        if (scroll == null || rect == null)
        {
            return;
        }

        // Content no taller than the viewport has nothing to scroll, and this also keeps the
        // divisions below away from zero.
        if (hDelta <= 0)
        {
            return;
        }

        h = rect.rect.height;

        //Convert my position to my parent's position
        float y = GetYRelativeToContent();

        if (IsAbove(y - Padding))
        {
            float positionFromTop = y - Padding;
            // E.g. hContent 1000 and hScroll 400 give hDelta 600; a top edge at 150 gives 1 −
            // 150/600 = 0.75.
            float normalizedPosition = Mathf.Clamp01(1f - positionFromTop / (hDelta));
            normalizedPosition = SnapScrollToTop(normalizedPosition, hDelta);
            smoothScroll.ScrollTo(normalizedPosition);
            return;
        }

        if (IsBelow(y + h + Padding))
        {
            // With the same sizes, a bottom edge at 900 gives (1000 − 900)/600 ≈ 0.167; SnapPixels
            // 50 makes snap ≈ 0.083, so no snap.
            float normalizedPosition = Mathf.Clamp01((hContent - (y + h + Padding)) / (hDelta));
            normalizedPosition = SnapScrollToBottom(normalizedPosition, hDelta);
            smoothScroll.ScrollTo(normalizedPosition);
            return;
        }
    }

    void UpdateScrollData()
    {
        if (!dataNeedsUpdate)
        {
            return;
        }

        dataNeedsUpdate = false;

        rect = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();
        uiCamera = canvas.worldCamera;
        scroll = transform.GetComponentInParent<ScrollRect>();
        if (scroll == null)
        {
            return;
        }

        smoothScroll = transform.GetComponentInParent<SmoothScroll>();

        hContent = scroll.content.rect.height;
        hScroll = scroll.GetComponent<RectTransform>().rect.height;
        hDelta = hContent - hScroll;
    }

    /// <summary>
    /// Values within SnapPixels of the top, e.g. above 1 − 50/600 ≈ 0.917, become exactly 1.
    /// </summary>
    float SnapScrollToTop(float v, float hDelta)
    {
        float snap = SnapPixels / hDelta;
        if (v > 1f - snap)
        {
            v = 1f;
        }

        return v;
    }

    float SnapScrollToBottom(float v, float hDelta)
    {
        float snap = SnapPixels / hDelta;
        if (v < snap)
        {
            v = 0f;
        }

        return v;
    }

    float GetYRelativeToContent()
    {
        Vector3 position = transform.position;
        Vector2 myModelSpacePosition = RectTransformUtility.WorldToScreenPoint(uiCamera, position);

        Vector3 contentPosition = scroll.content.transform.position;
        Vector2 contentModelSpacePosition = RectTransformUtility.WorldToScreenPoint(uiCamera, contentPosition);

        // Screen-space distance is divided by the canvas scale and the safe-area scale to get
        // canvas units; subtracting half the height turns a centered pivot into the item's top
        // edge.
        return (contentModelSpacePosition.y - myModelSpacePosition.y) / (canvas.scaleFactor * GameSettings.Current.SafeArea) - h * 0.5f;
    }

    bool IsAbove(float y)
    {
        float v = scroll.verticalNormalizedPosition;
        // Distance of the viewport's top from the content top: zero when v is 1. The extra 1 unit
        // is tolerance.
        float delta = (1f - v) * (hContent - hScroll);

        return y < delta + 1f;
    }

    bool IsBelow(float y)
    {
        float v = scroll.verticalNormalizedPosition;
        float delta = v * (hContent - hScroll);

        // The viewport's bottom sits v·hDelta above the content bottom; the item is below if it
        // passes that edge by more than 1 unit.
        return y > hContent - delta - 1f;
    }

    bool AlmostTheSame(float a, float b)
    {
        return Mathf.Abs(a - b) < 0.1f;
    }
}
