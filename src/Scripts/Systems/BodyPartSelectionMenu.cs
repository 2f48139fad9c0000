/*
 * Shows a menu of body-part targets for a list of actions, one button per body part, and reports
 * the outcome through caller callbacks once its hide animation ends. Show fills the buttons and
 * preselects a target. A click or cancel only begins hiding; OnHideComplete then runs either the
 * close(true), execution-start and execution path or the close(false) and cancel path. Clicks and
 * cancels are ignored until OnShowComplete marks the menu fully open, and the hiding flag keeps
 * Hide from running twice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BodyPartSelectionMenu : PriorityFocusGroup
{
	private static int IsVisibleId = Animator.StringToHash("IsVisible");

	[SerializeField]
	private Animator Animator = null;
	[SerializeField]
	private BodyPartButton[] Buttons = null;
	[SerializeField]
	private RadialMenuActionInfo Info = null;
	[SerializeField]
	private UIGroupNavigation Navigation = null;

	public bool IsVisible { get; private set; }
	public override UIElementPriority Priority => UIElementPriority.Map;

	private Action<bool> closeCallback;
	private Action cancelCallback;
	private Action executionStartCallback;
	private Action executionCallback;
	private bool fakeExecution;

	private bool completelyOpen;
	private bool hiding;
	private BodyPartButton selectedItem;

	public void Show(List<TacticsAction> copActions, Action<bool> closeCallback, Action cancelCallback, Action executionStartCallback, Action executionCallback, bool fakeExecution = false)
    {
	    completelyOpen = false;
	    hiding = false;
	    IsVisible = true;
	    
	    this.closeCallback = closeCallback;
	    this.cancelCallback = cancelCallback;
	    this.executionStartCallback = executionStartCallback;
	    this.executionCallback = executionCallback;
	    this.fakeExecution = fakeExecution;
	    selectedItem = null;

	    gameObject.SetActive(true);
	    WindowManager.OnFocusGroupOpened(this);
        
	    for (int i = 0; i < copActions.Count; i++)
	    {
		    var action = copActions[i];
		    // The body-part enum value minus one is the button index, so a value of 1 maps to
		    // Buttons[0].
		    var bodyIndex = (int)action.ActionType.GetBodyPart() - 1;
		    Buttons[bodyIndex].Initialize(action, OnItemHighlighted, OnItemSelected);
	    }

	    // Always prioritize the "Torso" attack (for both Cop and Enemy) at the start.
	    var targetButton = Buttons[2];
	    
	    if (targetButton.Action.IsEnabled)
	    {
		    targetButton.Select();
		    Info.Show(targetButton.Action);
	    }
	    else
	    {
		    // If the Torso cannot be targeted, simply pick the first available body part (should be very seldom)
		    for (int i = 0; i < Buttons.Length; i++)
		    {
			    if (Buttons[i].Action.IsEnabled)
			    {
				    Buttons[i].Select();
				    Info.Show(Buttons[i].Action);
				    break;
			    }
		    }
	    }
	    Animator.SetBool(IsVisibleId, true);
	    Navigation.SetDirty();
    }

	public void Hide()
	{
		if (hiding)
		{
			return;
		}

		completelyOpen = false;
		hiding = true;
		WindowManager.OnFocusGroupClosed(this);
		Info.Hide();
		Animator.SetBool(IsVisibleId, false);
	}

	private void Update()
	{
		if (hiding)
		{
			return;
		}

		// Losing focus counts as a cancel, but only after the open animation has finished.
		// selectedItem stays null, so OnHideComplete takes the cancel path.
		if (InputManager.GetButton(InputActions.Cancel) || !HasFocus)
		{
			if (completelyOpen)
			{
				Hide();
			}
		}
	}
	
	/// <summary>
	/// Deselects every other button so at most one stays selected, then shows the highlighted
	/// action's details.
	/// </summary>
	private void OnItemHighlighted(BodyPartButton item)
	{
		for (var i = 0; i < Buttons.Length; i++)
		{
			if (Buttons[i] != item)
			{
				Buttons[i].Deselect();
			}
		}
		item.Select();
		Info.Show(item.Action);
	}

	private void OnItemSelected(BodyPartButton item)
	{
		if (!completelyOpen)
		{
			return;
		}
		selectedItem = item;
		Hide();
	}

	private void OnShowComplete()
	{
		// Until this runs, OnItemSelected ignores clicks and Update ignores cancel and focus loss.
		completelyOpen = true;
    }
	
	public void OnHideComplete()
	{
		hiding = false;
		gameObject.SetActive(false);
		IsVisible = false;

		// Each stored callback is copied and its field cleared before it is invoked, so it fires
		// at most once for this opening. With fakeExecution the execution callback is called
		// directly instead of running the action.
		if (selectedItem != null)  // Executing action
		{
			var tempCloseCallback = closeCallback;
			closeCallback = null;
			tempCloseCallback?.Invoke(true);

			var tempExecutionStartCallback = executionStartCallback;
			executionStartCallback = null;
			tempExecutionStartCallback?.Invoke();

			if (fakeExecution)
			{
				executionCallback();
			}
			else
			{
				selectedItem.Action.Execute(executionCallback);
			}
			
			executionCallback = null;
			cancelCallback = null;
		}
		else // Cancelling action
		{
			// The close callback receives false here, which tells the caller no target was chosen.
			var tempCloseCallback = closeCallback;
			closeCallback = null;
			tempCloseCallback?.Invoke(false);

			var tempCancelCallback = cancelCallback;
			cancelCallback = null;
			tempCancelCallback?.Invoke();

			executionStartCallback = null;
			executionCallback = null;
		}
	}
}
