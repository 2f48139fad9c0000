/*
 * Shows a screen-space pin over a world object and, after half a second of hover or selection,
 * opens it into one to three option buttons. Each public Initialize* variant goes through the
 * private Initialize (show, place, colour, store callbacks) and then sets the title, button
 * labels, icons and which buttons are visible. Initialize(Battle) must run first, because
 * placement, depth and view updates read the battle and its pin manager. Update runs the fill
 * timer that calls Open, closes the pin on lost focus or Cancel, and deactivates the object soon
 * after Hide. A click hands its button index to the stored one-shot callback after a short delay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Focus-group pin; Open and Close report its open state to WindowManager, and Priority ranks it as
/// a map element.
/// </summary>
public class TacticsObjectPin : PriorityFocusGroup
{
		[SerializeField]
		private Canvas Canvas;

		[SerializeField]
		private GraphicRaycaster UIRayCaster;

		[SerializeField]
		private RectTransform RectTransform;

		[SerializeField]
		private Animator Animator;

		[SerializeField]
		private Image IconNear;

		[SerializeField]
		private Image IconFar;

		[SerializeField]
		private TickerString Title;

		/// <summary>
		/// Slots 0..2. Which slots are active picks the open animation in Open and OpenImmediately:
		/// slot 2 active gives the big layout, slot 1 inactive gives the small one.
		/// </summary>
		[SerializeField]
		private Button[] Buttons;

		[SerializeField]
		private TickerString[] ButtonTexts;

		[SerializeField]
		private Image[] ButtonBackgrounds;

		/// <summary>
		/// Indexed 0..11 in Initialize, so at least twelve entries are needed; pairs (0,1) and
		/// (6,7) take button 0's colour, (2,3) and (8,9) button 1's, and (4,5) and (10,11) button
		/// 2's.
		/// </summary>
		[SerializeField]
		private Image[] ButtonObjects;

		[SerializeField]
		private Image[] ButtonIcons;

		/// <summary>
		/// Indexed by the TacticsObjectPinIcons value cast to int.
		/// </summary>
		[SerializeField]
		private Sprite[] IconSprites;

		[SerializeField]
		private CanvasGroup CanvasGroup;

		[SerializeField]
		private Image[] Backgrounds;

		[SerializeField]
		private Image Fill;

		[SerializeField]
		private GameObject Near;

		[SerializeField]
		private GameObject Far;

		[SerializeField]
		private UIGroupNavigation GroupNavigation;

		/// <summary>
		/// Gamepad-style selection; UpdateView clears it whenever the current device is mouse and
		/// keyboard, so only hover counts there.
		/// </summary>
		private bool isSelected;

		private bool isHidden;

		/// <summary>
		/// Unscaled seconds since Hide; once above 0.3, Update deactivates the GameObject.
		/// </summary>
		private float hiddenTime;

		private Action<int> pointerEnterOptionCallback;

		private Action pointerExitOptionCallback;

		private Action<int> optionSelectCallback;

		/// <summary>
		/// Set by ButtonClicked, so the next UpdateView hides the pin instead of only closing it;
		/// cleared again by Initialize.
		/// </summary>
		private bool optionSelected;

		private bool shouldFill;

		/// <summary>
		/// Progress 0..1 of the hold-to-open bar; reaching 1 calls Open and resets it to 0.
		/// </summary>
		private float fill;

		/// <summary>
		/// Seconds from empty to full; at 60 fps each frame adds about 0.0167 / 0.5 ≈ 0.033, so
		/// about 30 frames.
		/// </summary>
		private const float fillDuration = 0.5f;

		/// <summary>
		/// Starts at 1 so the 0.5 s cooldown after a close does not block the very first fill.
		/// </summary>
		private float timeSinceClose = 1f;

		private List<RaycastResult> rayCastResult = new List<RaycastResult>();

		/// <summary>
		/// Scaled time spent open; ButtonClicked ignores clicks until it reaches 0.2. Only Hide and
		/// OnDisable reset it.
		/// </summary>
		private float openTime;

		/// <summary>
		/// Frames since opening; Update allows two frames for focus to arrive before closing an
		/// unfocused pin.
		/// </summary>
		private int focusFrames;

		private Battle battle;

		private TacticsObjectPinManager manager;

		/// <summary>
		/// Set by InitializeGuardian; while true, UpdateView does nothing and Update skips the
		/// focus and Cancel auto-close.
		/// </summary>
		private bool forceOpen;

		private const float NormalAlpha = 1f;

		private const float UnselectedAlpha = 0.8f;

		private const float DisabledAlpha = 0.4f;

		/// <summary>
		/// Sprite found on ButtonIcons[0] the first time Initialize runs, later reused as the door
		/// Break button's icon.
		/// </summary>
		private Sprite noiseIcon;

		public bool MouseOver { get; private set; }

		public bool IsOpen { get; private set; }

		public bool IsInteractive { get; private set; }

		public override UIElementPriority Priority => UIElementPriority.Map;

		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			// Writing the property, unlike writing the field, re-evaluates the view, which can
			// start filling or close the pin.
			set
			{
				isSelected = value;
				UpdateView();
			}
		}

		/// <summary>
		/// Position projected on the camera's horizontal forward axis, set in Initialize.
		/// </summary>
		public float Depth { get; private set; }

		public Vector3 Position { get; private set; }

		/// <summary>
		/// True from an accepted click until the delayed callback runs.
		/// </summary>
		public bool ExecutingTheChoice { get; private set; }

		public void Hide()
		{
			// Guarded so repeated calls do not re-report closing or restart the hide timer.
			if (!isHidden)
			{
				WindowManager.OnFocusGroupClosed(this);
				isHidden = true;
				hiddenTime = 0f;
				// Every open or state trigger is cleared so a queued one cannot fire after Hide.
				Animator.ResetTrigger("Normal");
				Animator.ResetTrigger("Disabled");
				Animator.ResetTrigger("FullyOpen");
				Animator.ResetTrigger("FullyOpenSmall");
				Animator.ResetTrigger("FullyOpenBig");
				Animator.SetTrigger("Hide");
				// The object stays active here; Update deactivates it after 0.3 s so the Hide
				// animation can play.
				IsOpen = false;
				openTime = 0f;
				// Starts the 0.5 s cooldown that Update requires before fill can progress again.
				timeSinceClose = 0f;
				focusFrames = 0;
				isSelected = false;
			}
		}

		public void Show(bool interactive)
		{
			// Activated first so the Animator is running when triggers are set.
			base.gameObject.SetActive(value: true);
			Animator.ResetTrigger("Hide");
			Animator.ResetTrigger("FullyOpen");
			Animator.ResetTrigger("FullyOpenSmall");
			Animator.ResetTrigger("FullyOpenBig");
			if (interactive)
			{
				Animator.SetTrigger("Normal");
			}
			else
			{
				Animator.SetTrigger("Disabled");
			}
			isHidden = false;
		}

		public bool IsUnderCursor(PointerEventData rayCastEventData)
		{
			// The list field is reused across calls and cleared first, so earlier hits never
			// count.
			rayCastResult.Clear();
			UIRayCaster.Raycast(rayCastEventData, rayCastResult);
			if (rayCastResult.Count > 0)
			{
				return true;
			}
			return false;
		}

		public void UpdatePostion()
		{
			// Maps the stored world Position to canvas coordinates through the manager set by
			// Initialize(Battle).
			RectTransform.anchoredPosition = manager.GetPinPosition(Position);
		}

		public void MouseEntered()
		{
			MouseOver = true;
			UpdateView();
		}

		public void MouseExited()
		{
			MouseOver = false;
			UpdateView();
		}

		public void ButtonPointerEnder(int index)
		{
			// Callbacks may be null; InitializeGuardian passes none.
			pointerEnterOptionCallback?.Invoke(index);
		}

		public void ButtonPointerExit()
		{
			pointerExitOptionCallback?.Invoke();
		}

		public void ButtonClicked(int index)
		{
			// Clicks within 0.2 s of opening are dropped; openTime only grows while open.
			if (!(openTime < 0.2f))
			{
				optionSelected = true;
				forceOpen = false;
				// The callback is taken and cleared before scheduling, so a second click finds
				// null and schedules nothing; the choice fires at most once per Initialize.
				Action<int> call = optionSelectCallback;
				optionSelectCallback = null;
				if (call != null)
				{
					ExecutingTheChoice = true;
					// The choice runs 0.5 s after the click.
					CoroutineScheduler.Invoke(delegate
					{
						ExecutingTheChoice = false;
						call(index);
					}, 0.5f);
				}
				// With optionSelected set and forceOpen cleared, this takes UpdateView's else
				// branch and hides the pin.
				UpdateView();
			}
		}

		private void UpdateView()
		{
			// A force-opened pin ignores hover, selection and unit state entirely.
			if (!forceOpen)
			{
				if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard)
				{
					isSelected = false;
				}
				// With no selected unit the condition below fails and the pin closes.
				Cop selectedUnit = battle.PhaseController.PlayerPhase.SelectedUnit;
				// Filling needs an interactive pin that is hovered or selected, no option chosen
				// yet, an idle selected unit, and a hidden radial menu. For example, hovering with
				// a selected idle unit sets alpha to 1 and starts the fill, and moving away sets
				// alpha to 0.8 and closes the pin.
				if (IsInteractive && (isSelected || MouseOver) && !optionSelected && selectedUnit != null && !selectedUnit.IsExecutingAction && !battle.TacticsUI.RadialMenu.IsVisible)
				{
					CanvasGroup.alpha = NormalAlpha;
					if (IsOpen)
					{
						// An open pin stays as it is; shouldFill is left untouched.
						return;
					}
					shouldFill = true;
				}
				else
				{
					CanvasGroup.alpha = UnselectedAlpha;
					shouldFill = false;
					// After a choice the pin is hidden completely rather than returned to its
					// closed state.
					if (optionSelected)
					{
						Hide();
					}
					else
					{
						Close();
					}
				}
			}
		}

		private void Update()
		{
			// While hidden but under 0.3 s, the rest of Update still runs.
			if (isHidden)
			{
				hiddenTime += Time.unscaledDeltaTime;
				if (hiddenTime > 0.3f)
				{
					base.gameObject.SetActive(value: false);
					return;
				}
			}
			// Hide and cooldown timers use unscaled time, while openTime and fill use scaled time,
			// so a zero time scale freezes the fill.
			timeSinceClose += Time.unscaledDeltaTime;
			if (IsOpen)
			{
				openTime += Time.deltaTime;
			}
			if (IsOpen && !forceOpen)
			{
				focusFrames++;
				// focusFrames is incremented first, so the check first passes on the third frame
				// after opening: two frames of grace.
				if (!base.HasFocus && focusFrames > 2)
				{
					Close();
				}
				if (InputManager.GetButton(InputActions.Cancel))
				{
					Close();
				}
			}
			// Skipped only when idle with an empty bar; otherwise the bar grows or drains.
			if (shouldFill || !(fill == 0f))
			{
				// Grows only after the 0.5 s cooldown since the last close and while no unit is
				// executing an action; in every other case it drains at the same rate, so leaving
				// early rewinds the bar.
				if (shouldFill && timeSinceClose >= 0.5f && !battle.PhaseController.PlayerPhase.AnyUnitExecutingAction)
				{
					fill += Time.deltaTime / fillDuration;
				}
				else
				{
					fill -= Time.deltaTime / fillDuration;
				}
				fill = Mathf.Clamp01(fill);
				// Below full, the image shows progress and is disabled at exactly 0.
				if (fill < 1f)
				{
					Fill.fillAmount = fill;
					Fill.enabled = fill > 0f;
					return;
				}
				// Full: reset the bar and open. Open's own guard ignores repeated calls.
				fill = 0f;
				Fill.enabled = false;
				shouldFill = false;
				Open();
			}
		}

		private void Open()
		{
			// Guarded so focus is reported once per opening.
			if (!IsOpen)
			{
				IsOpen = true;
				Animator.ResetTrigger("Hide");
				Animator.ResetTrigger("Normal");
				// Layout choice: slot 2 active means three options (big), slot 1 inactive means
				// one (small), otherwise two.
				if (Buttons[2].gameObject.activeSelf)
				{
					Animator.SetTrigger("FullyOpenBig");
				}
				else if (!Buttons[1].gameObject.activeSelf)
				{
					Animator.SetTrigger("FullyOpenSmall");
				}
				else
				{
					Animator.SetTrigger("FullyOpen");
				}
				WindowManager.OnFocusGroupOpened(this);
				focusFrames = 0;
				CanvasGroup.alpha = NormalAlpha;
				// Draws the open pin above pins that keep default sorting; Close and Initialize
				// restore order 0.
				Canvas.overrideSorting = true;
				Canvas.sortingOrder = 5;
				// Scrolling texts restart from the beginning on every open.
				Title.ResetToStart();
				foreach (TickerString tickerString in ButtonTexts)
				{
					tickerString.ResetToStart();
				}
			}
		}

		/// <summary>
		/// No IsOpen guard, and it sets Normal before the open trigger; used only by
		/// InitializeGuardian, bypassing the fill.
		/// </summary>
		private void OpenImmediately()
		{
			IsOpen = true;
			Animator.ResetTrigger("Hide");
			Animator.SetTrigger("Normal");
			if (Buttons[2].gameObject.activeSelf)
			{
				Animator.SetTrigger("FullyOpenBig");
			}
			else if (!Buttons[1].gameObject.activeSelf)
			{
				Animator.SetTrigger("FullyOpenSmall");
			}
			else
			{
				Animator.SetTrigger("FullyOpen");
			}
			WindowManager.OnFocusGroupOpened(this);
			focusFrames = 0;
			CanvasGroup.alpha = NormalAlpha;
			Canvas.overrideSorting = true;
			Canvas.sortingOrder = 5;
			Title.ResetToStart();
			foreach (TickerString tickerString in ButtonTexts)
			{
				tickerString.ResetToStart();
			}
		}

		private void Close()
		{
			// Only an open pin reports closing; hover loss on an already closed pin is a no-op.
			if (IsOpen)
			{
				IsOpen = false;
				Animator.ResetTrigger("Hide");
				Animator.ResetTrigger("FullyOpen");
				Animator.ResetTrigger("FullyOpenSmall");
				Animator.ResetTrigger("FullyOpenBig");
				// Back to the resting state; the fill bar is not touched here.
				Animator.SetTrigger("Normal");
				WindowManager.OnFocusGroupClosed(this);
				CanvasGroup.alpha = UnselectedAlpha;
				Canvas.overrideSorting = false;
				Canvas.sortingOrder = 0;
				// Starts the 0.5 s cooldown before the bar can refill.
				timeSinceClose = 0f;
				isSelected = false;
			}
		}

		private void OnDisable()
		{
			// Close is a no-op after Hide, which already cleared IsOpen.
			Close();
			MouseOver = false;
			isHidden = false;
			hiddenTime = 0f;
			// Reset to 0 rather than 1, so after reactivation the first fill waits 0.5 s.
			timeSinceClose = 0f;
			openTime = 0f;
			focusFrames = 0;
			isSelected = false;
		}

		/// <summary>
		/// Must precede every other initializer and any Update, since they dereference battle and
		/// manager.
		/// </summary>
		public void Initialize(Battle battle)
		{
			this.battle = battle;
			manager = battle.TacticsUI.ObjectPinManager;
		}

		public void InitializeDoorWindow(Vector3 position, bool interactive, DoorWindowPinTypes type, bool canBeOpened, bool canBeBroken, TacticsItems itemToOpen, Action<int> pointerEnterOption, Action pointerExitOption, Action<int> optionSelect)
		{
			// Door and window pins sit 0.5 units above the given position.
			Initialize(position + new Vector3(0f, 0.5f, 0f), isImportant: false, interactive, TacticsObjectPinIcons.Interact, pointerEnterOption, pointerExitOption, optionSelect);
			if (type == DoorWindowPinTypes.CardLockedDoor)
			{
				// Card-locked doors reuse the locked door title; other types use their enum name
				// as the text key.
				Title.text = TextDatabase.Localize("LockedDoor");
			}
			else
			{
				Title.text = TextDatabase.Localize(type.ToString());
			}
			Buttons[0].interactable = canBeOpened;
			if (type == DoorWindowPinTypes.LockedDoor || type == DoorWindowPinTypes.LockedWindow)
			{
				ButtonTexts[0].text = TextDatabase.Localize("Action_PickLock");
			}
			else
			{
				ButtonTexts[0].text = TextDatabase.Localize("Action_Open");
			}
			// Only locked or card-locked types get a button 0 icon; Initialize has disabled it for
			// the others.
			if (type == DoorWindowPinTypes.CardLockedDoor)
			{
				ButtonIcons[0].enabled = true;
				// Card-locked doors show the icon of the action belonging to the item needed to
				// open them.
				ButtonIcons[0].sprite = TacticsDatabase.GetActionIcon(itemToOpen.GetAction());
			}
			else if (type == DoorWindowPinTypes.LockedDoor || type == DoorWindowPinTypes.LockedWindow)
			{
				ButtonIcons[0].enabled = true;
				ButtonIcons[0].sprite = TacticsDatabase.GetActionIcon(TacticsActions.LockPick);
			}
			// Break appears only when breakable, so the layout is small when it is absent and
			// two-option when present.
			Buttons[1].gameObject.SetActive(canBeBroken);
			Buttons[1].interactable = canBeBroken;
			ButtonTexts[1].text = TextDatabase.Localize("Action_Break");
			ButtonIcons[1].enabled = true;
			// Break gets the noise sprite saved by Initialize and alarm colours, replacing the
			// button 1 colours that Initialize just applied.
			ButtonIcons[1].sprite = noiseIcon;
			ButtonBackgrounds[1].color = TacticsDatabase.Instance.AlarmColorPin;
			ButtonObjects[2].color = TacticsDatabase.Instance.AlarmColorPin;
			ButtonObjects[3].color = TacticsDatabase.Instance.AlarmColorPin;
			ButtonObjects[8].color = TacticsDatabase.Instance.AlarmColorPin;
			ButtonObjects[9].color = TacticsDatabase.Instance.AlarmColorPin;
			// Door pins never show a third option.
			Buttons[2].gameObject.SetActive(value: false);
			GroupNavigation.SetDirty();
		}

		public void InitializeSwitch(Vector3 position, bool interactive, string title, string actionText, TacticsItems neededItem, bool hasItem, Action<int> pointerEnterOption, Action pointerExitOption, Action<int> optionSelect)
		{
			// Switches always use the important colour set.
			Initialize(position, isImportant: true, interactive, TacticsObjectPinIcons.Interact, pointerEnterOption, pointerExitOption, optionSelect);
			// Null or whitespace title and action text fall back to generic localized strings.
			Title.text = (string.IsNullOrWhiteSpace(title) ? TextDatabase.Localize("Object_GenericSwitch") : title);
			Buttons[0].interactable = true;
			// A non-zero needed item adds that item's action icon and makes the button depend on
			// hasItem; at zero, button 0 stays enabled with no icon.
			if (neededItem != 0)
			{
				ButtonIcons[0].enabled = true;
				ButtonIcons[0].sprite = TacticsDatabase.GetActionIcon(neededItem.GetAction());
				Buttons[0].interactable = hasItem;
			}
			ButtonTexts[0].text = (string.IsNullOrWhiteSpace(actionText) ? TextDatabase.Localize("Action_Use") : actionText);
			Buttons[1].gameObject.SetActive(value: false);
			Buttons[2].gameObject.SetActive(value: false);
			GroupNavigation.SetDirty();
		}

		public void InitializeLootPickup(Vector3 position, TacticsLootable lootable, bool interactive, bool buttonActive, Action<int> pointerEnterOption, Action pointerExitOption, Action<int> optionSelect)
		{
			Initialize(position, lootable.Data.IsImportant, interactive, TacticsObjectPinIcons.Interact, pointerEnterOption, pointerExitOption, optionSelect);
			// Title precedence: explicit pin name, then note, then item name, then loot name, then
			// generic.
			if (!string.IsNullOrWhiteSpace(lootable.Data.PinNameId))
			{
				Title.text = TextDatabase.Localize(lootable.Data.PinNameId);
			}
			else if (lootable.Data.IsNote)
			{
				Title.text = TextDatabase.Localize("Object_Note");
			}
			else if (lootable.Data.Items != 0)
			{
				Title.text = lootable.Data.Items.GetName();
			}
			else if (!string.IsNullOrEmpty(lootable.Data.LootIds))
			{
				Title.text = LootDatabase.GetName(lootable.Data.LootIds);
			}
			else
			{
				Title.text = TextDatabase.Localize("GenericLoot");
			}
			Buttons[0].interactable = buttonActive;
			// Notes read; loot that disables its object after looting is taken; anything else is
			// examined.
			if (lootable.Data.IsNote)
			{
				ButtonTexts[0].text = TextDatabase.Localize("Action_Read");
			}
			else if (lootable.Data.DisableObjectAfterLoot)
			{
				ButtonTexts[0].text = TextDatabase.Localize("Action_Take");
			}
			else
			{
				ButtonTexts[0].text = TextDatabase.Localize("Action_Examine");
			}
			Buttons[1].gameObject.SetActive(value: false);
			Buttons[2].gameObject.SetActive(value: false);
			GroupNavigation.SetDirty();
		}

		public void InitializeObjectPickup(Vector3 position, bool interactive, string title, Action<int> pointerEnterOption, Action pointerExitOption, Action<int> optionSelect)
		{
			// Single Carry option with the Pickup icon; always enabled.
			Initialize(position, isImportant: false, interactive, TacticsObjectPinIcons.Pickup, pointerEnterOption, pointerExitOption, optionSelect);
			Title.text = title;
			Buttons[0].interactable = true;
			ButtonTexts[0].text = TextDatabase.Localize("Action_Carry");
			Buttons[1].gameObject.SetActive(value: false);
			Buttons[2].gameObject.SetActive(value: false);
			GroupNavigation.SetDirty();
		}

		public void InitializeHordeLoot(Vector3 position, bool interactive, string title, Action<int> pointerEnterOption, Action pointerExitOption, Action<int> optionSelect)
		{
			// Single Take option; always enabled.
			Initialize(position, isImportant: false, interactive, TacticsObjectPinIcons.Interact, pointerEnterOption, pointerExitOption, optionSelect);
			Title.text = title;
			Buttons[0].interactable = true;
			ButtonTexts[0].text = TextDatabase.Localize("Action_Take");
			Buttons[1].gameObject.SetActive(value: false);
			Buttons[2].gameObject.SetActive(value: false);
			GroupNavigation.SetDirty();
		}

		public void InitializeInjuredCop(Vector3 position, bool canPickUp, bool injured, bool canHealWithBigMedkit, bool canHealWithSmallMedkit, string title, Action<int> pointerEnterOption, Action pointerExitOption, Action<int> optionSelect)
		{
			// Always interactive. When injured, both medkit buttons are shown, giving the
			// three-option big layout; otherwise only Carry shows.
			Initialize(position, isImportant: false, interactive: true, TacticsObjectPinIcons.Interact, pointerEnterOption, pointerExitOption, optionSelect);
			Title.text = title;
			ButtonTexts[0].text = TextDatabase.Localize("Action_Carry");
			Buttons[0].interactable = canPickUp;
			Buttons[1].gameObject.SetActive(injured);
			ButtonTexts[1].text = TextDatabase.Localize("Action_LargeMedkit");
			Buttons[1].interactable = canHealWithBigMedkit;
			Buttons[2].gameObject.SetActive(injured);
			ButtonTexts[2].text = TextDatabase.Localize("Action_SmallMedkit");
			Buttons[2].interactable = canHealWithSmallMedkit;
			GroupNavigation.SetDirty();
		}

		public void InitializeEnemy(Vector3 position, bool canPickUp, bool injured, bool canHealWithBigMedkit, bool canHealWithSmallMedkit, string title, Action<int> pointerEnterOption, Action pointerExitOption, Action<int> optionSelect)
		{
			// The icon is Interact when either medkit can heal and Pickup otherwise; for example,
			// carry-only gives Pickup.
			TacticsObjectPinIcons icon = ((canHealWithBigMedkit || canHealWithSmallMedkit) ? TacticsObjectPinIcons.Interact : TacticsObjectPinIcons.Pickup);
			Initialize(position, isImportant: false, interactive: true, icon, pointerEnterOption, pointerExitOption, optionSelect);
			Title.text = title;
			ButtonTexts[0].text = TextDatabase.Localize("Action_Carry");
			Buttons[0].interactable = canPickUp;
			Buttons[1].gameObject.SetActive(injured);
			ButtonTexts[1].text = TextDatabase.Localize("Action_LargeMedkit");
			Buttons[1].interactable = canHealWithBigMedkit;
			Buttons[2].gameObject.SetActive(injured);
			ButtonTexts[2].text = TextDatabase.Localize("Action_SmallMedkit");
			Buttons[2].interactable = canHealWithSmallMedkit;
			GroupNavigation.SetDirty();
		}

		public void InitializeSaveHostage(Vector3 position, bool isImportant, bool interactive, string title, Action<int> pointerEnterOption, Action pointerExitOption, Action<int> optionSelect)
		{
			// Single always-enabled option; the caller chooses the colour set.
			Initialize(position, isImportant, interactive, TacticsObjectPinIcons.Interact, pointerEnterOption, pointerExitOption, optionSelect);
			Title.text = title;
			Buttons[0].interactable = true;
			ButtonTexts[0].text = TextDatabase.Localize("Action_SaveHostage");
			Buttons[1].gameObject.SetActive(value: false);
			Buttons[2].gameObject.SetActive(value: false);
			GroupNavigation.SetDirty();
		}

		public void InitializeHealCivilian(Vector3 position, bool isImportant, bool interactive, bool canBeHealed, string title, Action<int> pointerEnterOption, Action pointerExitOption, Action<int> optionSelect)
		{
			// Single big-medkit option, enabled only when canBeHealed.
			Initialize(position, isImportant, interactive, TacticsObjectPinIcons.Interact, pointerEnterOption, pointerExitOption, optionSelect);
			Title.text = title;
			Buttons[0].interactable = canBeHealed;
			ButtonTexts[0].text = TextDatabase.Localize("Action_LargeMedkit");
			ButtonIcons[0].enabled = true;
			ButtonIcons[0].sprite = TacticsDatabase.GetActionIcon(TacticsActions.MedKitBig);
			Buttons[1].gameObject.SetActive(value: false);
			Buttons[2].gameObject.SetActive(value: false);
			GroupNavigation.SetDirty();
		}

		public void InitializePutDown(Vector3 position, bool isImportant, bool interactive, string title, Action<int> pointerEnterOption, Action pointerExitOption, Action<int> optionSelect)
		{
			// Single Put Down option with the Pickup icon.
			Initialize(position, isImportant, interactive, TacticsObjectPinIcons.Pickup, pointerEnterOption, pointerExitOption, optionSelect);
			Title.text = title;
			Buttons[0].interactable = true;
			ButtonTexts[0].text = TextDatabase.Localize("Action_PutDown");
			Buttons[1].gameObject.SetActive(value: false);
			Buttons[2].gameObject.SetActive(value: false);
			GroupNavigation.SetDirty();
		}

		public void InitializeBomb(Vector3 position, bool interactive, Action<int> pointerEnterOption, Action pointerExitOption, Action<int> optionSelect)
		{
			// Bombs always use the important colours.
			Initialize(position, isImportant: true, interactive, TacticsObjectPinIcons.Interact, pointerEnterOption, pointerExitOption, optionSelect);
			Title.text = TextDatabase.Localize("Object_Explosive");
			Buttons[0].interactable = true;
			ButtonTexts[0].text = TextDatabase.Localize("Action_DiffuseBomb");
			Buttons[1].gameObject.SetActive(value: false);
			Buttons[2].gameObject.SetActive(value: false);
			GroupNavigation.SetDirty();
		}

		public void InitializeUncoverCivilian(Vector3 position, bool interactive, string title, Action<int> pointerEnterOption, Action pointerExitOption, Action<int> optionSelect)
		{
			// Uses the Pickup icon with the Open action text.
			Initialize(position, isImportant: false, interactive, TacticsObjectPinIcons.Pickup, pointerEnterOption, pointerExitOption, optionSelect);
			Title.text = title;
			Buttons[0].interactable = true;
			ButtonTexts[0].text = TextDatabase.Localize("Action_Open");
			Buttons[1].gameObject.SetActive(value: false);
			Buttons[2].gameObject.SetActive(value: false);
			GroupNavigation.SetDirty();
		}

		public void InitializeGuardian(Vector3 position, bool ignoreContinueOption, Action<int> optionSelect)
		{
			Initialize(position, isImportant: false, interactive: true, TacticsObjectPinIcons.Interact, null, null, optionSelect);
			// Set after Initialize, which clears forceOpen.
			forceOpen = true;
			Title.text = TextDatabase.Localize("BuddyPinTitle");
			Buttons[0].interactable = true;
			ButtonTexts[0].text = TextDatabase.Localize("BuddyStop");
			Buttons[1].gameObject.SetActive(value: true);
			ButtonTexts[1].text = TextDatabase.Localize("BuddyContinue");
			// Continue is always shown but may be disabled, so the layout is always two-option.
			Buttons[1].interactable = !ignoreContinueOption;
			Buttons[2].gameObject.SetActive(value: false);
			// The bar is cleared so Update cannot run Open on top of OpenImmediately.
			fill = 0f;
			Fill.enabled = false;
			shouldFill = false;
			OpenImmediately();
			GroupNavigation.SetDirty();
		}

		private void Initialize(Vector3 position, bool isImportant, bool interactive, TacticsObjectPinIcons icon, Action<int> pointerEnterOption, Action pointerExitOption, Action<int> optionSelect)
		{
			// Show runs first, so the object is active and the state trigger is set before
			// anything else.
			Show(interactive);
			forceOpen = false;
			Position = position;
			// The camera's forward vector is flattened to the ground plane and normalized. For
			// example, forward (0, -0.7, 0.7) becomes (0, 0, 1), so a pin at (3, 0, 5) gets Depth
			// 5.
			Vector3 forward = battle.CameraController.GameCamera.transform.forward;
			forward.y = 0f;
			forward.Normalize();
			Depth = Vector3.Dot(position, forward);
			// Interactive pins show the near visuals; others show the far ones.
			Near.SetActive(interactive);
			Far.SetActive(!interactive);
			Fill.fillAmount = 0f;
			fill = 0f;
			pointerEnterOptionCallback = pointerEnterOption;
			pointerExitOptionCallback = pointerExitOption;
			optionSelectCallback = optionSelect;
			IsInteractive = interactive;
			// Closed alpha is 0.8 when interactive and 0.4 otherwise, and only interactive pins
			// block raycasts.
			CanvasGroup.alpha = (interactive ? UnselectedAlpha : DisabledAlpha);
			CanvasGroup.blocksRaycasts = IsInteractive;
			optionSelected = false;
			Canvas.overrideSorting = false;
			Canvas.sortingOrder = 0;
			// Colour index 0 goes to backgrounds, and indexes 1, 2 and 3 go to buttons 0, 1 and 2
			// along with their ButtonObjects pairs.
			if (isImportant)
			{
				for (int backgroundIndex = 0; backgroundIndex < Backgrounds.Length; backgroundIndex++)
				{
					Backgrounds[backgroundIndex].color = TacticsDatabase.Instance.ImportantPinColors[0];
				}
				ButtonBackgrounds[0].color = TacticsDatabase.Instance.ImportantPinColors[1];
				ButtonBackgrounds[1].color = TacticsDatabase.Instance.ImportantPinColors[2];
				ButtonBackgrounds[2].color = TacticsDatabase.Instance.ImportantPinColors[3];
				ButtonObjects[0].color = TacticsDatabase.Instance.ImportantPinColors[1];
				ButtonObjects[1].color = TacticsDatabase.Instance.ImportantPinColors[1];
				ButtonObjects[2].color = TacticsDatabase.Instance.ImportantPinColors[2];
				ButtonObjects[3].color = TacticsDatabase.Instance.ImportantPinColors[2];
				ButtonObjects[4].color = TacticsDatabase.Instance.ImportantPinColors[3];
				ButtonObjects[5].color = TacticsDatabase.Instance.ImportantPinColors[3];
				ButtonObjects[6].color = TacticsDatabase.Instance.ImportantPinColors[1];
				ButtonObjects[7].color = TacticsDatabase.Instance.ImportantPinColors[1];
				ButtonObjects[8].color = TacticsDatabase.Instance.ImportantPinColors[2];
				ButtonObjects[9].color = TacticsDatabase.Instance.ImportantPinColors[2];
				ButtonObjects[10].color = TacticsDatabase.Instance.ImportantPinColors[3];
				ButtonObjects[11].color = TacticsDatabase.Instance.ImportantPinColors[3];
			}
			else
			{
				for (int backgroundIndex = 0; backgroundIndex < Backgrounds.Length; backgroundIndex++)
				{
					Backgrounds[backgroundIndex].color = TacticsDatabase.Instance.NormalPinColors[0];
				}
				ButtonBackgrounds[0].color = TacticsDatabase.Instance.NormalPinColors[1];
				ButtonBackgrounds[1].color = TacticsDatabase.Instance.NormalPinColors[2];
				ButtonBackgrounds[2].color = TacticsDatabase.Instance.NormalPinColors[3];
				ButtonObjects[0].color = TacticsDatabase.Instance.NormalPinColors[1];
				ButtonObjects[1].color = TacticsDatabase.Instance.NormalPinColors[1];
				ButtonObjects[2].color = TacticsDatabase.Instance.NormalPinColors[2];
				ButtonObjects[3].color = TacticsDatabase.Instance.NormalPinColors[2];
				ButtonObjects[4].color = TacticsDatabase.Instance.NormalPinColors[3];
				ButtonObjects[5].color = TacticsDatabase.Instance.NormalPinColors[3];
				ButtonObjects[6].color = TacticsDatabase.Instance.NormalPinColors[1];
				ButtonObjects[7].color = TacticsDatabase.Instance.NormalPinColors[1];
				ButtonObjects[8].color = TacticsDatabase.Instance.NormalPinColors[2];
				ButtonObjects[9].color = TacticsDatabase.Instance.NormalPinColors[2];
				ButtonObjects[10].color = TacticsDatabase.Instance.NormalPinColors[3];
				ButtonObjects[11].color = TacticsDatabase.Instance.NormalPinColors[3];
			}
			// Captured on the first call, before any variant has replaced ButtonIcons[0].sprite.
			if (noiseIcon == null)
			{
				noiseIcon = ButtonIcons[0].sprite;
			}
			// All option icons start hidden; variants re-enable the ones they need.
			ButtonIcons[0].enabled = false;
			ButtonIcons[1].enabled = false;
			ButtonIcons[2].enabled = false;
			// The icon goes to the near or far image to match the visible group. The settings
			// change the sprite's shared texture itself, sharpening it with a negative mip bias
			// and trilinear, 16x anisotropic filtering.
			if (interactive)
			{
				IconNear.sprite = IconSprites[(int)icon];
				IconNear.sprite.texture.mipMapBias = -0.5f;
				IconNear.sprite.texture.filterMode = FilterMode.Trilinear;
				IconNear.sprite.texture.anisoLevel = 16;
			}
			else
			{
				IconFar.sprite = IconSprites[(int)icon];
				IconFar.sprite.texture.mipMapBias = -0.5f;
				IconFar.sprite.texture.filterMode = FilterMode.Trilinear;
				IconFar.sprite.texture.anisoLevel = 16;
			}
		}
}
