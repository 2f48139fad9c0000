/*
 * The main objective card on the briefing map: it holds up to the mission's MaxCops cops in
 * resource slots, reports slot changes to BriefingMap, and opens the mission's objectives window
 * on click. Unlike a contract card it takes drops with no acceptance step, and BriefingMap can
 * also place cards directly through AddCop. Hover from the card or any slotted card drives the
 * Animator's CursorOver flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using TMPro;
using System;

public class BriefingObjective : RingCursorInteractible, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    private static int CursorOverHash = Animator.StringToHash("CursorOver");

    [SerializeField]
    private ResourceSlot[] Slots;

    [SerializeField]
    private Animator Animator;

    public List<Employee> Cops { get; private set; } = new List<Employee>();

    private Action slotChangeCallback;

    [NonSerialized]
    private MissionData data;

    /// <summary>
    /// OnClick finds the mission through this stored location rather than through data.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private RiptonMapLocations location;

    public void Initialize(BriefingMap map, MissionData data, Action slotChangeCallback)
    {
        this.data = data;
        this.location = data.Location;
        this.slotChangeCallback = slotChangeCallback;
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
        // Cops starts empty and is only refilled when a slot reports a change.
        Cops.Clear();
    }

    /// <summary>
    /// Fills the first empty slot in array order without checking the map's cop limit or the slot's
    /// CanAccept, and logs an error if every slot is full.
    /// </summary>
    public void AddCop(ResourceCard card)
    {
        for (var i = 0;i < Slots .Length;i++)
        {
            if (Slots[i].Card == null)
            {
                Slots[i].PutCard(card);
                return;
            }
        }
        Debug.LogError("Couldn't add card.");
    }

    public void RemoveAllCops()
    {
        for (var i = 0; i < data.MaxCops; i++)
        {
            Slots[i].ClearCard(true);
        }
    }

    /// <summary>
    /// Rebuilds Cops from the active slots, then hands off to BriefingMap to recount totals.
    /// </summary>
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
        slotChangeCallback();
    }

    public void OnClick()
    {
        // location.ToString() gives the enum member's name, which serves as the MissionDatabase
        // key.
        var mission = MissionDatabase.Instance[location.ToString()];
        BriefingObjectivesWindow.Instance.Show(mission);
    }

    /// <summary>
    /// Left-button drops only; the card goes into the first empty slot whose CanAccept allows it.
    /// </summary>
    void IDropHandler.OnDrop(PointerEventData eventData)
    {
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
    /// As on the contract card, CursorOver uses this frame's hover OR last frame's, so it clears
    /// one frame after the cursor leaves the card and its slotted cards.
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
