/*
 * Drives a radial action menu. Show filters the given actions to the available ones, lays them
 * into fixed item slots and preselects the first enabled one, while Update handles cancel and
 * stick-direction selection. Choosing or cancelling only starts the hide animation; OnHideComplete
 * then opens a submenu, executes the action or cancels. A stack of earlier action lists lets a
 * cancel return to the previous menu. Lists of body-part actions are handed to BodyPartMenu with
 * wrapped callbacks so the same stack still works, and the caller's four callbacks are passed on
 * to every nested menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RadialMenu : PriorityFocusGroup
{
	private static int IsVisibleId = Animator.StringToHash("IsVisible");

	[SerializeField]
	private Animator Animator = null;
	[SerializeField]
	private Image CenterIcon = null;
	[SerializeField]
	private GameObject CenterIconObject = null;
	[SerializeField]
	private RadialMenuItem[] Items = null;
	[SerializeField]
	private RadialMenuActionInfo Info = null;
	[SerializeField]
	public BodyPartSelectionMenu BodyPartMenu = null;

	/// <summary>
	/// Counts the menu as visible while the body-part menu is shown, so Update keeps running during
	/// that step.
	/// </summary>
	public bool IsVisible => isVisible || BodyPartMenu.IsVisible;
	public bool CompletelyOpen { get; private set; }

	public Battle battle { get; private set; }

	private bool isVisible;
	
	private const float CanvasDesignHeight = 1080;
	private List<TacticsAction> tempActions = new List<TacticsAction>();
	private RadialMenuItem[] currentList;

	private Action closeCallback;
	private Action cancelCallback;
	private Action executionStartCallback;
	private Action executionCallback;
	private bool fakeExecution;
	
	private List<TacticsAction> originalActions = new List<TacticsAction>();
	private Stack<List<TacticsAction>> backActionsStack= new Stack<List<TacticsAction>>();
	
	private bool hiding;
	private RadialMenuItem selectedItem;
	
	public override UIElementPriority Priority => UIElementPriority.Dispatch;
	/// <summary>
	/// Local position divided by the 1080-unit design height, e.g. a localPosition of (540, 0)
	/// gives (0.5, 0).
	/// </summary>
	public Vector2 CenterOffset => (Vector2)transform.localPosition / CanvasDesignHeight;

	private void Reset()
	{
		Animator = GetComponent<Animator>();
	}

	public void Initialize(Battle battle)
	{
		this.battle = battle;
	}
	
	public void Show(List<TacticsAction> copActions, TacticsAction originalAction, Action closeCallback, Action cancelCallback, Action executionStartCallback, Action executionCallback, bool fakeExecution=false)
	{
		CompletelyOpen = false;
		
		// Only the first action's type decides this branch, so the list must not be empty here.
		// The close wrapper forwards only on a confirmed shot and clears the back stack. The
		// cancel wrapper reopens the previous list when the stack holds one.
		if (copActions[0].ActionType.IsBodyPartSelection())
		{
			isVisible = false;
			BodyPartMenu.Show(copActions, 
				shot =>
				{
					if (shot)
					{
						backActionsStack.Clear();
						closeCallback?.Invoke();
					}
				},
				() =>
				{
					if (backActionsStack.Count != 0)
					{
						Show(backActionsStack.Pop(), null, closeCallback, cancelCallback, executionStartCallback, executionCallback, fakeExecution);
						return;
					}
					cancelCallback?.Invoke();
				},
				executionStartCallback, executionCallback, fakeExecution);
			return;
		}
		
		hiding = false;
		this.fakeExecution = fakeExecution;
		
		// Initialize list
		originalActions = copActions;
		tempActions.Clear();
		for (int i = 0; i < copActions.Count; i++)
		{
			if (copActions[i].IsAvailable)
			{
				tempActions.Add(copActions[i]);
			}
		}

		// With nothing available the menu is never shown: both callbacks are invoked directly and
		// Show returns.
		if (tempActions.Count == 0)
		{
			closeCallback();
			cancelCallback();
			isVisible = false;
			return;
		}

		this.closeCallback = closeCallback;
		this.cancelCallback = cancelCallback;
		this.executionStartCallback = executionStartCallback;
		this.executionCallback = executionCallback;

		gameObject.SetActive(true);
		selectedItem = null;
		
		// Show center image
		if (originalAction != null && originalAction.Icon != null)
		{
			CenterIconObject.SetActive(true);
			CenterIcon.sprite = originalAction.Icon;
		}
		else
		{
			CenterIconObject.SetActive(false);
		}

		// Each slot asks for the next radial-menu action starting at fromIndex, which then
		// advances past it. With tempActions [A, B, C], only B not meant for the radial menu, and
		// four slots: slot 0 gets A and slot 1 skips B and gets C. Slot 2 finds nothing and slot 3
		// is past the count, so both are empty.
		currentList = Items;
		var fromIndex = 0;

		for (int i = 0; i < currentList.Length; i++)
		{
			var item = currentList[i];
			if (i < tempActions.Count)
			{
				var action = GetNextRadialMenuAction(ref fromIndex);
				if (action != null)
				{
					item.Initialize(this, action, OnItemHighlighted, OnItemSelected);
				}
				else
				{
					item.IsEmpty = true;
				}
			}
			else
			{
				item.IsEmpty = true;
			}

			fromIndex++;
		}

		isVisible = true;
		Animator.SetBool(IsVisibleId, true);
		WindowManager.OnFocusGroupOpened(this);
		
		SelectFirstItem();
	}

	/// <summary>
	/// Scans tempActions from fromIndex and returns the first action meant for the radial menu,
	/// leaving fromIndex on it. Returns null once the list is exhausted.
	/// </summary>
	private TacticsAction GetNextRadialMenuAction(ref int fromIndex)
	{
		while (fromIndex < tempActions.Count)
		{
			if (tempActions[fromIndex].ActionType.ShouldBeInRadialMenu())
			{
				return tempActions[fromIndex];
			}
			
			fromIndex++;
		}

		return null;
	}
	
	public void Hide()
	{
		if (hiding)
		{
			return;
		}

		CompletelyOpen = false;
		hiding = true;
		Info.Hide();
		Animator.SetBool(IsVisibleId, false);
		WindowManager.OnFocusGroupClosed(this);
	}

	private void Update()
	{
		if (!IsVisible)
		{
			return;
		}

		// Cancel or the right mouse button only starts hiding after the open animation.
		// selectedItem is then null, so OnHideComplete steps back or cancels.
		if (InputManager.GetButton(InputActions.Cancel) || InputManager.GetMouseButtonDown(1))
		{
			if (CompletelyOpen)
			{
				Hide();
			}
		}
		
		var direction = new Vector2(InputManager.GetAxisRaw(InputActions.Horizontal), InputManager.GetAxisRaw(InputActions.Vertical));
		// A stick deflection above 0.5 reselects on every frame it is held; smaller input is
		// ignored.
		if (direction.magnitude > 0.5f)
		{
			SelectItemByDirection(direction.normalized);
		}
	}
	
	private void SelectFirstItem()
	{
		for (int i = 0; i < currentList.Length; i++)
		{
			var item = currentList[i];
			if (!item.IsEmpty && item.Action.IsEnabled)
			{
				item.Select();
				Info.Show(item.Action);
				break;
			}
		}
	}

	/// <summary>
	/// Picks the non-empty item whose direction from the menu centre makes the smallest angle with
	/// the input, e.g. pressing right selects an item at 45° over one at 90°. The Vector3 offset is
	/// compared as a Vector2, which drops z.
	/// </summary>
	private void SelectItemByDirection(Vector2 direction)
	{
		var angle = float.MaxValue;
		RadialMenuItem target = null;

		for (int i = 0; i < currentList.Length; i++)
		{
			var item = currentList[i];
			if (!item.IsEmpty)
			{
				var disp = (item.transform.position - transform.position).normalized;
				
				var curAngle = Vector2.Angle(direction, disp); // Angle btw our disp direction & the direction we are pressing on
				if (curAngle < angle) // We are more like to pick the item
				{
					angle = curAngle;
					target = item;
				}
			}
		}

		if (target != null)
		{
			target.Select();
			Info.Show(target.Action);
		}
	}

	/// <summary>
	/// Besides selecting, previews the action-point cost of an active action on the selected unit,
	/// or 0 when the item has no active action.
	/// </summary>
	private void OnItemHighlighted(RadialMenuItem item)
	{
		item.Select();
		Info.Show(item.Action);
		if (battle != null && item.Action != null && item.Action.IsActive)
		{
			battle.PhaseController.PlayerPhase.SelectedUnit.ActionPointToSpend = item.Action.ActionPointCost;
		}
		else if (battle != null)
		{
			// No action for this direction
			battle.PhaseController.PlayerPhase.SelectedUnit.ActionPointToSpend = 0;
		}
	}

	private void OnItemSelected(RadialMenuItem item)
	{
		if (!CompletelyOpen)
		{
			return;
		}
		selectedItem = item;
		Hide();
	}

	private void OnHideComplete()
	{
		hiding = false;
		gameObject.SetActive(false);

		if (selectedItem != null)  // Executing action
		{
			var action = selectedItem.Action;
			// Entering a submenu pushes the current list so cancel can return to it. It then shows
			// the sub-actions with the chosen action as the centre icon, carrying the same
			// callbacks.
			if (action.SubActions != null) // We have a submenu
			{
				backActionsStack.Push(originalActions);
				InputManager.CurrentMapCategory = InputMapCategories.Default;
				Show(action.SubActions, action, closeCallback, cancelCallback, executionStartCallback, executionCallback, fakeExecution);
			}
			else
			{
				isVisible = false;
				backActionsStack.Clear();
				
				// Each callback is copied and its field cleared before invoking, so it fires at
				// most once per opening. fakeExecution skips the action and calls the execution
				// callback directly.
				var tempCloseCallback = closeCallback;
				closeCallback = null;
				tempCloseCallback?.Invoke();

				var tempExecutionStartCallback = executionStartCallback;
				executionStartCallback = null;
				tempExecutionStartCallback?.Invoke();

				if (fakeExecution)
				{
					executionCallback();
				}
				else
				{
					action.Execute(executionCallback);
				}
				
				executionCallback = null;
				cancelCallback = null;
			}
		}
		else // Cancelling action
		{
			if (backActionsStack.Count != 0)  // We can press circle and go back to previous menu
			{
				// Reopening passes null as the original action, so the centre icon is hidden on
				// the way back.
				var actions = backActionsStack.Pop();
				Show(actions, null, closeCallback, cancelCallback, executionStartCallback, executionCallback, fakeExecution);
				return;
			}
			
			isVisible = false;
			var tempCloseCallback = closeCallback;
			closeCallback = null;
			tempCloseCallback?.Invoke();

			var tempCancelCallback = cancelCallback;
			cancelCallback = null;
			tempCancelCallback?.Invoke();

			executionStartCallback = null;
			executionCallback = null;
		}
	}

	private void OnShowComplete()
	{
		// Until this is set, OnItemSelected and the cancel input in Update are ignored.
		CompletelyOpen = true;
	}
}
