/*
 * Wraps a lootable object's data with its grid cell and tracks whether it is looted, active and
 * spotted; SaveState and LoadFromSavedState copy those three flags. Loot hands the object's loot
 * ids and item to a cop and shows notes. ShouldGetACallout picks out a visible, active, unlooted
 * object holding something valuable that has not been spotted yet.
 */
using UnityEngine;

public class TacticsLootable
{
    private Battle battle;

    public TacticsLootableObjectData Data { get; private set; }

    public bool IsLooted { get; private set; }

    public bool IsActive { get; set; }

    public CellData Cell { get; private set; }

    public Vector3 PositionWorldSpace3D
    {
        get
        {
            return Cell.PositionWorldSpace3D;
        }
    }

    public bool IsVisible
    {
        get
        {
            return battle.Battleground.IsObjectVisible(Cell.PositionX, Cell.PositionY);
        }
    }

    public bool HasValuable
    {
        // Loot ids always count as valuable; an item counts only when it is not a special item.
        get { return !string.IsNullOrEmpty(Data.LootIds) || (Data.Items != TacticsItems.None && !Data.Items.IsSpecialItem()); }
    }

    public bool HasBeenSpotted { get; set; }

    public bool ShouldGetACallout
    {
        get
        {
            return IsVisible && IsActive && !IsLooted && HasValuable && !HasBeenSpotted;
        }
    }

    public TacticsLootable(Battle battle, TacticsLootableObjectData data)
    {
        this.battle = battle;
        Data = data;
        Cell = battle.grid.GetCellBy2DCoords(Data.X, Data.Y);
        IsActive = data.IsActive;
    }

    /// <summary>
    /// IsLooted is set and the object hidden before the mission is asked, so a false from
    /// OnLootCollected still leaves it looted with nothing handed out. Special items always go to
    /// the cop. Other items go to the cop only while it is below the inventory's slot limit, and
    /// otherwise into the phase's collected items.
    /// </summary>
    public bool Loot(Cop cop)
    {
        IsLooted = true;

        if (Data.DisableObjectAfterLoot)
            Data.LootableObject.SetActive(false);
        
        if (!battle.Mission.OnLootCollected(this))
            return false;

        if (!string.IsNullOrEmpty(Data.LootIds))
        {
            battle.PhaseController.PlayerPhase.CollectedLoot.Add(Data.LootIds);
            TacticsCallOuts.LootCollect(cop);
        }

        if (Data.Items != TacticsItems.None)
        {
            if (Data.Items.IsSpecialItem() || cop.Items.GetItemSlotCount() < GameManager.State.Inventory.MaxCopItemSlots)
                cop.Items.Add(Data.Items);
            else
                battle.PhaseController.PlayerPhase.CollectedItems.Add(Data.Items);
            TacticsCallOuts.LootCollect(cop);
        }

        ShowNotes();

        return true;
    }

    public void SaveState(LootableObjectState state)
    {
        state.IsLooted = IsLooted;
        state.IsActive = IsActive;
        state.HasBeenSpotted = HasBeenSpotted;
    }

    public void LoadFromSavedState(LootableObjectState state)
    {
        IsLooted = state.IsLooted;
        IsActive = state.IsActive;
        HasBeenSpotted = state.HasBeenSpotted;

        // Only objects that hide after looting are touched: they stay hidden if the save says
        // looted and are shown again otherwise.
        if (Data.DisableObjectAfterLoot)
            Data.LootableObject.SetActive(!IsLooted);
    }

    private void ShowNotes()
    {
        if (Data.IsNote)
        {
            battle.AddNote(Data.Id);
            BaseWindowSingleton<TacticsNoteWindow>.Instance.Show(Data.Id, battle);
        }

        if (!string.IsNullOrEmpty(Data.LootIds))
        {
            string lootname = LootDatabase.GetName(Data.LootIds);
            if (!string.IsNullOrWhiteSpace(lootname))
            {
                string lootmessage = string.Format(TextDatabase.Localize("TacticsLootCollected"), lootname);
                ShortNotesPanel.instance.ScheduleNote(lootmessage);
            }
        }

        if (Data.Items != TacticsItems.None)
        {
            string itemmessage = string.Format(TextDatabase.Localize("TacticsLootCollected"), TacticsItemsExtensions.GetName(Data.Items));
            ShortNotesPanel.instance.ScheduleNote(itemmessage);
        }
    }
}
