/*
 * Makes a UI button repeat its click while held, by pointer or by an arrow direction, with the
 * repeat interval shrinking toward a floor. Pointer handlers and the key polling in UpdateInput
 * both set isPressing and reset the timer and delay. Update then shrinks the delay each frame and
 * fires RaiseClick whenever the held time passes it. When SelectableParent is set, all of this
 * runs only while that object is the event system's selection. Clicks go to the Button through one
 * reused pointer event.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TurboButton : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
	private Button Button;

    [SerializeField]
    private ArrowKeys ActivationKey;

    [SerializeField]
    private GameObject SelectableParent;

    [SerializeField]
    private float InitialDelay = 0.2f;

    [SerializeField]
    private float MinDelay = 0.03f;

    [SerializeField]
    private float Acceleration = 1f;

    private float currentDelay;

    private bool wasKeyBeingPressed;

    private bool isPressing;

    private float timeSinceLastActivation;

    private PointerEventData eventData;
    
    private void Reset()
    {
        Button = GetComponent<Button>();
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // Resetting here makes the first repeat wait a full delay after the ordinary click.
        timeSinceLastActivation = 0f;
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        isPressing = true;
        timeSinceLastActivation = 0f;
        currentDelay = InitialDelay;
    }
    
    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        isPressing = false;
    }

	private void Update()
	{
		if (EventSystem.current == null)
		{
			return;
		}

		if (SelectableParent != null && EventSystem.current.currentSelectedGameObject != SelectableParent)
		{
			return;
		}

        // The delay falls by Acceleration times InitialDelay per second: with the defaults 0.2 and
        // 1, it goes from 0.2 to the 0.03 floor in 0.85 seconds.
        currentDelay -= Acceleration * InitialDelay * Time.unscaledDeltaTime;
        currentDelay = Mathf.Clamp(currentDelay, MinDelay, InitialDelay);

		UpdateInput();

        if (isPressing)
        {
            timeSinceLastActivation += Time.unscaledDeltaTime;
            if (timeSinceLastActivation > currentDelay)
            {
                RaiseClick();
            }
        }
    }

    private void UpdateInput()
    {
        // A fresh press fires one click at once; repeating starts only from the next frame,
        // because wasKeyBeingPressed must already be true.
        if (KeyPressed())
        {
            RaiseClick();
        }

        bool keyBeingPressed = KeyBeingPressed();

        if (wasKeyBeingPressed)
        {
            if (keyBeingPressed)
            {
                if (!isPressing)
                {
                    isPressing = true;
                    timeSinceLastActivation = 0f;
                    currentDelay = InitialDelay;
                }
            }
            else
            {
                isPressing = false;
            }
        }

        wasKeyBeingPressed = keyBeingPressed;
    }

    private bool KeyPressed()
    {
        if (ActivationKey == ArrowKeys.None)
        {
            return false;
        }

        Vector2 axis = InputManager.GetAxis2DDown();
        switch (ActivationKey)
        {
            case ArrowKeys.Left:
                // Axis values within 0.25 of zero count as not pressed.
                return axis.x < -0.25f;

            case ArrowKeys.Right:
                return axis.x > 0.25f;

            case ArrowKeys.Up:
                return axis.y > 0.25f;

            case ArrowKeys.Down:
                return axis.y < -0.25f;

            default:
                return false;
        }
    }

    private bool KeyBeingPressed()
    {
        if (ActivationKey == ArrowKeys.None)
        {
            return false;
        }

        switch (ActivationKey)
        {
            case ArrowKeys.Left:
                return Input.GetAxisRaw("Horizontal") < -0.25f;

            case ArrowKeys.Right:
                return Input.GetAxisRaw("Horizontal") > 0.25f;

            case ArrowKeys.Up:
                return Input.GetAxisRaw("Vertical") > 0.25f;

            case ArrowKeys.Down:
                return Input.GetAxisRaw("Vertical") < -0.25f;

            default:
                return false;
        }
    }

    private void RaiseClick()
    {
        if (!Button.IsInteractable())
        {
            return;
        }

        if (eventData == null)
        {
            eventData = new PointerEventData(EventSystem.current);
        }

        Button.OnPointerClick(eventData);
        // Repeats are spaced by currentDelay from the last click, not from the press.
        timeSinceLastActivation = 0f;
    }
}
