/*
 * Drives a draggable card for an officer or sniper resource that moves between card lists,
 * resource slots and the briefing screen. OnBeginDrag detaches the card from its slot or list and
 * reparents it to CanvasRoot, OnDrag moves it under the pointer, and OnEndDrag either hands it to
 * another list or the briefing screen or sends it back to where it started. Update fades the
 * portrait outline. With mouse and keyboard, Update also ends a drag once the left button is no
 * longer held. Hover drives the shared EventSystem selection, and the drag toggles the global
 * DragDropManager.IsDragging flag.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ResourceCard : RingCursorInteractible,
    IBeginDragHandler, IDragHandler, IEndDragHandler,
    IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private ResourceTypes slotType;
    public ResourceTypes SlotType => slotType;

    [SerializeField]
    private Animator Animator;
    [SerializeField]
    private Button Button;
    [SerializeField]
    private LayoutElement Layout;
    [SerializeField]
    private CanvasGroup CanvasGroup;
    [SerializeField]
    private Transform Root;
    [SerializeField]
    private RectTransform RootRectTransform;
    [SerializeField]
    private AudioClip EnterSound;
    [SerializeField]
    private AudioClip ExitSound;
    [SerializeField]
    private AudioClip PickSound;
    [SerializeField]
    private AudioClip PutSound;

    [SerializeField]
    public EmployeeCard EmployeeCard;

    /// <summary>
    /// Picks the source by slot type: officers come from the attached EmployeeCard, the sniper from
    /// the global game state, and any other slot type throws.
    /// </summary>
    public Resource Resource
    {
        get
        {
            switch (slotType)
            {
                case ResourceTypes.Officer:
                    return EmployeeCard.Employee;
                case ResourceTypes.Sniper:
                    return GameManager.State.Sniper;
                default:
                    throw new System.ApplicationException("Invalid resource slot type: " + slotType);
            }
        }
    }

    [SerializeField]
    public bool DraggingDisabled;

    /// <summary>
    /// Selection lives in the shared EventSystem, so at most one card (or other UI object) is
    /// selected at a time.
    /// </summary>
    public bool IsSelected
    {
        get => EventSystem.current.currentSelectedGameObject == gameObject;
        set
        {
            // This early return means that clearing selection on a card that is not selected
            // leaves another object's selection untouched.
            if (IsSelected == value)
            {
                return;
            }
            if (value)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }
    public bool IsOnResourceSlot { get; private set; }
    public bool IsInteractable
    {
        get => Button.IsInteractable();
        set
        {
            Button.interactable = value;
        }
    }
    private bool canBeHighlighted = true;
    /// <summary>
    /// The Animator bool is written only when the value actually changes.
    /// </summary>
    public bool CanBeHighlighted
    {
        get => canBeHighlighted;
        set
        {
            if (canBeHighlighted == value)
            {
                return;
            }
            canBeHighlighted = value;
            Animator.SetBool(CanBeHighlightedHash, value);
        }
    }
    public Transform StartingParent { get; private set; }
    public Transform CanvasRoot { get; set; }

    public override bool ShowTooltip => true;

    public bool IsCursorOver { get; private set; }

    [SerializeField]
    private Image NameBackground;
    [SerializeField]
    private Color NormalColor;
    [SerializeField]
    private Color NoItemColor;

    [SerializeField]
    private Image LevelBackground;
    [SerializeField]
    private Sprite NormalLevelSprite;
    [SerializeField]
    private Sprite NoItemLevelSprite;

    [SerializeField]
    private Image PortraitOutline;
    private Color outlineColor;
    private bool wasLoyal;
    private bool isRemoving;

    private CardList cardList;

    private int CanBeHighlightedHash = Animator.StringToHash("CanBeHighlighted");

    /// <summary>
    /// Must run before the card is shown. Update copies outlineColor onto the outline every frame,
    /// and that colour starts at alpha 0.
    /// </summary>
    public void InitializeEmployee(Employee employee, Transform canvasRoot)
    {
        EmployeeCard.Initialize(employee);

        CanvasRoot = canvasRoot;

        // A card whose employee has no items uses the alternate name colour and level sprite;
        // CheckForChanges reapplies the same rule later.
        NameBackground.color = employee.Items.Count == 0 ? NoItemColor : NormalColor;
        LevelBackground.sprite = employee.Items.Count == 0 ? NoItemLevelSprite : NormalLevelSprite;

        PortraitOutline.sprite = employee.PortraitOutline;
        // Only the alpha of outlineColor is animated afterwards, so the outline keeps the tint set
        // on the Image.
        outlineColor = PortraitOutline.color;
        outlineColor.a = 0f;
    }

    /// <summary>
    /// Refreshes the employee card first, then recomputes the item-dependent visuals from the
    /// employee's current item count.
    /// </summary>
    public void CheckForChanges()
    {
        if (EmployeeCard != null)
        {
            EmployeeCard.CheckForChanges();
        }

        if (Resource.ShouldBeRemoved)
        {
            if (!isRemoving)
            {
                isRemoving = true;
            }
        }

        if (EmployeeCard != null)
        {
            NameBackground.color = EmployeeCard.Employee.Items.Count == 0 ? NoItemColor : NormalColor;
            LevelBackground.sprite = EmployeeCard.Employee.Items.Count == 0 ? NoItemLevelSprite : NormalLevelSprite;
        }
    }

    /// <summary>
    /// Relies on cardList, which Start fills from the parent hierarchy or OnEndDrag sets after a
    /// drop. It plays the pick sound through OnAddedToList and then the put sound.
    /// </summary>
    public void PutBackToList()
    {
        OnAddedToList();
        cardList.PutBack(this);

        SoundEffectManager.PlaySound(PutSound);
        transform.localScale = Vector3.one;
    }

    public float targetSize = 1f;
    /// <summary>
    /// Sizes of 1 or more are kept as given, for example 1.1. Smaller sizes are clamped into
    /// 0..0.8, so 0.9 becomes 0.8, 0.5 stays 0.5 and -0.2 becomes 0.
    /// </summary>
    public void SetListElementSize(float size)
    {
        targetSize = size;
        if (targetSize < 1f)
        {
            targetSize = Mathf.Clamp(targetSize, 0, 0.8f);
        }
    }

    public void OnAddedToList()
    {
        SoundEffectManager.PlaySound(PickSound);
    }

    public void OnPutOnSlot()
    {
        IsOnResourceSlot = true;
        SoundEffectManager.PlaySound(PickSound);
    }

    public void OnRemovedFromSlot()
    {
        IsOnResourceSlot = false;
    }

    private static int exitHash = Animator.StringToHash("Exit");
    private static int enterHash = Animator.StringToHash("Enter");

    private System.Action exitCallback;
    /// <summary>
    /// The callback is only stored here.
    /// </summary>
    public void Exit(System.Action callback)
    {
        exitCallback = callback;
        // The Animator is enabled before the trigger is set, because a disabled Animator does not
        // evaluate triggers.
        Animator.enabled = true;
        Animator.SetTrigger(exitHash);

        SoundEffectManager.PlaySound(ExitSound);
    }

    public void Enter()
    {
        Animator.enabled = true;
        Animator.SetTrigger(enterHash);

        SoundEffectManager.PlaySound(EnterSound);

        // Only the immediately preceding sibling is told, and only if it carries a ResourceCard;
        // the first child has no neighbour.
        ResourceCard neibour = null;
        var index = transform.GetSiblingIndex();
        if (index > 0)
        {
            neibour = transform.parent.GetChild(index - 1).GetComponent<ResourceCard>();
        }
        if (neibour != null)
        {
            neibour.OnNeighborEntering(this);
        }
    }

    private ResourceCard enteringNeibour;
    private void OnNeighborEntering(ResourceCard resourceCard)
    {
        enteringNeibour = resourceCard;
    }

    public void PlayEnterSound()
    {
        SoundEffectManager.PlaySound(EnterSound);
    }

    private void Start()
    {
        cardList = GetComponentInParent<CardList>();
        ResetCardPosition();
    }

    private const float fadeSpeed = 5f;

    /// <summary>
    /// Nothing happens before the game is initialized or while the card has no resource.
    /// </summary>
    private void Update()
    {
        if (!GameManager.GameInitialized || Resource == null)
        {
            return;
        }
        // Runs before the fade so that a release detected this frame already counts as not
        // dragging.
        DropIfNotHolding();
        if (dragging || IsSelected)
        {
            // Uses unscaled time, so the fade runs even when Time.timeScale is zero. At fadeSpeed
            // 5, a full fade from 0 to 1 takes 0.2 seconds.
            outlineColor.a = Mathf.Clamp01(outlineColor.a + Time.unscaledDeltaTime * fadeSpeed);
        }
        else
        {
            // A card resting on a slot settles at alpha 0.5 from either side. For example, 0.8
            // with a 0.02 s frame drops to 0.7, and 0.2 rises to 0.3, each clamped so it never
            // crosses 0.5.
            if (IsOnResourceSlot)
            {
                if (outlineColor.a > 0.5f)
                {
                    outlineColor.a = Mathf.Clamp(outlineColor.a - Time.unscaledDeltaTime * fadeSpeed, 0.5f, 1f);
                }
                else
                {
                    outlineColor.a = Mathf.Clamp(outlineColor.a + Time.unscaledDeltaTime * fadeSpeed, 0f, 0.5f);
                }
            }
            else
            {
                outlineColor.a = Mathf.Clamp01(outlineColor.a - Time.unscaledDeltaTime * fadeSpeed);
            }
        }

        PortraitOutline.color = outlineColor;
    }

    private static int JumpHash = Animator.StringToHash("Jump");

    private float previousTraverlTimer;
    /// <summary>
    /// Fires the Jump trigger only on the frame the timer drops from a positive value to exactly
    /// zero, then remembers the value for the next call.
    /// </summary>
    private void JumpIfReturend(float travelTimer)
    {
        if (previousTraverlTimer > 0 && travelTimer == 0)
        {
            Animator.enabled = true;
            Animator.SetTrigger(JumpHash);
        }
        previousTraverlTimer = travelTimer;
    }

    private void ResetCardPosition()
    {
        // Resets the visual Root rather than the card's own transform, clearing any offset, tilt
        // or scale left on it.
        Root.localScale = Vector3.one;
        Root.localRotation = Quaternion.identity;
        RootRectTransform.anchoredPosition = new Vector2(0, 0);
    }

    public const float cardWidth = 200f;
    public const float cardHeight = 200f;
    public const float cardSpacing = 40f;
    public const float maxSize = 1.2f;

    private bool dragging = false;
    private Camera canvasCamera;

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        // Middle and right buttons never start a drag; the right button opens the detail window
        // through OnPointerClick instead.
        if (!CanBeDragged() || eventData.button == PointerEventData.InputButton.Middle
            || eventData.button == PointerEventData.InputButton.Right)
        {
            return;
        }

        // OnDrag needs this camera to convert screen to world positions, so without an event
        // camera the drag does not start.
        canvasCamera = eventData.enterEventCamera;

        if (canvasCamera == null)
        {
            return;
        }

        dragging = true;
        DragDropManager.IsDragging = true;
        // The origin is remembered so that OnEndDrag can return the card to its slot or list.
        StartingParent = transform.parent;

        if (StartingParent != null)
        {
            var slot = StartingParent.GetComponentInParent<ResourceSlot>();
            if (slot != null)
            {
                // Passing putBackToList: false keeps the slot from sending the card back to a list
                // while it is being dragged.
                slot.ClearCard(putBackToList: false);
            }
            else
            {
                var list = StartingParent.GetComponentInParent<CardList>();
                if (list != null)
                {
                    list.RemoveCard(this);
                }
            }
        }

        // Reparenting to the canvas root lets the card move freely above the layouts. Turning off
        // blocksRaycasts lets the pointer raycast hit what lies beneath it, which OnEndDrag reads
        // to find the drop target.
        transform.SetParent(CanvasRoot, false);
        CanvasGroup.blocksRaycasts = false;
        SoundEffectManager.PlaySound(PickSound);
    }

    /// <summary>
    /// Also used by OnClick. It refuses disabled, non-interactable, injured or dead employees, and
    /// any card while a tutorial message window is open.
    /// </summary>
    public bool CanBeDragged()
    {
        if (DraggingDisabled || !IsInteractable || EmployeeCard.Employee.Injured)
        {
            return false;
        }
        if (BaseWindowSingleton<TutorialMessageWindow>.AnyIsOpen)
        {
            return false;
        }
        if (Resource is Employee employee && employee.IsDead)
        {
            return false;
        }
        return true;
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Middle ||
           eventData.button == PointerEventData.InputButton.Right)
        {
            return;
        }
        if (!dragging || canvasCamera == null)
        {
            return;
        }

        // Stored for DropIfNotHolding, which has no real pointer event to take a position from.
        lastDragPosition = eventData.position;

        // The world point's z is zeroed so the card stays on the canvas plane. While dragged, the
        // card is tilted by -7 degrees around z.
        var ray = canvasCamera.ScreenToWorldPoint(eventData.position);
        ray.z = 0;

        transform.position = ray;
        transform.rotation = draggingRotation;
    }

    private Vector2 lastDragPosition;
    private static Quaternion draggingRotation = Quaternion.Euler(0f, 0f, -7f);

    /// <summary>
    /// Covers a mouse release that never produced an end-drag event. It only runs for mouse and
    /// keyboard input.
    /// </summary>
    private void DropIfNotHolding()
    {
        if (!dragging)
        {
            return;
        }

        if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard)
        {
            if (!Input.GetMouseButton(0))
            {
                // The synthetic event's button defaults to left, so it passes OnEndDrag's button
                // check. Its raycast result is empty, so the card falls back to its starting
                // place.
                var eventData = new PointerEventData(EventSystem.current);
                eventData.position = lastDragPosition;
                ((IEndDragHandler)this).OnEndDrag(eventData);
            }
        }
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Middle ||
           eventData.button == PointerEventData.InputButton.Right)
        {
            return;
        }

        if (!dragging)
        {
            return;
        }

        // The flags are cleared before any placement, so an early return still restores raycasts
        // and the global dragging state.
        dragging = false;
        DragDropManager.IsDragging = false;
        CanvasGroup.blocksRaycasts = true;

        // A card already flagged by OnPutOnSlot keeps its placement.
        if (IsOnResourceSlot)
        {
            return;
        }

        if (eventData.pointerCurrentRaycast.gameObject != null)
        {
            var list = eventData.pointerCurrentRaycast.gameObject.GetComponentInParent<CardList>();
            if (list != null)
            {
                // Dropping onto a different list moves the card there and makes that list its
                // cardList. Dropping onto the list it came from falls through to the
                // return-to-start logic below.
                if ((StartingParent != null) && (StartingParent.GetComponentInParent<CardList>() != list))
                {
                    list.PutBack(this);
                    this.cardList = list;
                    transform.localScale = Vector3.one;
                    return;
                }
            }
            else if (BriefingScreen.AnyIsOpen)
            {
                // The drop counts for the briefing screen only if the object under the pointer
                // belongs to it.
                if (eventData.pointerCurrentRaycast.gameObject.GetComponentInParent<BriefingScreen>() != null)
                {
                    transform.localScale = Vector3.one;
                    BriefingScreen.Instance.PutBackToList(this);
                    SoundEffectManager.PlaySound(PutSound);
                    return;
                }
            }
        }

        // Reached only if nothing above has reparented the card.
        if (transform.parent == CanvasRoot)
        {
            // Return order: the starting slot if it accepts the card, otherwise the starting list,
            // otherwise the raw StartingParent.
            var slot = StartingParent.GetComponentInParent<ResourceSlot>();
            if (slot != null && slot.CanAccept(this))
            {
                slot.PutCard(this);
            }
            else
            {
                // This local shadows the cardList field, which is why the sort below uses
                // this.cardList.
                var cardList = StartingParent.GetComponentInParent<CardList>();
                if (cardList != null)
                {
                    cardList.PutBack(this);
                    transform.localScale = Vector3.one;
                }
                else
                {
                    // Instead of running away, go back to start.
                    transform.SetParent(StartingParent, false);
                }
            }

            // Removes the -7 degree drag tilt.
            transform.localRotation = Quaternion.identity;

            if (this.cardList != null)
            {
                this.cardList.SortCards();
            }
            SoundEffectManager.PlaySound(PutSound);
        }
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnClick();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            OnRightClick();
        }
    }

    /// <summary>
    /// Clicking does something only while the briefing screen is open. A card in a list is offered
    /// to the briefing, and a card on a slot is cleared from it.
    /// </summary>
    private void OnClick()
    {
        if (!CanBeDragged())
        {
            return;
        }

        var cardList = transform.GetComponentInParent<CardList>();
        if (BriefingScreen.AnyIsOpen)
        {
            if (cardList != null)
            {
                if (BriefingScreen.Instance.AddResource(this))
                {
                    cardList.RemoveCard(this);
                    // The sibling index is read after RemoveCard, and LayoutUtils uses it to
                    // select the next object, so keyboard or controller focus stays in the list.
                    int removeIndex = transform.GetSiblingIndex();
                    LayoutUtils.SelectNextObjectInParentAfterRemoval(transform.parent, removeIndex);
                    SoundEffectManager.PlaySound(PutSound);
                }
            }
            else if (transform.parent != null)
            {
                var slot = transform.GetComponentInParent<ResourceSlot>();
                if (slot != null)
                {
                    slot.ClearCard();
                }
            }
        }
    }

    private void OnRightClick()
    {
        CopDetailedInfoWindow.Instance.Show(this.Resource as Employee);
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        // Hover selects the card only when its Button is interactable, which lets Update fade in
        // the outline.
        IsCursorOver = true;
        if (Button.interactable)
        {
            this.IsSelected = true;
        }
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        IsCursorOver = false;
        if (Button.interactable)
        {
            this.IsSelected = false;
        }
    }

    /// <summary>
    /// Editor-only defaults; only the Animator, Button and LayoutElement are filled.
    /// </summary>
    private void Reset()
    {
        Animator = GetComponent<Animator>();
        Button = GetComponent<Button>();
        Layout = GetComponent<LayoutElement>();
    }

    private void OnEnable()
    {
        // Sets only the field, not the Animator, so a later assignment of true is ignored as
        // unchanged.
        canBeHighlighted = true;
    }
}
