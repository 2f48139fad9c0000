/*
 * Holds one side's units in a turn-based battle and runs that side's turn. StartPhase calls
 * OnTurnStarted on each unit, one after another, then runs the subclass hook OnStartPhase, then
 * raises OnPhaseStarted and the caller's callback. IsPrepairing stays true until that chain
 * finishes, and EndPhase refuses to end the phase while it is true. EndPhase runs OnPhaseEnded,
 * then the end callback given to the constructor, then each unit's OnTurnEnded, then
 * OnPhaseEndedEvent. Each unit's ActionDone event is passed on through UnitDoneHisAction, and
 * AllUnitsDone follows once no unit can act.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class BattlePhase
{
    protected Battle battle;

    public abstract TeamSide Side { get; }

    public bool IsActive { get; protected set; }

    public bool IsPrepairing { get; protected set; }

    public event Action<TacticsUnit> UnitDoneHisAction;

    public event Action AllUnitsDone;

    public event Action OnPhaseStarted;

    public event Action OnPhaseEndedEvent;

    private Action phaseEndCallback;

    protected List<TacticsUnit> units = new List<TacticsUnit>();

    public TacticsUnit this[int i] { get { return units[i]; } }

    public int UnitsCount { get { return units.Count; } }

    public virtual bool AnyUnitCanExecuteActions
    {
        get
        {
            foreach (var unit in units)
            {
                if (unit.CanExecuteActions)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool AnyUnitExecutingAction
    {
        get
        {
            foreach (var unit in units)
            {
                if (unit.IsExecutingAction)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public int NumActiveUnits
    {
        get
        {
            int result = 0;
            foreach (var unit in units)
            {
                if (unit.IsConscious && unit.Injury == InjuryBodyParts.None)
                {
                    // Any unit that is not a Cop is read as an Enemy, and it counts only when it
                    // has no freeze turns left.
                    if (unit is Cop || (unit as Enemy).RemainingFreezeTurns == 0)
                    {
                        result++;
                    }
                }
            }
            return result;
        }
    }

    public int NumHealthyUnits
    {
        get
        {
            int result = 0;
            foreach (var unit in units)
            {
                if (unit.IsActiveOnGround && unit.Injury == InjuryBodyParts.None)
                {
                    result++;
                }
            }
            return result;
        }
    }

    public int NumDead
    {
        get
        {
            int result = 0;
            foreach (var unit in units)
            {
                if (unit.IsDead)
                {
                    result++;
                }
            }
            return result;
        }
    }

    protected virtual bool CanEndPhase => true;

    protected BattlePhase(Battle battle, Action phaseEndCallback)
    {
        this.battle = battle;
        this.phaseEndCallback = phaseEndCallback;
    }

    public void StartPhase(Action callback)
    {
        IsActive = true;
        IsPrepairing = true;
        // Preparation is callback-driven. If a unit's OnTurnStarted never calls back, the rest of
        // StartPhase never runs and IsPrepairing stays true.
        PrepaireUnits(0, () =>
        {
            OnStartPhase(() =>
            {
                if (this is PlayerBattlePhase)
                {
                    battle.CameraController.ResetTarget();
                }

                IsPrepairing = false;
                OnPhaseStarted?.Invoke();
                callback?.Invoke();
            });
        });
    }

    protected virtual void OnStartPhase(Action callback) => callback();

    /// <summary>
    /// Walks the list by recursion through callbacks: unit 0 prepares, its callback starts unit 1,
    /// and so on. On an empty list the callback runs at once.
    /// </summary>
    private void PrepaireUnits(int index, Action callback)
    {
        if (index >= units.Count)
        {
            callback();
            return;
        }

        units[index].OnTurnStarted(() =>
        {
            PrepaireUnits(index + 1, callback);
        });
    }

    public void EndPhase()
    {
        if (!CanEndPhase)
        {
            return;
        }

        // The request is dropped with a log, not queued, so the caller has to call EndPhase again
        // later.
        if (AnyUnitExecutingAction || IsPrepairing)
        {
            Debug.Log("A unit is still executing some action, cannot end phase.");
            return;
        }

        IsActive = false;
        OnPhaseEnded();

        // The end callback sees the phase already inactive and OnPhaseEnded already run, while
        // units have not yet had OnTurnEnded.
        phaseEndCallback();
        foreach (var unit in units)
        {
            unit.OnTurnEnded();
        }

        OnPhaseEndedEvent?.Invoke();
    }

    public virtual void AddUnit(TacticsUnit unit)
    {
        if (units.Contains(unit))
        {
            Debug.LogErrorFormat("Can not add unit '{0}' to team because it's already exist.", unit.Name);
        }

        units.Add(unit);
        // The check runs after each action. AllUnitsDone fires on the action that leaves no unit
        // with CanExecuteActions.
        unit.ActionDone += (u) =>
        {
            UnitDoneHisAction?.Invoke(u);
            if (!AnyUnitCanExecuteActions)
            {
                AllUnitsDone?.Invoke();
            }
        };
    }

    /// <summary>
    /// Searches in a wrap-around order. With units A, B, C and B selected, C is checked first; if C
    /// cannot act, the second loop scans from A and may return A or B itself. Returns null when no
    /// unit can act, and also falls back to the full scan when the selected unit is not in the
    /// list.
    /// </summary>
    public TacticsUnit GetNextAvailableUnit(TacticsUnit selectedUnit = null)
    {
        // try find available unit starting from the one after the current unit
        if (selectedUnit != null)
        {
            bool foundSelf = false;
            for (var i = 0; i < units.Count; i++)
            {
                var unit = units[i];
                if (!foundSelf)
                {
                    if (unit == selectedUnit)
                    {
                        foundSelf = true;
                    }
                    continue;
                }

                if (unit.CanExecuteActions)
                {
                    return unit;
                }
            }
        }

        // at this point not found after, try find any available unit
        for (var i = 0; i < units.Count; i++)
        {
            var unit = units[i];
            if (unit.CanExecuteActions)
            {
                return unit;
            }
        }

        return null;
    }

    protected virtual void OnPhaseEnded()
    {
    }
}
