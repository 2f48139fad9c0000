/*
 * Animates a ScrollRect's vertical normalized position toward a target, both for ScrollTo calls
 * and for mouse-wheel input. time counts down from 1 at scrollSpeed per second, so each animation
 * lasts 0.2 seconds of focused time. The animation pauses while FocusGroup lacks focus, and a new
 * ScrollTo restarts it from the current position.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SmoothScroll : MonoBehaviour, IScrollHandler
{
	[SerializeField]
	private UIFocusGroup FocusGroup;

	private const float scrollSpeed = 5f;

	private ScrollRect scroll;
	private float startV;
	private float targetV;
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
		startV = scroll.verticalNormalizedPosition;
		targetV = newV;
		time = 1f;
	}

	public void Scroll(float direction)
	{
		float hDelta = scroll.content.rect.height - scroll.viewport.rect.height;
		// Each wheel step moves 300 pixels, expressed as a fraction of the scrollable height:
		// content 1300 and viewport 700 give 300 / 600 = 0.5.
		float deltaV = 300 / hDelta;

		float targetV = scroll.verticalNormalizedPosition;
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
			scroll.verticalNormalizedPosition = targetV;
		}
		else
		{
			scroll.verticalNormalizedPosition = Mathf.Lerp(startV, targetV, 1f - time);
		}
	}

	void IScrollHandler.OnScroll(PointerEventData eventData)
	{
		this.Scroll(eventData.scrollDelta.y);
	}
}
