/*
 * A contract card on the briefing map: it shows a mission contract's name and short description,
 * takes cops into up to MaxCops resource slots once accepted, and on click opens
 * BriefingContractWindow to accept or unaccept. BriefingMap calls Initialize, and each slot change
 * rebuilds Cops, recomputes CanProceed and calls the map's callback, which then re-registers all
 * cops with the tactics state. Acceptance is kept in step in GameManager.State.Tactics and in the
 * Animator's IsAccepted flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using TMPro;
using System;

public class BriefingContract : RingCursorInteractible, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    private static int CursorOverHash = Animator.StringToHash("CursorOver");

    [SerializeField]
    private Animator Animator;

    [SerializeField]
    private TextMeshProUGUI Name;

    [SerializeField]
    private TextMeshProUGUI Description;

    [SerializeField]
    private ResourceSlot[] Slots;

    private bool isAccepted;

    public Contracts SlotGroup { get; private set; }

    public bool CanProceed { get; set; }

    /// <summary>
    /// Setting the same value again is ignored, so the Animator parameter is written only on an
    /// actual change; OnEnable writes it again for the case where the Animator wasn't active yet.
    /// </summary>
    public bool IsAccepted
    {
        get
        {
            return isAccepted;
        }
        private set
        {
            if (isAccepted != value)
            {
                isAccepted = value;
                Animator.SetBool("IsAccepted", isAccepted);
            }
        }
    }

    /// <summary>
    /// Employees in the active slots, rebuilt from scratch on every slot change; BriefingMap reads
    /// it to count cops and register them with tactics.
    /// </summary>
    public List<Employee> Cops { get; private set; } = new List<Employee>();

    private BriefingMap map;
    private Action slotChangeCallback;

    [NonSerialized]
    private MissionContractData data;

    public void Initialize(BriefingMap map, MissionContractData data, Action slotChangeCallback)
    {
        this.map = map;
        this.data = data;
        this.slotChangeCallback = slotChangeCallback;
        // The contract's Index doubles as its Contracts slot group, so Index 1 becomes the enum
        // member with value 1.
        SlotGroup = (Contracts)data.Index;
        Name.text = data.Name;
        Description.text = data.ShortDescription;
        // Slots past MaxCops are hidden and not subscribed: with MaxCops 2 and four slots, slots 0
        // and 1 are active and 2 and 3 hidden. Each active slot asks the map whether the shared
        // cop limit allows another card.
        for (var i = 0; i < Slots.Length; i++)
        {
            if (i < data.MaxCops)
            {
                Slots[i].gameObject.SetActive(true);
                Slots[i].OnCardChanged += OnSlotsChanged;
                Slots[i].CanAcceptCardFunction = new Func<bool>(map.CanAcceptMoreCops);
            }
            else
            {
                Slots[i].gameObject.SetActive(false);
            }
        }
        // Acceptance is restored from saved tactics state, and a contract that needs no item can
        // proceed with no cops.
        IsAccepted = GameManager.State.Tactics.HasAcceptedContract(SlotGroup);
        CanProceed = data.Item == TacticsItems.None;
    }

    public void ShowContractInfo()
    {
        // The window reports the final accepted state when it closes; only a change is applied,
        // adding or removing the contract in tactics state.
        BriefingContractWindow.Instance.Show(data, IsAccepted, (bool accpeted) =>
        {
            if (accpeted != IsAccepted)
            {
                IsAccepted = accpeted;
                if (accpeted)
                {
                    var slotGroup = (Contracts)data.Index;
                    if (!GameManager.State.Tactics.HasAcceptedContract(slotGroup))
                    {
                        GameManager.State.Tactics.AddContract(slotGroup);
                    }
                }
                else
                {
                    var slotGroup = (Contracts)data.Index;
                    GameManager.State.Tactics.RemoveContract(slotGroup);
                    // Unaccepting also empties the slots so no cops stay assigned to a contract
                    // that is no longer accepted.
                    RemoveAllCops();
                }
            }
        });
    }

    public void RemoveAllCops()
    {
        // Only the first MaxCops slots are cleared, matching the slots Initialize activated.
        for (var i = 0; i < data.MaxCops; i++)
        {
            Slots[i].ClearCard(true);
        }
    }

    void OnSlotsChanged()
    {
        Cops.Clear();
        for (var i = 0; i < data.MaxCops; i++)
        {
            if (Slots[i].Card != null)
            {
                Cops.Add(Slots[i].Card.Resource as Employee);
            }
        }
        // CanProceed is false only when the contract is accepted, needs an item and has no cop;
        // for example accepted with an item and zero cops gives false, and one slotted cop makes
        // it true.
        CanProceed = !IsAccepted || data.Item == TacticsItems.None || Cops.Count > 0;
        slotChangeCallback();
    }

    /// <summary>
    /// Clicks are ignored while any tutorial message window is open.
    /// </summary>
    public void OnClick()
    {
        if (TutorialMessageWindow.AnyIsOpen)
        {
            return;
        }
        ShowContractInfo();
    }

    // On Enable is needed because the Animator isn't enabled yet when Unaccept or Accept are called.
    private void OnEnable()
    {
        Animator.SetBool("IsAccepted", isAccepted);
    }

    /// <summary>
    /// Drops count only on an accepted contract and only from the left button; the card goes into
    /// the first empty slot whose CanAccept allows it, and nothing happens if none does.
    /// </summary>
    void IDropHandler.OnDrop(PointerEventData eventData)
    {
        if (!IsAccepted)
        {
            return;
        }
        if (eventData.button == PointerEventData.InputButton.Right || eventData.button == PointerEventData.InputButton.Middle)
        {
            return;
        }
        var card = eventData.pointerDrag.GetComponent<ResourceCard>();
        foreach (var slot in Slots)
        {
            if (slot.Card == null && slot.CanAccept(card))
            {
                slot.PutCard(card);
                return;
            }
        }
    }

    /// <summary>
    /// Tracks the pointer over the contract itself; Update also treats hovering a slotted card as
    /// hovering the contract.
    /// </summary>
    private bool mouseOver;
    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        mouseOver = true;
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        mouseOver = false;
    }

    private bool previousFrameCursorOn;
    /// <summary>
    /// The flag sent is this frame's value OR last frame's, so CursorOver clears one frame after
    /// the cursor leaves both the contract and its cards, and a single frame with no hover reported
    /// doesn't drop it.
    /// </summary>
    private void Update()
    {
        var isCursorOn = mouseOver;
        for (var i = 0; i < Slots.Length; i++)
        {
            var card = Slots[i].Card;
            if (card != null && card.IsCursorOver)
            {
                isCursorOn = true;
                break;
            }
        }
        Animator.SetBool(CursorOverHash, isCursorOn || previousFrameCursorOn);
        previousFrameCursorOn = isCursorOn;
    }
}
