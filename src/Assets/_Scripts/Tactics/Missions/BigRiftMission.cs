/*
 * Runs the Big Rift mission. Setup turns on rain and fog, sets groups 1 and 3 against group 2,
 * shows all enemies, closes the special safe zone, queues three cutscenes and adds a hidden,
 * time-limited extra objective. OnCheckMissionState applies its own rules before the base rules.
 * Arresting a group 1 or 3 enemy completes Main2; once active enemies reach zero after that
 * arrest, a reinforcement scene activates the rest and sets eight turns. With one turn left,
 * PreEnemyCoroutine plays the last scene, reopens the safe zone and completes the extra objective.
 */
using System.Collections;
using UnityEngine;

public class BigRiftMission : BaseTacticsMissionWithState<BigRiftMissionState>
{
    public override RiptonMapLocations Location { get { return RiptonMapLocations.BigRift; } }

    /// <summary>
    /// With these overrides, hostage deaths and the turn limit no longer fail this mission through
    /// the base rules.
    /// </summary>
    protected override bool HostagesMustKeptAlive { get { return false; } }

    protected override bool FailOnTurnLimit { get { return false; } }

    protected override string TurnLimitTextId { get { return "BigRiftWaitForBackup"; } }

    BaseTacticsCutscene cutscene1, cutscene2, cutscene3;

    public override void Initialize(Battle battle)
    {
        battle.CameraController.Rain.SetRain(true);
        battle.CameraController.Rain.SetFog(true);
        battle.CameraController.Rain.SetFogColor(new Color(0.04f, 0.05f, 0.14f, 0.4f));

        base.Initialize(battle);

        // Groups 1 and 3 are made opponents of group 2, and groups 1 and 2 are alarmed from the
        // start.
        battle.PhaseController.EnemyPhase.MakeGroupsOpponets(1, 2);
        battle.PhaseController.EnemyPhase.MakeGroupsOpponets(3, 2);

        battle.PhaseController.RaiseAlarmForGroup(1);
        battle.PhaseController.RaiseAlarmForGroup(2);

        for (int i = 0; i < battle.PhaseController.EnemyPhase.UnitsCount; i++)
        {
            (battle.PhaseController.EnemyPhase[i] as Enemy).OverrideVisibility(true);
        }

        battle.Battleground.CanUseSpecialSafeZone = false;
        battle.Battleground.AnyCopCanExitThroughSafeZone = false;

        // Cutscenes load asynchronously, so each field stays null until its load finishes.
        LoadCutscene("BigRiftCutscene1", cutscene => { cutscene1 = cutscene; });
        LoadCutscene("BigRiftCutscene2", cutscene => { cutscene2 = cutscene; });
        LoadCutscene("BigRiftCutscene3", cutscene => { cutscene3 = cutscene; });
       
        // The extra objective stays hidden until the reinforcement scene shows it, and is
        // completed when PreEnemyCoroutine reaches the last turn.
        ObjectiveState extraObjective = new ObjectiveState();
        extraObjective.Objective = ObjectiveTypes.Extra;
        extraObjective.ExtraTextId = "BigRiftWaitForBackup";
        extraObjective.IsTimeLimited = true;
        extraObjective.IsHidden = true;
        AddExtraObjective(extraObjective);
    }

    public override void LoadFromState(TacticsSaveState state)
    {
        base.LoadFromState(state);

        // Cutscenes take their state from the saved flags after the base call has replaced State.
        cutscene1.LoadState(battle, 0, State.Cutscene2Played);
        cutscene2.LoadState(battle, 0, State.Cutscene2Played);
        cutscene3.LoadState(battle, 0, State.Cutscene3Played);
    }

    protected override void OnCheckMissionState()
    {
        // Main1 completes when no enemies are active, using the default argument of
        // GetNumActiveEnemies.
        if (battle.PhaseController.EnemyPhase.GetNumActiveEnemies() == 0)
        {
            MarkObjectiveSuccessful(ObjectiveTypes.Main1);
        }

        int activeEnemies = battle.PhaseController.EnemyPhase.GetNumActiveEnemies();

        // Until an arrest is made, scans group 1 and 3 enemies that are active, alive and not hurt
        // in the torso. An arrested one completes Main2. If none is arrested and every such enemy
        // has disappeared, the mission is lost.
        if (!State.AnyRiptonArrested)
        {
            bool anyArrestableEnemiesActive = false;

            for (int i = 0; i < battle.PhaseController.EnemyPhase.UnitsCount; i++)
            {
                Enemy enemy = battle.PhaseController.EnemyPhase[i] as Enemy;
                if (enemy.IsActive && (enemy.GroupId == 1 || enemy.GroupId == 3) && !enemy.IsDead &&
                    enemy.Injury != InjuryBodyParts.Torso)
                {
                    if (enemy.IsArrested)
                    {
                        MarkObjectiveSuccessful(ObjectiveTypes.Main2);
                        State.AnyRiptonArrested = true;
                    }

                    if (!enemy.Disappeared)
                        anyArrestableEnemiesActive = true;
                }
            }

            if (!State.AnyRiptonArrested && !anyArrestableEnemiesActive)
            {
                EndTheGame(false);
            }
        }

        // With no active enemies and no arrest made, the mission fails.
        if (activeEnemies == 0 && !State.AnyRiptonArrested)
        {
            EndTheGame(false);
            return;
        }

        if (!battle.PhaseController.PlayerPhase.AllCopsAreDeadOrBadlyHurt && battle.PhaseController.PlayerPhase.AllAbleCopsAreInSafeZone)
        {
            // Once every able cop is in the safe zone, any living cop still outside is killed and
            // the mission is won.
            foreach (Cop cop in battle.Battleground.Cops)
            {
                if (!cop.IsDead && !cop.IsInSafeZone && !cop.Disappeared)
                    cop.Kill();
            }

            EndTheGame(true);
            return;
        }

        if (!State.Cutscene2Played)
        {
            // Reinforcements start once, during the player's side, after an arrest and when active
            // enemies reach zero. The return skips the contract and base checks for this pass.
            if (State.AnyRiptonArrested && activeEnemies == 0 && battle.PhaseController.CurrentSide == TeamSide.Player)
            {
                StartCoroutine(PlayReinforcementCutscene());
                return;
            }
        }

        if (GameManager.State.Tactics.HasAcceptedContract(Contracts.Contract1))
        {
            // Contract1 fails on the first hostage death. Otherwise, secured hostages complete it
            // and the first hostage disappears.
            if (!State.CivilianKilled && battle.Battleground.HostagesKilled > 0)
            {
                State.CivilianKilled = true;
                MarkObjectiveFailed(ObjectiveTypes.Contract1);
            }
            else if (!State.CivilianKilled && battle.Battleground.HostagesAreSecure)
            {
                MarkObjectiveSuccessful(ObjectiveTypes.Contract1);
                battle.Battleground.Hostages[0].Disappear();
            }
        }

        // The base rules run last, with the hostage and turn-limit failures switched off by the
        // overrides above.
        base.OnCheckMissionState();
    }

    IEnumerator PlayReinforcementCutscene()
    {
        // Input stays blocked until any running unit action ends. Then both cutscenes and the
        // dispatch message play in turn.
        battle.InputManager.DisableInputAndVisualization();
        yield return new WaitWhile(() => battle.PhaseController.PlayerPhase.AnyUnitExecutingAction);
        yield return cutscene1.Play(battle,0);

        BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("BigRift_DispatchMessage1"));
        yield return new WaitWhile(() => BaseWindowSingleton<DispatchMessageWindow>.AnyIsOpen);

        yield return cutscene2.Play(battle,0);

        battle.PhaseController.EnemyPhase.ActivateInactiveEnemies(0);

        // Marks the reinforcements as done so OnCheckMissionState does not start them again.
        State.Cutscene2Played = true;

        yield return new WaitForSeconds(1);
        // The eight-turn limit is set after a one-second pause. Counting down to one turn left
        // triggers PreEnemyCoroutine.
        battle.PhaseController.SetReminingTurns(8);

        battle.InputManager.ResumeInputAndVisualization();
        MarkObjectiveAsVisible(ObjectiveTypes.Extra);
    }

    public override IEnumerator PreEnemyCoroutine()
    {
        if (battle.PhaseController.HasTurnLimit && battle.PhaseController.TurnsLeft == 1)
        {
            // Removing the limit first means HasTurnLimit is false on later calls, so this block
            // runs only once. Cutscene3Played is set by the cutscene's completion callback.
            battle.PhaseController.RemoveTurnLimits();

            yield return cutscene3.Play(battle, 0, () => { State.Cutscene3Played = true; });

            BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("BigRift_DispatchMessage2"));
            yield return new WaitWhile(() => BaseWindowSingleton<DispatchMessageWindow>.AnyIsOpen);

            // Turns back on the safe-zone options that Initialize switched off.
            battle.Battleground.CanUseSpecialSafeZone = true;
            battle.Battleground.AnyCopCanExitThroughSafeZone = true;

            MarkObjectiveSuccessful(ObjectiveTypes.Extra);
        }
    }
}
