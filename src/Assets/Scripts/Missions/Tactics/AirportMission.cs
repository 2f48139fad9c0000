/*
 * Runs the airport tactics mission, which has two main objectives: sabotage the plane through a
 * switch (Main1, turn-limited) and free the first hostage (Main2). The mission is won only once
 * both flags in AirportMissionState are set. OnSwitchUsed sets the sabotage and repair flags, and
 * OnCheckMissionState polls the hostage, with both calling UpdateMissionSuccess. Dispatch messages
 * tell the player what is still missing. Killing any hostage fails Main2 and ends the mission as
 * lost.
 */
using System;
using UnityEngine;

public class AirportMission : BaseTacticsMissionWithState<AirportMissionState>
{
    private const string sabotageSwitchId = "SabotagePlane";
    private const string fixPlaneSwitchId = "PlaneFixed";

    public override RiptonMapLocations Location
    {
        get
        {
            return RiptonMapLocations.Airport;
        }
    }

    protected override bool HostagesMustKeptAlive
    {
        get
        {
            return false;
        }
    }

    protected override string TurnLimitTextId
    {
        get
        {
            return "RemaingTurns";
        }
    }

    public override void Initialize(Battle battle)
    {
        base.Initialize(battle);

        // Turns on fog with a light grey colour at quarter alpha for this map.
        battle.CameraController.Rain.SetFog(true);
        battle.CameraController.Rain.SetFogColor(new Color(0.75f, 0.75f, 0.75f, 0.25f));

        // The name is copied only when the database has a kidnapped cop for this location; the
        // first hostage in the battleground always receives it.
        if (MissionDatabase.Instance[RiptonMapLocations.Airport].KidnappedCop != null)
        {
            battle.Battleground.Hostages[0].KidnappedCopName = MissionDatabase.Instance[RiptonMapLocations.Airport].KidnappedCop.FullName;
        }

        // Main1 is the turn-limited objective; the limit is lifted when the plane is sabotaged.
        MarkObjectiveAsTimeLimited(ObjectiveTypes.Main1);

        // Contract1 gives the player a repair kit, which is what the PlaneFixed switch objective
        // relies on.
        GiveContractItem(Contracts.Contract1, TacticsItems.RepairKit);
    }

    public override void LoadFromState(TacticsSaveState state)
    {
        base.LoadFromState(state);
    }

    public override void OnSwitchUsed(string switchId, Action callback)
    {
        if (switchId == sabotageSwitchId)
        {
            // Using the sabotage switch again only continues the caller, so the objective,
            // turn-limit removal and message run once.
            if (State.SabotagePlane)
            {
                callback();
            }
            else
            {
                State.SabotagePlane = true;

                // With the plane sabotaged, running out of turns no longer matters for the rest of
                // the mission.
                battle.PhaseController.RemoveTurnLimits();

                MarkObjectiveSuccessful(ObjectiveTypes.Main1);

                if (!Objectives.GetObjective(ObjectiveTypes.Main2).IsSuccessful)
                {
                    // The callback is handed to the dispatch window instead of being called here,
                    // and the return keeps it from also running below.
                    BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("Airport_DispatchMessage2"), callback);
                    return;
                }
                else
                {
                    // The hostage is already saved, so this ends the mission as a win before the
                    // caller continues.
                    UpdateMissionSuccess();
                }

                callback();
            }

            return;
        }
        else if (switchId == fixPlaneSwitchId)
        {
            // Contract1 is marked only on the first repair; the callback runs every time.
            if (!State.PlaneFixed)
            {
                State.PlaneFixed = true;
                MarkObjectiveSuccessful(ObjectiveTypes.Contract1);
            }

            callback();
            return;
        }

        // Switches this mission does not know about just let the caller continue.
        callback();
    }

    protected override void OnCheckMissionState()
    {
        base.OnCheckMissionState();

        // Hostage rescue is detected by polling here, not by an event, and the flag makes it count
        // once.
        if (!State.SaveHostage && battle.Battleground.Hostages[0].IsSaved)
        {
            State.SaveHostage = true;

            MarkObjectiveSuccessful(ObjectiveTypes.Main2);

            if (!Objectives.GetObjective(ObjectiveTypes.Main1).IsSuccessful)
            {
                BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("Airport_DispatchMessage3"), null);
            }
        }

        // Checked on every state check, so a win is reported as soon as both flags are true in
        // either order.
        UpdateMissionSuccess();

        // The warning is shown once, when Main1 is still open and two or fewer turns remain (for
        // example at 2, 1 or 0).
        if (!Objectives.GetObjective(ObjectiveTypes.Main1).IsSuccessful && battle.PhaseController.TurnsLeft <= 2 && !State.AirplaneMessageShown)
        {
            BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("Airport_DispatchMessage1"), null);
            State.AirplaneMessageShown = true;
        }
    }

    public override void OnKillHostage(Hostage hostage)
    {
        // Any hostage death loses the mission outright, whichever hostage it is.
        MarkObjectiveFailed(ObjectiveTypes.Main2);
        EndTheGame(false);
    }

    private void UpdateMissionSuccess()
    {
        if (State.SabotagePlane && State.SaveHostage)
        {
            EndTheGame(true);
        }
    }
}

/// <summary>
/// Progress flags read and written by AirportMission; each starts false and the mission code only
/// ever sets them to true.
/// </summary>
public class AirportMissionState : BaseTacticsMissionState
{
    public bool SabotagePlane { get; set; }

    public bool SaveHostage { get; set; }

    public bool PlaneFixed { get; set; }

    public bool AirplaneMessageShown { get; set; }
}
