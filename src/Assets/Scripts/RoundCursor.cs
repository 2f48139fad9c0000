/*
 * Drives an on-screen ring cursor that follows the mouse or is steered by gamepad axes, finds the
 * RingCursorInteractible under it with a UI raycast, and forwards select, enter, exit and click
 * events to it. Update runs MoveCursor, CheckObjectsUnderCursor and DoInput in that order: the
 * raycast uses the position just set, and input acts on the button and target just found. On a
 * gamepad, pressing and holding or pressing and moving over a target starts a drag through
 * GamepadDragDropManager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class RoundCursor : MonoBehaviour
{
    [SerializeField]
    private UIFocusGroup FocusGroup = null;
    [SerializeField]
    private float CursorSpeed = 1000f;
    [SerializeField]
    private Animator Cursor = null;
    [SerializeField]
    private Animator ToolTip = null;
    private bool tooltipVisible = false;
    private Canvas canvas = null;
    private PointerEventData pointerData = null;
    private const float HalfWidth = 960f;
    private const float HalfHeight = 540f;
    private const float CursorHalfSize = 50f;
    /// <summary>
    /// When false, Update hides the cursor and skips movement, raycasting and input, but only after
    /// the focus check has passed.
    /// </summary>
    public bool CanBeShown { get; set; } = true;

    #region Hashes

    private static int IsVisibleHash = Animator.StringToHash("IsVisible");
    private static int IsActiveHash = Animator.StringToHash("IsActive");
    private static int PressedHash = Animator.StringToHash("Pressed");

    #endregion

    /// <summary>
    /// ForceActive and ForceInactive skip the raycast and pin the Active animator flag, with
    /// ForceActive taking precedence; ForceVisible keeps the cursor running without focus or during
    /// a fade.
    /// </summary>
    public bool ForceActive { get; set; } = false;
    public bool ForceInactive { get; set; } = false;
    public bool ForceVisible { get; set; } = false;

    bool isActive = false;
    Button button = null;
    RingCursorInteractible cursorInteractible = null;
    List<RaycastResult> rayCastResults = new List<RaycastResult>();
    List<IPointerEnterHandler> enterHandlers = new List<IPointerEnterHandler>();
    List<IPointerExitHandler> exitHandlers = new List<IPointerExitHandler>();

    bool buttonWasDown = false;
    float timeSinceLastPress = 1;
    float buttonDownTime = 0;
    const float dragButtonDownMinTime = 0.5f;
    const float dragMinDistance = 0.1f;
    Vector2 buttonDownPosition = new Vector2();

    GamepadDragDropManager gamepadDragDrop = new GamepadDragDropManager();
    public bool IsDragging { get { return gamepadDragDrop.IsDragging; } }

	/// <summary>
	/// Pushes to the tooltip Animator only when the value changes, and keeps the old value when no
	/// tooltip Animator is assigned.
	/// </summary>
	public bool ToolTipVisible
	{
		get { return tooltipVisible; }
		set
		{
			if (value == tooltipVisible || ToolTip == null)
				return;
			tooltipVisible = value;
			ToolTip.SetBool(IsVisibleHash, value);
		}
	}

	void OnEnable()
    {
        tooltipVisible = false;
        // The canvas and pointer data are looked up once and kept across re-enables; the pointer
        // data binds to whichever EventSystem is current at the first enable.
        if (canvas == null)
            canvas = transform.root.GetComponentInChildren<Canvas>();
        if (pointerData == null)
            pointerData = new PointerEventData(EventSystem.current);
        Cursor.SetBool(IsVisibleHash, true);

        gamepadDragDrop.Initialize(this, canvas);
    }

    void OnDisable()
    {
        if (gamepadDragDrop.IsDragging)
            gamepadDragDrop.EndDrag();
    }

	void Update()
    {
        // Without focus or during a fade, the ring is hidden, CustomCursor.FadeIn is called, the
        // tooltip is dropped and any gamepad drag ends; ForceVisible skips all of this.
        if(!ForceVisible && (!FocusGroup.HasFocus || ScreenFade.IsFading))
        {
            Cursor.SetBool(IsVisibleHash, false);
            CustomCursor.FadeIn();
            ToolTipVisible = false;

            if (gamepadDragDrop.IsDragging)
                gamepadDragDrop.EndDrag();
            return;
        }

        if (!CanBeShown)
        {
            Cursor.SetBool(IsVisibleHash, false);
            return;
        }

        Cursor.transform.localScale = DragDropManager.IsDragging ? new Vector3(0.25f, 0.25f, 0.25f) : new Vector3(0.5f, 0.5f, 0.5f);
        Cursor.SetBool(IsVisibleHash, true);
        CustomCursor.FadeOut();
        MoveCursor();
        CheckObjectsUnderCursor();
        DoInput();
    }

    void MoveCursor()
    {
        if(InputManager.UsingGamepad)
        {
            var position = transform.localPosition;
            var x = InputManager.GetAxis(InputActions.Horizontal);
            var y = InputManager.GetAxis(InputActions.Vertical);
            // Unscaled time keeps the cursor moving while the time scale is zero; at full tilt,
            // with speed 1000 and a 0.016 s frame, it moves 16 units.
            position.x += x * CursorSpeed * Time.unscaledDeltaTime;
            position.y += y * CursorSpeed * Time.unscaledDeltaTime;

            // With CursorHalfSize 50, the centre stays within x -910..910 and y -490..490, so the
            // whole ring stays inside the area.
            position.x = Mathf.Clamp(position.x, -HalfWidth + CursorHalfSize, HalfWidth - CursorHalfSize);
            position.y = Mathf.Clamp(position.y, -HalfHeight + CursorHalfSize, HalfHeight - CursorHalfSize);

            transform.localPosition = position;

            DragDropManager.MousePosition = canvas.worldCamera.WorldToScreenPoint(transform.position);
        }
        else
        {
            DragDropManager.MousePosition = Input.mousePosition;


            // Input.mousePosition has z 0, so the converted point carries the camera's depth; z is
            // reset to 0 before the cursor is placed.
            var newPosition = canvas.worldCamera.ScreenToWorldPoint(Input.mousePosition);
            newPosition.z = 0;
            transform.position = newPosition;
        }
    }

    void CheckObjectsUnderCursor()
    {
        if (ForceActive)
        {
            isActive = true;
            Cursor.SetBool(IsActiveHash, isActive);
            return;
        }
        if (ForceInactive)
        {
            isActive = false;
            Cursor.SetBool(IsActiveHash, isActive);
            return;
        }

        pointerData.position = canvas.worldCamera.WorldToScreenPoint(transform.position);
        EventSystem.current.RaycastAll(pointerData, rayCastResults);

        RingCursorInteractible newInteractible = null;
        float minDistance = float.MaxValue;
        int minDepth = int.MaxValue;
        // Only the first raycast result is inspected, and the interactible is looked up on that
        // object or one of its parents.
        for (int i = 0; i < 1 && i < rayCastResults.Count; ++i)
        {
            var result = rayCastResults[i];

            if (result.distance > minDistance)
                continue;

            if (result.distance == minDistance && result.depth > minDepth)
                continue;

            minDepth = result.depth;
            minDistance = result.distance;

            newInteractible = result.gameObject.GetComponentInParent<RingCursorInteractible>();

            if (newInteractible != null)
                break;
        }
        rayCastResults.Clear();

        // Uses the button of the target found on the previous call, because the target is only
        // updated below.
        isActive = button != null;
        Cursor.SetBool(IsActiveHash, isActive);

        // On a target change, the old button is deselected and the old target's exit handlers run
        // before the new target is selected and entered, so exit always comes before enter.
        if (newInteractible != cursorInteractible)
        {
            if (button != null)
                button.OnDeselect(pointerData);

            if (cursorInteractible != null)
            {
                cursorInteractible.GetComponents<IPointerExitHandler>(exitHandlers);
                foreach (var handler in exitHandlers)
                    handler.OnPointerExit(pointerData);
                exitHandlers.Clear();
            }

            cursorInteractible = newInteractible;

            if (cursorInteractible != null)
            {
                button = cursorInteractible.GetComponent<Button>();
                if (button != null && button.IsInteractable())
                    button.OnSelect(pointerData);

                cursorInteractible.GetComponents<IPointerEnterHandler>(enterHandlers);
                foreach (var handler in enterHandlers)
                    handler.OnPointerEnter(pointerData);
                enterHandlers.Clear();
            }
            else
                button = null;
        }

        ToolTipVisible = cursorInteractible != null && cursorInteractible.ShowTooltip;
    }

    void DoInput()
    {
        timeSinceLastPress += Time.unscaledDeltaTime;
        // dragMinDistance serves here as a 0.1 s wait: until that much unscaled time has passed
        // since the last press, the rest of the method is skipped, including hold-time and
        // buttonWasDown tracking.
        if (timeSinceLastPress < dragMinDistance)
            return;

        // The mouse button counts only in mouse mode, while Submit counts in either mode; both
        // play the press animation and restart the wait above.
        if (!InputManager.UsingGamepad && InputManager.GetMouseButtonDown(0) || InputManager.GetButtonDown(InputActions.Submit))
        {
            Cursor.SetTrigger(PressedHash);
            timeSinceLastPress = 0;
        }

        // In mouse mode, any gamepad drag is ended and no clicks are sent from here.
        if(!InputManager.UsingGamepad)
        {
            if(gamepadDragDrop.IsDragging)
                gamepadDragDrop.EndDrag();

            return;
        }

        var submitButtonDown = InputManager.GetButton(InputActions.Submit);
        var currentButtonPosition = (Vector2)transform.position;

        // The press position is taken on the frame Submit goes down, so distance measures movement
        // during the current hold.
        if (submitButtonDown && !buttonWasDown)
            buttonDownPosition = currentButtonPosition;

        var distance = Vector2.Distance(currentButtonPosition, buttonDownPosition);
        if (button != null && button.IsInteractable() && !IsDragging)
        {
            // A drag starts once Submit has been held for 0.5 s or the cursor has moved more than
            // 0.1 world units since the press; hold time is added at the end of the method, so
            // only earlier frames count.
            if (submitButtonDown && cursorInteractible != null && (buttonDownTime >= dragButtonDownMinTime || distance > dragMinDistance))
            {
                if (!gamepadDragDrop.IsDragging)
                    gamepadDragDrop.BeginDrag(cursorInteractible);
            }
            else if (!submitButtonDown && buttonWasDown)
            {
                // On the frame Submit is released with no drag running, both the button and the
                // target receive a left click; ShowDetails below sends the same clicks marked as
                // the right button.
                pointerData.button = PointerEventData.InputButton.Left;
                button.OnPointerClick(pointerData);
                if (cursorInteractible != null && cursorInteractible is IPointerClickHandler handler)
                    handler.OnPointerClick(pointerData);
                Cursor.SetTrigger(PressedHash);
            }
            else if (InputManager.GetButtonDown(InputActions.ShowDetails))
            {
                pointerData.button = PointerEventData.InputButton.Right;
                button.OnPointerClick(pointerData);
                if (cursorInteractible != null && cursorInteractible is IPointerClickHandler handler)
                    handler.OnPointerClick(pointerData);
                Cursor.SetTrigger(PressedHash);
            }
        }

        if (gamepadDragDrop.IsDragging)
        {
            gamepadDragDrop.UpdateDrag();
            // A drag follows the cursor each frame and ends when Submit is released or Cancel is
            // pressed.
            if (!submitButtonDown || InputManager.GetButtonDown(InputActions.Cancel))
                gamepadDragDrop.EndDrag();
        }


        // Stored last so the next frame can detect press and release edges; hold time resets to 0
        // whenever Submit is up.
        buttonWasDown = submitButtonDown;
        if (submitButtonDown)
            buttonDownTime += Time.unscaledDeltaTime;
        else
            buttonDownTime = 0;
    }
}
