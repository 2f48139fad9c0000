/*
 * Runs the player's side of a tactics battle. It tracks the selected cop, hands out spellbook
 * buffs, answers queries about the squad's state and keeps the loot and items collected. Selection
 * moves by events: when a unit finishes an action and can act no more, the nearest cop that can
 * still act is selected. When all units are done during a tutorial action, the phase ends as soon
 * as CanEndPhase allows. Saving and loading match cops to state.Cops by their position in units.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using System;

public class PlayerBattlePhase : BattlePhase
{
    /// <summary>
    /// Orders cops by cell distance to SelectedCop, nearest first. The difference is rounded, so
    /// 2.3 against 1.9 gives 0 and the two are treated as tied.
    /// </summary>
    private class CopDistanceComparison : Comparer<Cop>
    {
        public Cop SelectedCop;
        public override int Compare(Cop x, Cop y)
        {
            var xDistance = CellData.DistanceInCells(x.GridX, x.GridY, SelectedCop.GridX, SelectedCop.GridY);
            var yDistance = CellData.DistanceInCells(y.GridX, y.GridY, SelectedCop.GridX, SelectedCop.GridY);

            return Mathf.RoundToInt(xDistance - yDistance);
        }
    }

    public Cop SelectedUnit { get; private set; }
    public Cop CurrentDisloyal { get; private set; }

    public int SelectedUnitIndex { get { return units.IndexOf(SelectedUnit); } }

    public override TeamSide Side { get { return TeamSide.Player; } }

    public List<string> CollectedLoot { get; private set; } = new List<string>();
    public List<TacticsItems> CollectedItems { get; private set; } = new List<TacticsItems>();
    public List<TacticsObject> VisibleDuringTurn { get; private set; } = new List<TacticsObject>();

    public bool HeavyLosses
    {
        get
        {
            // This is integer half rounded down: with 5 cops, 2 that are injured or dead already
            // count as heavy losses; with 0 or 1 cop the result is always true.
            int lossesRequired = units.Count / 2;
            int losses = 0;
            for (int i = 0; i < units.Count; i++)
            {
                if (units[i].Injury != InjuryBodyParts.None || units[i].IsDead)
                    losses++;
            }
            return losses >= lossesRequired;
        }
    }

    /// <summary>
    /// A living cop outside the safe zone who is injured or stunned comes first. Otherwise the
    /// first conscious cop is chosen, and otherwise units[0], which throws on an empty list.
    /// </summary>
    public TacticsUnit FirstUnitToMove
    {
        get
        {
            for (int i = 0; i < UnitsCount; i++)
            {
                var unit = units[i];
                if (unit.IsDead == false && unit.IsInSafeZone == false)
                {
                    if (unit.Injury != InjuryBodyParts.None || unit.RemainingStunnedTurns > 0)
                        return units[i];
                }
            }
            for (int i = 0; i < UnitsCount; i++)
            {
                if ((units[i] as Cop).IsConscious)
                    return units[i];
            }
            return units[0];
        }
    }

    /// <summary>
    /// True when every cop is dead or has a torso injury, and also true when there are no units.
    /// </summary>
    public bool AllCopsAreDeadOrBadlyHurt
    {
        get
        {
            for (int i = 0; i < UnitsCount; i++)
            {
                var cop = units[i] as Cop;
                if (!cop.IsDead && cop.Injury != InjuryBodyParts.Torso)
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Only cops that are alive, have no torso injury, have working legs and have not disappeared
    /// are checked; true when all of them are in the safe zone.
    /// </summary>
    public bool AllAbleCopsAreInSafeZone
    {
        get
        {
            for (int i = 0; i < UnitsCount; i++)
            {
                var cop = units[i] as Cop;
                if(!cop.IsDead 
                    && cop.Injury != InjuryBodyParts.Torso 
                    && cop.LegsIsAlright
                    && !cop.IsInSafeZone 
                    && !cop.Disappeared)
                    return false;
            }
            return true;
        }
    }

    protected override bool CanEndPhase
    {
        get
        {
            return !IsControlDisabled && !WindowManager.AnyWindowOpen;
        }
    }

    bool isControlDisabled;
    public bool IsControlDisabled
    {
        get { return isControlDisabled; }
        set
        {
            isControlDisabled = value;

            // Disabling control while the phase is active, no unit can act and a tutorial action
            // is running ends the phase at once.
            if (isControlDisabled && IsActive && AnyUnitCanExecuteActions == false && battle.InputManager.ExecutingTutorialAction != null)
            {
                EndPhase();
            }
        }
    }

    public int HordeLootCount { get; set; }

    /// <summary>
    /// Reused by SelectNextClosestUnit so that each call does not allocate a new list and comparer.
    /// </summary>
    List<Cop> sortingTempList = new List<Cop>();
    CopDistanceComparison distanceComparison = new CopDistanceComparison();


    public PlayerBattlePhase(Battle battle, System.Action phaseEndCallback) : base(battle, phaseEndCallback)
    {
        UnitDoneHisAction += delegate (TacticsUnit unit)
        {
            if (!IsPrepairing && unit.CanExecuteActions == false)
                SelectNextClosestUnit(unit);
        };

        AllUnitsDone += delegate
        {
            // Only during a tutorial action does finishing all units end the phase here.
            // InvokeWhen waits until control is enabled and no window is open.
            if (battle.InputManager.ExecutingTutorialAction != null)                
            {
                CoroutineScheduler.InvokeWhen(() =>
                {
                    return CanEndPhase;
                }, delegate
                {
                    EndPhase();
                });
            }
        };
    }

    public void StartGame()
    {
        foreach (var cop in units)
        {
            ((Cop)cop).InitializeSkills();
        }
    }

    public void LoadFromSavedState(PhaseTacticsState state)
    {
        // The old selection flag is cleared first, because loading cop state can mark a different
        // cop as selected.
        if (this.SelectedUnit != null)
        {
            SelectedUnit.IsSelected = false;
            SelectedUnit = null;
        }

        Cop newSelectedUnit = null;
        for (int i = 0; i < units.Count; i++)
        {
            var cop = units[i] as Cop;
            // Cops are matched to saved states by position, so units must be in the same order as
            // when SaveState ran.
            cop.LoadFromSavedState(state.Cops[i]);
            cop.InitializeSkills();
            if (cop.IsSelected)
            {
                newSelectedUnit = cop;
            }
        }

        // Set active because the controller always resumes a load on the player phase.
        IsActive = true;
        SelectedUnit = newSelectedUnit;
        if (SelectedUnit != null)
        {
            SelectedUnit.IsSelected = true;
            SelectedUnit.UpdateBeingWatched();
        }

        CollectedItems.ReplaceItems(state.CollectedItems);
        CollectedLoot.ReplaceItems(state.CollectedLoot);
        VisibleDuringTurn.Clear();
    }

    public void SaveState(PhaseTacticsState state)
    {
        state.Cops.Clear();
        foreach (var unit in units)
        {
            CopTacticsState s = new CopTacticsState();
            var cop = unit as Cop;
            cop.SaveState(s);
            state.Cops.Add(s);
        }

        state.CollectedItems.ReplaceItems(CollectedItems);
        state.CollectedLoot.ReplaceItems(CollectedLoot);
    }

    protected override void OnStartPhase(Action callback)
    {
        VisibleDuringTurn.Clear();
        battle.PhaseController.ClearPinPoint();

        // The callback runs before the first unit is selected, so the mission's phase-start hooks
        // fire before any selection.
        callback();

        var nextUnit = GetNextAvailableUnit() as Cop;
        if (nextUnit != null)
            SelectUnit(nextUnit);
    }

    public void AddBuffToAllCops(SpellBookActions buff)
    {
        switch (buff)
        {
            case SpellBookActions.Overwatch:
                foreach (Cop cop in units)
                {
                    if (cop.CanUseOverwatch)
                    {
                        // The overwatch buff spends all of the cop's action points.
                        cop.ActionPoints = 0;
                        cop.HasOverwatchBuff = true;
                        cop.UpdateBuffMarkers();
                    }
                }
                break;

            case SpellBookActions.Accuracy:
                foreach (Cop cop in units)
                {
                    if (cop.CanUseAccuracy)
                    {
                        cop.HasAccuracyBuff = true;
                        // The multiplier stacks, with each Accuracy cast adding 1.
                        cop.AccuracyBuffMultiplier += 1;
                        UnitOverlayInfoManager.AddMarker(cop, OverlayMarkers.Accuracy);
                    }
                }
                break;

            case SpellBookActions.Invisibility:
                foreach (Cop cop in units)
                {
                    if (cop.CanUseInvisibility)
                    {
                        cop.HasInvisibilityBuff = true;
                        cop.UpdateBuffMarkers();
                    }
                }
                break;

            case SpellBookActions.Haste:
                foreach (Cop cop in units)
                {
                    if (cop.IsConscious)
                    {
                        cop.ActionPoints += 1;
                        UnitOverlayInfoManager.AddMarker(cop, OverlayMarkers.RebelSpirit);
                    }
                }
                break;

            default:
                // Any other spellbook action throws.
                throw new Exception("Invalid buff: " + buff);
        }
    }

    public void SelectUnit(Cop unit)
    {
        // A cop with no action points cannot be selected, and the current selection stays
        // unchanged.
        if (unit.HasActionPoints == false)
            return;
        if (SelectedUnit != null)
        {
            SelectedUnit.IsSelected = false;
        }
        SelectedUnit = unit;
        unit.IsSelected = true;
        unit.UpdateBeingWatched();
        battle.Battleground.UpdateGridForCharacter(unit);
    }

    /// <summary>
    /// With a cell given, returns the cop nearest that cell. Otherwise it returns the selected cop
    /// if that cop is able, or else a random able cop. Able means active on the ground, conscious
    /// and uninjured.
    /// </summary>
    public Cop GetCalloutCop(int x = -1, int y = -1)
    {
        if (x != -1 && y != -1)
        {
            return GetClosestCop(x, y);
        }

        if (IsActive && SelectedUnit != null && SelectedUnit.Injury == InjuryBodyParts.None && SelectedUnit.IsActiveOnGround && SelectedUnit.IsConscious)
        {
            return SelectedUnit;
        }

        return units.FindAll(delegate (TacticsUnit c) { return c.IsActiveOnGround && c.IsConscious && c.Injury == InjuryBodyParts.None; }).GetRandomItem() as Cop;
    }

    Cop GetClosestCop(int x, int y)
    {
        // An able cop standing in the cell itself wins over any distance check.
        var copInHidingSpot = battle.Battleground.GetObjectInCell(x, y) as Cop;
        if (copInHidingSpot != null && copInHidingSpot.IsActiveOnGround && copInHidingSpot.IsConscious && copInHidingSpot.Injury == InjuryBodyParts.None)
        {
            return copInHidingSpot;
        }

        float minDIst = float.MaxValue;
        Cop closestCop = null;
        foreach (Cop cop in units)
        {
            if (cop.IsActiveOnGround && cop.IsConscious && cop.Injury == InjuryBodyParts.None)
            {
                var dist = CellData.DistanceInCells(cop.GridX, cop.GridY, x, y);
                if (dist < minDIst)
                {
                    closestCop = cop;
                    minDIst = dist;
                }
            }
        }
        // Null when no cop qualifies.
        return closestCop;
    }

    public Cop GetRandomUninjured()
    {
        // Unlike GetCalloutCop, this does not require the cop to be active on the ground.
        return units.FindAll(delegate (TacticsUnit c) { return c.IsConscious && c.Injury == InjuryBodyParts.None; }).GetRandomItem() as Cop;
    }

    public void ApplyChangesToMainGame()
    {
        foreach (var cop in units)
        {
            ((Cop)cop).ApplyChangesToMainGame();
        }

        GameManager.State.Tactics.CollectedLoot.AddRange(CollectedLoot);

        // This also removes special items from this phase's own list, not only from what gets
        // copied.
        CollectedItems.RemoveAll(i => i.IsSpecialItem());

        GameManager.State.Tactics.CollectedItems.AddRange(CollectedItems);
    }

    protected override void OnPhaseEnded()
    {
        if (SelectedUnit != null)
        {
            SelectedUnit.IsSelected = false;
        }
        SelectedUnit = null;
        battle.InputManager.InteractiveObjects.ClearAllOutlines();
    }

    /// <summary>
    /// Does nothing while the unit can still act; otherwise it selects what GetNextAvailableUnit
    /// returns.
    /// </summary>
    void SelectNextAvailableUnit(TacticsUnit unit)
    {
        if (unit.CanExecuteActions == false)
        {
            var nextUnit = GetNextAvailableUnit(unit);
            if (nextUnit != null)
                SelectUnit(nextUnit as Cop);
        }
    }

    public void SelectNextClosestUnit(TacticsUnit previousUnit)
    {
        // With no selection, it falls back to the order-based pick.
        if (SelectedUnit == null)
        {
            SelectNextAvailableUnit(previousUnit);
            return;
        }

        sortingTempList.Clear();
        for (int i = 0; i < units.Count; ++i)
        {
            var cop = units[i] as Cop;
            if (cop.CanExecuteActions && cop != previousUnit)
            {
                sortingTempList.Add(cop);
            }
        }

        // When no other cop can act, the current selection is kept.
        if (sortingTempList.Count == 0)
        {
            return;
        }

        // Distances are measured from the unit that just finished, not from SelectedUnit.
        distanceComparison.SelectedCop = previousUnit as Cop;
        sortingTempList.Sort(distanceComparison);

        SelectUnit(sortingTempList[0]);
    }
}
