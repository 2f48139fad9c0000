/*
 * Scrolls a horizontal ScrollRect so that a newly selected item, plus its Padding, comes into
 * view. Selection calls ScrollToThis. It first refreshes the cached components and widths through
 * UpdateScrollData when they are flagged dirty. It then compares the item's position with the
 * visible window and passes a normalized target to the SmoothScrollHorizontal found above it,
 * which animates the move. Update and OnEnable only mark the cache dirty; the recompute waits for
 * the next selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollToSelectedItemHorizontal : MonoBehaviour, ISelectHandler
{
	[SerializeField]
	[Tooltip("How many pixels in the top or bottom of the scroll area will be snapped when scrolling to this item.")]
	private float SnapPixels = 50f;

	[SerializeField]
	[Tooltip("How many pixels around this item sould also be visible when selected.")]
	private float Padding = 10f;

	private float width;
	private RectTransform rect;
	private Canvas canvas;
	private Camera uiCamera;
	private ScrollRect scroll;
	private SmoothScrollHorizontal smoothScroll;

	private float wContent, wScroll, wDelta;
	private bool dataNeedsUpdate = true;

	void ISelectHandler.OnSelect(BaseEventData eventData)
	{
		ScrollToThis();
	}

	private void Update()
	{
		// Nothing can be compared until a selection has found the ScrollRect; a content width
		// change of 0.1 pixels or more marks the cache stale.
		if (scroll == null)
		{
			return;
		}

		// Update data is needed
		if (!this.AlmostTheSame(wContent, scroll.content.rect.width))
		{
			dataNeedsUpdate = true;
		}
	}

	private void OnEnable()
	{
		dataNeedsUpdate = true;
	}

	private void ScrollToThis()
	{
		UpdateScrollData();

		if (scroll == null || rect == null)
		{
			return;
		}

		// No need to scroll if all fits in one page
		if (wDelta <= 0f)
		{
			return;
		}

		width = rect.rect.width;
		// Example: with content 1000 and viewport 400, wDelta is 600, and at position 0.5 there
		// are 300 pixels hidden on the left. An item at y 100 with Padding 10 tests 90 < 301 and
		// scrolls to 90 / 600 = 0.15. Items fully in view match neither branch and cause no
		// scroll.
		float y = this.GetYRelativeToContent();

		// if is left side
		if (this.IsLeft(y - this.Padding))
		{
			float normalized = Mathf.Clamp01((y - this.Padding) / this.wDelta);
			smoothScroll.ScrollTo(normalized);
		}
		// else if is right side
		else if (this.IsRight(y + this.width + this.Padding))
		{
			// With y 800, width 100 and Padding 10, the edge at 910 passes 1000 - 300 - 1, so
			// hDelta is 90 and the target is 1 - 90/600 = 0.85.
			float hDelta = (wContent - (y + width + Padding));
			float normalized = Mathf.Clamp01(1f - (hDelta / wDelta));
			smoothScroll.ScrollTo(normalized);
		}
	}

	private void UpdateScrollData()
	{
		if (!dataNeedsUpdate)
		{
			return;
		}

		dataNeedsUpdate = false;
		rect = GetComponent<RectTransform>();
		canvas = GetComponentInParent<Canvas>();
		uiCamera = canvas.worldCamera;

		scroll = this.transform.GetComponentInParent<ScrollRect>();

		if (scroll == null)
		{
			return;
		}

		smoothScroll = this.transform.GetComponentInParent<SmoothScrollHorizontal>();

		wContent = scroll.content.rect.width;
		wScroll = scroll.GetComponent<RectTransform>().rect.width;
		wDelta = (wContent - wScroll);
	}

	private float SnapScrollToTop(float h, float wDelta)
	{
		float snapNormalized = SnapPixels / wDelta;
		if (h > (1f - snapNormalized))
		{
			h = 1f;
		}
		return h;
	}

	private float SnapScrollToBottom(float h, float wDelta)
	{
		float snapNormalized = SnapPixels / wDelta;
		if (h < (snapNormalized))
		{
			h = 0f;
		}
		return h;
	}

	private float GetYRelativeToContent()
	{
		return (this.rect.anchoredPosition.x - (this.width * 0.5f));
	}

	private bool IsLeft(float x)
	{
		float horizontalNormalized = scroll.horizontalNormalizedPosition;
		float h = horizontalNormalized * (wContent - wScroll);
		return x < (h + 1f);
	}

	private bool IsRight(float x)
	{
		float horizontalNormalized = scroll.horizontalNormalizedPosition;
		float h = (1 - horizontalNormalized) * (wContent - wScroll);
		return x > (wContent - h - 1f);
	}

	private bool AlmostTheSame(float a, float b)
	{
		return Mathf.Abs(a - b) < 0.1f;
	}
}
