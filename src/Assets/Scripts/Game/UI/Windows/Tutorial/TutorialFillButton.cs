/*
 * Hold-to-confirm button: pointer events only set a holding flag, and Update turns it each frame
 * into a 0–1 fill that sizes FillOverlay across the button's width and fires OnActivated once
 * full. Mouse and keyboard snap the fill; other devices ramp it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TutorialFillButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
	private RectTransform RectTransform;
    [SerializeField]
	private RectTransform FillOverlay;
    [SerializeField]
    private UnityEngine.Events.UnityEvent OnActivated;
    [SerializeField]
	private float FillSpeed = 1.0f;

	private bool holding;
	private bool wasHolding;
	private float fill;
    private bool activated;

	void Update()
	{
        // Once activated, non-mouse input freezes the button until OnEnable resets it.
        if (activated && InputManager.CurrentDevice != InputDevices.MouseAndKeyboard)
        {
            return;
        }

		if (holding == false)
		{
			if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard)
				fill = 0.0f;
			else
				fill -= Time.deltaTime * FillSpeed;
		}
		else
		{
            if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard)
				fill = 1.0f;
			else
				fill += Time.deltaTime * FillSpeed;
		}

		fill = Mathf.Clamp01(fill);

		FillOverlay.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, RectTransform.rect.width * fill);

		if (holding && !wasHolding)
		{
			SoundEffectManager.PlaySound("Select", true, true);
		}
			
		// With a mouse, holding on after activation does not fire again, while releasing and
		// pressing again does.
		if (fill == 1.0f && !(activated && wasHolding))
		{
		    OnActivated.Invoke();
            activated = true;
			fill = 1.0f;

            SoundEffectManager.PlaySound("Click", true, true);
		}

		wasHolding = holding;
	}

	public void OnButtonDown()
	{
		holding = true;
	}

	public void OnButtonUp()
	{
		holding = false;
	}

	void OnEnable()
	{
		fill = 0.0f;
	    activated = false;
		holding = false;
		wasHolding = false;
	}

    public void OnPointerDown(PointerEventData eventData)
    {
        OnButtonDown();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        OnButtonUp();
    }
}
