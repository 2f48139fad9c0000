/*
 * Turns gamepad, mouse and key input into tactics commands for the selected cop. Each Update moves
 * a grid cursor and shows the cop's path and cell marker. When the action button is pressed, it
 * opens a radial action menu, selects another cop, or walks the cop along a path found by the path
 * finder. The public Select... methods each raise a flag and store a callback. While a flag is up,
 * Update hands the frame to that mode's handler, which ends by calling the callback with the
 * chosen cell or target, or with (-1, -1) or null. A tutorial action narrows which cell and action
 * are accepted. Before a move, the guardian check can show an enemy and ask whether to go on.
 * Initailize must supply the battle first, because nearly every member reads through it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class TacticsInputManager : MonoBehaviour
{
    /// <summary>
    /// Cursor drawn at the selected cell; Show is given both the cell centre and the free-moving
    /// cursor position.
    /// </summary>
    [SerializeField] private GridCursor CellCursor = null;
    /// <summary>
    /// Marker under the selected cop; its second Show argument is true when the cop has a
    /// CopWatchingThisUnit.
    /// </summary>
    [SerializeField] private SelectedCopCell SelectedCopCell = null;
    [SerializeField] public GridWalkableVisualizer WalkableVisualizer = null;
    [SerializeField] public PathVisualizer PathVisualizer = null;
    [SerializeField] public InteractiveObjectManager InteractiveObjects = null;
    [SerializeField] public TacticsSniperControl SniperControl = null;

    [SerializeField] private ThrowVisualizer ThrowVisualizer = null;
    [SerializeField] private ThrowEffectVisualizer ThrowEffectVisualizer = null;
    [SerializeField] private CarryingAreaVisualizer CarryVisualizer = null;
    [SerializeField] private TradingAreaVisualizer TradingVisualizer = null;
    [SerializeField] public SafeZoneVisulizer SafeZoneVisualizer = null;

    /// <summary>
    /// Set only by Initailize; Update returns at once while it is null.
    /// </summary>
    private Battle battle;

    /// <summary>
    /// Cell under the cursor, or null when no cop is selected or the cursor is off the grid;
    /// DoCellInteraction and the area modes act on it.
    /// </summary>
    public CellData SelectedCell { get; private set; }
    /// <summary>
    /// Continuous world position of the cursor. With a gamepad it moves smoothly and SelectedCell
    /// is derived from it; with a mouse it is the ray hit point.
    /// </summary>
    private Vector3 selectedCellPosition;
    /// <summary>
    /// Enemies outlined by the guardian check, kept index-aligned with enemyOutlinesAfterGuardian
    /// so both lists are removed from at the same index.
    /// </summary>
    public List<Enemy> EnemiesByGuardian { get; private set; } = new List<Enemy>();
    /// <summary>
    /// Object found under the cursor by the last UpdateSelectedCell; DoCellInteraction chooses its
    /// branch from it.
    /// </summary>
    private TacticsObject highlightedObject;

    /// <summary>
    /// Set to 1 on every frame where the cursor cannot show or the cop is busy. DoCellInteraction
    /// then spends one extra frame counting it down before it accepts a press.
    /// </summary>
    private int disabledInputFrames = 0;
    public bool InputDisabled { get; private set; }

    /// <summary>
    /// Gamepad cursor speed in world units per second. It starts at 5, gains 15 per second while
    /// the stick is held and stops at 20, so it reaches the cap after one second. It drops back to
    /// 5 when the stick is released.
    /// </summary>
    private float cellMovementMinSpeed = 5f;
    private float cellMovementMaxSpeed = 20f;
    private float cellMovementAcceleration = 15f;
    private float cellMovementSpeed = 5f;

    /// <summary>
    /// previousUnit and previousTutorial record what FocusNewUnit last focused on, so it refocuses
    /// only on a change; firstTime skips the camera move on the first focus.
    /// </summary>
    private TacticsUnit previousUnit;
    private TutorialAction previousTutorial;
    private bool firstTime = true;

    #region Public Methods
    /// <summary>
    /// Hands the battle to every helper that needs it, and clears the guardian outlines whenever
    /// the player phase ends.
    /// </summary>
    public void Initailize(Battle battle)
    {
        this.battle = battle;

        WalkableVisualizer.Initialize(battle);
        PathVisualizer.Initialize(battle);
        SafeZoneVisualizer.Initialize(battle);
        ThrowVisualizer.Initialize(battle);
        ThrowEffectVisualizer.Initialize(battle);
        InteractiveObjects.Initialize(battle);
        SniperControl.Initialize(battle);

        // Each call adds another handler to the phase-end event.
        battle.PhaseController.PlayerPhase.OnPhaseEndedEvent += ClearGuardianOutlines;
    }

    /// <summary>
    /// Freezes input: Update returns early while InputDisabled is set, and markers, path, walkable
    /// area, object highlights and sniper control are hidden or stopped.
    /// ResumeInputAndVisualization or ResetForCurrentCop undoes this.
    /// </summary>
    public void DisableInputAndVisualization()
    {
        InputDisabled = true;
        battle.PhaseController.PlayerPhase.IsControlDisabled = true;
        CellCursor.Hide();
        SelectedCopCell.Hide();
        PathVisualizer.HidePath();
        WalkableVisualizer.CanShow = false;
        InteractiveObjects.IsVisible = false;
        InteractiveObjects.Clear();
        SniperControl.FinishSniper();
    }

    public void ResumeInputAndVisualization()
    {
        // Restores state around whichever cell was selected before input was disabled.
        ResetForCurrentCop(SelectedCell);
    }

    /// <summary>
    /// Returns the controller to plain cursor mode for the current cop. A pending grenade callback
    /// is dropped without being called, while a pending carry callback is called with (-1, -1)
    /// through FinishSelecingCarryingCell. Visuals and player control are then switched back on.
    /// </summary>
    public void ResetForCurrentCop(CellData selectedCell)
    {
        //Reset State
        InputDisabled = false;
        throwCallback = null;
        IsThrowingGrenade = false;
        IsChoosingCarryArea = false;
        IsChoosingMedkitArea = false;
        PickingThrowClipTarget = false;
        SelectedCell = selectedCell;
        // A null cell keeps the previous cursor position.
        if (selectedCell != null)
        {
            selectedCellPosition = selectedCell.PositionWorldSpace3D;
        }
        FinishSelecingCarryingCell(-1, -1);
        SniperControl.FinishSniper();

        WalkableVisualizer.CanShow = true;
        InteractiveObjects.IsVisible = true;

        if (battle.PhaseController.PlayerPhase.SelectedUnit != null)
        {
            SelectedCopCell.Show(battle.PhaseController.PlayerPhase.SelectedUnit.GridWorldPosition3D, battle.PhaseController.PlayerPhase.SelectedUnit.CopWatchingThisUnit != null);
            InteractiveObjects.UpdateForCop(battle.PhaseController.PlayerPhase.SelectedUnit, true);
        }

        PathVisualizer.HidePath();
        PathVisualizer.ShowPathTo(selectedCell);

        // May move SelectedCell back onto the cop's own cell when the selected unit or the
        // tutorial step has changed since the last focus.
        FocusNewUnit();

        WalkableVisualizer.ForceUpdate();

        battle.PhaseController.PlayerPhase.IsControlDisabled = false;

        UpdateInputCategory();
    }

    /// <summary>
    /// Snaps the cursor onto the cop's grid cell; a null cop is ignored.
    /// </summary>
    public void MoveCursorToCop(Cop cop)
    {
        if (cop == null) { return; }

        SelectedCell = battle.grid.GetCellBy2DCoords(cop.GridX, cop.GridY);
        selectedCellPosition = cop.GridWorldPosition3D;
        CellCursor.Show(SelectedCell.PositionWorldSpace3D, selectedCellPosition);
    }
    #endregion

    #region Input Stuff
    /// <summary>
    /// False while a modal UI is up, while a mouse user's cursor is off the map, during a camera
    /// zoom, or while an object pin is open. Any frame where it is false sets disabledInputFrames.
    /// </summary>
    private bool CanShowCursor
    {
        get
        {
            return !battle.TacticsUI.ModalUIVisible &&
                (InputManager.UsingGamepad || battle.TacticsUI.CursorOnMap) &&
                !battle.CameraController.IsDoingZoom &&
                !battle.TacticsUI.ObjectPinManager.AnyPinOpen;
        }
    }

    /// <summary>
    /// True only when a cop is selected and is neither moving nor running an action.
    /// </summary>
    public bool CanPlayerAct
    {
        get
        {
            var cop = battle.PhaseController.PlayerPhase.SelectedUnit;
            return cop != null && !cop.IsMoving && !cop.IsExecutingAction;
        }
    }

    #region Saving
    /// <summary>
    /// Stores the cursor cell, or the selected unit's grid cell when no cell is selected, so a unit
    /// must be selected in that case. Guardian-outlined enemies are stored by their Index.
    /// </summary>
    public void SaveState(TacticsSaveState state)
    {
        if (SelectedCell == null)
        {
            state.SelectedCellX = battle.PhaseController.PlayerPhase.SelectedUnit.GridX;
            state.SelectedCellY = battle.PhaseController.PlayerPhase.SelectedUnit.GridY;
        }
        else
        {
            state.SelectedCellX = SelectedCell.PositionX;
            state.SelectedCellY = SelectedCell.PositionY;
        }

        state.EnemiesHighlightedByGuardian.Clear();
        foreach (var enemy in EnemiesByGuardian)
        {
            state.EnemiesHighlightedByGuardian.Add(enemy.Index);
        }
    }

    /// <summary>
    /// Clears the current guardian outlines first so the lists are not duplicated, then rebuilds
    /// them from the saved indices. Each index must name an Enemy in Battleground.Objects, since
    /// the cast result is dereferenced. Finally the grid is refreshed for the selected unit and the
    /// controller is reset around the saved cell.
    /// </summary>
    public void LoadFromSavedState(TacticsSaveState state)
    {
        ClearGuardianOutlines();

        foreach (var enemyIndex in state.EnemiesHighlightedByGuardian)
        {
            var enemy = battle.Battleground.Objects[enemyIndex] as Enemy;
            enemyOutlinesAfterGuardian.Add(OutlineEffectManager.SetOutline(enemy.gameObject, null, enemy.OutlineColor));
            EnemiesByGuardian.Add(enemy);
        }

        battle.Battleground.UpdateGridForCharacter(battle.PhaseController.PlayerPhase.SelectedUnit);

        var selectedCell = battle.grid.GetCellBy2DCoords(state.SelectedCellX, state.SelectedCellY);
        ResetForCurrentCop(selectedCell);
    }
    #endregion

    /// <summary>
    /// Path buffer filled by PathFinder.Search in MoveCop. GetEnemyThatWillSeeTheCop and
    /// cop.FollowPath in DoCopMovement read it later, including after the asynchronous guardian
    /// prompt, so it must still hold that search when DoCopMovement runs.
    /// </summary>
    private List<CellData> path = new List<CellData>();

    private void Start()
    {
        // Both markers are sized to one grid cell.
        CellCursor.SetSize(CellData.CellSize);
        SelectedCopCell.SetSize(CellData.CellSize);
        UpdateInputCategory();
    }

    /// <summary>
    /// Per-frame order: time scale, readiness guards, input category, open windows, game end, zoom
    /// toggling, zoom in progress, area modes, unit focus, cop marker, then cursor, path and clicks
    /// while the cop is idle, and finally the cop-switch and sniper keys.
    /// </summary>
    private void Update()
    {
        // Runs before every guard, so the speed-up key works even while input is disabled.
        UpdateSpeed();

        if (InputDisabled || battle == null || !battle.Initialized || !GameManager.GameInitialized || GameLevelManager.IsLoading)
        {
            return;
        }

        if (!battle.GameStarted) { return; }

        UpdateInputCategory();

        if (WindowManager.AnyWindowOpen) { return; }

        // Once the mission has ended, everything is hidden and camera input is disabled on every
        // frame.
        if (battle.Mission.GameEnded)
        {
            battle.CameraController.InputEnabled = false;
            PathVisualizer.HidePath();
            WalkableVisualizer.CanShow = false;
            OutlineEffectManager.ClearAllAutoOutlines();
            CellCursor.Hide();
            SelectedCopCell.Hide();
            return;
        }

        // Blocks the next click frame.
        if (!CanShowCursor)
        {
            disabledInputFrames = 1;
        }

        // The ZoomOut button or the middle mouse button (index 2) toggles zoom, except while a
        // modal UI is visible.
        if (!battle.TacticsUI.ModalUIVisible)
        {
            if (InputManager.GetButtonDown(InputActions.ZoomOut) || InputManager.GetMouseButtonDown(2))
            {
                battle.CameraController.IsZoomedOut = !battle.CameraController.IsZoomedOut;
            }
        }

        if (battle.CameraController.IsZoomedOut && InputManager.GetButtonDown(InputActions.Cancel))
        {
            battle.CameraController.IsZoomedOut = false;
        }

        // While the zoom animation runs, the cursor, path and walkable area stay hidden and the
        // camera stops keeping any target in view.
        if (battle.CameraController.IsDoingZoom)
        {
            PathVisualizer.HidePath();
            CellCursor.Hide();
            WalkableVisualizer.CanShow = false;
            battle.CameraController.ResetKeepInViewTarget();
            return;
        }

        // Camera input only works during the player phase with no modal UI.
        battle.CameraController.InputEnabled = battle.PhaseController.PlayerPhase.IsActive && !battle.TacticsUI.ModalUIVisible;

        // An active area mode, including sniper control, takes over the rest of the frame.
        if (UpdateAreaActions()) { return; }

        WalkableVisualizer.CanShow = !battle.TacticsUI.Banner.IsVisible;

        // Runs before the null check below, so losing the selected unit clears the cursor and
        // highlights here first.
        FocusNewUnit();

        //Check if we have any selected unit
        if (battle.PhaseController.PlayerPhase.SelectedUnit == null || battle.PhaseController.PlayerPhase.IsPrepairing || battle.PhaseController.PlayerPhase.SelectedUnit.IsInSafeZone)
        {
            // No unit, preparation, or a unit in the safe zone: nothing on the map can be
            // targeted.
            PathVisualizer.HidePath();
            CellCursor.Hide();
            SelectedCopCell.Hide();
            return;
        }

        var selectedCop = battle.PhaseController.PlayerPhase.SelectedUnit;

        // While walking, the marker follows the cop's live transform and the path visualizer is
        // updated with that position instead of the grid cell.
        if (selectedCop.IsMoving)
        {
            SelectedCopCell.Show(selectedCop.transform.position, selectedCop.CopWatchingThisUnit != null);
            PathVisualizer.UpdatePath(selectedCop.transform.position);
        }
        else
        {
            SelectedCopCell.Show(selectedCop.GridWorldPosition3D, selectedCop.CopWatchingThisUnit != null);
        }

        //Check if we are doing stuff, like walking, or doing a sniper shot
        if (!selectedCop.IsMoving && !selectedCop.IsExecutingAction)
        {
            // The cursor is moved first, so the cursor, path and click handling below all see this
            // frame's cell.
            UpdateSelectedCell();

            // Update Cursor
            if (SelectedCell == null || !CanShowCursor) { CellCursor.Hide(); }
            else if (!selectedCop.IsExecutingAction && !selectedCop.IsMoving) { CellCursor.Show(SelectedCell.PositionWorldSpace3D, SelectedCellPosition); }

            //Update path
            if (SelectedCell == null || !selectedCop.CanMove || !CanShowCursor) { PathVisualizer.HidePath(); }
            else if (!selectedCop.IsExecutingAction && !selectedCop.IsMoving) { PathVisualizer.ShowPathTo(SelectedCell); }

            // Runs on every idle frame, so a tutorial step keeps forcing its cop to be selected.
            SelectTutorialCop();

            //Update cell interaction/inputs
            DoCellInteraction();
        }
        else { disabledInputFrames = 1; }

        //Only check cop change when we have free movement
        if (!selectedCop.IsMoving && !selectedCop.IsExecutingAction && CanShowCursor && tutorialAction == null)
        {
            // Sniper and cop-switch keys are ignored while a tutorial action is active.
            DoInputHandling();
        }

    }

    /// <summary>
    /// Sets the time scale to 3 while SpeedUp is held and to 1 otherwise. This overwrites any other
    /// Time.timeScale value on every frame.
    /// </summary>
    private void UpdateSpeed()
    {
        if (InputManager.GetButton(InputActions.SpeedUp))
        {
            Time.timeScale = 3f;
        }
        else { Time.timeScale = 1f; }
    }

    /// <summary>
    /// Picks the input map in priority order: a fullscreen message or the debug overlay forces
    /// Default; an open tutorial message keeps Tactics even over modal UI; otherwise Tactics is
    /// used only when no modal UI or pin is open.
    /// </summary>
    private void UpdateInputCategory()
    {
        if (ScreenFade.FullscreenMessageVisible || DebugOverlay.IsVisible)
        {
            InputManager.CurrentMapCategory = InputMapCategories.Default;
        }
        else if (TutorialMessageWindow.AnyIsOpen)
        {
            InputManager.CurrentMapCategory = InputMapCategories.Tactics;
        }
        else if (!battle.TacticsUI.ModalUIVisible && !battle.TacticsUI.ObjectPinManager.AnyPinOpen)
        {
            InputManager.CurrentMapCategory = InputMapCategories.Tactics;
        }
        else
        {
            InputManager.CurrentMapCategory = InputMapCategories.Default;
        }
    }

    #region Cell Selection
    private void UpdateSelectedCell()
    {
        // When the player cannot aim, the unit overlay is hidden and SelectedCell keeps its last
        // value.
        if (!CanShowCursor || !CanPlayerAct || battle.CameraController.IsPanning)
        {
            battle.TacticsUI.UnitOverlayInfo.Hide();
            return;
        }

        // Mouse use, or the gamepad camera stick pushed past 0.1, releases the camera from
        // following the cursor. Sniper control keeps its own target.
        if (!InputManager.UsingGamepad || battle.CameraController.GamepadInput.magnitude > 0.1f)
        {
            if (!SniperControl.IsControlling)
            {
                battle.CameraController.ResetKeepInViewTarget();
            }
        }

        var selectedCop = battle.PhaseController.PlayerPhase.SelectedUnit;

        if (InputManager.UsingGamepad)
        {
            // The first gamepad frame starts the cursor on the selected cop's cell.
            if (SelectedCell == null)
            {
                SelectedCell = battle.grid.GetCellBy2DCoords(selectedCop.GridX, selectedCop.GridY);
                selectedCellPosition = SelectedCell.PositionWorldSpace3D;
            }

            Vector2 direction = new Vector2(InputManager.GetAxisRaw(InputActions.GridHorizontal), InputManager.GetAxisRaw(InputActions.GridVertical));
            MoveSelectedCell(direction);
        }
        else
        {
            // The mouse picks a cell by ray casting, and selectedCellPosition receives the hit
            // point.
            SelectedCell = GetCellUnderMouseCursor(0, out selectedCellPosition);
        }

        //Select popup object pins
        if (InputManager.CurrentDevice != InputDevices.MouseAndKeyboard)
        {
            battle.TacticsUI.ObjectPinManager.SelectPinUnderCursor(selectedCellPosition);
        }

        highlightedObject = InteractiveObjects.HighlightObjectOnCursor(SelectedCell);
    }

    public Vector3 SelectedCellPosition { get { return selectedCellPosition; } }

    /// <summary>
    /// Moves the gamepad cursor through world space and re-derives SelectedCell from the new
    /// position.
    /// </summary>
    private void MoveSelectedCell(Vector2 direction)
    {
        if (direction.magnitude > 0.1f)
        {
            // Acceleration applies only while the stick is past 0.1. For example, at dt 0.02 the
            // speed rises by 0.3 per frame from 5 toward 20.
            cellMovementSpeed += cellMovementAcceleration * Time.deltaTime;
            cellMovementSpeed = Mathf.Clamp(cellMovementSpeed, cellMovementMinSpeed, cellMovementMaxSpeed);
        }
        else
        {
            cellMovementSpeed = cellMovementMinSpeed;
        }

        //Move it in world space
        Vector3 dir = battle.CameraController.GameCamera.transform.up * direction.y + battle.CameraController.GameCamera.transform.right * direction.x;
        dir.y = 0;
        dir.Normalize();
        // For example, at speed 5 and dt 0.02 the cursor moves 0.1 units per frame.
        selectedCellPosition.x += dir.x * Time.deltaTime * cellMovementSpeed;
        selectedCellPosition.z += dir.z * Time.deltaTime * cellMovementSpeed;

        //Check if we are still in bounds
        battle.CameraController.ClampPositionToCameraLimits(ref selectedCellPosition.x, ref selectedCellPosition.z);

        //Update actual y position and cell selection
        CellData newSelectedCell = battle.grid.GetCellByWorldCoords(SelectedCellPosition);
        // Off the grid, SelectedCell keeps the last valid cell while the free position still
        // moves.
        if (newSelectedCell != null)
        {
            SelectedCell = newSelectedCell;
            // The cursor height follows the cell surface, such as slopes or stairs, at the exact
            // x/z position.
            selectedCellPosition.y = newSelectedCell.GetExactHeight(selectedCellPosition.x, selectedCellPosition.z);
        }

        if (InputManager.UsingGamepad && SelectedCell != null)
        {
            // When only the cursor stick moves, the camera follows the cursor; once the camera
            // stick is used, that follow is released below.
            if (battle.CameraController.GamepadInput.magnitude < 0.1f && direction.magnitude > 0.1f)
            {
                battle.CameraController.KeepInView(CellCursor.transform);
                return;
            }
        }

        if (!InputManager.UsingGamepad || battle.CameraController.GamepadInput.magnitude > 0.1f)
        {
            battle.CameraController.ResetKeepInViewTarget();
        }
    }
    #endregion

    #region Cell Interaction
    /// <summary>
    /// Acts on a press for the current cell. The order of checks is: visible highlighted object
    /// (not a bomb), covered civilian, unhighlighted cop in the cell, walkable cell, refusal. A
    /// visible highlighted object that matches none of its inner cases ends with no action and no
    /// callout.
    /// </summary>
    private void DoCellInteraction()
    {
        if (SelectedCell == null)
        {
            return;
        }

        // Blocked frames also arm the one-frame skip.
        if (!CanShowCursor || !CanPlayerAct)
        {
            disabledInputFrames = 1;
            return;
        }

        // Example: a modal UI closes on frame N, which leaves the counter at 1. Frame N+1
        // decrements it to 0 and returns, and frame N+2 is the first frame that accepts a press.
        if (disabledInputFrames > 0)
        {
            disabledInputFrames--;
            return;
        }

        var selectedCop = battle.PhaseController.PlayerPhase.SelectedUnit;

        if (selectedCop == null || selectedCop.IsMoving || selectedCop.IsExecutingAction)
        {
            return;
        }

        //Wait for close enough input
        if (!ActionButtonPressed())
        {
            return;
        }

        // During a tutorial, only the scripted cell is accepted, and the cop is limited to the
        // scripted action type.
        if (tutorialAction != null)
        {
            if (SelectedCell.PositionX != tutorialAction.X || SelectedCell.PositionY != tutorialAction.Y)
            {
                TacticsCallOuts.Refuse(selectedCop);
                return;
            }

            selectedCop.SetTutorialAction(tutorialAction.AllowedAction);
        }

        OutlineEffectManager.ClearAllAutoOutlines();
        battle.TacticsUI.UnitOverlayInfo.Hide();
        // A fake tutorial execution is passed on to the radial menu.
        var fake = tutorialAction != null && tutorialAction.FakeExecution;

        var tacticsObject = highlightedObject;

        if (tacticsObject != null && tacticsObject.IsVisible && !(tacticsObject is TacticsBomb))
        {
            // An object the unit may stand on is treated as a move target, not an interaction.
            if (tacticsObject.CanUnitStopOnCell == true)
            {
                MoveCop(selectedCop, SelectedCell.PositionX, SelectedCell.PositionY);
                return;
            }
            else if (tacticsObject is Enemy && !selectedCop.IsCarrying)
            {
                var enemy = tacticsObject as Enemy;

                // A lookout enemy can only be targeted once RemainingFreezeTurns is 0; other
                // enemies have no such limit. A cop that is carrying skips this branch.
                if (!enemy.IsLookoutGuy || enemy.RemainingFreezeTurns == 0)
                {
                    // The menu opens only if the cop can shoot this enemy within its current
                    // interaction range; otherwise the click does nothing.
                    if (battle.Battleground.CanShoot(selectedCop, tacticsObject as Enemy, selectedCop.CurrentInteractionRange, false))
                    {
                        // The camera centres on the target, offset so it lines up with the radial
                        // menu's centre.
                        battle.CameraController.SetTarget(tacticsObject.transform, -battle.TacticsUI.RadialMenu.CenterOffset);

                        var actions = selectedCop.GetActions(tacticsObject);
                        // Default input is used while the menu is open. One callback restores the
                        // category; both completion callbacks run OnActionFinished, and the last
                        // one also signals the tutorial as done.
                        InputManager.CurrentMapCategory = InputMapCategories.Default;
                        WalkableVisualizer.CanShow = false;
                        battle.TacticsUI.RadialMenu.Show(
                            actions,
                            null,
                            () =>
                            {
                                UpdateInputCategory();
                            },
                            () =>
                            {
                                OnActionFinished(selectedCop);
                            },
                            () => { tutorialActionStartCallback?.Invoke(); },
                            () =>
                            {
                                OnActionFinished(selectedCop);
                                tutorialActionDoneCallback?.Invoke();
                            },
                            fake);
                        return;
                    }
                }
            }
            else if (tacticsObject is Cop)
            {
                // Clicking the selected cop opens its self-targeted action menu.
                if (tacticsObject == battle.PhaseController.PlayerPhase.SelectedUnit)
                {
                    battle.CameraController.SetTarget(tacticsObject.transform, -battle.TacticsUI.RadialMenu.CenterOffset);

                    var actions = selectedCop.GetActions(tacticsObject);
                    InputManager.CurrentMapCategory = InputMapCategories.Default;
                    WalkableVisualizer.CanShow = false;
                    battle.TacticsUI.RadialMenu.Show(
                        actions,
                        null,
                        () =>
                        {
                            UpdateInputCategory();
                        },
                        () =>
                        {
                            OnActionFinished(selectedCop);
                        },
                        () => { tutorialActionStartCallback?.Invoke(); },
                        () =>
                        {
                            OnActionFinished(selectedCop);
                            tutorialActionDoneCallback?.Invoke();
                        },
                        fake);
                    return;
                }
                else if (!(tacticsObject as Cop).IsDead && (tacticsObject as Cop).HasActionPoints && (tacticsObject as Cop).Injury != InjuryBodyParts.Torso && (tacticsObject as Cop).RemainingStunnedTurns == 0)
                {
                    battle.PhaseController.PlayerPhase.SelectUnit(tacticsObject as Cop);
                    return;
                }
            }
        }
        else if (tacticsObject is Civilian && (tacticsObject as Civilian).IsCovered)
        {
            //Recover cover civilians
            InputManager.CurrentMapCategory = InputMapCategories.Default;
            // This case is reached only when the first branch was skipped. The actions come from
            // the cell rather than from the object.
            WalkableVisualizer.CanShow = false;
            var actions = selectedCop.GetActions(SelectedCell);
            battle.TacticsUI.RadialMenu.Show(
                actions,
                null,
                () =>
                {
                    UpdateInputCategory();
                },
                () =>
                {
                    OnActionFinished(selectedCop);
                },
                () => { tutorialActionStartCallback?.Invoke(); },
                () =>
                {
                    OnActionFinished(selectedCop);
                    tutorialActionDoneCallback?.Invoke();
                },
                fake);
            return;
        }
        else if (SelectedCell != null && battle.Battleground.GetObjectInCell(SelectedCell.PositionX, SelectedCell.PositionY) is Cop)
        {
            //Switch to clicked cop
            var cop = battle.Battleground.GetObjectInCell(SelectedCell.PositionX, SelectedCell.PositionY) as Cop;
            // A cop in the cell that was not highlighted is only shown in the bottom panel, not
            // selected.
            battle.TacticsUI.BottomPanel.ShowOtherCop(cop);
            return;
        }
        else if (battle.Battleground.CanUnitStopOnCell(SelectedCell.PositionX, SelectedCell.PositionY))
        {
            //Move if no object highlighted and cell walkable
            tutorialActionStartCallback?.Invoke();
            // The tutorial start callback has already fired before the move.
            MoveCop(selectedCop, SelectedCell.PositionX, SelectedCell.PositionY);
            return;
        }
        else
        {
            //Can't do anything on that spot
            TacticsCallOuts.Refuse(selectedCop);
        }

    }

    /// <summary>
    /// Runs a chosen action and calls OnActionFinished when it completes. During a tutorial, a
    /// different action type only refreshes the highlights and is ignored. A fake execution fires
    /// the start and done callbacks without running the action. A real one also clears the cop's
    /// OverrideActionChance afterwards.
    /// </summary>
    public void ExecuteAction(TacticsAction action, bool doCallout = true)
    {
        if (tutorialAction != null)
        {
            if (tutorialAction.AllowedAction != action.ActionType)
            {
                InteractiveObjects.UpdateForCop(action.Cop, false);
                //Do nothing if it's not the right action
                return;
            }

            // Called without a null check, so a tutorial action needs a start callback.
            tutorialActionStartCallback();

            if (tutorialAction.FakeExecution)
            {
                tutorialActionDoneCallback();
                return;
            }

            WalkableVisualizer.CanShow = false;
            action.Execute(() =>
            {
                tutorialActionDoneCallback();
                OnActionFinished(action.Cop);
                action.Cop.OverrideActionChance = null;
            }, doCallout);
            return;
        }

        WalkableVisualizer.CanShow = false;
        action.Execute(() =>
        {
            OnActionFinished(action.Cop);
        }, doCallout);

    }

    /// <summary>
    /// Restores the map after an action unless a cutscene is playing or the game has ended.
    /// Highlights are rebuilt only if the cop still has action points and are cleared otherwise.
    /// The mission state is always checked, and the guardian outlines of now-visible enemies are
    /// dropped.
    /// </summary>
    private void OnActionFinished(Cop cop)
    {
        if (!BaseTacticsCutscene.Playing && !battle.Mission.GameEnded)
        {
            WalkableVisualizer.CanShow = true;
            battle.CameraController.ResetTarget();

            if (cop.ActionPoints > 0)
            {
                battle.Battleground.UpdateGridForCharacter(cop);
                InteractiveObjects.UpdateForCop(cop, true);
                battle.TacticsUI.BottomPanel.SmallPanel.ForceUpdate();
            }
            else
            {
                InteractiveObjects.ClearAllOutlines();
            }
        }
        else
        {
            InteractiveObjects.ClearAllOutlines();
        }

        battle.Mission.CheckMissionState();
        ClearGuardianOutlineForVisibleEnemies();
    }

    /// <summary>
    /// Gamepad uses Submit; mouse uses the UI's click check.
    /// </summary>
    private bool ActionButtonPressed()
    {
        if (InputManager.UsingGamepad)
        {
            return InputManager.GetButtonDown(InputActions.Submit);
        }
        else // mouse
        {
            return battle.TacticsUI.CheckMouseClick();
        }
    }

    /// <summary>
    /// Tests horizontal planes from the highest down: the balcony level (8.62), raised pads (0.7),
    /// stairs (0.35), then ground, each shifted by yOffset. A plane wins only when its hit lands on
    /// a cell of that height. So a ray that crosses a balcony cell's plane picks the balcony, even
    /// if it continues on to a ground cell behind it.
    /// </summary>
    public CellData GetCellUnderMouseCursor(float yOffset, out Vector3 hitPosition)
    {
        var mousePos = Input.mousePosition;
        var ray = battle.CameraController.GameCamera.ScreenPointToRay(mousePos);

        //Check first ontop of balconies
        Plane plane = new Plane(Vector3.up, new Vector3(0, 8.62f + yOffset, 0));
        float rayDistance;
        plane.Raycast(ray, out rayDistance);

        hitPosition = ray.GetPoint(rayDistance);

        var cell = battle.grid.GetCellByWorldCoords(hitPosition);
        // Example: the ray meets the balcony-level plane above a ground cell. That cell's height
        // is not Balcony, so the next, lower plane is tried.
        if (cell != null && cell.Height == CellHeights.Balcony)
        {
            hitPosition.y = cell.GetExactHeight(hitPosition.x, hitPosition.z) + yOffset;
            return cell;
        }

        //Rasied pad next
        plane = new Plane(Vector3.up, new Vector3(0, 0.7f + yOffset, 0));
        plane.Raycast(ray, out rayDistance);

        hitPosition = ray.GetPoint(rayDistance);

        cell = battle.grid.GetCellByWorldCoords(hitPosition);
        if (cell != null && cell.Height == CellHeights.Raised)
        {
            hitPosition.y = cell.GetExactHeight(hitPosition.x, hitPosition.z) + yOffset;
            return cell;
        }

        //Stairs
        plane = new Plane(Vector3.up, new Vector3(0, 0.35f + yOffset, 0));
        plane.Raycast(ray, out rayDistance);

        hitPosition = ray.GetPoint(rayDistance);

        cell = battle.grid.GetCellByWorldCoords(hitPosition);
        if (cell != null && cell.Height == CellHeights.Stairs)
        {
            hitPosition.y = cell.GetExactHeight(hitPosition.x, hitPosition.z) + yOffset;
            return cell;
        }

        //Ground level
        plane = new Plane(Vector3.up, new Vector3(0, yOffset, 0));
        plane.Raycast(ray, out rayDistance);

        hitPosition = ray.GetPoint(rayDistance);

        cell = battle.grid.GetCellByWorldCoords(hitPosition);

        if (cell != null)
        {
            // hitPosition.y is flattened to yOffset only when a cell was found.
            hitPosition.y = yOffset;
        }

        return cell;
    }
    #endregion
    #region Focus New Unit
    /// <summary>
    /// Moves the camera and cursor onto the selected cop when the selection or the tutorial step
    /// changes, and clears the cursor when no cop is selected.
    /// </summary>
    private void FocusNewUnit()
    {
        var selectedCop = battle.PhaseController.PlayerPhase.SelectedUnit;
        if (selectedCop == previousUnit)
        {
            // With the same unit, it refocuses only if the tutorial step changed and the cop can
            // act right now.
            if (previousTutorial == tutorialAction || selectedCop == null || !selectedCop.CanExecuteActions || selectedCop.IsExecutingAction)
            {
                return;
            }
        }

        // Returns before the bookkeeping, so the focus is retried once the sniper tutorial's
        // camera move ends.
        if (startingSniperTutorial)
        {
            return;
        }

        var changed = previousUnit != selectedCop;
        previousUnit = selectedCop;
        previousTutorial = tutorialAction;

        if (selectedCop != null)
        {
            if (!firstTime)
            {
                // No camera move on the very first focus.
                battle.CameraController.SetTarget(selectedCop.transform, tutorialObject, .9f, -battle.TacticsUI.RadialMenu.CenterOffset, true, null, 0.3f);
            }
            SelectedCell = battle.Battleground.Grid.GetCellBy2DCoords(selectedCop.GridX, selectedCop.GridY);
            selectedCellPosition = SelectedCell.PositionWorldSpace3D;
            CellCursor.Show(SelectedCell.PositionWorldSpace3D, SelectedCell.PositionWorldSpace3D);

            // Highlights are rebuilt only for a newly selected unit, not for a tutorial change on
            // the same unit.
            if (changed)
            {
                InteractiveObjects.UpdateForCop(selectedCop);
            }

            // Makes a secret save only in the intro tutorial, from turn 10 on, with no tutorial
            // action running, no tactics save slots and no existing secret save.
            if (GameManager.State.Tactics.Location == RiptonMapLocations.TutorialIntro && tutorialAction == null && battle.PhaseController.TurnNumber >= 10 && GameSaveManager.GameSave.TacticsSlots.Count == 0 && GameManager.State.Tactics.SecretSave == null)
            {
                TacticsStateManager.MakeASecretSave();
            }

            ClearGuardianOutlineForVisibleEnemies();
        }
        else
        {
            SelectedCell = null;
            CellCursor.Hide();
            InteractiveObjects.Clear();
            battle.TacticsUI.UnitOverlayInfo.Hide();
        }

        firstTime = false;
    }

    #endregion
    #endregion
    #region Area Stuff

    /// <summary>
    /// Flags for each area-selection mode; the Select... methods raise them and the matching
    /// Finish... methods lower them.
    /// </summary>
    public bool IsThrowingGrenade { get; private set; }
    public bool IsChoosingCarryArea { get; private set; }
    public bool IsChoosingMedkitArea { get; private set; }
    public bool IsChoosingTradingArea { get; private set; }
    public bool PickingUp { get; private set; }
    public bool PickingThrowClipTarget { get; private set; }

    /// <summary>
    /// True while any selection mode flag is set.
    /// </summary>
    public bool IsDoingAreaAction { get { return IsThrowingGrenade || IsChoosingCarryArea || IsChoosingMedkitArea || IsChoosingTradingArea || PickingUp || PickingThrowClipTarget; } }

    #region Grenade throwing
    /// <summary>
    /// Ranges kept so UpdateThrowingGrenade can redraw the effect area each frame.
    /// </summary>
    private int throwMinRange;
    private int throwMaxRange;
    private int throwEffectRange;

    private Action<int, int> throwCallback;

    /// <summary>
    /// Enters grenade targeting for the selected unit. The callback later receives the target cell,
    /// or (-1, -1) on cancel or on a press over an invalid area.
    /// </summary>
    public void SelectGrenadeThrowTarget(int minRange, int maxRange, int effectRange, Action<int, int> callback)
    {
        IsThrowingGrenade = true;
        var cop = battle.PhaseController.PlayerPhase.SelectedUnit;

        throwMinRange = minRange;
        throwMaxRange = maxRange;
        throwEffectRange = effectRange;
        throwCallback = callback;
        battle.TacticsUI.ObjectPinManager.ClearAllPins();

        ThrowVisualizer.ShowThrowArea(cop, throwMinRange, throwMaxRange);

        WalkableVisualizer.CanShow = false;
        InteractiveObjects.Clear();
    }
    #endregion
    #region Carry/Medkit

    private Action<int, int> carryCallback;
    private Action<int, int, TacticsObject> tradeCallback;

    /// <summary>
    /// Enters carry target selection. The callback receives the chosen cell or (-1, -1). Diagonal
    /// neighbours are excluded from the mask, and onBalcony is true when the cop's own cell height
    /// is Raised.
    /// </summary>
    public void SelectCarryTarget(bool pickingUp, Action<int, int> callback)
    {
        var cop = battle.PhaseController.PlayerPhase.SelectedUnit;
        IsChoosingCarryArea = true;
        PickingUp = pickingUp;
        carryCallback = callback;

        bool onBalcony = battle.grid.GetCellBy2DCoords(cop.GridX, cop.GridY).Height == CellHeights.Raised;
        bool[,] surroundedCellHeights = GetSurroundedCellHeights(cop, false);
        battle.TacticsUI.ObjectPinManager.ClearAllPins();

        CarryVisualizer.Show(cop.GridX, cop.GridY, onBalcony, surroundedCellHeights);

        WalkableVisualizer.CanShow = false;
        InteractiveObjects.Clear();
    }

    /// <summary>
    /// Like SelectCarryTarget but with diagonal neighbours allowed; the callback also receives the
    /// object in the chosen cell.
    /// </summary>
    public void SelectTradingTarget(Action<int, int, TacticsObject> callback)
    {
        var cop = battle.PhaseController.PlayerPhase.SelectedUnit;
        IsChoosingTradingArea = true;
        tradeCallback = callback;

        bool onBalcony = battle.grid.GetCellBy2DCoords(cop.GridX, cop.GridY).Height == CellHeights.Raised;
        bool[,] surroundedCellHeights = GetSurroundedCellHeights(cop);
        battle.TacticsUI.ObjectPinManager.ClearAllPins();

        TradingVisualizer.Show(cop.GridX, cop.GridY, onBalcony, surroundedCellHeights);

        WalkableVisualizer.CanShow = false;
        InteractiveObjects.Clear();
    }

    #endregion

    #region Sniper Bullet
    private Action<TacticsUnit> throwClipCallback;

    /// <summary>
    /// Enters clip target selection with no area overlay. The callback receives the target unit, or
    /// null.
    /// </summary>
    public void SelectThrowClipTarget(Action<TacticsUnit> callback)
    {
        PickingThrowClipTarget = true;
        throwClipCallback = callback;
        battle.TacticsUI.ObjectPinManager.ClearAllPins();

        WalkableVisualizer.CanShow = false;
        InteractiveObjects.Clear();

    }
    #endregion
    #region Helpers
    /// <summary>
    /// Returns a 3x3 mask indexed [x, y] with the unit's cell at [1, 1]. An entry is true when that
    /// neighbour exists and has the same height as the unit's cell.
    /// </summary>
    private bool[,] GetSurroundedCellHeights(TacticsUnit unit, bool allowDiagonal = true)
    {
        var ownCell = battle.grid.GetCellBy2DCoords(unit.GridX, unit.GridY);

        var ret = new bool[3, 3];
        for (int y = 0; y < 3; y++)
        {
            for (int x = 0; x < 3; x++)
            {
                // Because || binds looser than &&, the mask is either everything or the filtered
                // set. Without diagonals, x != y drops (0,0), (1,1) and (2,2), and the other two
                // tests drop (0,2) and (2,0). That leaves only (1,0), (0,1), (2,1) and (1,2), so
                // the centre stays false.
                if (allowDiagonal || x != y && !(x == 0 && y == 2) && !(x == 2 && y == 0))
                {
                    var cell = battle.grid.GetCellBy2DCoords(unit.GridX + x - 1, unit.GridY + y - 1);
                    ret[x, y] = cell == null || cell.Height != ownCell.Height ? false : true;
                }
            }
        }

        return ret;
    }
    #endregion

    /// <summary>
    /// Runs one mode per frame in fixed priority: grenade, carry, trading, sniper (which is only
    /// blocked here), then clip. Returning true tells Update to stop.
    /// </summary>
    private bool UpdateAreaActions()
    {
        if (IsThrowingGrenade)
        {
            UpdateThrowingGrenade();
            return true;
        }
        else if (IsChoosingCarryArea)
        {
            UpdateCarrying();
            return true;
        }
        else if (IsChoosingTradingArea)
        {
            UpdateTrading();
            return true;
        }
        else if (SniperControl.IsControlling)
        {
            return true;
        }
        else if (PickingThrowClipTarget)
        {
            UpdateThrowingClip();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Cancel is triggered by the Cancel button, by any camera zoom, or by interaction with the top
    /// buttons.
    /// </summary>
    public bool ShouldCancelAreaAction
    {
        get
        {
            return InputManager.GetButtonDown(InputActions.Cancel) || battle.CameraController.IsDoingZoom || battle.TacticsUI.InteractingWithTopButtons;
        }
    }

    /// <summary>
    /// A press on a valid effect area finishes with that cell, and a press on an invalid one
    /// finishes with (-1, -1). Off the grid, the cursor and effect area are hidden.
    /// </summary>
    private void UpdateThrowingGrenade()
    {
        if (ShouldCancelAreaAction)
        {
            FinishThrowingGrenade(-1, -1);
            return;
        }

        UpdateSelectedCell();

        if (SelectedCell != null)
        {
            CellCursor.Show(SelectedCell.PositionWorldSpace3D, SelectedCell.PositionWorldSpace3D);

            var cop = battle.PhaseController.PlayerPhase.SelectedUnit;
            ThrowEffectVisualizer.ShowEffectArea(cop, SelectedCell.PositionX, SelectedCell.PositionY, throwMinRange, throwMaxRange, throwEffectRange);

            if (ThrowEffectVisualizer.ValidEffectArea)
            {
                if (ActionButtonPressed())
                {
                    FinishThrowingGrenade(SelectedCell.PositionX, SelectedCell.PositionY);
                    return;
                }
            }
            else if (ActionButtonPressed())
            {
                FinishThrowingGrenade(-1, -1);
                return;
            }
        }
        else
        {
            CellCursor.Hide();
            ThrowEffectVisualizer.HideEffectArea();
        }
    }

    /// <summary>
    /// The cell's object may not be a unit, so target can be null. If CanThrowClipTo rejects it,
    /// the mode ends with null rather than waiting for another press.
    /// </summary>
    private void UpdateThrowingClip()
    {
        if (ShouldCancelAreaAction)
        {
            FinishSelecingThrowClipTarget(null);
            return;
        }

        UpdateSelectedCell();

        if (SelectedCell != null)
        {
            CellCursor.Show(SelectedCell.PositionWorldSpace3D, SelectedCell.PositionWorldSpace3D);
            if (ActionButtonPressed())
            {
                var cop = battle.PhaseController.PlayerPhase.SelectedUnit;
                var target = battle.Battleground.GetObjectInCell(SelectedCell.PositionX, SelectedCell.PositionY) as TacticsUnit;

                if (battle.Battleground.CanThrowClipTo(cop, target))
                {
                    OutlineEffectManager.ClearAllAutoOutlines();
                    battle.TacticsUI.UnitOverlayInfo.Hide();
                    FinishSelecingThrowClipTarget(target);
                    return;
                }
                else
                {
                    FinishSelecingThrowClipTarget(null);
                    return;
                }


            }
        }
        else
        {
            CellCursor.Hide();
        }
    }

    /// <summary>
    /// Unlike grenade and trading, an invalid press here leaves the mode open so another cell can
    /// be chosen.
    /// </summary>
    private void UpdateCarrying()
    {
        if (ShouldCancelAreaAction)
        {
            FinishSelecingCarryingCell(-1, -1);
            return;
        }

        UpdateSelectedCell();

        if (SelectedCell != null)
        {
            CellCursor.Show(SelectedCell.PositionWorldSpace3D, SelectedCell.PositionWorldSpace3D);
            if (ActionButtonPressed())
            {
                var cop = battle.PhaseController.PlayerPhase.SelectedUnit;

                if (PickingUp)
                {
                    if (battle.Battleground.CanPickup(cop.GridX, cop.GridY, SelectedCell.PositionX, SelectedCell.PositionY))
                    {
                        OutlineEffectManager.ClearAllAutoOutlines();
                        battle.TacticsUI.UnitOverlayInfo.Hide();
                        FinishSelecingCarryingCell(SelectedCell.PositionX, SelectedCell.PositionY);
                        return;
                    }
                }
                else if (battle.Battleground.CanPutDown(cop.GridX, cop.GridY, SelectedCell.PositionX, SelectedCell.PositionY))
                {
                    FinishSelecingCarryingCell(SelectedCell.PositionX, SelectedCell.PositionY);
                    return;
                }
            }
        }
        else
        {
            CellCursor.Hide();
            ThrowEffectVisualizer.HideEffectArea();
        }
    }

    /// <summary>
    /// A press on a cell where trading is not allowed ends the mode with (-1, -1).
    /// </summary>
    private void UpdateTrading()
    {
        if (ShouldCancelAreaAction)
        {
            FinishSelecingTradingCell(-1, -1);
            return;
        }

        UpdateSelectedCell();

        if (SelectedCell != null)
        {
            CellCursor.Show(SelectedCell.PositionWorldSpace3D, SelectedCell.PositionWorldSpace3D);
            if (ActionButtonPressed())
            {
                var cop = battle.PhaseController.PlayerPhase.SelectedUnit;

                if (battle.Battleground.CanTrade(cop.GridX, cop.GridY, SelectedCell.PositionX, SelectedCell.PositionY))
                {
                    OutlineEffectManager.ClearAllAutoOutlines();
                    battle.TacticsUI.UnitOverlayInfo.Hide();
                    FinishSelecingTradingCell(SelectedCell.PositionX, SelectedCell.PositionY);
                }
                else
                {
                    FinishSelecingTradingCell(-1, -1);
                }
                return;
            }
        }
        else
        {
            CellCursor.Hide();
        }
    }


    /// <summary>
    /// The callback runs while IsThrowingGrenade is still true, and it is called without ?., so
    /// SelectGrenadeThrowTarget must have stored one. The walkable area stays hidden if a zoom is
    /// in progress.
    /// </summary>
    private void FinishThrowingGrenade(int x, int y)
    {
        ThrowVisualizer.HideThrowArea();
        ThrowEffectVisualizer.HideEffectArea();
        throwCallback.Invoke(x, y);

        throwCallback = null;
        IsThrowingGrenade = false;

        WalkableVisualizer.CanShow = !battle.CameraController.IsDoingZoom;
        InteractiveObjects.UpdateForCop(battle.PhaseController.PlayerPhase.SelectedUnit);
    }

    /// <summary>
    /// Also called from ResetForCurrentCop. With no pending callback, it only hides the overlay and
    /// clears the flag.
    /// </summary>
    private void FinishSelecingCarryingCell(int x, int y)
    {
        CarryVisualizer.Hide();
        carryCallback?.Invoke(x, y);

        carryCallback = null;
        IsChoosingCarryArea = false;

        WalkableVisualizer.CanShow = !battle.CameraController.IsDoingZoom;
        InteractiveObjects.UpdateForCop(battle.PhaseController.PlayerPhase.SelectedUnit);
    }

    private void FinishSelecingTradingCell(int x, int y)
    {
        TradingVisualizer.Hide();
        // The object is looked up at (x, y) even when the mode is cancelled with (-1, -1).
        tradeCallback?.Invoke(x, y, battle.Battleground.GetObjectInCell(x, y));

        tradeCallback = null;
        IsChoosingTradingArea = false;

        WalkableVisualizer.CanShow = !battle.CameraController.IsDoingZoom;
        InteractiveObjects.UpdateForCop(battle.PhaseController.PlayerPhase.SelectedUnit);
    }

    private void FinishSelecingThrowClipTarget(TacticsUnit target)
    {
        throwClipCallback?.Invoke(target);

        throwClipCallback = null;
        PickingThrowClipTarget = false;

        WalkableVisualizer.CanShow = !battle.CameraController.IsDoingZoom;
        InteractiveObjects.UpdateForCop(battle.PhaseController.PlayerPhase.SelectedUnit);
    }
    #endregion


    #region Special Input
    /// <summary>
    /// Sniper control needs a sniper, zero cooldown turns, no tutorial action and no sniper control
    /// already running.
    /// </summary>
    public bool SniperCanBeSelected { get { return GameManager.State.Tactics.HasSniper && battle.PhaseController.SniperCooldownTurns == 0 && tutorialAction == null && !SniperControl.IsControlling; } }

    public static bool NextCopKey
    {
        get
        {
            // On mouse and keyboard the E key also selects the next cop.
            if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard && Input.GetKeyDown(KeyCode.E))
            {
                return true;
            }
            else { return InputManager.GetButtonDown(InputActions.NextCop); }
        }
    }

    public static bool PreviousCopKey
    {
        get
        {
            // Q, or A on AZERTY layouts, selects the previous cop on mouse and keyboard.
            if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard && Input.GetKeyDown(GameSettings.Current.AzertyKeyboard ? KeyCode.A : KeyCode.Q))
            {
                return true;
            }
            else { return InputManager.GetButtonDown(InputActions.PreviousCop); }
        }
    }

    private void DoInputHandling()
    {
        if (SniperCanBeSelected && InputManager.GetButtonDown(InputActions.Sniper))
        {
            SniperControl.StartSniperControl();
        }

        if (NextCopKey)
        {
            SelectNextUnit();
        }
        if (PreviousCopKey)
        {
            SelectPreviousUnit();
        }
    }

    /// <summary>
    /// Walks the unit list forward with wrap-around for at most UnitsCount steps and selects the
    /// first unit that can act. Example: 4 units with index 2 selected checks 3, 0, 1, then 2
    /// itself last. Does nothing when no unit is selected.
    /// </summary>
    private void SelectNextUnit()
    {
        int selectedIndex = battle.PhaseController.PlayerPhase.SelectedUnitIndex;
        if (selectedIndex == -1)
        {
            return;
        }

        var totalCount = battle.PhaseController.PlayerPhase.UnitsCount;
        for (int i = 0; i < totalCount; i++)
        {
            selectedIndex++;
            if (selectedIndex == totalCount)
            {
                selectedIndex = 0;
            }

            TacticsUnit unit = battle.PhaseController.PlayerPhase[selectedIndex];
            if (unit.CanExecuteActions)
            {
                battle.PhaseController.PlayerPhase.SelectUnit(unit as Cop);
                break;
            }
        }
    }

    /// <summary>
    /// Mirror of SelectNextUnit going backward. Example: 4 units with index 2 selected checks 1, 0,
    /// 3, then 2.
    /// </summary>
    private void SelectPreviousUnit()
    {
        int selectedIndex = battle.PhaseController.PlayerPhase.SelectedUnitIndex;
        if (selectedIndex == -1)
        {
            return;
        }

        var totalCount = battle.PhaseController.PlayerPhase.UnitsCount;
        for (int i = 0; i < totalCount; i++)
        {
            selectedIndex--;
            if (selectedIndex < 0)
            {
                selectedIndex = totalCount - 1;
            }

            TacticsUnit unit = battle.PhaseController.PlayerPhase[selectedIndex];
            if (unit.CanExecuteActions)
            {
                battle.PhaseController.PlayerPhase.SelectUnit(unit as Cop);
                break;
            }
        }
    }
    #endregion
    #region Cop Movement
    /// <summary>
    /// Finds a path and walks the cop along it, possibly going through the guardian check first.
    /// </summary>
    void MoveCop(Cop cop, int x, int y)
    {
        if (!cop.CanMove)
        {
            return;
        }

        var sourceCell = battle.Battleground.Grid.GetCellBy2DCoords(cop.GridX, cop.GridY);
        var destCell = battle.Battleground.Grid.GetCellBy2DCoords(x, y);

        // The search is capped at two action points' worth of movement. Example: MaxMoveDistance 6
        // with 3 action points gives 12; with 1 action point it gives 6.
        int maxMoveCost = cop.MaxMoveDistance * Mathf.Min(cop.ActionPoints, 2);

        var pathLength = battle.Battleground.PathFinder.Search(sourceCell, destCell, maxMoveCost, false, path);
        var actionPoints = PathFinder.GetActionPoints(pathLength, cop.MaxMoveDistance);

        // A path length of 0 means no path within the cap, so the cop refuses.
        if (pathLength == 0)
        {
            TacticsCallOuts.Refuse(cop);
            Debug.Log("No path found");
            return;
        }

        battle.TacticsUI.ObjectPinManager.ClearAllPins();
        SoundEffectManager.PlaySound("TacticsChooseDestination");
        TacticsCallOuts.Confirmation(cop);

        // The guardian check runs only when the watching cop is conscious and on the ground, and
        // it is skipped when the moving cop has invisibility.
        if (cop.CopWatchingThisUnit != null && cop.CopWatchingThisUnit.IsConscious && cop.CopWatchingThisUnit.IsActiveOnGround)
        {
            Enemy enemy = GetEnemyThatWillSeeTheCop(cop, path, actionPoints);
            if (enemy != null && !cop.HasInvisibilityBuff)
            {
                // Both flags are set so Update treats the cop as busy and ignores map input during
                // the guardian sequence.
                cop.IsMoving = true;
                cop.IsExecutingAction = true;

                DoGuardianTutorial(() =>
                {
                    DoCopWatch(cop, enemy, canContinue =>
                    {
                        cop.IsMoving = false;
                        cop.IsExecutingAction = false;
                        cop.UpdateBeingWatched();
                        // The move goes ahead only when the player picked option 1 in the guardian
                        // pin.
                        if (canContinue)
                        {
                            DoCopMovement(cop, pathLength);
                        }
                    });
                });
                return;
            }
        }


        DoCopMovement(cop, pathLength);
    }

    /// <summary>
    /// Chains camera moves: to the watcher, the guardian animation, then to the enemy and back to
    /// the cop, and finally a pin asking whether to proceed. The enemy is outlined and remembered
    /// only if no outline is visible on it yet.
    /// </summary>
    private void DoCopWatch(Cop cop, Enemy enemy, Action<bool> canContinue)
    {
        battle.CameraController.SetTarget(cop.CopWatchingThisUnit.transform, Vector2.zero, false, () =>
        {
            cop.CopWatchingThisUnit.DoGuardianAnimation(cop, () =>
            {

                if (enemy.VisibleOutlineCount == 0)
                {
                    enemyOutlinesAfterGuardian.Add(OutlineEffectManager.SetOutline(enemy.gameObject, null, enemy.OutlineColor));
                    EnemiesByGuardian.Add(enemy);
                }

                // The grid and walkable overlay are refreshed while the camera is still away from
                // the cop.
                battle.Battleground.UpdateGridForCharacter(cop);
                WalkableVisualizer.ForceUpdate();

                battle.CameraController.SetTarget(enemy.transform, Vector2.zero, false, () =>
                {
                    battle.CameraController.SetTarget(cop.transform, Vector2.zero, false, () =>
                    {
                        var pin = battle.TacticsUI.ObjectPinManager.AddPin();
                        pin.InitializeGuardian(cop.transform.position, battle.InputManager.ExecutingTutorialAction != null, (option) =>
                        {
                            battle.CameraController.ResetTarget();
                            battle.TacticsUI.ObjectPinManager.HidePin(pin);
                            tutorialActionDoneCallback?.Invoke();
                            canContinue(option == 1);
                        });
                    });
                });




            });
        });
    }

    /// <summary>
    /// Runs the callback at once unless a tutorial action is active; in that case a three-page
    /// tutorial window is shown and the callback runs when it closes.
    /// </summary>
    private void DoGuardianTutorial(Action callback)
    {
        if (battle.InputManager.ExecutingTutorialAction == null)
        {
            callback();
            return;
        }

        BaseWindowSingleton<TutorialWithIconWindow>.Instance.Show(null, new string[] { "TacticsGuardianTutorial1", "TacticsGuardianTutorial2", "TacticsGuardianTutorial3" }, new string[] { "BuddySystemIcon", "RadioIcon", "EyeIcon" }, callback);
    }

    /// <summary>
    /// Created on first use and reused for the cover check at every path cell.
    /// </summary>
    private UnitCover tempCover;

    /// <summary>
    /// Returns the first enemy that would spot the cop somewhere along the path, or null. Only
    /// enemies that are on the ground, conscious and not alarmed are checked.
    /// </summary>
    private Enemy GetEnemyThatWillSeeTheCop(Cop cop, List<CellData> path, int actionPoints)
    {
        // True when the cop keeps action points after this move. Example: 2 action points and a
        // 1-point move give true.
        bool canMoveCloser = (cop.ActionPoints - actionPoints) > 0;
        var nearestPathCell = path[path.Count - 1];

        bool nearStartsInCombat = battle.Mission.Location != RiptonMapLocations.TutorialIntro;

        foreach (Enemy enemy in battle.Battleground.Enemies)
        {
            if (enemy.IsActiveOnGround && enemy.IsConscious && !battle.PhaseController.IsAlarmRaisedFor(enemy))
            {
                // A visible enemy lying within 1.9 cells of the last path cell is ignored when the
                // cop could still act after arriving.
                if (enemy.IsVisible && CellData.DistanceInCells(enemy.GridX, enemy.GridY, nearestPathCell.PositionX, nearestPathCell.PositionY) < 1.9f && canMoveCloser)
                {
                    continue;
                }

                // Starts at index 1, so cell 0 of the path is not tested.
                for (int i = 1; i < path.Count; i++)
                {
                    CellData p = path[i];
                    if (tempCover == null)
                    {
                        tempCover = new UnitCover(null, battle);
                    }

                    // Cover is computed as if the cop stood on this path cell.
                    tempCover.UpdateForPosition(p.PositionX, p.PositionY, Vector3.one, false, cop);
                    Enemy.EnemyVisionAreas objectDistanceInVision = enemy.GetObjectsDistanceInVision(p.PositionX, p.PositionY, tempCover, false, true);
                    if (enemy.IsVisible)
                    {
                        // A visible enemy triggers only in its Near vision area and only outside
                        // the intro tutorial; a non-visible enemy triggers in any area other than
                        // None.
                        if (objectDistanceInVision == Enemy.EnemyVisionAreas.Near && nearStartsInCombat)
                        {
                            return enemy;
                        }
                        else { continue; }
                    }
                    if (objectDistanceInVision != Enemy.EnemyVisionAreas.None)
                    {
                        return enemy;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Sends the cop along path, using action points recomputed from the path length. The cursor is
    /// snapped to SelectedCell's centre. When the walk ends, highlights, camera, tutorial, cover
    /// sound, mission state and loot callouts are updated.
    /// </summary>
    private void DoCopMovement(Cop cop, float pathLength)
    {
        PathVisualizer.DestinationSelected();
        int actionPoints = PathFinder.GetActionPoints(pathLength, cop.MaxMoveDistance);

        battle.CameraController.SetTarget(cop.transform, -battle.TacticsUI.RadialMenu.CenterOffset);

        if (cop.IsCarrying)
        {
            battle.TacticsUI.ObjectPinManager.ClearAllPins();
        }
        selectedCellPosition = SelectedCell.PositionWorldSpace3D;
        CellCursor.Show(SelectedCell.PositionWorldSpace3D, selectedCellPosition);

        PathVisualizer.OnCopStartedMoving(cop);
        cop.FollowPath(path, actionPoints, () =>
        {
            //On Start
        }, () =>
        {
            //On Finished
            cop.UpdateBeingWatched();
            ClearGuardianOutlineForVisibleEnemies();
            PathVisualizer.OnCopFinishedMoving();
            battle.CameraController.ResetTarget();
            // With no action points left, highlights are cleared instead of rebuilt.
            if (cop.ActionPoints > 0)
            {
                InteractiveObjects.UpdateForCop(cop, false);
            }
            else
            {
                InteractiveObjects.ClearAllOutlines();
            }

            tutorialActionDoneCallback?.Invoke();

            if (cop.Cover.IsInCover)
            {
                SoundEffectManager.PlaySound3D("TacticsTakeCover", cop.transform.position, 10);
            }

            battle.Mission.CheckMissionState();

            DoLootCallout(cop);
        });
    }

    /// <summary>
    /// Gives at most one loot callout per move: the first lootable that wants one wins, and loot
    /// boxes are checked only if no lootable did.
    /// </summary>
    private void DoLootCallout(Cop cop)
    {
        foreach (var lootable in battle.Battleground.Lootables)
        {
            if (lootable.ShouldGetACallout)
            {
                lootable.HasBeenSpotted = true;
                TacticsCallOuts.LootSpotted(cop);
                return;
            }
        }

        foreach (var lootBox in battle.Battleground.LootBoxes)
        {
            if (lootBox.ShouldGetACallout)
            {
                lootBox.HasBeenSpotted = true;
                TacticsCallOuts.LootSpotted(cop);
                break;
            }
        }
    }

    /// <summary>
    /// Drops guardian outlines for enemies that are now visible, removing the same index from both
    /// parallel lists.
    /// </summary>
    private void ClearGuardianOutlineForVisibleEnemies()
    {
        for (int i = 0; i < EnemiesByGuardian.Count; i++)
        {
            if (EnemiesByGuardian[i].IsVisible)
            {
                EnemiesByGuardian.RemoveAt(i);
                enemyOutlinesAfterGuardian[i].ClearOutline();
                enemyOutlinesAfterGuardian.RemoveAt(i);
                // Steps back after a removal so the element that shifted into slot i is not
                // skipped. Example: in [A visible, B], A is removed, i goes to -1 and then 0, and
                // B is checked.
                i--;
            }
        }
    }

    /// <summary>
    /// Clears every guardian outline and both lists; it runs whenever the player phase ends.
    /// </summary>
    private void ClearGuardianOutlines()
    {
        foreach (var outline in enemyOutlinesAfterGuardian)
        {
            outline.ClearOutline();
        }
        enemyOutlinesAfterGuardian.Clear();
        EnemiesByGuardian.Clear();
    }
    #endregion
    #region Tutorial
    /// <summary>
    /// Outlines created by the guardian check, index-aligned with EnemiesByGuardian.
    /// </summary>
    private List<OutlineEffect> enemyOutlinesAfterGuardian = new List<OutlineEffect>();

    public TutorialAction ExecutingTutorialAction { get { return tutorialAction; } }

    private TutorialAction tutorialAction;

    private Action tutorialActionStartCallback;
    private Action tutorialActionDoneCallback;
    private Transform tutorialObject;

    /// <summary>
    /// Activates a tutorial step. The done callback is wrapped so it first ends the player phase
    /// when ForceEndTurn is set; that flag is read from the tutorialAction field when the wrapper
    /// runs. The step's cop is selected at once.
    /// </summary>
    public void SetTutorialAction(TutorialAction action, Transform tutorialObject, Action startCallback, Action doneCallback)
    {
        this.tutorialObject = tutorialObject;
        tutorialAction = action;
        tutorialActionStartCallback = startCallback;

        tutorialActionDoneCallback = () =>
        {
            if (tutorialAction.ForceEndTurn)
            {
                battle.PhaseController.PlayerPhase.EndPhase();
            }


            doneCallback();
        };
        SelectTutorialCop();
    }

    /// <summary>
    /// Also removes the per-cop action restriction from every cop on the battleground.
    /// </summary>
    public void ClearTutorialAction()
    {
        tutorialAction = null;
        tutorialActionStartCallback = null;
        tutorialActionDoneCallback = null;
        tutorialObject = null;

        foreach (var unit in battle.Battleground.Cops)
        {
            (unit as Cop).ClearTutorialAction();
        }
    }

    /// <summary>
    /// A CopIndex of 0 is the sniper step. The camera moves to the tutorial object and sniper
    /// control starts once no window is open; startingSniperTutorial blocks repeat starts and
    /// FocusNewUnit meanwhile. Any other index is 1-based into the player phase's units.
    /// </summary>
    private void SelectTutorialCop()
    {
        if (tutorialAction == null) { return; }

        if (tutorialAction.CopIndex == 0)
        {
            if (!SniperControl.IsControlling)
            {
                if (!startingSniperTutorial)
                {
                    startingSniperTutorial = true;
                    battle.CameraController.SetTarget(tutorialObject, null, 0, -battle.TacticsUI.RadialMenu.CenterOffset, true, () =>
                    {
                        startingSniperTutorial = false;
                        CoroutineScheduler.InvokeWhen(() => { return !WindowManager.AnyWindowOpen; }, () =>
                        {
                            SniperControl.StartSniperControl();
                        });
                    });
                }

                return;
            }
        }
        else
        {
            var currentSelected = battle.PhaseController.PlayerPhase.SelectedUnit;
            var cop = battle.PhaseController.PlayerPhase[tutorialAction.CopIndex - 1] as Cop;

            if (currentSelected != cop)
            {
                battle.PhaseController.PlayerPhase.SelectUnit(cop);
            }

            if (battle.PhaseController.PlayerPhase.SelectedUnit != null)
            {
                InteractiveObjects.UpdateForCop(battle.PhaseController.PlayerPhase.SelectedUnit);
            }
        }
    }

    //Sniper
    private bool startingSniperTutorial;
    /// <summary>
    /// During a tutorial, shows the after-sniper message and fires the done callback when it
    /// closes.
    /// </summary>
    public void SniperActionFinished()
    {
        if (tutorialAction != null)
        {
            BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("TacticsAfterSniperTutorial", true), tutorialActionDoneCallback);
        }
    }

    #endregion
}
