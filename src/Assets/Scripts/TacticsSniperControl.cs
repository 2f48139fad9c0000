/*
 * Drives the sniper aiming mode. StartSniperControl takes over the camera with a free-moving
 * target. Update then calls UpdateSniper every frame until FinishSniper ends the mode. Each frame
 * the crosshair moves by stick or mouse, and the cell under it is checked for a shootable enemy.
 * Otherwise the roof above is hidden and an unseen room is highlighted for scouting. The action
 * button either starts SniperShotCoroutine, a hold-to-steady shot on the enemy, or pinpoints the
 * highlighted room and reveals it until the phase ends. The fields sniperRoomId, sniperRoof,
 * currentEnemyTarget and finishing are shared between these coroutines and must be restored by
 * FinishSniper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TacticsSniperControl : MonoBehaviour
{
    [SerializeField]
    private GridCursor CellCursor;

    /// <summary>
    /// Invisible transform the camera keeps in view while aiming; created on first use and reused
    /// on later sniper turns.
    /// </summary>
    private Battle battle;
    private Transform cameraTarget;

    /// <summary>
    /// Camera axes captured at start so gamepad movement follows the screen rather than the grid.
    /// </summary>
    private Vector3 cameraUp;
    private Vector3 cameraRight;

    private OutlineEffect targetOutlineEffect;

    /// <summary>
    /// Roof hidden because the cursor is under it; it is made visible again when the cursor leaves
    /// or sniper mode ends.
    /// </summary>
    private TacticsRoof sniperRoof;
    /// <summary>
    /// Room whose fog is currently highlighted; 0 means no room is highlighted.
    /// </summary>
    private int sniperRoomId;

    /// <summary>
    /// True when the cursor is over a room listed in NoSniperScoutRoomIds; passed to the crosshair
    /// so it can show the spot as not allowed.
    /// </summary>
    private bool unavailable;

    /// <summary>
    /// Set for the length of SniperShotCoroutine so UpdateSniper does not move the aim or take
    /// input during a shot.
    /// </summary>
    private bool sniperIsShooting;
    private float sniperZoom;

    private Enemy currentEnemyTarget;

    private CellData selectedCell;

    /// <summary>
    /// Height of the plane the crosshair moves on; MovementSpeed is in world units per second at
    /// full stick deflection.
    /// </summary>
    private const float groundOffset = 0.75f;
    private const float MovementSpeed = 15f;

    /// <summary>
    /// True from StartSniperControl until the end of FinishSniper.
    /// </summary>
    public bool IsControlling { get; private set; }

    /// <summary>
    /// Only updated while a tutorial action is running; true when the highlighted room is the
    /// tutorial's target room.
    /// </summary>
    public bool CursorOverTutorialRoom { get; private set; }

    /// <summary>
    /// Must be called before StartSniperControl, since every other method reads battle.
    /// </summary>
    public void Initialize(Battle battle)
    {
        this.battle = battle;
    }

    public void StartSniperControl()
    {
        IsControlling = true;

        // The top panel, custom cursor and grid cursor are hidden so only the crosshair shows;
        // FinishSniper restores the panel and cursor.
        battle.TacticsUI.TopPanel.IsVisible = false;
        CustomCursor.FadeOut();
        CellCursor.Hide();

        if (cameraTarget == null)
        {
            GameObject go = new GameObject("Sniper Camera Target");
            cameraTarget = go.transform;
        }

        // Aiming starts at the grid cursor, lowered or raised to the aiming plane.
        Vector3 cellCursor = CellCursor.transform.position;
        cellCursor.y = groundOffset;
        cameraTarget.position = cellCursor;
        // The camera target is cleared first so the camera follows only the sniper target from now
        // on.
        battle.CameraController.ResetTarget();
        battle.CameraController.KeepInView(cameraTarget);

        cameraUp = battle.CameraController.GameCamera.transform.up;
        cameraRight = battle.CameraController.GameCamera.transform.right;
    }

    void Update()
    {
        // While FinishSniper runs, finishing stops input so the exit is not started twice or
        // interrupted.
        if (IsControlling && !finishing)
            UpdateSniper();
    }

    private bool finishing = false;

    void UpdateSniper()
    {
        if (sniperIsShooting)
            return;

        // During a tutorial action, cancel, right mouse, camera zoom and the top buttons cannot
        // leave sniper mode.
        if (battle.InputManager.ExecutingTutorialAction == null)
        {
            if (InputManager.GetButtonDown(InputActions.Cancel) || InputManager.GetMouseButton(1) || battle.CameraController.IsDoingZoom || battle.TacticsUI.InteractingWithTopButtons)
            {
                StartCoroutine(FinishSniper());
                return;
            }
        }

        //Move crosshair
        UpdateCrossHairPosition();

        //Check selected cell
        if (selectedCell == null)
            return;

        // Enemies that are dead, in a safe zone, hidden or unkillable are treated as empty cells.
        BattleGrid grid = battle.Battleground.Grid;

        //Check for enemy
        Enemy enemyTarget = battle.Battleground.GetObjectInCell(selectedCell.PositionX, selectedCell.PositionY) as Enemy;
        if (enemyTarget != null)
        {
            if (enemyTarget.IsDead || enemyTarget.IsInSafeZone || !enemyTarget.IsVisible || !enemyTarget.CanBeKilled)
                enemyTarget = null;
        }

        // An enemy standing in a no-scout room cannot be shot and marks the crosshair as
        // unavailable.
        if (enemyTarget != null)
        {
            int cellIndex = grid.GetCellIndex(enemyTarget.GridX, enemyTarget.GridY);
            int roomId = grid.CellRoomIds[cellIndex];
            if (battle.FogOfWar.NoSniperScoutRoomIds.Contains(roomId))
            {
                enemyTarget = null;
                unavailable = true;
            }
            else
            {
                unavailable = false;
            }
        }

        // Crosshair flags passed here: an enemy is targeted, a room is highlighted, the spot is
        // unavailable, and not in shooting mode.
        battle.TacticsUI.CrossHair.Show(cameraTarget, enemyTarget != null, sniperRoomId != 0, unavailable, false);

        //check outlne
        if (enemyTarget != currentEnemyTarget)
        {
            // The outline is swapped only when the target changes, so it is not rebuilt every
            // frame.
            if (targetOutlineEffect != null)
            {
                targetOutlineEffect.ClearOutline();
                targetOutlineEffect = null;
            }

            if (enemyTarget != null)
            {
                targetOutlineEffect = OutlineEffectManager.SetOutline(enemyTarget.gameObject, null, enemyTarget.OutlineColor, true);
            }

            currentEnemyTarget = enemyTarget;
        }

        if (enemyTarget != null)
        {
            //Reset sniper room highlight
            if (sniperRoomId != 0)
            {
                battle.Battleground.FogOfWar.RestRoomFogOfWar(sniperRoomId);
                sniperRoomId = 0;
            }
        }
        else
        {
            // With no enemy, the roof and room of the cell under the cursor decide what can be
            // scouted.
            int cellIndex = grid.GetCellIndex(selectedCell.PositionX, selectedCell.PositionY);
            int roofIndex = grid.CellRoofAreas[cellIndex];
            TacticsRoof roof = battle.Battleground.GetRoof(roofIndex);
            if (roof != sniperRoof)
            {
                // The previous roof is shown again before another is hidden, so at most one roof
                // is hidden by the sniper.
                if (sniperRoof != null)
                {
                    sniperRoof.SetVisibility(true);
                    sniperRoof = null;
                }
                if (roof != null)
                {
                    // Only a roof that is showing, or the one the path visualizer is looking at,
                    // is hidden and remembered; a roof already hidden for another reason is left
                    // alone.
                    if (roof.IsVisible || roof == battle.InputManager.PathVisualizer.RoofBeingLookedAt)
                    {
                        roof.SetVisibility(false);
                        sniperRoof = roof;
                    }
                }
            }

            //Check for room transition
            int roomId = grid.CellRoomIds[cellIndex];
            // A no-scout room is treated as room 0, so it is never highlighted and cannot be
            // pinpointed.
            if (battle.FogOfWar.NoSniperScoutRoomIds.Contains(roomId))
            {
                roomId = 0;
                unavailable = true;
            }
            else
            {
                unavailable = false;
            }

            // Only rooms not already visible are highlighted; over a visible room sniperRoomId
            // stays 0 and the action button does nothing.
            if (roomId != sniperRoomId)
            {
                //Reset previous room
                if (sniperRoomId != 0)
                {
                    battle.Battleground.FogOfWar.RestRoomFogOfWar(sniperRoomId);
                    sniperRoomId = 0;
                }

                if (roomId != 0 && !battle.Battleground.FogOfWar.IsRoomVisible(roomId))
                {
                    battle.Battleground.FogOfWar.BeginRoomHighlight(roomId);
                    sniperRoomId = roomId;
                }
            }
        }

        //Check tutorial room cursor
        if (battle.InputManager.ExecutingTutorialAction != null)
        {
            // The tutorial action's grid position is turned into a cell index to look up its room.
            int tutorialActionRoomId = battle.grid.GetCellIndex(battle.InputManager.ExecutingTutorialAction.X, battle.InputManager.ExecutingTutorialAction.Y);
            int sniperRoom = battle.grid.CellRoomIds[tutorialActionRoomId];
            CursorOverTutorialRoom = sniperRoomId == sniperRoom;
            // Off the tutorial's room, the shoot and pinpoint check below is skipped for this
            // frame.
            if (!CursorOverTutorialRoom)
                return;
        }

        //Check for shoot
        if (ActionButtonPressed())
        {
            if (enemyTarget != null)
            {
                // The shot coroutine sets sniperIsShooting, which pauses this method until the
                // shot ends.
                StartCoroutine(SniperShotCoroutine(enemyTarget));
            }
            else
            {
                if (sniperRoomId != 0)
                {
                    // Pinpointing a room uses up the sniper action: the crosshair hides and the
                    // camera lets go of the target.
                    battle.TacticsUI.CrossHair.Hide();

                    battle.CameraController.ResetKeepInViewTarget();

                    // OnPhaseEnded removes itself and clears the sniper-visible room, so the
                    // reveal lasts until the current phase ends.
                    battle.PhaseController.OnPhaseEnded += OnPhaseEnded;
                    battle.PhaseController.OnSniperPinPointedRoom();
                    TacticsCallOuts.SniperPinPoint();

                    // The highlight is reset before the room is made sniper-visible; zeroing
                    // sniperRoomId keeps later frames and FinishSniper from resetting the revealed
                    // room.
                    battle.Battleground.FogOfWar.RestRoomFogOfWar(sniperRoomId);
                    battle.Battleground.FogOfWar.SetSniperVisibleRoom(sniperRoomId);
                    sniperRoomId = 0;

                    // The roof is handed to the path visualizer and forgotten here, so
                    // FinishSniper does not make it visible again.
                    battle.InputManager.PathVisualizer.OnSniperScout(sniperRoof);
                    sniperRoof = null;

                    StartCoroutine(FinishSniper());
                }
            }
        }
    }

    /// <summary>
    /// With a gamepad the target moves along the camera axes; for example, full right stick for 0.1
    /// s moves it 1.5 units along cameraRight. With a mouse it jumps to the cell under the cursor.
    /// </summary>
    void UpdateCrossHairPosition()
    {
        Vector3 position = cameraTarget.position;
        if (InputManager.UsingGamepad)
        {
            float horizontal = InputManager.GetAxisRaw(InputActions.GridHorizontal);
            float vertical = InputManager.GetAxisRaw(InputActions.GridVertical);
            position += cameraRight * (horizontal * MovementSpeed * Time.deltaTime);
            position += cameraUp * (vertical * MovementSpeed * Time.deltaTime);
            // cameraUp has a vertical part, so the height is forced back onto the aiming plane.
            position.y = groundOffset;
        }
        else
        {
            battle.InputManager.GetCellUnderMouseCursor(groundOffset, out position);
        }

        selectedCell = battle.grid.GetCellByWorldCoords(position);
        // If stick movement would leave the grid, the previous position is kept, so the gamepad
        // crosshair cannot leave the map.
        if (selectedCell == null && InputManager.UsingGamepad)
        {
            position = cameraTarget.position;
            selectedCell = battle.grid.GetCellByWorldCoords(position);
        }
        cameraTarget.position = position;
    }

    /// <summary>
    /// The shot runs in three phases. First the view zooms in to 0.5 at one unit per second while
    /// the target glides onto the enemy. Then a loop shrinks CrossSize by 0.75 per second while the
    /// button is held and grows it by 2 per second when released, with zoom following as Lerp(1,
    /// 0.5, CrossSize). Finally the view zooms out. Starting from 1, holding takes about 1.33 s to
    /// reach 0 and fire. The cock sound comes after about 0.67 s, when the size passes 0.5.
    /// </summary>
    IEnumerator SniperShotCoroutine(Enemy enemy)
    {
        sniperIsShooting = true;

        battle.CameraController.SetTarget(cameraTarget.transform, Vector2.zero, false, null, 0.5f);

        Coroutine targetCoroutine = StartCoroutine(MoveTargetTowardsEnemy(enemy));

        // The mouse cursor is locked for the whole shot and unlocked at the end of this coroutine.
        Cursor.lockState = CursorLockMode.Locked;
        while (battle.CameraController.SniperZoomLevel < 0.5f)
        {
            battle.TacticsUI.CrossHair.Show(cameraTarget, true, false, false, true);
            battle.CameraController.SniperZoomLevel = battle.CameraController.SniperZoomLevel + Time.deltaTime;
            yield return null;
        }
        battle.CameraController.SniperZoomLevel = 0.5f;

        bool cockPlayed = false;
        bool shot = false;
        while (true)
        {
            // On mouse and keyboard, the left mouse button replaces Submit as the hold input.
            bool isHolding = InputManager.GetButton(InputActions.Submit);
           
            if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard)
            {
                isHolding = InputManager.GetMouseButton(0);
            }

            if (isHolding)
            {
                battle.TacticsUI.CrossHair.Show(cameraTarget, true, false, false, true);
                battle.TacticsUI.CrossHair.CrossSize = battle.TacticsUI.CrossHair.CrossSize - Time.deltaTime * 0.75f;

                if (!cockPlayed && battle.TacticsUI.CrossHair.CrossSize < 0.5f)
                {
                    cockPlayed = true;
                    VibrationManager.PlayVibration(VibrationTypes.SmallHit, false);
                    SoundEffectManager.PlaySound("TacticsSniperCock");
                }
            }
            else
            {
                battle.TacticsUI.CrossHair.Show(cameraTarget, true, false, false, true);
                battle.TacticsUI.CrossHair.CrossSize = battle.TacticsUI.CrossHair.CrossSize + Time.deltaTime * 2;

                if (battle.TacticsUI.CrossHair.CrossSize == 0f)
                {
                    cockPlayed = false;
                }

                // Releasing until the crosshair is fully open cancels the shot without firing.
                if (battle.TacticsUI.CrossHair.CrossSize == 1f)
                    break;
            }

            battle.CameraController.SniperZoomLevel = Mathf.Lerp(1f, 0.5f, battle.TacticsUI.CrossHair.CrossSize);
            // A fully closed crosshair, size 0, fires the shot.
            if (battle.TacticsUI.CrossHair.CrossSize == 0f)
            {
                shot = true;
                break;
            }

            yield return null;
        }

        if (shot)
        {
            VibrationManager.PlayVibration(VibrationTypes.MediumHit, false);

            SoundEffectManager.PlaySound("TacticsSniperShot");

            bool killed = false;
            // The coroutine waits for SniperKill to report back through the delegate before hiding
            // the crosshair and leaving sniper mode.
            battle.PhaseController.SniperKill(enemy, delegate { killed = true; });
            yield return new WaitUntil(() => killed);

            battle.TacticsUI.CrossHair.Hide();

            yield return new WaitForSeconds(0.5f);

            // FinishSniper runs as its own coroutine while this one continues to zoom out below.
            StartCoroutine(FinishSniper());
        }
        else
        {
            // After a cancelled shot the camera again only keeps the target in view, and aiming
            // goes on.
            battle.CameraController.ResetTarget();
            battle.CameraController.KeepInView(cameraTarget);
        }
        while (battle.CameraController.SniperZoomLevel > 0f)
        {
            battle.CameraController.SniperZoomLevel = Mathf.Clamp01(battle.CameraController.SniperZoomLevel - Time.deltaTime);
            yield return null;
        }

        // Stops the glide toward the enemy if it is still running, so it no longer moves
        // cameraTarget once aiming resumes.
        StopCoroutine(targetCoroutine);

        Cursor.lockState = CursorLockMode.None;
        // Clearing this lets UpdateSniper take input again on the next frame.
        sniperIsShooting = false;
        battle.CameraController.SniperZoomLevel = 0f;
    }

    /// <summary>
    /// SmoothDamp with 0.1 s smoothing runs for about one second of frame time, then the target
    /// snaps exactly onto the enemy's aim point.
    /// </summary>
    IEnumerator MoveTargetTowardsEnemy(Enemy enemy)
    {
        Vector3 velocity = Vector3.zero;
        for(float time=0f; time< 1f;time+=Time.deltaTime)
        {
            cameraTarget.position = Vector3.SmoothDamp(cameraTarget.position, enemy.AimTarget.position, ref velocity, 0.1f);
            yield return null;
        }

        cameraTarget.position = enemy.AimTarget.position;
    }

    /// <summary>
    /// Both UpdateSniper and the shot coroutine can start this, so the guard and the finishing flag
    /// make sure the exit runs once.
    /// </summary>
    public IEnumerator FinishSniper()
    {
        if (!IsControlling || finishing)
            yield break;

        finishing = true;

        // The sniper's hidden roof, the enemy outline and the camera targets are restored before
        // zooming out.
        if (sniperRoof != null)
        {
            sniperRoof.SetVisibility(true);
            sniperRoof = null;
        }

        if (targetOutlineEffect != null)
        {
            targetOutlineEffect.ClearOutline();
            targetOutlineEffect = null;
        }
        currentEnemyTarget = null;

        battle.TacticsUI.TopPanel.IsVisible = true;
        battle.CameraController.ResetTarget();
        battle.CameraController.ResetKeepInViewTarget();
        sniperRoomId = 0;

        battle.TacticsUI.CrossHair.Hide();
        while(battle.CameraController.SniperZoomLevel > 0f)
        {
            battle.CameraController.SniperZoomLevel = Mathf.Clamp01(battle.CameraController.SniperZoomLevel - Time.deltaTime);
            yield return null;
        }

        // The extra half-second pause is skipped when the mission has already ended.
        if (!battle.Mission.IsFailed && !battle.Mission.IsSuccessfull)
            yield return new WaitForSeconds(0.5f);

        CustomCursor.FadeIn();

        IsControlling = false;
        finishing = false;

        // The input manager is told only after IsControlling is false, so it sees sniper mode as
        // over.
        battle.InputManager.SniperActionFinished();
    }

    /// <summary>
    /// A gamepad needs a fresh Submit press; the mouse counts the left button as held on any frame
    /// while the cursor is over the map.
    /// </summary>
    bool ActionButtonPressed()
    {
        if (InputManager.UsingGamepad)
        {
            return InputManager.GetButtonDown(InputActions.Submit);
        }
        else
        {
            return battle.TacticsUI.CursorOnMap && Input.GetMouseButton(0);
        }
    }

    /// <summary>
    /// Outlines added by ShowEnemy; they are cleared when the phase ends.
    /// </summary>
    List<OutlineEffect> outlines = new List<OutlineEffect>();

    /// <summary>
    /// Scans the enemy-phase units from index for the first one that is hidden, not arrested, not
    /// dead and standing in roomId. It outlines that unit and moves the camera to it. When the
    /// camera arrives it calls itself with the next index. Once no match remains, it runs callback.
    /// </summary>
    private void ShowEnemy(int index, int roomId, Action callback)
    {
        Enemy enemy = null;
        while(index < this.battle.PhaseController.EnemyPhase.UnitsCount)
        {
            Enemy unit = this.battle.PhaseController.EnemyPhase[index] as Enemy;
            int cellIndex = battle.grid.GetCellIndex(unit.GridX, unit.GridY);
            int roomId2 = this.battle.grid.CellRoomIds[cellIndex];
            if (!unit.IsVisible && !unit.IsArrested && !unit.IsDead && roomId2 == roomId)
            {
                enemy = unit;
                break;
            }
            ++index;
        }
        if (enemy != null)
        {
            outlines.Add(OutlineEffectManager.SetOutline(enemy.gameObject, null, enemy.OutlineColor, true));
            this.battle.CameraController.SetTarget(enemy.transform, Vector2.zero, false, delegate
            {
                ShowEnemy(index + 1, roomId, callback);
                return;
            }, 0f);
        }
        else
        {
            callback();
        }
    }

    void OnPhaseEnded()
    {
        // The handler removes itself, so each pinpoint's cleanup runs once.
        this.battle.PhaseController.OnPhaseEnded -= OnPhaseEnded;
        this.ClearOutlines();
        this.battle.Battleground.FogOfWar.ClearSniperVisibleRoom();
    }

    void ClearOutlines()
    {
        foreach (OutlineEffect o in this.outlines)
        {
            o.ClearOutline();
        }

        this.outlines.Clear();
    }
}
