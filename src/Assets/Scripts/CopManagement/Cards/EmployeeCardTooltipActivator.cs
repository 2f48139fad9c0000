/*
 * Drives one tooltip shared by all employee cards, from mouse hover or gamepad selection. Update
 * counts time while the card is hovered (mouse) or selected (gamepad). Once past Delay it shows an
 * input hint, and holding the details input (right mouse button, or the ShowDetails action) shows
 * the details. The tooltip is created lazily from TooltipTemplate, reparented to this card's root
 * and placed near the card's top-left corner on every frame it is active. Disabling the component
 * or setting IsEnabled to false hides both parts.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EmployeeCardTooltipActivator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    [SerializeField] private EmployeeCard Card;
    [SerializeField] private RectTransform RectTransform;
    [SerializeField] private CopTooltipBase TooltipTemplate;
    [SerializeField] private Vector2 TooltipOffset = new Vector2(0, 20);
    [SerializeField, Tooltip("Delay before showing the tooltip hint, when the card is selected")]
    private float Delay = 0.5f;

    public bool IsEnabled
    {
        get => isEnabled;
        set
        {
            if (value == isEnabled)
                return;

            isEnabled = value;

            if (!isEnabled)
            {
                HideDetails();
                HideInputHint();
                isActive = false;
                tooltipShowTimer = 0f;
            }
        }
    }

    private bool isEnabled = true;

    private bool mouseOver, isSelected, isActive;
    private float tooltipShowTimer;

    /// <summary>
    /// The tooltip is static, so every activator shares one instance, and whichever card last
    /// positions it decides where it appears.
    /// </summary>
    private static CopTooltipBase tooltipObject;

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        mouseOver = true;
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        mouseOver = false;
    }

    void ISelectHandler.OnSelect(BaseEventData eventData)
    {
        isSelected = true;
    }

    void IDeselectHandler.OnDeselect(BaseEventData eventData)
    {
        isSelected = false;
    }

    private void Update()
    {
        // isActive lets Update run one more frame after the pointer leaves or selection ends, so
        // that the hide calls below happen before it goes idle.
        if (!mouseOver && !isSelected && !isActive)
        {
            tooltipShowTimer = 0f;
            return;
        }

        // While disabled, the timer is neither advanced nor reset, and nothing is shown.
        if (!isEnabled)
            return;

        bool tooltip = false;
        bool details = false;
        if (InputManager.UsingGamepad)
        {
            // Input hint

            if (isSelected)
            {
                tooltipShowTimer += Time.deltaTime;
                // The check is strictly greater than, so with the default 0.5 seconds at 60 frames
                // per second the hint appears on about the 31st frame.
                if (tooltipShowTimer > Delay)
                {
                    ShowInputHint();
                    tooltip = true;
                }
            }
            else
            {
                tooltipShowTimer = 0f;
                HideInputHint();
            }

            // Details

            bool details_flag = InputManager.GetButton(InputActions.ShowDetails);
            if (isSelected && details_flag)
            {
                ShowDetails();
                details = true;
            }
            else
            {
                HideDetails();
            }
        }
        else
        {
            // Input hint

            if (mouseOver)
            {
                tooltipShowTimer += Time.deltaTime;
                if (tooltipShowTimer > Delay)
                {
                    ShowInputHint();
                    tooltip = true;
                }
            }
            else
            {
                tooltipShowTimer = 0f;
                HideInputHint();
            }

            // Details

            bool details_flag = InputManager.GetMouseButton(1);
            if (mouseOver && details_flag)
            {
                ShowDetails();
                details = true;
            }
            else
            {
                HideDetails();
            }
        }
        // isActive stays true only while something was actually shown this frame.
        isActive = tooltip || details;

        if (isActive)
            SetTooltipPosition();
    }

    private void OnDisable()
    {
        tooltipShowTimer = 0f;
        HideInputHint();
        HideDetails();
    }

    private void ShowDetails()
    {
        CreateTooltipObject();
        tooltipObject.ShowDetails(Card.Employee);
    }

    private void HideDetails()
    {
        if (tooltipObject != null)
            tooltipObject.HideDetails(Card.Employee);
    }

    private void ShowInputHint()
    {
        CreateTooltipObject();
        tooltipObject.ShowInputHint(Card.Employee);
    }

    private void HideInputHint()
    {
        if (tooltipObject != null)
            tooltipObject.HideInputHint(Card.Employee);
    }

    private void CreateTooltipObject()
    {
        if (tooltipObject == null)
            tooltipObject = Instantiate(TooltipTemplate);

        // The tooltip is reparented on every call, even when it already exists, so it moves under
        // the root of whichever card asked last.
        tooltipObject.transform.SetParent(transform.root, false);
        SetTooltipPosition();
    }

    private void SetTooltipPosition()
    {
        // Set position depending on rect of allocation box, to look right no matter what size the slot is
        float left = RectTransform.rect.xMin;
        float top = RectTransform.rect.yMax;

        // Start at the center of the box
        tooltipObject.transform.position = transform.position;

        // Example: a rect of 100 by 150 with a centered pivot has xMin -50 and yMax 75, so with
        // the default offset of (0, 20) this gives (-50, 95). At a card scale of 1.1 that becomes
        // (-55, 104.5).
        Vector3 offset = new Vector3(left + TooltipOffset.x, top + TooltipOffset.y, 0);

        // We also need to account for scaling, so the tooltip appears in the right place
        offset.x *= transform.localScale.x;
        offset.y *= transform.localScale.y;

        // The world position was first set to the card's position, so this offset is added in the
        // tooltip's parent space; only the card's own localScale is used, not the scale of its
        // parents.
        tooltipObject.transform.localPosition += offset;
    }
}
