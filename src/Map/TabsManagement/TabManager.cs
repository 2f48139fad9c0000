/*
 * Switches between a fixed set of UITab pages in response to Next and Previous input, starting
 * from the first tab each time it is enabled. Input is read only while HasFocus holds. That ties
 * the tabs to the owning BaseWindow being focused and fully open, or, when there is no owner, to
 * no window being open.
 */
using UnityEngine;

public class TabManager : MonoBehaviour
{
	[SerializeField]
	private UITab[] Tabs;

	[SerializeField]
	private AudioSource ChangeTabSound;

	private BaseWindow window;

	private int index;

	public void GoToNextTab()
	{
		// Stops at the ends rather than wrapping, and no sound plays when the index does not move.
		if (index >= Tabs.Length - 1)
		{
			// This is the highest tab
			return;
		}

		++index;
		SelectCurrentTab();

		this.ChangeTabSound.Play();
	}

	public void GoToPreviousTab()
	{
		if (index <= 0)
		{
			// This is the lowest tab
			return;
		}

		--index;
		SelectCurrentTab();

		this.ChangeTabSound.Play();
	}

	private void Awake()
	{
		for (int i = 0; i < Tabs.Length; i++)
		{
			// Initialize is called directly so that every tab registers its click listener here;
			// it returns at once if the tab's own Awake already did so.
			Tabs[i].gameObject.SetActive(true);
			Tabs[i].Initialize();
		}

		this.window = GetComponent<BaseWindow>();

		if (this.window == null)
		{
			this.window = this.GetComponentInParent<BaseWindow>();
		}
	}

	private void OnEnable()
	{
		index = 0;
		SelectCurrentTab();
	}

	private void Update()
	{
		if (!this.HasFocus)
		{
			return;
		}

		if (InputManager.GetButtonDown(InputActions.Next))
		{
			GoToNextTab();
		}
		else if (InputManager.GetButtonDown(InputActions.Previous))
		{
			GoToPreviousTab();
		}
	}

	private void SelectCurrentTab()
	{
		Tabs[index].ActivateTab();
	}

	private bool HasFocus
	{
		get
		{
			// No input is taken while a window is still playing its closing transition or while
			// something holds exclusive input focus.
			if (WindowManager.LastWindowClosing != null && !WindowManager.LastWindowClosing.CompletelyClosed)
			{
				return false;
			}

			if (InputManager.ExclusiveFocusHolder != null)
			{
				return false;
			}

			// If we are the window
			if (this.window != null)
			{
				return (this.window.HasFocus && this.window.CompletelyOpen);
			}

			return !WindowManager.AnyWindowOpen;
		}
	}
}
