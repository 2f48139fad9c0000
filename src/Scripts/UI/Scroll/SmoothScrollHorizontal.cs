/*
 * The horizontal counterpart of SmoothScroll: it animates horizontalNormalizedPosition toward a
 * target over 0.2 seconds of focused time and restarts from the current position on every ScrollTo
 * call.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SmoothScrollHorizontal : MonoBehaviour, IScrollHandler
{
	[SerializeField]
	private UIFocusGroup FocusGroup;

	private const float scrollSpeed = 5f;

	private ScrollRect scroll;
	private float startH;
	private float targetH;
	private float time;

	public bool IsScrolling
	{
		get
		{
			return this.time > 0f;
		}
	}

	private void Awake()
	{
		this.scroll = this.GetComponent<ScrollRect>();
	}

	public void ScrollTo(float newV)
	{
		startH = scroll.horizontalNormalizedPosition;
		targetH = newV;
		time = 1f;
	}

	public void Scroll(float direction)
	{
		float wDelta = scroll.content.rect.width - scroll.viewport.rect.width;
		// Converts 300 pixels into a fraction of the scrollable width; the result is clamped so
		// the target stays within 0 to 1.
		float deltaV = 300 / wDelta;

		float targetV = scroll.horizontalNormalizedPosition;
		if (direction > 0f)
		{
			targetV += deltaV;
		}
		else
		{
			targetV -= deltaV;
		}

		targetV = Mathf.Clamp01(targetV);
		this.ScrollTo(targetV);
	}

	private void Update()
	{
		if (time <= 0f || (FocusGroup != null && !FocusGroup.HasFocus))
		{
			return;
		}

		time -= Time.deltaTime * scrollSpeed;
		if (time <= 0f)
		{
			scroll.horizontalNormalizedPosition = targetH;
		}
		else
		{
			scroll.horizontalNormalizedPosition = Mathf.Lerp(startH, targetH, 1f - time);
		}
	}

	void IScrollHandler.OnScroll(PointerEventData eventData)
	{
		// A horizontal wheel delta is used when present. Otherwise the vertical delta is negated,
		// so wheeling down (y -1) gives direction 1 and moves right.
		this.Scroll(eventData.scrollDelta.x != 0f ? eventData.scrollDelta.x : -eventData.scrollDelta.y);
	}
}
