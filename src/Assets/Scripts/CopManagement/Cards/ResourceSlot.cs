/*
 * A drop target that holds at most one ResourceCard. CanAccept checks the slot's state, the card's
 * state, an optional callback and whether the card is a dead employee. OnDrop either sends the
 * current occupant to the slot the dragged card came from or returns it to its list, then PutCard
 * parents and positions the new card. OnCardChanged fires on each put and clear, and UpdateVisuals
 * hides the background while a card is present.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ResourceSlot : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private Image Background;
    [SerializeField] private bool slotEnabled = true;

    private bool isMandatory;
    public bool IsMandatory
    {
        get => isMandatory;
        set
        {
            isMandatory = value;
            UpdateVisuals();
        }
    }

    public bool IsSlotEnabled
    {
        get => slotEnabled;
        set
        {
            slotEnabled = value;
            UpdateVisuals();
        }
    }

    /// <summary>
    /// Consulted only when the slot is empty, so an occupied slot still accepts a replacement even
    /// if this callback would refuse.
    /// </summary>
    public System.Func<bool> CanAcceptCardFunction;
    public ResourceCard Card { get; private set; }

    private Sprite normalBackground;

	private float scale = 1;
	private const float MaxScale = 1.2f;
	private bool mouseOver;

    public event System.Action OnCardChanged;

    public ResourceCard ClearCard(bool putBackToList = true)
    {
        if (Card == null)
            return null;

        // The card is kept in a local so it can be returned after the field is nulled.
        var card = Card;

        Card.transform.SetParent(Card.CanvasRoot, false);
        Card.OnRemovedFromSlot();

        if (putBackToList)
            Card.PutBackToList();

        Card = null;
        OnCardChanged?.Invoke();

        UpdateVisuals();

        return card;
    }

    public bool CanAccept(ResourceCard card)
    {
        if (card == null)
            return false;

        if (!IsSlotEnabled)
            return false;

        if (!gameObject.activeSelf)
            return false;

        if (!card.IsInteractable || !card.CanBeDragged())
            return false;

        if (Card == null && CanAcceptCardFunction != null && !CanAcceptCardFunction())
            return false;

        if (card.Resource is Employee asEmployee
            && asEmployee.IsDead)
            return false;

        return true;
    }

    public void PutCard(ResourceCard card)
    {
        card.CanBeHighlighted = false;
        Card = card;
        card.transform.SetParent(transform);

        RectTransform t = card.GetComponent<RectTransform>();
        t.anchorMin = new Vector2(0.5f, 0);
        t.anchorMax = new Vector2(0.5f, 0);
        // Anchors the card at the slot's bottom center, then offsets it 52 units up and 1 unit
        // right.
        t.anchoredPosition = new Vector2(1f, 52f);
        t.localScale = Vector3.one;

        Card.transform.localRotation = Quaternion.identity;
        card.transform.SetAsLastSibling();

        card.OnPutOnSlot();
        OnCardChanged?.Invoke();

        UpdateVisuals();
    }

    void IDropHandler.OnDrop(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right ||
            eventData.button == PointerEventData.InputButton.Middle)
            return;

        ResourceCard card = eventData.pointerDrag.GetComponent<ResourceCard>();

        if (!CanAccept(card))
            return;

        if (Card != null)
        {
            bool swapCards = false;

            // If a ResourceSlot is found at or above StartingParent, the current occupant moves
            // there, and both slots raise OnCardChanged.
            if (card.StartingParent != null)
            {
                var otherSlot = card.StartingParent.GetComponentInParent<ResourceSlot>();
                if (otherSlot != null)
                {
                    // ClearCard runs without putting the card back to the list, so the returned
                    // card can go straight into the other slot.
                    otherSlot.PutCard(ClearCard(putBackToList: false));
                    swapCards = true;
                }
            }

            if (!swapCards)
                ClearCard(putBackToList: true);
        }

        PutCard(card);
    }

    private void Update()
    {
        // A card reparented elsewhere, for example by dragging it out, is forgotten here without
        // raising OnCardChanged.
        if (Card != null && Card.transform.parent != transform)
        {
            Card.transform.localScale = Vector3.one;
            Card = null;
            UpdateVisuals();
        }

		// Unscaled time keeps the hover effect working while the game's timeScale is zero; it
		// grows at one unit per second, so going from 1 to 1.2 takes 0.2 seconds.
		if (mouseOver)
			scale = Mathf.Clamp(scale + Time.unscaledDeltaTime, 1, MaxScale);
		else
			scale = Mathf.Clamp(scale - Time.unscaledDeltaTime, 1, MaxScale);

		transform.localScale = new Vector3(scale, scale, scale);
    }

    private void UpdateVisuals()
    {
        Background.enabled = Card == null;
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
		mouseOver = true;
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
		mouseOver = false;
    }

    /// <summary>
    /// A pointer exit may not arrive while the slot is disabled, so hover is cleared here and the
    /// slot shrinks back once it is enabled again.
    /// </summary>
    private void OnDisable()
    {
        mouseOver = false;
    }
}
