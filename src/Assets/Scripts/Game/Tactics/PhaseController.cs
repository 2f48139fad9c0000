/*
 * Drives the turn loop of a tactics battle and holds the alarm, sniper, overwatch and turn-limit
 * state. It owns a player phase and an enemy phase, and both are built with PhaseEnded as their
 * end callback. When a phase ends, PhaseEnded flips the active side, counts the phase, counts a
 * turn when play returns to the starting side, and raises the events. StartGame must run before
 * StartNextPhase, because it sets the first current phase. Registered overwatches are tried in
 * list order and shoot one after another through chained callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 649
public class PhaseController
{
    /// <summary>
    /// A shot hits when Random.value falls below this value, so about 95% of shots hit.
    /// </summary>
    private const float SniperSuccessChance = 0.95f;

    private Battle battle;

    public PlayerBattlePhase PlayerPhase { get; private set; }
    public EnemyBattlePhase EnemyPhase { get; private set; }

    /// <summary>
    /// startSide never changes after construction; activeSide flips every phase, and a turn is
    /// counted each time it comes back to startSide.
    /// </summary>
    private TeamSide startSide;
    private TeamSide activeSide;
    private BattlePhase currentPhase;

    /// <summary>
    /// If there is no current phase, this is the id of the side that the game will start on
    /// </summary>
    public TeamSide CurrentSide { get { return currentPhase != null ? currentPhase.Side : startSide; } }

    public int PhaseNumber { get; private set; }
    public int TurnNumber { get; private set; }
    /// <summary>
    /// A value of zero or less means there is no limit, which is what HasTurnLimit tests;
    /// RemoveTurnLimits stores -1.
    /// </summary>
    public int MaxTurnsCount { get; private set; }

    public bool HasTurnLimit { get { return MaxTurnsCount > 0; } }
    /// <summary>
    /// The current turn counts as one left: with MaxTurnsCount 10, turn 10 gives 1 and turn 11
    /// gives 0, and the result is clamped so it never goes below 0.
    /// </summary>
    public int TurnsLeft { get { return Mathf.Max(0, MaxTurnsCount + 1 - TurnNumber); } }

    /// <summary>
    /// True under a global alarm, or when EnemyPhase reports active enemies in at least one alarmed
    /// group; a group with no active enemies stops counting.
    /// </summary>
    public bool AlarmIsRaised
    {
        get
        {
            if (AlarmIsRaisedForAll)
            {
                return true;
            }
            for (int i = 0; i < AlarmedGroups.Count; i++)
            {
                var alarmedGroup = AlarmedGroups[i];
                if (EnemyPhase.HasActiveEnemiesInGroupId(alarmedGroup))
                {
                    return true;
                }
            }
            return false;
        }
    }
    public bool AlarmIsRaisedForAll { get; private set; }
    public List<int> AlarmedGroups { get; private set; } = new List<int>();
    public int SniperCooldownTurns { get; private set; }
    public bool PostponeUsed { get; private set; }
    public bool PinpointingEnemies { get; set; }

    /// <summary>
    /// Last alarm cell, with -1 meaning none; both values are reset when the enemy phase ends.
    /// </summary>
    int lastAlarmPosX = -1;
    int lastAlarmPosY = -1;

    List<OutlineEffect> pinPointOutlines = new List<OutlineEffect>();
    List<Enemy> pinPointedEnemies = new List<Enemy>();

    List<Overwatch> overwatches = new List<Overwatch>();

    public event System.Action OnPhaseEnded;
    public event System.Action OnTurnsCountUpdated;

    public PhaseController(TeamSide startSide, int maxTurns, Battle battle)
    {
        this.startSide = startSide;
        this.activeSide = startSide;
        TurnNumber = 1;
        PhaseNumber = 1;
        SniperCooldownTurns = 0;
        MaxTurnsCount = maxTurns;

        this.battle = battle;

        // Both phases report their end through PhaseEnded, which is what advances the turn loop.
        PlayerPhase = new PlayerBattlePhase(this.battle, PhaseEnded);
        EnemyPhase = new EnemyBattlePhase(this.battle, PhaseEnded);
    }

    public void SaveState(PhaseTacticsState state)
    {
        state.PhaseNumber = PhaseNumber;
        state.TurnNumber = TurnNumber;
        state.MaxTurnsCount = MaxTurnsCount;
        state.AlarmIsRaisedForAll = AlarmIsRaisedForAll;
        state.AlarmedGroups.ReplaceItems(AlarmedGroups);
        state.SniperCooldownTurns = SniperCooldownTurns;
        state.PostponeUsed = PostponeUsed;
        state.PinpointingEnemies = PinpointingEnemies;
        PlayerPhase.SaveState(state);
        EnemyPhase.FillSaveState(state);
    }

    public void CancelAllOverwatches()
    {
        Debug.Log("canceling all overwatches");
        foreach (var o in overwatches)
        {
            // The list is emptied afterwards, so the loaded battle starts with no overwatches.
            o.CancelBecauseOfLoad();
        }
        overwatches.Clear();
    }

    public void LoadFromSavedState(PhaseTacticsState state)
    {
        // Loading always resumes on the player phase, whatever phase was current when the state
        // was saved.
        currentPhase = PlayerPhase;
        PhaseNumber = state.PhaseNumber;
        TurnNumber = state.TurnNumber;
        MaxTurnsCount = state.MaxTurnsCount;
        AlarmIsRaisedForAll = state.AlarmIsRaisedForAll;
        AlarmedGroups.ReplaceItems(state.AlarmedGroups);
        SniperCooldownTurns = state.SniperCooldownTurns;
        PostponeUsed = state.PostponeUsed;
        PinpointingEnemies = state.PinpointingEnemies;

        EnemyPhase.LoadFromSavedState(state);
        PlayerPhase.LoadFromSavedState(state);
    }

    public void StartGame()
    {
        // Cop skills are initialized before either side's phase is chosen.
        PlayerPhase.StartGame();
        switch (activeSide)
        {
            case TeamSide.Player:
                currentPhase = PlayerPhase;
                break;

            case TeamSide.Enemy:
                currentPhase = EnemyPhase;
                break;
        }
        if (OnTurnsCountUpdated != null)
        {
            OnTurnsCountUpdated();
        }
    }

    /// <summary>
    /// Example: on turn 4 with turnsLeft 3, MaxTurnsCount becomes 6, and TurnsLeft gives 6 + 1 - 4
    /// = 3.
    /// </summary>
    public void SetReminingTurns(int turnsLeft)
    {
        MaxTurnsCount = TurnNumber - 1 + turnsLeft;
    }

    public void RemoveTurnLimits()
    {
        // With -1, HasTurnLimit is false and TurnsLeft reads 0.
        MaxTurnsCount = -1;
    }

    public void PostponeTheEnd(int turns)
    {
        PostponeUsed = true;
        MaxTurnsCount += turns;
    }

    /// <summary>
    /// Only the enemy phase gets per-frame updates from here.
    /// </summary>
    public void Update(float deltaTime)
    {
        EnemyPhase.Update(deltaTime);
    }

    public void RaiseAlarmForAll()
    {
        // Captured before the change, so the callout below plays only when the alarm goes from off
        // to on during the enemy side.
        var wasAlarmRaised = AlarmIsRaised;

        AlarmIsRaisedForAll = true;
        EnemyPhase.OnAlarmRaised();
        if (OnTurnsCountUpdated != null)
        {
            OnTurnsCountUpdated();
        }

        battle.Mission.CheckMissionState();

        if (wasAlarmRaised == false && activeSide == TeamSide.Enemy)
        {
            TacticsCallOuts.AlarmState(PlayerPhase.GetCalloutCop());
        }
    }

    /// <summary>
    /// True only for an alerted enemy when there is no global alarm and its group is not yet
    /// alarmed.
    /// </summary>
    public bool ShouldRaiseTheAlarm(Enemy enemy, int x, int y)
    {
        if (enemy.IsInAlert == false)
        {
            return false;
        }
        if (AlarmIsRaisedForAll)
        {
            return false;
        }
        return AlarmedGroups.Contains(enemy.GroupId) == false;
    }

    public void RaiseAlarm(Enemy enemy, int x, int y, System.Action callback)
    {
        var wasAlarmRaised = AlarmIsRaised;

        lastAlarmPosX = x;
        lastAlarmPosY = y;

        // The first alarm for a group hands the callback to Mission.OnAlarmRaised. A repeat alarm
        // runs the callback at once and skips the events, the mission check and the callout.
        if (AlarmedGroups.Contains(enemy.GroupId) == false)
        {
            AlarmedGroups.Add(enemy.GroupId);
            battle.Mission.OnAlarmRaised(enemy, callback);

            for (int i = 0; i < EnemyPhase.UnitsCount; i++)
            {
                // Puts the other members of the group on alert toward the alarm cell; the enemy
                // that raised the alarm is skipped.
                var otherEnemy = EnemyPhase[i] as Enemy;
                if (otherEnemy.GroupId == enemy.GroupId && otherEnemy != enemy)
                {
                    otherEnemy.PutInAlertState(x, y);
                }
            }
        }
        else
        {
            callback();
            return;
        }

        EnemyPhase.OnAlarmRaised();

        if (OnTurnsCountUpdated != null)
        {
            OnTurnsCountUpdated();
        }

        battle.Mission.CheckMissionState();

        if (wasAlarmRaised == false && activeSide == TeamSide.Enemy)
        {
            TacticsCallOuts.AlarmState(PlayerPhase.GetCalloutCop(x, y));
        }
    }

    /// <summary>
    /// Unlike RaiseAlarm, this notifies every member of the group and fires no events, mission
    /// check or callout.
    /// </summary>
    public void RaiseAlarmForGroup(int groupId)
    {
        if (!AlarmedGroups.Contains(groupId))
        {
            AlarmedGroups.Add(groupId);

            for (int i = 0; i < EnemyPhase.UnitsCount; i++)
            {
                var otherEnemy = EnemyPhase[i] as Enemy;
                if (otherEnemy.GroupId == groupId)
                {
                    otherEnemy.OnAlarmRaised();
                }
            }
        }
    }

    /// <summary>
    /// Has a side effect: an enemy covered by a global or group alarm is set to alerted, so later
    /// calls return at the first check.
    /// </summary>
    public bool IsAlarmRaisedFor(Enemy enemy)
    {
        if (enemy.IsInAlert)
        {
            return true;
        }
        if (AlarmIsRaisedForAll || AlarmedGroups.Contains(enemy.GroupId))
        {
            enemy.SetToAlerted();
            return true;
        }
        return false;
    }

    public void OnSniperPinPointedRoom()
    {
        // The cooldown drops by one per full turn in IncrementTurnsCounters.
        SniperCooldownTurns = GameParametersDatabase.Instance.SniperCooldown;
    }

    /// <summary>
    /// Outlines and collects every active enemy that is alive, not arrested and not visible. The
    /// camera then zooms out to show them, starting from the callout cop, and zooms back in when
    /// done. The outlines stay until ClearPinPoint runs, which the player phase calls at its start.
    /// </summary>
    public void PinPointEnemies()
    {
        PinpointingEnemies = true;
        pinPointedEnemies.Clear();
        foreach (Enemy enemy in battle.Battleground.Enemies)
        {
            if (enemy.IsActiveOnGround)
            {
                if (enemy.IsDead || enemy.IsArrested || enemy.IsVisible)
                {
                    continue;
                }
                pinPointOutlines.Add(OutlineEffectManager.SetOutline(enemy.gameObject, null, enemy.OutlineColor, true));
                pinPointedEnemies.Add(enemy);
            }
        }

        battle.CameraController.IsZoomedOut = true;
        battle.CameraController.ShowObjects<Enemy>(PlayerPhase.GetCalloutCop(), pinPointedEnemies, delegate
        {
            battle.CameraController.IsZoomedOut = false;
        });
    }

    public void ClearPinPoint()
    {
        foreach (var pinPointOutline in pinPointOutlines)
        {
            pinPointOutline.ClearOutline();
        }
        pinPointOutlines.Clear();
        pinPointedEnemies.Clear();
        PinpointingEnemies = false;
    }

    public void SniperKill(Enemy enemy, System.Action callback)
    {
        SniperCooldownTurns = GameParametersDatabase.Instance.SniperCooldown;

        // The callout is delayed half a second on both a hit and a miss.
        if (Random.value < SniperSuccessChance)
        {
            CoroutineScheduler.Invoke(() => 
            {
                TacticsCallOuts.SniperShot();
            }, 0.5f);

            // The damage callback is empty, and the outer callback below runs right away instead
            // of waiting for the damage to finish.
            enemy.TakeDamage(InjuryBodyParts.Head, gunshot: true, callback: delegate
            {
                // do nothing
            });
        }
        else
        {
            CoroutineScheduler.Invoke(() =>
            {
                TacticsCallOuts.SniperMiss();
            }, 0.5f);

            UnitOverlayInfoManager.AddMarker(enemy, OverlayMarkers.Miss);
        }
        // A gunshot noise is registered at the target's cell whether the shot hit or missed.
        battle.Battleground.RegisterNoise(enemy.GridX, enemy.GridY, NoiseTypes.Gunshot, NoiseTypesExtensions.GetNoiseRange(TacticsActions.Gun));

        callback();
    }

    public void RegisterOverwatch(Cop cop, bool onlyInAnswer, System.Action callback)
    {
        overwatches.Add(new Overwatch(cop, onlyInAnswer, battle, callback));
    }

    /// <summary>
    /// Returns whether any overwatch can shoot at the enemy. The chain always runs, but when the
    /// result is false nothing shoots and the wrapped callback swallows the call, so callback runs
    /// only when true is returned. The early return of false skips the callback entirely.
    /// </summary>
    public bool RegisterEnemyForOverwatch(Enemy enemy, Cop cop, bool afterShot, System.Action<bool> callback)
    {
        if (enemy.CanBeKilled == false || BaseTacticsCutscene.Playing)
        {
            return false;
        }

        var shouldStop = false;
        foreach (var overwatch in overwatches)
        {
            // The second argument is true when this overwatch belongs to the cop that was passed
            // in.
            if (overwatch.CanShoot(enemy, cop == overwatch.Cop, afterShot))
            {
                shouldStop = true;
                break;
            }
        }

        RunOverwatch(enemy, cop, afterShot, 0, false, delegate (bool shotAt)
        {
            if (shouldStop)
            {
                callback(shotAt);
            }
        });

        return shouldStop;
    }

    public void StartNextPhase()
    {
        // The mission's game-start hook runs only on phase 1, and the player-turn hook runs each
        // time a player phase starts.
        currentPhase.StartPhase(delegate
        {
            if (PhaseNumber == 1)
            {
                battle.Mission.OnGameStart();
            }
            if (currentPhase.Side == TeamSide.Player)
            {
                battle.Mission.OnPlayerTurnStarted();
            }
        });
    }

    /// <summary>
    /// Skips to the first overwatch from index that can shoot, fires it, and continues from the
    /// next index inside the shot's callback, ORing the results. Example: if overwatches 0 and 2
    /// can shoot, 0 misses (false), 1 is skipped, and 2 hits, so the callback gets true. CanShoot
    /// is checked again at each step, so an earlier shot can change which later ones fire.
    /// </summary>
    void RunOverwatch(Enemy enemy, Cop cop, bool afterShot, int index, bool shotAt, System.Action<bool> callback)
    {
        while (index < overwatches.Count)
        {
            if (overwatches[index].CanShoot(enemy, cop == overwatches[index].Cop, afterShot))
                break;
            index++;
        }

        if (index >= overwatches.Count)
        {
            callback(shotAt);
            return;
        }

        overwatches[index].Shoot(enemy, delegate (bool s)
        {
            RunOverwatch(enemy, cop, afterShot, index + 1, shotAt || s, callback);
        });        
    }

    void PhaseEnded()
    {
        // Overwatches last only until the end of the enemy phase.
        if (activeSide == TeamSide.Enemy)
        {
            foreach (var overwatch in overwatches)
            {
                overwatch.Cancel();
            }
            overwatches.Clear();

            lastAlarmPosX = lastAlarmPosY = -1;
        }

        // Switching must come before counting, because IncrementTurnsCounters compares the new
        // activeSide with startSide.
        SwitchToTheNextPhase();
        IncrementTurnsCounters();

        if (OnPhaseEnded != null)
        {
            OnPhaseEnded();
        }
    }

    void SwitchToTheNextPhase()
    {
        switch (activeSide)
        {
            case TeamSide.Player:
                activeSide = TeamSide.Enemy;
                currentPhase = EnemyPhase;
                break;

            case TeamSide.Enemy:
                activeSide = TeamSide.Player;
                currentPhase = PlayerPhase;
                break;
        }
    }

    void IncrementTurnsCounters()
    {
        PhaseNumber++;
        // Example with the player starting: the player phase ends, giving enemy, phase 2, turn 1;
        // the enemy phase ends, giving player, phase 3, turn 2, and the sniper cooldown drops by
        // one.
        if (activeSide == startSide)
        {
            TurnNumber++;
            if (SniperCooldownTurns > 0)
            {
                SniperCooldownTurns--;
            }
        }

        battle.Mission.CheckMissionState();

        if (OnTurnsCountUpdated != null)
        {
            OnTurnsCountUpdated();
        }
    }

}
