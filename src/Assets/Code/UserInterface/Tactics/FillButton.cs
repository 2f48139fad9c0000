/*
 * Implements a generic hold-to-activate button: pointer presses toggle a holding flag, and Update
 * grows or drains a fill amount each frame and mirrors it on an overlay image. Reaching full fires
 * the OnActivated event. After firing, the button either empties again or latches and ignores
 * input until ResetFill runs, which happens each time the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class FillButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private float FillSpeed = 1.0f;
    [SerializeField] private Button Button = null;
    [SerializeField] private Image FillOverlay = null;
    [SerializeField] private bool ResetFillAfterActivation = false;
	[SerializeField] private UnityEvent OnActivated;

    private bool holding = false;
    private bool wasHolding = false;
    private float fill = 0.0f;
	private bool activated = false;

	public void ResetFill()
	{
		this.fill = 0.0f;
		this.FillOverlay.fillAmount = this.fill;
		this.activated = false;
		this.holding = false;
		this.wasHolding = false;
	}

	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor, so the Button field
	/// defaults to the one on this GameObject.
	/// </summary>
	private void Reset()
    {
        Button = GetComponent<Button>();
    }

	private void Update()
    {  
		if (activated)
        {
			return;
        }

		// A non-interactable button freezes the fill where it is.
		if (Button && !Button.IsInteractable())
        {
			return;
        }

		if (!this.holding)
        {
            this.fill -= Time.deltaTime * this.FillSpeed;
		}
        else if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard)
        {
			this.fill = 1.0f;
		}
		else
		{
			this.fill += Time.deltaTime * this.FillSpeed;
		}
		
		this.fill = Mathf.Clamp01(this.fill);
		this.FillOverlay.fillAmount = this.fill;

        // wasHolding holds the previous frame's value, so the select sound plays once, on the
        // first frame of a hold.
        if (this.holding && !this.wasHolding)
        {
			SoundEffectManager.PlaySound("Select", true);
        }

		if (this.fill == 1.0f)
		{
			this.OnActivated?.Invoke();

			if (ResetFillAfterActivation)
            {
				this.fill = 0.0f;
            }
            else
            {
				// Once latched, Update returns early from now on, keeping the overlay full until
				// ResetFill.
				this.activated = true;
				this.fill = 1.0f;
			}

			SoundEffectManager.PlaySound("Click", true);
		}

		this.wasHolding = this.holding;
    }

	public void OnButtonDown()
    {
		this.holding = true;
	}

	public void OnButtonUp()
    {
		this.holding = false;
	}

	private void OnEnable()
    {
		ResetFill();
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        OnButtonDown();
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        OnButtonUp();
    }
}
