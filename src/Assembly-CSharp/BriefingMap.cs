/*
 * The briefing map screen, which binds a mission's main objective and its contract cards and keeps
 * the combined cop count and proceed state. Each slot change in the objective or a contract comes
 * back to OnSlotChanged, which recounts cops, rebuilds the tactics assignment and notifies the
 * owner.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class BriefingMap : MonoBehaviour
{
    [SerializeField]
    private Image Background;

    [SerializeField]
    public BriefingObjective Objectives;

    [SerializeField]
    public BriefingContract[] Contracts;

    private Action slotChangeCallback;

    [NonSerialized]
    private MissionData data;

    public int Cops { get; private set; }

    public bool CanProceed { get; private set; }

    public RiptonMapLocations Location
    {
        get
        {
            return data.Location;
        }
    }

    public void Initialize(MissionData data, Action slotChangeCallback)
    {
        this.data = data;
        this.slotChangeCallback = slotChangeCallback;

        Background.sprite = data.Map;
        Objectives.Initialize(this, data, OnSlotChanged);
        // Cards past the mission's contract count are hidden; with 2 contracts and 3 cards, card 2
        // is disabled.
        for (var i = 0; i < Contracts.Length; i++)
        {
            if (data.Contracts.Count > i)
            {
                Contracts[i].gameObject.SetActive(true);
                Contracts[i].Initialize(this, data.Contracts[i], OnSlotChanged);
            }
            else
            {
                Contracts[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// One limit shared by every slot on the map: a card is allowed only while the total over
    /// objective and contracts is below MaxCops.
    /// </summary>
    public bool CanAcceptMoreCops()
    {
        return Cops < data.MaxCops;
    }

    public void AddCopsToMainObjective(ResourceCard card)
    {
        Objectives.AddCop(card);
    }

    public void RemoveAllCops()
    {
        Objectives.RemoveAllCops();
        for (var i = 0; i < data.Contracts.Count; i++)
        {
            Contracts[i].RemoveAllCops();
        }
    }

    private void OnSlotChanged()
    {
        // Tactics cops are cleared and re-added from the current slot contents, so removed cops
        // don't linger.
        GameManager.State.Tactics.RemoveAllCops();

        CanProceed = true;
        Cops = Objectives.Cops.Count;
        for (var i = 0; i < data.Contracts.Count; i++)
        {
            if (!Contracts[i].CanProceed)
            {
                CanProceed = false;
            }
            Cops += Contracts[i].Cops.Count;
        }

        // Proceeding needs every contract to allow it and at least one cop; objective 0 and
        // contracts 1 and 0 give Cops 1 and allow it.
        if (Cops == 0)
        {
            CanProceed = false;
        }
        foreach(var cop in Objectives.Cops)
        {
            // global:: names the Contracts enum, because the Contracts field here hides that type
            // name.
            GameManager.State.Tactics.AddCop(cop, global::Contracts.Default);
        }
        foreach (var contract in Contracts)
        {
            foreach(var cop in contract.Cops)
            {
                GameManager.State.Tactics.AddCop(cop, contract.SlotGroup);
            }
        }
        slotChangeCallback();
    }
}
