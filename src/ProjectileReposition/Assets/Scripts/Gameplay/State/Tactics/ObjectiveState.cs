/*
 * Tracks one mission objective's progress. Id, type and outcome flags are serialized, while
 * XmlIgnore members are either derived or runtime-only. StreetCredChange and Text look up the
 * mission data by Id and branch on the objective type. Contract objectives use the type's integer
 * value minus one as the index into the mission's contract list. ObjectiveStateExtensions works on
 * whole lists: it copies them, counts contracts by outcome, finds an objective by type, settles
 * pending objectives when a battle ends, and converts between ObjectiveTypes and Contracts.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class ObjectiveState
{
    public string Id { get; set; }
    public ObjectiveTypes Objective { get; set; }
    [XmlIgnore]
    public Contracts Contract => Objective.GetContract();
    public bool IsSuccessful { get; set; }
    public bool IsFailed { get; set; }
    public bool IsTimeLimited { get; set; }
    [XmlIgnore]
    public Battle Battle { get; set; }
    [XmlIgnore]
    public ObjectiveStates State
    {
        get
        {
            if (IsFailed)
                return ObjectiveStates.Failed;

            return IsSuccessful ? ObjectiveStates.Successful : ObjectiveStates.NoteCompleted;
        }
    }

    public bool IsHidden { get; set; }

    [XmlIgnore]
    public string ExtraTextId { get; set; }
    [XmlIgnore]
    public int StreetCredChange
    {
        get
        {
            if (Objective == ObjectiveTypes.Extra)
                return 0;

            var data = MissionDatabase.Instance[Id];

            switch (Objective)
            {
                case ObjectiveTypes.Contract1:
                case ObjectiveTypes.Contract2:
                case ObjectiveTypes.Contract3:
                case ObjectiveTypes.Contract4:
                case ObjectiveTypes.Contract5:
                {
                    if (IsSuccessful)
                        return data.Contracts[(int)Objective - 1].StreetCredToSucceed;

                    return data.Contracts[(int)Objective - 1].StreetCredToFail;
                }

                case ObjectiveTypes.Main1:
                case ObjectiveTypes.Main2:
                    {
                        return 0;
                    }

                case ObjectiveTypes.Optional:
                    {
                        if (IsSuccessful)
                            return 0;

                        return -GameManager.State.Tactics.CiviliansKilled;
                    }
            }

            // Any other objective type reaches this throw.
            throw new Exception("Invalid objective type: " + Objective);
        }
    }

    /// <summary>
    /// Extra objectives are localized from ExtraTextId. Contracts prefer GoalShort and fall back to
    /// Goal when it is null or empty. Main1, Main2 and Optional use the mission data fields. A
    /// time-limited objective that is neither successful nor failed gets the remaining turns
    /// appended, formatted with the localized RemaingTurns template.
    /// </summary>
    public string Text
    {
        get
        {
            var result = "";

            if (Objective == ObjectiveTypes.Extra)
                result = TextDatabase.Localize(ExtraTextId);
            else
            {
                var data = MissionDatabase.Instance[Id];

                switch (Objective)
                {
                    case ObjectiveTypes.Contract1:
                    case ObjectiveTypes.Contract2:
                    case ObjectiveTypes.Contract3:
                    case ObjectiveTypes.Contract4:
                    case ObjectiveTypes.Contract5:
                        {
                            result = data.Contracts[(int)Objective - 1].GoalShort;
                            if (string.IsNullOrEmpty(result))
                                result = data.Contracts[(int)Objective - 1].Goal;
                            break;
                        }

                    case ObjectiveTypes.Main1:
                        {
                            result = data.Objective1;
                            break;
                        }

                    case ObjectiveTypes.Main2:
                        {
                            result = data.Objective2;
                            break;
                        }

                    case ObjectiveTypes.Optional:
                        {
                            result = data.Optional;
                            break;
                        }

                    default:
                        throw new Exception("Invalid objective type: " + Objective);
                }
            }

            if (IsTimeLimited && !IsSuccessful && !IsFailed)
                result += " (" + string.Format(TextDatabase.Localize("RemaingTurns"), Battle.PhaseController.TurnsLeft) + ")";

            return result;
        }
    }

    public ObjectiveState()
    {
    }

    /// <summary>
    /// Copy constructor, used by the list CopyTo to create separate objects.
    /// </summary>
    public ObjectiveState(ObjectiveState state)
    {
        CopyValuesFrom(state);
    }

    /// <summary>
    /// Copies serialized state plus the Battle link. ExtraTextId is not among the copied fields.
    /// </summary>
    public void CopyValuesFrom(ObjectiveState state)
    {
        Id = state.Id;
        Objective = state.Objective;
        IsSuccessful = state.IsSuccessful;
        IsFailed = state.IsFailed;
        IsTimeLimited = state.IsTimeLimited;
        Battle = state.Battle;
        IsHidden = state.IsHidden;
    }

    public ContractRewardData GetContractReward()
    {
        // Contract is Default for every non-contract type, so only Contract1 to Contract5 reach
        // the lookup.
        if (Contract == Contracts.Default || Objective == ObjectiveTypes.Extra)
            return null;

        // Passes the objective's integer value as the contract number for this mission Id.
        return ContractRewardDatabase.Instance.GetRewardForContract(Id, (int)Objective);
    }

    /// <summary>
    /// Only successful contract objectives pay out. This relies on GetContractReward returning a
    /// reward for every such contract.
    /// </summary>
    public void GiveRewards()
    {
        if (Contract == Contracts.Default || !IsSuccessful || Objective == ObjectiveTypes.Extra)
            return;

        var reward = GetContractReward();

        // Give money
        if (reward.Money > 0)
            GameManager.State.Money += reward.Money;

        // Give items
        foreach (var entry in reward.Items)
        {
            // Each entry adds its item Count times. For example, Count 2 adds two copies.
            for (var i = 0; i < entry.Count; i++)
                GameManager.State.Inventory.Items.Add(entry.Item);
        }
    }
}

public static class ObjectiveStateExtensions
{
    /// <summary>
    /// Clears dest, then fills it with fresh copies, so later edits to dest do not touch the source
    /// objects.
    /// </summary>
    public static void CopyTo(this List<ObjectiveState> objectives, List<ObjectiveState> dest)
    {
        dest.Clear();
        foreach (var objective in objectives)
            dest.Add(new ObjectiveState(objective));
    }

    /// <summary>
    /// Pairs items by position, with no matching by Id or type. Source needs at least as many items
    /// as objectives, otherwise indexing throws.
    /// </summary>
    public static void CopyValuesFrom(this List<ObjectiveState> objectives, List<ObjectiveState> source)
    {
        for (var i = 0; i < objectives.Count; i++)
            objectives[i].CopyValuesFrom(source[i]);
    }

    /// <summary>
    /// Counts contract-type objectives whatever their outcome.
    /// </summary>
    public static int NumAcceptedContracts(this List<ObjectiveState> objectives)
    {
        var result = 0;

        foreach (var objective in objectives)
        {
            if (objective.Contract != Contracts.Default)
                result++;
        }

        return result;
    }

    /// <summary>
    /// Counts contract objectives marked successful. GameplayStats compares this against the
    /// mission's contract count.
    /// </summary>
    public static int NumCompletedContracts(this List<ObjectiveState> objectives)
    {
        var result = 0;

        foreach (var objective in objectives)
        {
            if (objective.Contract != Contracts.Default && objective.IsSuccessful)
                result++;
        }

        return result;
    }

    /// <summary>
    /// Counts contract objectives marked failed. Pending ones are not included until
    /// FinalizeObjectives marks them.
    /// </summary>
    public static int NumFailedContracts(this List<ObjectiveState> objectives)
    {
        var result = 0;

        foreach (var objective in objectives)
        {
            if (objective.Contract != Contracts.Default && objective.IsFailed)
                result++;
        }

        return result;
    }

    /// <summary>
    /// Returns the first objective of that type, or null when none exists.
    /// </summary>
    public static ObjectiveState GetObjective(this List<ObjectiveState> objectives, ObjectiveTypes objective)
    {
        for (var i = 0; i < objectives.Count; i++)
        {
            var state = objectives[i];

            if (state.Objective == objective)
                return state;
        }

        return null;
    }

    /// <summary>
    /// Settles every objective at battle end. Pending contracts become failed. Pending Main1, Main2
    /// and Extra follow battle.Mission.IsSuccessfull, while already-settled ones keep their
    /// outcome. Optional is always recomputed from the enemy phase CiviliansKilled and overrides
    /// any earlier flags: one kill or more means failed, zero means successful. Any other type
    /// throws.
    /// </summary>
    public static void FinalizeObjectives(this List<ObjectiveState> objectives, Battle battle)
    {
        foreach (var objective in objectives)
        {
            switch (objective.Objective)
            {
                case ObjectiveTypes.Contract1:
                case ObjectiveTypes.Contract2:
                case ObjectiveTypes.Contract3:
                case ObjectiveTypes.Contract4:
                case ObjectiveTypes.Contract5:
                    {
                        if (!objective.IsSuccessful && !objective.IsFailed)
                            objective.IsFailed = true;
                        break;
                    }

                case ObjectiveTypes.Main1:
                case ObjectiveTypes.Main2:
                case ObjectiveTypes.Extra:
                    {
                        if (!objective.IsSuccessful && !objective.IsFailed)
                        {
                            if (battle.Mission.IsSuccessfull)
                                objective.IsSuccessful = true;
                            else
                                objective.IsFailed = true;
                        }
                        break;
                    }

                case ObjectiveTypes.Optional:
                    {
                        var killedCivilians = battle.PhaseController.EnemyPhase.CiviliansKilled > 0;

                        objective.IsSuccessful = !killedCivilians;
                        objective.IsFailed = killedCivilians;
                        break;
                    }

                default:
                    throw new Exception("Invalid objective type");
            }
        }
    }

    /// <summary>
    /// Maps Contract1 to Contract5 to the matching Contracts value, and every other type to
    /// Default.
    /// </summary>
    public static Contracts GetContract(this ObjectiveTypes objective)
    {
        switch (objective)
        {
            case ObjectiveTypes.Contract1:
                return Contracts.Contract1;

            case ObjectiveTypes.Contract2:
                return Contracts.Contract2;

            case ObjectiveTypes.Contract3:
                return Contracts.Contract3;

            case ObjectiveTypes.Contract4:
                return Contracts.Contract4;

            case ObjectiveTypes.Contract5:
                return Contracts.Contract5;
        }

        return Contracts.Default;
    }

    /// <summary>
    /// Inverse of GetContract. Default or any unmapped contract throws instead of returning a
    /// fallback.
    /// </summary>
    public static ObjectiveTypes GetObjective(this Contracts contract)
    {
        switch (contract)
        {
            case Contracts.Contract1:
                return ObjectiveTypes.Contract1;

            case Contracts.Contract2:
                return ObjectiveTypes.Contract2;

            case Contracts.Contract3:
                return ObjectiveTypes.Contract3;

            case Contracts.Contract4:
                return ObjectiveTypes.Contract4;

            case Contracts.Contract5:
                return ObjectiveTypes.Contract5;
        }

        throw new Exception("Invalid contract to convert to objective: " + contract);
    }
}
