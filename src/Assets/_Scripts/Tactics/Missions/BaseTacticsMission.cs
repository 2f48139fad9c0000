/*
 * Base component for a tactics mission. A battle calls Initialize to attach itself and copy the
 * campaign objectives, then sends game events into virtual hooks; by default these run their
 * callback at once or do nothing. CheckMissionState applies the shared win and loss rules in a
 * fixed order. EndTheGame records a single outcome, banks loot, raises OnGameEnded and hands out
 * XP. Objective helpers change flags on the shared Objectives list and refresh the UI, and
 * ApplyChangesToMainGame writes the results back to campaign state. Cutscene prefabs load
 * asynchronously, tracked by a counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseTacticsMission : MonoBehaviour
{
    /// <summary>
    /// The default location is Airport. Id is the enum name and keys the MissionDatabase lookup in
    /// Initialize.
    /// </summary>
    public virtual RiptonMapLocations Location { get { return RiptonMapLocations.Airport; } }
    public string Id { get { return Location.ToString(); } }

    public bool IsFailed { get; set; }
    public bool IsSuccessfull { get; set; }

    public bool GameEnded { get { return IsSuccessfull || IsFailed; } }


    public event Action OnGameEnded;


    public List<ObjectiveState> Objectives { get; set; } = new List<ObjectiveState>();

    /// <summary>
    /// Formats the localized text of TurnLimitTextId with the number of turns left. It has meaning
    /// only for missions that override that id.
    /// </summary>
    public string TurnLimitText { get { return string.Format(TextDatabase.Localize(TurnLimitTextId), battle.PhaseController.TurnsLeft); } }
    protected virtual string TurnLimitTextId { get { return null; } }

    /// <summary>
    /// These switches are read by OnCheckMissionState. Missions override them to turn a rule on or
    /// off.
    /// </summary>
    protected virtual bool HostagesMustKeptAlive { get { return true; } }
    protected virtual bool WinIfAllEnemiesCaught { get { return false; } }
    protected virtual bool CountInactiveEnemies { get { return true; } }
    protected virtual bool FailOnTurnLimit { get { return true; } }
    protected virtual bool DeactivatedBombsIsWin { get { return true; } }
    protected virtual bool CaughtLeaderIsWin { get { return true; } }

    public virtual bool HasIntroCutscene { get { return false; } }

    public virtual bool IsHordeMode { get { return false; } }

    /// <summary>
    /// Marked NonSerialized so Unity does not serialize it. It is filled from MissionDatabase in
    /// Initialize.
    /// </summary>
    [NonSerialized]
    protected MissionData missionData;

    List<BaseTacticsCutscene> cutscenes = new List<BaseTacticsCutscene>();

    protected Battle battle;

    GameObject markerPrefab;

    /// <summary>
    /// Counts cutscenes requested through LoadCutscene whose instance has not yet been created.
    /// WaitTillAllCutsceneLoaded waits for it to reach zero.
    /// </summary>
    int loadingCutsceneCount;

    public virtual void Initialize(Battle battle)
    {
        // battle must be set before InitializeObjectives, which hands it to each objective and to
        // the objectives UI.
        this.battle = battle;

        missionData = MissionDatabase.Instance[Id];
        InitializeObjectives();
    }

    public virtual IEnumerator PlayIntroCutscene()
    {
        yield break;
    }


    public virtual bool IsMissionObject(GameObject obj)
    {
        return false;
    }

    public void EndTheGame(bool success)
    {
        // After the first outcome GameEnded is true, so only the first call to EndTheGame has any
        // effect.
        if (GameEnded)
            return;

        // Battle.Playing is static and is cleared before any subscriber or hook runs.
        Battle.Playing = false;

        if (success)
            IsSuccessfull = true;
        else
            IsFailed = true;

        foreach (Cop cop in battle.Battleground.Cops)
        {
            // Loot carried by cops is collected only on success.
            if (success && cop.CarryingLoot != null)
                cop.CarryingLoot.CollectLoot();
        }

        if (success)
        {
            if (OnGameEnded != null) OnGameEnded();
        }
        else
        {
            if (OnGameEnded != null) OnGameEnded();
        }

        // Runs after the OnGameEnded subscribers and before the OnMissionEnded hook, so a civilian
        // death still fails the optional objective when the game ends outside CheckMissionState.
        CheckOptionalObjective();

        OnMissionEnded();

        if (success)
        {
            // Estate, Mall and TrailerPark use the sandbox XP values.
            bool sandbox = Location == RiptonMapLocations.Estate || Location == RiptonMapLocations.Mall ||
                           Location == RiptonMapLocations.TrailerPark;

            foreach (Cop cop in battle.Battleground.Cops)
            {
                // Each cop still alive earns XP. A cop whose Injury is None gets the no-harm
                // value, and any injury selects the injury value.
                if (!cop.IsDead)
                {
                    int xp = GetMissionCompleteXP(cop.Injury == InjuryBodyParts.None, sandbox);
                    cop.GainXP(xp);
                }
            }
        }
    }

    public void WinTheGame()
    {
        // Only starts a win if the game has not already ended.
        if (GameEnded)
            return;

        EndTheGame(true);
    }

    /// <summary>
    /// Picks one of four GameParametersDatabase values: sandbox or mission, crossed with healthy or
    /// injured.
    /// </summary>
    int GetMissionCompleteXP(bool healthy, bool sandbox)
    {
        if (sandbox)
        {
            if (healthy)
                return GameParametersDatabase.Instance.SandboxNoHarmXP;
            else
                return GameParametersDatabase.Instance.SandboxWitInjuryXP;
        }
        else
        {
            if (healthy)
                return GameParametersDatabase.Instance.MissionNoHarmXP;
            else
                return GameParametersDatabase.Instance.MissionWithInjuryXP;
        }

    }

    public void LoseTheGame()
    {
        if (GameEnded)
            return;

        EndTheGame(false);
    }



    public virtual void OnGameStart()
    {

    }

    public virtual void OnPlayerTurnStarted()
    {
    }

    public void CheckMissionState()
    {
        // Does nothing before Initialize, while battle is null, or after the game has ended.
        // Otherwise it checks the optional objective first, then the mission's rules.
        if (GameEnded || battle == null)
            return;

        CheckOptionalObjective();

        OnCheckMissionState();
    }

    protected virtual void OnCheckMissionState()
    {
        // Some losses below do not return, but later EndTheGame calls are ignored. For example, an
        // exploded bomb fails the mission even if the bomb-deactivation check that follows would
        // have won.
        if (battle.Battleground.ExplodedBombs > 0)
        {
            EndTheGame(false);
        }

        if (battle.Battleground.Bombs.Count > 0 && battle.Battleground.ActiveBombs == 0 && DeactivatedBombsIsWin)
        {
            EndTheGame(true);
        }

        if (HostagesMustKeptAlive && battle.Battleground.HostagesKilled > 0)
        {
            EndTheGame(false);
            return;
        }

        if (FailOnTurnLimit && battle.PhaseController.HasTurnLimit && battle.PhaseController.TurnsLeft == 0)
        {
            // When the turn limit runs out, each bomb that is not defused explodes before the
            // loss.
            foreach (var bomb in battle.Battleground.Bombs)
            {
                if (!bomb.IsDefused)
                    bomb.Exploded();
            }

            EndTheGame(false);
            return;
        }

        if (battle.PhaseController.EnemyPhase.Leader != null)
        {
            // A dead leader means a loss. An arrested leader means a win when CaughtLeaderIsWin is
            // set.
            if (battle.PhaseController.EnemyPhase.Leader.IsDead)
            {
                EndTheGame(false);
                return;
            }
            else if (battle.PhaseController.EnemyPhase.Leader.IsArrested && CaughtLeaderIsWin)
            {
                EndTheGame(true);
                return;
            }
        }
       
        // Counts player units that can still act: alive, outside the safe zone, and not hurt in
        // the torso. For example, two cops, one in the safe zone and one with a torso injury, give
        // 0 and the mission fails.
        int busyCopsCount = 0;
        for (var i = 0; i < battle.PhaseController.PlayerPhase.UnitsCount; i++)
        {
            TacticsUnit unit = battle.PhaseController.PlayerPhase[i];

            if (!unit.IsDead && !unit.IsInSafeZone && unit.Injury != InjuryBodyParts.Torso)
                busyCopsCount ++;
        }

        if (busyCopsCount == 0)
        {
            EndTheGame(false);
            return;
        }

        // If a leader exists, or enemies are still waiting to spawn, the all-enemies-caught win
        // cannot fire.
        if (battle.PhaseController.EnemyPhase.Leader != null)
            return;

        if (battle.PhaseController.EnemyPhase.NumLeftToSpawn > 0)
            return;
        
        if (WinIfAllEnemiesCaught && battle.PhaseController.EnemyPhase.GetNumActiveEnemies(CountInactiveEnemies) == 0)
        {
            EndTheGame(true);
        }
    }

    public virtual void OnSwitchUsed(string switchId, Action callback)
    {
        // The default hooks run the callback at once. An override can delay it, for example to
        // play a scene first.
        callback();
    }

    public virtual void OnDoorWindowOpenedOrBroken(int edgeIndex, Action callback)
    {
        callback();
    }

    public virtual bool OnLootCollected(TacticsLootable loot)
    {
        return true;
    }

    public virtual void OnLootBoxCollected(TacticsLootBox lootBox)
    {

    }
    public virtual void OnObjectPickedUp(TacticsObject obj)
    {

    }

    public virtual IEnumerator PreEnemyCoroutine()
    {
        yield break;
    }

    public virtual bool ShouldPauseForMission(Cop cop)
    {
        return false;
    }

    public virtual void CopMissionPause(Cop cop, Action callback)
    {
        callback();
    }

    public void OnAlarmRaised(Enemy enemy, Action callback)
    {
        // The alarm tutorial is shown first when it is due, and the mission's OnAlarm runs from
        // its callback.
        DoAlarmTutorial(() => { OnAlarm(enemy, callback); });
    }

    protected virtual void OnAlarm(Enemy enemy, Action callback)
    {
        callback();
    }

    public virtual void OnCivilianUncovered(Civilian civilian)
    {

    }

    public virtual void OnKillHostage(Hostage hostage)
    {

    }

    public virtual void SaveState(TacticsSaveState state)
    {
        // Only objectives are saved here. BaseTacticsMissionWithState adds the mission's own
        // state.
        Objectives.CopyTo(state.Objectives);
    }

    public virtual void LoadFromState(TacticsSaveState state)
    {
        // Clears the outcome so a loaded battle can continue. Restored objectives then get battle
        // attached again.
        IsSuccessfull = IsFailed = false;
       
        Objectives.CopyValuesFrom(state.Objectives);
        foreach (var objective in Objectives)
        {
            objective.Battle = battle;
        }
    }

    public void StopCoroutines()
    {
        // Stops coroutines on this component and on every loaded cutscene.
        StopAllCoroutines();

        foreach (var cutscene in cutscenes)
        {
            cutscene.StopAllCoroutines();
        }
    }

    public virtual void ApplyChangesToMainGame()
    {
        // Writes success and the finalized objectives to GameManager.State and grants each
        // objective's rewards. It also records a lookout who died other than by a cop looking for
        // him.
        GameManager.State.Tactics.MissionSuccessful = IsSuccessfull;

        Objectives.FinalizeObjectives(battle);
        Objectives.CopyTo(GameManager.State.Tactics.Objectives);

        foreach (var objective in Objectives)
        {
            objective.GiveRewards();
        }

        var lookout = battle.PhaseController.EnemyPhase.LookoutGuy;
        if (lookout != null && lookout.IsDead && !lookout.KilledByCopLookingForHim)
        {
            GameManager.State.Tactics.KilledTheLookoutGuyWithoutReason = true;
        }
    }

    protected virtual void OnMissionEnded()
    {
    }

    /// <summary>
    /// Applies only to an accepted contract. The item goes to the first cop whose cell has a start
    /// slot group equal to the contract; if none matches, it goes to the first cop in the list.
    /// </summary>
    protected void GiveContractItem(Contracts contract, TacticsItems item)
    {
        if (!GameManager.State.Tactics.HasAcceptedContract(contract))
            return;

        bool found = false;

        foreach (Cop cop in battle.Battleground.Cops)
        {
            if (battle.StartData.GetCopDataForCelll(battle.grid.GetCellBy2DCoords(cop.GridX, cop.GridY)).SlotGroup ==
                contract)
            {
                cop.Items.Add(item);
                found = true;
                break;
            }
        }

        if (!found)
            (battle.Battleground.Cops[0] as Cop).Items.Add(item);
    }

    protected GameObject GetMissionMarker(int x, int y)
    {
        // The prefab is loaded on the first call and reused. Each call creates a new instance at
        // the cell's world position and, when present, ties its grid-visibility toggle to that
        // cell.
        if (markerPrefab == null)
        {
            markerPrefab = GameAssetBundleManager.Load<GameObject>(AssetCategory.TacticsShared, "MissionMarker");
        }

        GameObject instance = Instantiate(markerPrefab);
        instance.transform.position = battle.grid.GetCellBy2DCoords(x, y).PositionWorldSpace3D;

        ToggleOnGridVisibility toggle = instance.GetComponentInChildren<ToggleOnGridVisibility>();
        if (toggle != null)
        {
            toggle.Initialize(battle, x,y);
        }

        return instance;
    }

    public void MarkObjectiveSuccessful(ObjectiveTypes objective)
    {
        var objectiveState = Objectives.GetObjective(objective);

        // A missing objective or one already decided is left alone, so success and failure are
        // each set at most once and never replace each other.
        if (objectiveState == null || objectiveState.IsFailed || objectiveState.IsSuccessful)
            return;

        objectiveState.IsSuccessful = true;

        ShortNotesPanel.instance.ScheduleNote(TextDatabase.Localize("ObjectiveCompleted"));

        foreach (Cop cop in battle.Battleground.Cops)
        {
            // Each cop gains ContractXP for every objective completed.
            cop.GainXP(GameParametersDatabase.Instance.ContractXP);
        }

        battle.TacticsUI.Objectives.UpdateItemsWithAnimation(objective);
        SoundEffectManager.PlaySound("ObjectiveCompleted");
    }

    protected void MarkObjectiveFailed(ObjectiveTypes objective)
    {
        var objectiveState = Objectives.GetObjective(objective);

        if (objectiveState == null || objectiveState.IsFailed || objectiveState.IsSuccessful)
            return;

        objectiveState.IsFailed = true;

        ShortNotesPanel.instance.ScheduleNote(TextDatabase.Localize("ObjectiveFailed"));

        battle.TacticsUI.Objectives.UpdateItemsWithAnimation(objective);
    }

    protected void MarkObjectiveAsTimeLimited(ObjectiveTypes objective)
    {
        // The time-limited and hidden flags refresh the list without the completion animation.
        var objectiveState = Objectives.GetObjective(objective);

        if (objectiveState == null || objectiveState.IsTimeLimited)
            return;

        objectiveState.IsTimeLimited = true;

        battle.TacticsUI.Objectives.UpdateItems();
    }

    protected void MarkObjectiveAsHidden(ObjectiveTypes objective)
    {
        var objectiveState = Objectives.GetObjective(objective);

        if (objectiveState == null || objectiveState.IsHidden)
            return;

        objectiveState.IsHidden = true;

        battle.TacticsUI.Objectives.UpdateItems();
    }

    protected void MarkObjectiveAsVisible(ObjectiveTypes objective)
    {
        var objectiveState = Objectives.GetObjective(objective);

        if (objectiveState == null || !objectiveState.IsHidden)
            return;

        objectiveState.IsHidden = false;

        battle.TacticsUI.Objectives.UpdateItems();
    }

    protected ObjectiveStates GetObjectiveStatus(ObjectiveTypes objective)
    {
        // The objective must exist in Objectives, since the lookup result is used directly.
        return Objectives.GetObjective(objective).State;
    }

    protected virtual void AddExtraObjective(ObjectiveState objective)
    {
        // Attaches battle, then adds the objective to both the list and the UI.
        objective.Battle = battle;

        Objectives.Add(objective);
        battle.TacticsUI.Objectives.AddObjective(objective);
    }

    void InitializeObjectives()
    {
        // Copies the campaign objectives into this mission's list, then attaches battle to each
        // and registers it with the UI.
        GameManager.State.Tactics.Objectives.CopyTo(Objectives);
        foreach (var objective in Objectives)
        {
            objective.Battle = battle;
            battle.TacticsUI.Objectives.AddObjective(objective);
        }
    }

    void CheckOptionalObjective()
    {
        // If the mission has an optional objective, any civilian death fails it.
        // MarkObjectiveFailed ignores repeat calls.
        if (missionData.HasOptionalObjective && battle.PhaseController.EnemyPhase.CiviliansKilled > 0)
        {
            MarkObjectiveFailed(ObjectiveTypes.Optional);
        }
    }

    protected void LoadCutscene(string prefabName, Action<BaseTacticsCutscene> callback)
    {
        // The counter rises at once and falls only after the prefab is instantiated, so a load
        // queued behind other bundle loads still counts as pending. The callback receives the
        // cutscene placed at the origin.
        loadingCutsceneCount ++;
        GameAssetBundleManager.WaitForLoadingToEnd(() =>
        {
            var request = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.Tactics, prefabName);

            CoroutineScheduler.WaitOnCoroutine(request, () =>
            {
                GameObject instance = Instantiate(request.asset as GameObject);
                BaseTacticsCutscene cutscene = instance.GetComponent<BaseTacticsCutscene>();
                cutscene.transform.position = Vector3.zero;

                loadingCutsceneCount--;
                cutscenes.Add(cutscene);
                callback(cutscene);
            });
        });

    }

    public IEnumerator WaitTillAllCutsceneLoaded()
    {
        yield return new WaitUntil(() => loadingCutsceneCount == 0);
    }

    void DoAlarmTutorial(Action callback)
    {
        // Runs the callback at once if the tutorial was already seen, for Railways or Airport, or
        // in horde mode. Otherwise it marks the tutorial seen, saves settings, and passes the
        // callback to the tutorial window.
        if (GameSettings.Current.Tutorial.AlarmTutorial || Location == RiptonMapLocations.Railways || IsHordeMode || Location == RiptonMapLocations.Airport)
        {
            if (callback != null)
                callback();

            return;
        }

        GameSettings.Current.Tutorial.AlarmTutorial = true;

        GameSettings.Current.Save();

        BaseWindowSingleton<TutorialWithPictureWindow>.Instance.ShowSingle("Tutorial_Alarm", "Tutorial_Alarm", callback);
    }
}
