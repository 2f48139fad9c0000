/*
 * One page of the options screen: it toggles its GameObject, fires a matching Animator trigger and
 * sets the focus group's IsActive. The directional variants use InvokeActionRealtime with 0.3 s.
 * As a result, a page only takes focus after sliding in and only deactivates after sliding out.
 * Plain Show and Hide act immediately.
 */
using UnityEngine;

public class OptionsGroup : SimpleFocusGroup
{
	/// <summary>
	/// Trigger IDs are hashed once, so the Animator calls avoid string lookups.
	/// </summary>
	private static int ShowParam = Animator.StringToHash("Show");

	private static int ShowFromLeftParam = Animator.StringToHash("ShowFromLeft");

	private static int ShowFromRightParam = Animator.StringToHash("ShowFromRight");

	private static int HideParam = Animator.StringToHash("Hide");

	private static int HideToLeftParam = Animator.StringToHash("HideToLeft");

	private static int HideToRightParam = Animator.StringToHash("HideToRight");

	[SerializeField]
	private Animator Animator;

	public void Show()
	{
		base.gameObject.SetActive(value: true);
		Animator.SetTrigger(ShowParam);
		base.IsActive = true;
	}

	public void ShowFromLeft()
	{
		base.gameObject.SetActive(value: true);
		Animator.SetTrigger(ShowFromLeftParam);
		this.InvokeActionRealtime(delegate
		{
			base.IsActive = true;
		}, 0.3f);
	}

	public void ShowFromRight()
	{
		base.gameObject.SetActive(value: true);
		Animator.SetTrigger(ShowFromRightParam);
		this.InvokeActionRealtime(delegate
		{
			base.IsActive = true;
		}, 0.3f);
	}

	public void Hide()
	{
		// The trigger is set only when the object is active in the hierarchy. The object is then
		// deactivated at once in the same call.
		if (base.gameObject.activeInHierarchy)
		{
			Animator.SetTrigger(HideParam);
		}
		base.IsActive = false;
		base.gameObject.SetActive(value: false);
	}

	public void HideToLeft()
	{
		Animator.SetTrigger(HideToLeftParam);
		// Focus is dropped immediately, so the page stops being active while it slides out, 0.3 s
		// before it is deactivated.
		base.IsActive = false;
		this.InvokeActionRealtime(delegate
		{
			base.gameObject.SetActive(value: false);
		}, 0.3f);
	}

	public void HideToRight()
	{
		Animator.SetTrigger(HideToRightParam);
		base.IsActive = false;
		this.InvokeActionRealtime(delegate
		{
			base.gameObject.SetActive(value: false);
		}, 0.3f);
	}

	private void Reset()
	{
		Animator = GetComponent<Animator>();
		// The search starts from the parent transform, so a UIFocusGroup on this object itself is
		// skipped.
		ParentFocusGroup = base.transform.parent.GetComponentInParent<UIFocusGroup>();
	}
}
