/*
 * Runs the trailer park mission in two stages. If the Default cop group is present, the mission
 * opens at the truck blockage. There the wave-2 enemies must be neutralized while contract cops
 * are held at zero action points, and then PlayDriveCutscene moves everyone into the park.
 * Otherwise the mission starts directly in the park. Inside, church bells ring on a turn schedule,
 * and the last ring releases wave-1 enemies. State records the stage reached so that loading can
 * resume it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrailerParkMission : BaseTacticsMissionWithState<TrailerParkMissionState>
{
    public override RiptonMapLocations Location
    {
        get
        {
            return RiptonMapLocations.TrailerPark;
        }
    }
    public override bool HasIntroCutscene
    {
        get
        {
            return hasCopsInEntryPoint;
        }
    }

    protected override bool CaughtLeaderIsWin
    {
        get
        {
            return false;
        }
    }

    [SerializeField]
    private TrailerParkCutscene Cutscene;

    [SerializeField]
    private Transform Church;
    [SerializeField]
    private int TurnsBetweenBells = 6;
    [SerializeField]
    private int NumberOfBells = 5;
    [SerializeField]
    private AudioClip BellSound;

    private List<Enemy> initialEnemies = new List<Enemy>();
    private List<Cop> defaultCops = new List<Cop>();
    private List<Cop> contractCops = new List<Cop>();

    private bool hasCopsInEntryPoint;
    private bool driveCutsceneStarted;

    public override bool IsMissionObject(GameObject obj)
    {
        return obj == Church.gameObject;
    }

    public override void Initialize(Battle battle)
    {
        base.Initialize(battle);
        battle.CameraController.Rain.SetFog(true);
        battle.CameraController.Rain.SetFogColor(new Color(0.5f, 0.5f, 0.5f, 0.1f));

        // Cops are split by the slot group of their start cell. Default cops act at the blockage,
        // and the rest stay frozen until the park is entered.
        hasCopsInEntryPoint = GameManager.State.Tactics.CopGroups.Contains(Contracts.Default);
        if (hasCopsInEntryPoint)
        {
            foreach (Enemy enemy in battle.Battleground.Enemies)
            {
                if (enemy.WaveNumber == 2)
                {
                    initialEnemies.Add(enemy);
                }
            }
            foreach (Cop cop in battle.Battleground.Cops)
            {
                if (battle.StartData.GetCopDataForCelll(battle.grid.GetCellBy2DCoords(cop.GridX, cop.GridY)).SlotGroup == Contracts.Default)
                {
                    defaultCops.Add(cop);
                }
                else
                {
                    cop.ActionPoints = 0;
                    contractCops.Add(cop);
                }
            }
            // Contract cops are set back to zero at the start of each player phase until
            // GotIntoThePark is set.
            battle.PhaseController.PlayerPhase.OnPhaseStarted += delegate ()
            {
                if (!State.GotIntoThePark)
                {
                    foreach (Cop cop in contractCops)
                    {
                        cop.ActionPoints = 0;
                    }
                }
            };
            battle.CameraController.OverrideLimits(4, 10, 40, 55);
        }
        else
        {
            // Without Default cops, the blockage stage is skipped: both stage flags are set and
            // the park enemies (wave 0) are activated at once.
            State.StoppedTheTruck = true;
            State.GotIntoThePark = true;
            Cutscene.LoadState(State);
            battle.MusicPlayer.ArrivedInThePark();
            battle.PhaseController.EnemyPhase.ActivateInactiveEnemies(0);
            SetParkCameraLimit();
        }
        GiveContractItem(Contracts.Contract1, TacticsItems.MedKitBig);
    }

    /// <summary>
    /// Needs at least two wave-2 enemies. The first two walk to (18, 31) and (22, 31), with the
    /// camera following each one. The cutscene event activates wave 2 and sends every initial enemy
    /// to check (20, 41).
    /// </summary>
    public override IEnumerator PlayIntroCutscene()
    {
        Cutscene.OnCutsceneEvent = delegate (int e)
        {
            battle.PhaseController.EnemyPhase.ActivateInactiveEnemies(2);
            foreach (Enemy enemy in initialEnemies)
            {
                enemy.SetSuspectPlaceToCheck(20, 41, doSoundAndMarker: true);
            }
        };
        yield return Cutscene.PlayTruckArrival(battle);
        battle.CameraController.SetTarget(initialEnemies[0].transform, Vector2.zero, false);
        yield return initialEnemies[0].MoveToPositionSimple(18, 31);
        battle.CameraController.SetTarget(initialEnemies[1].transform, Vector2.zero, false);
        yield return initialEnemies[1].MoveToPositionSimple(22, 31);
        State.StoppedTheTruck = true;
    }

    private void SetParkCameraLimit()
    {
        battle.CameraController.OverrideLimits(123, 86, 254, 184);
    }

    protected override void OnCheckMissionState()
    {
        base.OnCheckMissionState();
        if (GameManager.State.Tactics.HasAcceptedContract(Contracts.Contract1))
        {
            // Contract1 tracks the first civilian: that civilian's death fails it, and reaching a
            // safe zone completes it.
            if (battle.Battleground.Civilians[0].IsDead)
            {
                MarkObjectiveFailed(ObjectiveTypes.Contract1);
            }
            else if (battle.Battleground.Civilians[0].IsInSafeZone)
            {
                MarkObjectiveSuccessful(ObjectiveTypes.Contract1);
            }
        }
        if (!State.GotIntoThePark)
        {
            bool stopedTruck = true;
            // The truck counts as stopped when each initial enemy is dead, arrested or injured in
            // the torso. With no initial enemies, it counts as stopped at once.
            foreach (Enemy enemy in initialEnemies)
            {
                if (!enemy.IsDead && !enemy.IsArrested && enemy.Injury != InjuryBodyParts.Torso)
                {
                    stopedTruck = false;
                    break;
                }
            }

            bool allCopsAreNotCarrying = true;
            foreach (Cop cop in battle.Battleground.Cops)
            {
                if (cop.IsCarrying)
                {
                    allCopsAreNotCarrying = false;
                    break;
                }
            }

            // driveCutsceneStarted makes sure the drive cutscene starts at most once until the
            // next load.
            if (stopedTruck && allCopsAreNotCarrying && !BaseTacticsCutscene.Playing && !driveCutsceneStarted)
            {
                driveCutsceneStarted = true;
                StartCoroutine(PlayDriveCutscene());
            }
        }
        // The leader's death fails Main1 and loses the mission. The leader in a safe zone
        // completes Main1 and wins.
        if (battle.PhaseController.EnemyPhase.Leader.IsDead)
        {
            MarkObjectiveFailed(ObjectiveTypes.Main1);
            EndTheGame(false);
        }
        else if (battle.PhaseController.EnemyPhase.Leader.IsInSafeZone)
        {
            MarkObjectiveSuccessful(ObjectiveTypes.Main1);
            EndTheGame(true);
        }
    }

    public override void OnLootBoxCollected(TacticsLootBox lootBox)
    {
        if (lootBox.Data.Visual == TacticsLootBoxVisuals.Caviar)
        {
            MarkObjectiveSuccessful(ObjectiveTypes.Contract2);
        }
    }

    private IEnumerator PlayDriveCutscene()
    {
        // Waits for any sniper control to finish before taking input away.
        yield return new WaitWhile(() =>
        {
            return battle.InputManager.SniperControl.IsControlling;
        });

        BaseTacticsCutscene.Playing = true;

        battle.InputManager.DisableInputAndVisualization();

        battle.CameraController.ClearLimits();
        yield return Cutscene.PlayGettingInsideThePark(battle);

        SetParkCameraLimit();

        //Remove initial enemies
        foreach (Enemy enemy in initialEnemies)
        {
            if (!enemy.Disappeared)
            {
                enemy.Disappear();
            }
        }

        //Reposition default cops
        int slotIndex = 6;
        // Default cops take consecutive Default slots starting at index 6, each with full action
        // points. For example, three cops go to slots 6, 7 and 8.
        foreach (Cop cop in defaultCops)
        {
            CopData copData = battle.StartData.GetCopDataForSlotIndex(Contracts.Default, slotIndex);
            cop.MoveToPositionInstantly(copData.X, copData.Y);
            cop.ActionPoints = cop.MaxActionPointsCount;
            slotIndex++;
        }

        //Restore action points for contract cops
        foreach (Cop cop in contractCops)
        {
            cop.ActionPoints = cop.MaxActionPointsCount;
        }

        //Hide the roof above the default cops
        int defaultCopCellI = battle.grid.GetCellIndex(defaultCops[0].GridX, defaultCops[0].GridY);
        int copRoofIndex = battle.grid.CellRoofAreas[defaultCopCellI];
        battle.Battleground.GetRoof(copRoofIndex).SetVisibility(false);

        yield return new WaitWhile(() =>
        {
            return battle.PhaseController.PlayerPhase.AnyUnitExecutingAction;
        });

        battle.Battleground.UpdateAll();
        State.GotIntoThePark = true;
        // ParkTurnStart is the starting point of the bell schedule in PreEnemyCoroutine.
        State.ParkTurnStart = battle.PhaseController.TurnNumber;
        ScreenFade.FadeIn();

        battle.MusicPlayer.ArrivedInThePark();
        BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("Commune_DispatchMessage1"));
        yield return new WaitWhile(() =>
        {
            return BaseWindowSingleton<DispatchMessageWindow>.AnyIsOpen;
        });

        battle.PhaseController.EnemyPhase.ActivateInactiveEnemies(0);
        battle.InputManager.ResumeInputAndVisualization();
        battle.InputManager.MoveCursorToCop(battle.PhaseController.PlayerPhase.SelectedUnit);
        // The shared Playing flag is cleared last, after input returns and the park enemies are
        // active.
        BaseTacticsCutscene.Playing = false;
    }

    public override IEnumerator PreEnemyCoroutine()
    {
        // Bells ring on the last turn of each block of TurnsBetweenBells turns, counted from
        // ParkTurnStart, with one more ring each time. With the defaults 6 and 5: turnFromStart 5
        // rings once and 11 rings twice. 23 rings four times and shows the warning. 29 rings five
        // times, activates wave 1 and ends the schedule.
        if (!State.GotIntoThePark || State.PeopleGotOutOfChurch)
        {
            yield break;
        }
        int turnFromStart = battle.PhaseController.TurnNumber - State.ParkTurnStart;
        if (turnFromStart % TurnsBetweenBells != TurnsBetweenBells - 1)
        {
            yield break;
        }
        int bellNumber = turnFromStart / TurnsBetweenBells + 1;
        yield return battle.CameraController.SetTargetCoroutine(Church, Vector2.zero, true, 0f);
        for (int i = 0; i < bellNumber; i++)
        {
            SoundEffectManager.PlaySound3D(BellSound, Church.position, 200f, false);
            // Rings are 2 s apart, with the camera held on the church.
            yield return new WaitForSeconds(2f);
        }
        if (bellNumber == NumberOfBells - 1)
        {
            BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("Commune_DispatchMessage2"));
            yield return new WaitWhile(() =>
            {
                return BaseWindowSingleton<DispatchMessageWindow>.AnyIsOpen;
            });
        }
        else if (bellNumber == NumberOfBells)
        {
            battle.MusicPlayer.PeopleGotOutOfChurch();
            battle.PhaseController.EnemyPhase.ActivateInactiveEnemies(1);
            State.PeopleGotOutOfChurch = true;
        }
    }

    public override void LoadFromState(TacticsSaveState state)
    {
        base.LoadFromState(state);
        // Cleared so that a save taken before the park can start the drive cutscene again.
        driveCutsceneStarted = false;
        Cutscene.LoadState(State);
    }

    protected override void OnMissionEnded()
    {
        // Contract1 also counts as completed if the mission succeeds while that civilian is being
        // carried.
        if (IsSuccessfull && GameManager.State.Tactics.HasAcceptedContract(Contracts.Contract1) && battle.Battleground.Civilians[0].IsBeingCarried)
        {
            MarkObjectiveSuccessful(ObjectiveTypes.Contract1);
        }
    }
}
