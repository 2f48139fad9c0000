/*
 * Runs the enemy side's turn as a coroutine started from OnStartPhase. The coroutine waits for the
 * mission's pre-enemy coroutine, collects interesting objects and the active enemy groups, and
 * sets offensive and careful quotas. It then runs each eligible enemy's own turn coroutine in list
 * order and finally calls EndPhase. SetOffensiveness spends those per-turn quotas across the
 * enemies. The class also counts enemies by state, records which groups oppose each other, saves
 * and restores enemies by list index, and activates or spawns enemies. ForceFinishPhase kills both
 * running coroutines and ends the phase at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
public class EnemyBattlePhase : BattlePhase
{
    /// <summary>
    /// Cap on enemies made Offensive per turn. It starts from the battle setting, gains 2 in
    /// OnSirenUsed, and becomes the unit count in a turn where no player unit is conscious and
    /// uninjured. These changes stay for later turns.
    /// </summary>
    private int maxOffensiveUnits;

    private int maxCarefulUnits;

    private Coroutine turnCoroutine;

    /// <summary>
    /// Per-turn budgets, copied from the maxima at turn start and decremented by SetOffensiveness.
    /// </summary>
    private int remainingOffensiveCount;

    private int remainingCarefulCount;

    /// <summary>
    /// Kept so that ForceFinishPhase can kill the mission's pre-enemy coroutine while the turn is
    /// still waiting on it.
    /// </summary>
    private Coroutine preEnemyCoroutine;

    /// <summary>
    /// Unordered pairs of group ids. MakeGroupsOpponets does not add a pair already stored in
    /// either order.
    /// </summary>
    private List<Tuple<int, int>> opponentGroups = new List<Tuple<int, int>>();

    private Stopwatch stopwatch = new Stopwatch();

    /// <summary>
    /// Rebuilt at the start of each turn by GetActiveGroups. Only enemies whose group is in this
    /// list take a turn.
    /// </summary>
    private List<int> activeEnemyGroups = new List<int>();

    public List<TacticsObject> InterestingObjects { get; private set; } = new List<TacticsObject>();

    public override TeamSide Side => TeamSide.Enemy;

    public bool WaitForScriptedEnemy { get; set; }

    public int EnemiesNotInitiallyDead
    {
        get
        {
            int count = 0;
            foreach (TacticsUnit unit in units)
            {
                if (!((Enemy)unit).InitiallyDead)
                {
                    count++;
                }
            }

            return count;
        }
    }

    public int EnemiesAlive
    {
        get
        {
            int count = 0;
            foreach (TacticsUnit unit in units)
            {
                if (!((Enemy)unit).IsDead)
                {
                    count++;
                }
            }

            return count;
        }
    }

    public int EnemiesArrested
    {
        get
        {
            int count = 0;
            foreach (TacticsUnit unit in units)
            {
                if (((Enemy)unit).IsArrested)
                {
                    count++;
                }
            }

            return count;
        }
    }

    /// <summary>
    /// Enemies that were already dead at start are left out. CiviliansKilled applies the same rule
    /// and adds the Civilian behaviour check.
    /// </summary>
    public int EnemiesKilled
    {
        get
        {
            int count = 0;
            foreach (Enemy unit in units)
            {
                if (unit.IsDead && !unit.InitiallyDead)
                {
                    count++;
                }
            }

            return count;
        }
    }

    public int CiviliansKilled
    {
        get
        {
            int count = 0;
            foreach (Enemy unit in units)
            {
                if (unit.IsDead && unit.Behavior == EnemyBehaviors.Civilian && !unit.InitiallyDead)
                {
                    count++;
                }
            }

            return count;
        }
    }

    /// <summary>
    /// Returns the first leader in list order, or null when there is none.
    /// </summary>
    public Enemy Leader
    {
        get
        {
            foreach (Enemy unit in units)
            {
                if (unit.IsLeader)
                {
                    return unit;
                }
            }

            return null;
        }
    }

    public Enemy LookoutGuy
    {
        get
        {
            foreach (Enemy unit in units)
            {
                if (unit.IsLookoutGuy)
                {
                    return unit;
                }
            }

            return null;
        }
    }

    public int NumLeftToSpawn { get; private set; }

    public EnemyBattlePhase(Battle battle, Action phaseEndCallback)
        : base(battle, phaseEndCallback)
    {
        maxOffensiveUnits = battle.MaxOffensiveEnemies;
        maxCarefulUnits = battle.MaxCarefulEnemies;
    }

    /// <summary>
    /// An enemy with a torso injury counts as out of action here, as do dead, inactive,
    /// disappeared, safe-zone and arrested enemies.
    /// </summary>
    public bool HasActiveEnemiesInGroupId(int groupId)
    {
        int count = UnitsCount;
        for (int i = 0; i < count; i++)
        {
            Enemy enemy = units[i] as Enemy;
            if (enemy.GroupId == groupId && !enemy.IsDead && enemy.IsActive && !enemy.Disappeared && !enemy.IsInSafeZone && !enemy.IsArrested && enemy.Injury != InjuryBodyParts.Torso)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reads the enemy phase held by the phase controller, not this instance's list directly. With
    /// countInactiveEnemies set, enemies that are not yet active are counted too, as long as they
    /// pass the other checks.
    /// </summary>
    public int GetNumActiveEnemies(bool countInactiveEnemies = false)
    {
        int count = 0;
        for (int i = 0; i < battle.PhaseController.EnemyPhase.UnitsCount; i++)
        {
            TacticsUnit tacticsUnit = battle.PhaseController.EnemyPhase[i];
            Enemy enemy = (tacticsUnit as Enemy);
            if (!enemy.IsDead && !enemy.IsInSafeZone && !enemy.Disappeared && !enemy.IsArrested && enemy.Injury != InjuryBodyParts.Torso)
            {
                if (countInactiveEnemies || enemy.IsActive)
                {
                    count++;
                }
            }
        }

        return count;
    }

    public int GetNumActiveEnemiesInGroup(int groupId)
    {
        int count = 0;
        foreach (Enemy unit in units)
        {
            if (unit.IsActiveOnGround && !unit.IsArrested && unit.Injury != InjuryBodyParts.Torso && !unit.IsDead && unit.GroupId == groupId)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Restores enemies by matching index, so state.Enemies must be in the same order as units, as
    /// FillSaveState writes it. The phase is left inactive and any wait for a scripted enemy is
    /// dropped.
    /// </summary>
    public void LoadFromSavedState(PhaseTacticsState state)
    {
        WaitForScriptedEnemy = false;
        for (int i = 0; i < units.Count; i++)
        {
            Enemy enemy = (Enemy)units[i];
            enemy.LoadFromSavedState(state.Enemies[i]);
        }

        IsActive = false;
    }

    public void FillSaveState(PhaseTacticsState state)
    {
        state.Enemies.Clear();
        foreach (Enemy unit in units)
        {
            EnemyTacticsState item = new EnemyTacticsState();
            unit.SaveState(item);
            state.Enemies.Add(item);
        }
    }

    /// <summary>
    /// With more than two active units, it raises the alarm for all and returns false. Otherwise
    /// there is a 40% chance it returns true with no other effect. In the remaining case the
    /// offensive cap grows by 2 before the alarm: for example, 2 active units and a roll of 0.7
    /// take the cap from 3 to 5 and return false.
    /// </summary>
    public bool OnSirenUsed()
    {
        if (NumActiveUnits > 2)
        {
            battle.PhaseController.RaiseAlarmForAll();
            return false;
        }

        if (UnityEngine.Random.value < 0.4f)
        {
            return true;
        }

        maxOffensiveUnits += 2;
        battle.PhaseController.RaiseAlarmForAll();
        return false;
    }

    /// <summary>
    /// Only enemies for which the phase controller reports a raised alarm get the call.
    /// </summary>
    public void OnAlarmRaised()
    {
        foreach (Enemy unit in units)
        {
            if (battle.PhaseController.IsAlarmRaisedFor(unit))
            {
                unit.OnAlarmRaised();
            }
        }
    }

    /// <summary>
    /// The callback runs straight after the coroutine is scheduled, without waiting for the enemy
    /// turn, so the base class clears IsPrepairing and raises OnPhaseStarted while the turn is
    /// still in progress.
    /// </summary>
    protected override void OnStartPhase(Action callback)
    {
        turnCoroutine = CoroutineScheduler.RunCoroutine(TurnCoroutine());
        callback.Invoke();
    }

    public void Update(float deltaTime)
    {
        if (!IsActive)
        {
            return;
        }
    }

    /// <summary>
    /// Does nothing when the phase is inactive. IsPrepairing is cleared before EndPhase, because
    /// EndPhase ignores the call while it is set.
    /// </summary>
    public void ForceFinishPhase()
    {
        if (IsActive)
        {
            battle.CameraController.ResetTarget();
            IsActive = false;
            IsPrepairing = false;
            if (preEnemyCoroutine != null)
            {
                CoroutineScheduler.KillCoroutine(preEnemyCoroutine);
                preEnemyCoroutine = null;
            }
            if (turnCoroutine != null)
            {
                CoroutineScheduler.KillCoroutine(turnCoroutine);
                turnCoroutine = null;
            }
            foreach (TacticsUnit unit in units)
            {
                (unit as Enemy).ForceFinishTurn();
            }
            EndPhase();
        }
    }

    /// <summary>
    /// Activates every inactive enemy of the given wave whose cell is empty. An enemy whose cell is
    /// occupied is force-killed instead and is not included in the returned list.
    /// </summary>
    public List<Enemy> ActivateInactiveEnemies(int waveNumber = 0)
    {
        UnityEngine.Debug.Log("ActivateInactiveEnemies");

        List<Enemy> enemies = new List<Enemy>();
        int count = UnitsCount;
        for (int i = 0; i < count; i++)
        {
            Enemy enemy = units[i] as Enemy;
            if (!enemy.IsActive
                && enemy.WaveNumber == waveNumber)
            {
                if (battle.Battleground.GetObjectInCell(enemy.GridX, enemy.GridY) == null)
                {
                    enemy.Activate();
                    enemies.Add(enemy);
                }
                else
                {
                    enemy.ForceKill();
                    UnityEngine.Debug.LogWarning("Couldn't spawn the enemy, force killing this enemy");
                }
            }
        }

        return enemies;
    }

    /// <summary>
    /// Adding a group lasts only until the next turn starts, because GetActiveGroups clears the
    /// list then.
    /// </summary>
    public void ActivateEnemyGroup(int groupId)
    {
        if (!activeEnemyGroups.Contains(groupId))
        {
            activeEnemyGroups.Add(groupId);
        }
    }

    public void MakeGroupsOpponets(int groupId1, int groupId2)
    {
        int count = opponentGroups.Count;
        for (int i = 0; i < count; i++)
        {
            Tuple<int, int> tuple = opponentGroups[i];

            if ((tuple.Item1 == groupId1 && tuple.Item2 == groupId2)
                || tuple.Item1 == groupId2 && tuple.Item2 == groupId1)
            {
                return;
            }
        }

        opponentGroups.Add(new Tuple<int, int>(groupId1, groupId2));
    }

    /// <summary>
    /// Enemies of the same group are never opponents, even if that pair was recorded. Otherwise the
    /// pair is matched in either order.
    /// </summary>
    public bool AreOpponents(Enemy enemy1, Enemy enemy2)
    {
        if (enemy1.GroupId == enemy2.GroupId)
        {
            return false;
        }

        int count = opponentGroups.Count;
        for (int i = 0; i < count; i++)
        {
            Tuple<int, int> tuple = opponentGroups[i];

            if ((tuple.Item1 == enemy1.GroupId && tuple.Item2 == enemy2.GroupId)
                || (tuple.Item1 == enemy2.GroupId && tuple.Item2 == enemy1.GroupId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks every unit, including the enemy itself. Its own group fails AreOpponents, so it never
    /// counts itself.
    /// </summary>
    public bool HasAnyActiveOpponents(Enemy enemy)
    {
        int count = units.Count;
        for (int i = 0; i < count; i++)
        {
            Enemy unit = units[i] as Enemy;
            if (unit.IsActiveOnGround &&
                !unit.IsDead && unit.Injury != InjuryBodyParts.Torso && AreOpponents(unit, enemy))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Arrests every enemy on screen that passes the listed checks, marks it, and plays its
    /// surrender animation; enemies flagged for it disappear once the animation ends. The stat is
    /// recorded once per call, even if no enemy qualified.
    /// </summary>
    public void ShockAndAwe()
    {
        foreach (Enemy enemy in units)
        {
            if (!enemy.IsDead && enemy.IsVisible && enemy.Injury != InjuryBodyParts.Torso && !enemy.IsBeingCarried && !enemy.IsInSafeZone && enemy.IsActive && !enemy.IsArrested && !enemy.Disappeared)
            {
                enemy.Arrest(null);
                UnitOverlayInfoManager.AddMarker(enemy, OverlayMarkers.ShockAndAwe);
                enemy.AnimationLibrary.Surrender(delegate
                {
                    if (enemy.ShouldDisappearWhenArrested)
                    {
                        enemy.Disappear();
                    }
                });
            }
        }

        GameManager.State.Stats.OnShockAndAweUsed();
    }

    public override void AddUnit(TacticsUnit unit)
    {
        base.AddUnit(unit);
    }

    private IEnumerator TurnCoroutine()
    {
        preEnemyCoroutine = CoroutineScheduler.RunCoroutine(battle.Mission.PreEnemyCoroutine());
        yield return preEnemyCoroutine;
        preEnemyCoroutine = null;
        stopwatch.Restart();

        // Get all interesting objects:
        GetSuspiciousObjects();

        // Get all active enemy groups (groups where any unit is active)
        GetActiveGroups();

        // if no one is still alive then also the careful enemies should take orders
        bool anyOnePlayerVisible = true;
        for (int i = 0; i < battle.PhaseController.PlayerPhase.UnitsCount; i++)
        {
            var p = battle.PhaseController.PlayerPhase[i];
            if (p.IsConscious && p.Injury == InjuryBodyParts.None)
            {
                anyOnePlayerVisible = false;
                break;
            }
        }

        // In this case the offensive cap becomes the full unit count, so the 50% rolls no longer
        // hold back offensive enemies.
        if (anyOnePlayerVisible)
        {
            maxOffensiveUnits = UnitsCount;
        }

        remainingOffensiveCount = maxOffensiveUnits;
        remainingCarefulCount = maxCarefulUnits;


        // A short pause, then a wait until no modal UI is shown, before any enemy moves.
        yield return new WaitForSeconds(0.5f);
        yield return new WaitWhile(() => battle.TacticsUI.ModalUIVisible);

        // Update grid for first unit so it has enough information about where it can go.
        if (units.Count > 0)
        {
            battle.Battleground.UpdateGridForCharacter(units[0]);
        }

        // UnitsCount is read on each pass, so enemies appended during the turn, for example by
        // SpawnEnemy, are reached too. While WaitForScriptedEnemy is set, the loop still advances
        // and skips the remaining enemies instead of pausing.
        for (int i = 0; i < UnitsCount; i++)
        {
            if (!WaitForScriptedEnemy)
            {
                Enemy enemy = this[i] as Enemy;

                if (enemy.IsActiveOnGround && !enemy.IsDead &&
                    enemy.RemainingStunnedTurns <= 0 &&
                    enemy.Injury != InjuryBodyParts.Torso &&
                    !enemy.IsArrested &&
                    enemy.RemainingFreezeTurns <= 0 &&
                    enemy.CanExecuteActions && enemy.gameObject.activeInHierarchy &&
                    activeEnemyGroups.Contains(enemy.GroupId))
                {
                    enemy.DoingTurn = true;
                    // Behaviour is reset to Passive after every enemy turn. An enemy keeps
                    // Offensive without using the budget only when something set it in between,
                    // such as SpawnEnemy.
                    SetOffensiveness(enemy);

                    if (WindowManager.AnyWindowOpen || ScreenFade.FullscreenMessageVisible)
                    {
                        yield return new WaitWhile(() => WindowManager.AnyWindowOpen 
                        || ScreenFade.FullscreenMessageVisible);
                    }

                    yield return CoroutineScheduler.RunCoroutine(enemy.TurnCoroutine());
                    enemy.DoingTurn = false;
                    enemy.CombatBehaviour = AICombatBehaviours.Passive;

                    // The half-second pause is only given when the enemy is visible, so turns of
                    // unseen enemies run straight through.
                    if (enemy.IsVisible)
                    {
                        yield return new WaitForSeconds(0.5f);
                    }

                    // When the mission ends, the coroutine stops without calling EndPhase.
                    if (battle.Mission.GameEnded)
                    {
                        yield break;
                    }
                }
            }
        }

        yield return new WaitWhile(() => WaitForScriptedEnemy);

        stopwatch.Stop();

        UnityEngine.Debug.Log("Finished enemy turn in: " + stopwatch.Elapsed.TotalSeconds + " seconds");

        yield return new WaitForSeconds(0.5f);
        yield return new WaitWhile(() => WindowManager.AnyWindowOpen
                        || ScreenFade.FullscreenMessageVisible);
        EndPhase();
        turnCoroutine = null;
    }

    /// <summary>
    /// Draws on the battleground's own enemy and cop lists, not on this phase's units, and keeps
    /// those that are active on the ground.
    /// </summary>
    private void GetSuspiciousObjects()
    {
        InterestingObjects.Clear();
        for (int i = 0; i < battle.Battleground.Enemies.Count; i++)
        {
            Enemy enemy = battle.Battleground.Enemies[i] as Enemy;
            if (enemy.IsActiveOnGround)
            {
                InterestingObjects.Add(enemy);
            }
        }

        for (int i = 0; i < battle.Battleground.Cops.Count; i++)
        {
            Cop cop = battle.Battleground.Cops[i] as Cop;
            if (cop.IsActiveOnGround)
            {
                InterestingObjects.Add(cop);
            }
        }
    }

    /// <summary>
    /// A group becomes active as soon as any one member meets the conditions. In the HubTutorial
    /// location every group found becomes active.
    /// </summary>
    private void GetActiveGroups()
    {
        RiptonMapLocations location = battle.Mission.Location;
        activeEnemyGroups.Clear();
        for (int i = 0; i < battle.Battleground.Enemies.Count; i++)
        {
            Enemy enemy = battle.Battleground.Enemies[i] as Enemy;
            if (activeEnemyGroups.Contains(enemy.GroupId))
            {
                continue;
            }

            if (location == RiptonMapLocations.HubTutorial || (enemy.IsActiveOnGround && 
                ((enemy.Behavior == EnemyBehaviors.GoesToPost && !enemy.GoneToPost)
                || enemy.IsVisible || enemy.OutlineCount != 0|| enemy.IsCautious
                || enemy.CheckingSuspicious || battle.PhaseController.IsAlarmRaisedFor(enemy) 
                || enemy.AttackedByOtherOpponents || enemy.AttackingOtherOpponents))
                )
            {
                activeEnemyGroups.Add(enemy.GroupId);
            }
        }
    }

    /// <summary>
    /// Only alerted enemies are changed. A hand injury forces Passive, and an enemy already
    /// Offensive keeps it. Otherwise Offensive is forced when the remaining budget is at least
    /// NumActiveUnits, or when the enemy has a leg injury; failing that, there is a 50% roll for
    /// Offensive while budget remains, then a 50% roll for Careful. For example, with a budget of 4
    /// and 4 active units the first enemy becomes Offensive and the budget drops to 3. The next
    /// enemy then falls to the rolls, because NumActiveUnits does not change.
    /// </summary>
    private void SetOffensiveness(Enemy enemy)
    {
        if (!enemy.IsInAlert)
        {
            return;
        }

        if (enemy.CombatBehaviour == AICombatBehaviours.Offensive)
        {
            return;
        }

        if (enemy.Injury == InjuryBodyParts.Hand)
        {
            enemy.CombatBehaviour = AICombatBehaviours.Passive;
            return;
        }

        enemy.CombatBehaviour = AICombatBehaviours.Passive;
        if (remainingOffensiveCount >= NumActiveUnits || enemy.Injury == InjuryBodyParts.Leg)
        {
            enemy.CombatBehaviour = AICombatBehaviours.Offensive;
        }
        else if (remainingOffensiveCount > 0 && UnityEngine.Random.value < 0.5f)
        {
            enemy.CombatBehaviour = AICombatBehaviours.Offensive;
        }
        else if (remainingCarefulCount > 0 && UnityEngine.Random.value < 0.5f)
        {
            enemy.CombatBehaviour = AICombatBehaviours.Careful;
        }

        if (enemy.CombatBehaviour == AICombatBehaviours.Offensive)
        {
            remainingOffensiveCount--;
        }

        if (enemy.CombatBehaviour == AICombatBehaviours.Careful)
        {
            remainingCarefulCount--;
        }
    }

    /// <summary>
    /// Spawns only when the cell is empty or holds a dead enemy, and returns null otherwise. The
    /// new enemy starts Offensive with full action points and is added to both the battleground and
    /// this phase.
    /// </summary>
    public Enemy SpawnEnemy(EnemySpawnPointData spawn)
    {
        CellData cellBy2DCoords = battle.grid.GetCellBy2DCoords(spawn.X, spawn.Y);
        TacticsObject objectInCell = battle.Battleground.GetObjectInCell(cellBy2DCoords.PositionX, cellBy2DCoords.PositionY);
        if (objectInCell == null || (objectInCell is Enemy occupant && occupant.IsDead))
        {
            string prefabNameByMeshIndex = battle.GetPrefabName(spawn.MeshIndex);

            Enemy enemy = UnityEngine.Object.Instantiate((Enemy)battle.EnemyPrefabs[prefabNameByMeshIndex]);
            enemy.transform.position = battle.grid.GetCellBy2DCoords(spawn.X, spawn.Y).PositionWorldSpace3D;
            enemy.transform.rotation = cellBy2DCoords.ContentRotation;
            enemy.GridX = spawn.X;
            enemy.GridY = spawn.Y;
            enemy.Initialize(battle, new EnemyData(), prefabNameByMeshIndex);
            enemy.CombatBehaviour = AICombatBehaviours.Offensive;
            enemy.ActionPoints = enemy.MaxActionPointsCount;
            battle.Battleground.AddObject(enemy);
            AddUnit(enemy);
            return enemy;
        }

        return null;
    }
}
