/*
 * Moves a grid unit along a list of cells with animator-driven walking, running and climbing.
 * FollowPath stores the callbacks and asks a UnitCover for the facing at the last cell, then
 * starts FollowCoroutine. That coroutine splits the path at climbable edges. Flat stretches go
 * through SmoothPath into FollowPathPieceCoroutine and FollowPathSingleMoveCoroutine, which feed a
 * speed to the Animator. OnAnimatorMove then turns the resulting root motion into movement along
 * desiredDirection, so speed and heading are shared state between the coroutines and the animator
 * callback. Climbs run through ClimbWallCoroutine, and turning is delegated to TacticsUnitLookAt.
 * Each pose and animator parameter change is mirrored onto a carried unit when one is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TacticsUnitController : MonoBehaviour
{
    [SerializeField]
    private TacticsUnitLookAt LookAtController = null;

    [SerializeField]
    private Animator Animator = null;

    [SerializeField]
    private float WalkSpeed = 2f;

    [SerializeField]
    private float RunSpeed = 6f;

    [SerializeField]
    private float Acceleration = 8f;

    private TacticsUnit unit;
    private Battle battle;
    private CharacterAnimation animationLibrary;
    /// <summary>
    /// When this returns true for a cell pair, that step is applied instantly (snap position or
    /// rotation) instead of animated.
    /// </summary>
    private Func<CellData, CellData, bool> canMoveFast;
    /// <summary>
    /// Called whenever the unit enters a new cell; any result other than PathActions.Continue halts
    /// the path at that cell.
    /// </summary>
    private Func<CellData, CellData, PathActions> newCellCallback;
    private Func<PathActions> rotationCallback;
    private Action<CellData, PathActions> pathEndCallback;
    /// <summary>
    /// Created lazily and reused only to compute the suggested facing at a path's destination.
    /// </summary>
    private UnitCover tempCover;
    private SmoothPath path = new SmoothPath();
    private Animator carryingUnit;

    private bool isRunning;
    /// <summary>
    /// Remembers running when a path is interrupted, so a later FollowPath with continuing set
    /// resumes at run speed.
    /// </summary>
    private bool wasRunning;

    private CellData currentCell;
    private CellData lastUpdatingCell;
    private PathActions currentAction;
    /// <summary>
    /// While true, OnAnimatorMove redirects root motion along desiredDirection.
    /// </summary>
    private bool moving;

    /// <summary>
    /// Speed captured when deceleration starts; null while accelerating, so the slowdown always
    /// scales from the speed at entry.
    /// </summary>
    private float? speedBeforeStopping;
    private Vector3 desiredDirection;
    private float desiredSpeed;
    /// <summary>
    /// Remaining distance of the current segment, reduced every animator move; reaching 0 ends
    /// FollowPathSingleMoveCoroutine.
    /// </summary>
    private float distanceToGoal;
    private const float StoppingDistance = 0.5f;
    /// <summary>
    /// Slightly above StoppingDistance numerically, this floor keeps the unit creeping forward
    /// until the 0.01 snap in FollowPath.
    /// </summary>
    private const float MinSpeed = 0.51f;
    private static int climbingTagHash = Animator.StringToHash("climbing");

    /// <summary>
    /// Finds or adds the look-at component and picks up the Animator from the same GameObject.
    /// </summary>
    public void Reset()
    {
        LookAtController = GetComponent<TacticsUnitLookAt>();

        if (LookAtController == null)
        {
            LookAtController = gameObject.AddComponent<TacticsUnitLookAt>();
        }
        else
        {
            LookAtController.Reset();
        }

        Animator = GetComponent<Animator>();
    }

    public bool FollowingPath { get; private set; }

    public bool DoingLookAtTarget
    {
        get
        {
            return LookAtController.DoingLookAt;
        }
    }

    public bool Climbing { get; private set; }

    public float DistanceMoved { get; private set; }

    public void Initialize(Battle battle, CharacterAnimation animationLibrary, TacticsUnit unit)
    {
        this.battle = battle;
        this.animationLibrary = animationLibrary;
        this.unit = unit;
        // Movement comes from OnAnimatorMove reading deltaPosition, not from the Animator moving
        // the transform itself.
        this.Animator.applyRootMotion = false;
    }

    /// <summary>
    /// The fast path rotates instantly and calls back synchronously; the slow path calls back
    /// later, once TacticsUnitLookAt reports the turn done.
    /// </summary>
    public void LookAtPosition(Vector3 target, bool rotateFast, bool finishCompletely, Action callback)
    {
        if (rotateFast)
        {
            LookAtController.LookAtFast(target);

            if (callback != null)
            {
                callback();
            }
        }
        else
        {
            LookAtController.LookAt(target, finishCompletely, callback);
        }
    }

    /// <summary>
    /// cells must hold at least two entries, and cells[0] is taken as the current cell. Passing
    /// continuing keeps DistanceMoved and the running state from the interrupted path.
    /// </summary>
    public void FollowPath(
        List<CellData> cells,
        bool shouldRun,
        bool isCop,
        Func<CellData, CellData, bool> canMoveFast,
        Func<CellData, CellData, PathActions> newCellCallback,
        Func<PathActions> rotationCallback,
        Action<CellData, PathActions> pathEndCallback,
        bool continuing)
    {
        this.canMoveFast = canMoveFast;
        this.newCellCallback = newCellCallback;
        this.rotationCallback = rotationCallback;
        this.pathEndCallback = pathEndCallback;

        FollowingPath = true;

        if (continuing)
        {
            if (wasRunning)
            {
                shouldRun = true;
            }
        }
        else
        {
            wasRunning = isRunning = false;
            DistanceMoved = 0f;
        }

        currentAction = PathActions.Continue;

        if (tempCover == null)
        {
            tempCover = new UnitCover(null, battle);
        }

        var lastCell = cells[cells.Count - 1];
        var preLastCell = cells[cells.Count - 2];
        // The last step's horizontal heading is handed to the cover check, whose
        // SuggestedDirection becomes the final facing.
        var destinationDirection = lastCell.PositionWorldSpace3D - preLastCell.PositionWorldSpace3D;
        destinationDirection.y = 0;
        destinationDirection.Normalize();

        tempCover.UpdateForPosition(lastCell.PositionX, lastCell.PositionY, destinationDirection, true, unit);

        SetMoveIndex();

        StartCoroutine(FollowCoroutine(cells, shouldRun, continuing, tempCover.SuggestedDirection));
    }

    public void SetCarryingUnit(Animator carryingUnit)
    {
        this.carryingUnit = carryingUnit;

        if (LookAtController != null)
        {
            LookAtController.SetCarryingUnit(carryingUnit);
        }
    }

    /// <summary>
    /// Drops every pending callback, so pathEndCallback is not invoked for the abandoned path.
    /// </summary>
    public void StopImmediately()
    {
        FollowingPath = false;
        Climbing = false;
        DistanceMoved = 0f;
        canMoveFast = null;
        newCellCallback = null;
        pathEndCallback = null;

        isRunning = false;
        wasRunning = false;
        currentCell = null;
        lastUpdatingCell = null;
        moving = false;
        speedBeforeStopping = null;

        StopAllCoroutines();

        if (LookAtController != null)
        {
            LookAtController.StopImmediately();
        }
    }

    private void OnAnimatorMove()
    {
        // A zero delta means the game is paused, so no motion is applied.
        if (Time.deltaTime == 0f)
        {
            return;
        }

        if (Climbing)
        {
            // Climbing uses the full animated displacement, vertical part included.
            SetPosition(transform.position + Animator.deltaPosition);
        }
        else if (moving)
        {
            // Only the length of the animated step is used; it is re-aimed along desiredDirection
            // and capped at distanceToGoal. Example: distanceToGoal 0.2 and a 0.3 step move 0.2
            // and set distanceToGoal to 0.
            var deltaPosition = Animator.deltaPosition;
            var distanceThisUpdate = deltaPosition.magnitude;

            if (distanceThisUpdate > distanceToGoal)
            {
                distanceThisUpdate = distanceToGoal;
                distanceToGoal = 0f;
            }
            else
            {
                distanceToGoal -= distanceThisUpdate;
            }

            if (distanceThisUpdate > 0f)
            {
                SetPosition(transform.position + desiredDirection * distanceThisUpdate);
            }
        }
    }

    /// <summary>
    /// Each pass finds the next climbable edge from startIndex. With cells 0..5 and a fence between
    /// 3 and 4, the first pass walks 0 to 3. The second pass climbs from 3 to 4. The third pass
    /// finds no edge, gets endIndex 5, walks 4 to 5, and the loop ends.
    /// </summary>
    private IEnumerator FollowCoroutine(List<CellData> cells, bool shouldRun, bool continuing, Vector3 destinationDirection)
    {
        int startIndex = 0;
        int endIndex = 0;

        currentCell = cells[0];
        lastUpdatingCell = null;

        do
        {
            EdgeTypes edge;
            endIndex = GetPathEndOnClimb(cells, startIndex, out edge);
            // endIndex equal to startIndex means the very next step crosses a climbable edge.
            if (endIndex == startIndex)
            {
                var start = cells[startIndex].PositionWorldSpace3D;
                var goal = cells[startIndex + 1].PositionWorldSpace3D;

                PrepareToMoveToNewCell(cells[startIndex + 1]);

                // The fast check here passes the starting cell as both arguments.
                if (canMoveFast(cells[startIndex], cells[startIndex]))
                {
                    LookAtController.LookAtFast(goal);
                }
                else
                {
                    yield return StartCoroutine(LookAtCoroutine(goal));
                }

                if (rotationCallback != null)
                {
                    currentAction = rotationCallback();

                    if (currentAction != PathActions.Continue)
                    {
                        // Saving the running state on every early exit lets a continuing
                        // FollowPath pick up at run speed.
                        wasRunning = isRunning;
                        break;
                    }
                }

                var nextDirection = default(Vector3?);

                // If the climb lands on the last cell, the destination facing applies; otherwise
                // the unit faces the following cell after landing.
                if (startIndex + 1 == cells.Count - 1)
                {
                    nextDirection = destinationDirection;
                }
                else
                {
                    var direction = cells[startIndex + 2].PositionWorldSpace3D - cells[startIndex + 1].PositionWorldSpace3D;
                    direction.y = 0;
                    direction.Normalize();
                    nextDirection = direction;
                }

                yield return StartCoroutine(ClimbWallCoroutine(
                    start,
                    goal,
                    edge,
                    canMoveFast(cells[startIndex], cells[startIndex + 1]),
                    nextDirection));

                var previousCell = currentCell;
                currentCell = cells[startIndex + 1];
                // Climbs skip FollowPathPieceCoroutine, so the new-cell notification is made here.
                currentAction = newCellCallback(previousCell, currentCell);
                if (currentAction != PathActions.Continue)
                {
                    wasRunning = isRunning;
                    break;
                }

                ++startIndex;
            }
            else
            {
                var lookAt = cells[startIndex + 1].PositionWorldSpace3D;

                if (canMoveFast(cells[startIndex], cells[startIndex]))
                {
                    LookAtController.LookAtFast(lookAt);
                }
                else
                {
                    yield return StartCoroutine(LookAtCoroutine(lookAt));
                }

                if (rotationCallback != null)
                {
                    currentAction = rotationCallback();

                    if (currentAction != PathActions.Continue)
                    {
                        wasRunning = isRunning;
                        break;
                    }
                }

                // Fills the reused SmoothPath with the stretch from startIndex to endIndex.
                path.Initialize(cells, 2, startIndex, endIndex);

                isRunning = shouldRun || wasRunning;
                // maxSpeed follows shouldRun alone; FollowPath has already forced it true when
                // continuing after a run.
                float maxSpeed = shouldRun && isRunning ? RunSpeed : WalkSpeed;

                var destinationDir = default(Vector3?);

                // Only the final stretch receives a destination facing to rotate into while
                // stopping.
                if (endIndex == cells.Count - 1)
                {
                    destinationDir = destinationDirection;
                }

                yield return StartCoroutine(FollowPathPieceCoroutine(path, maxSpeed, destinationDir));

                if (currentAction != PathActions.Continue)
                {
                    wasRunning = isRunning;
                    break;
                }

                startIndex = endIndex;
            }
        }
        while (startIndex < (cells.Count - 1) && endIndex < (cells.Count - 1));

        // The closing turn toward the cover direction happens only when the path was completed
        // rather than interrupted.
        if (currentAction == PathActions.Continue)
        {
            var lookAt = transform.position + destinationDirection;
            if (canMoveFast(currentCell, currentCell))
            {
                LookAtController.LookAtFast(lookAt);
            }
            else
            {
                yield return LookAtCoroutine(lookAt);
            }
        }

        FollowingPath = false;

        // The field is cleared before invoking, so a FollowPath started from inside the callback
        // keeps its own callback.
        var pathEndCB = pathEndCallback;
        pathEndCallback = null;
        if (pathEndCB != null)
        {
            pathEndCB(currentCell, currentAction);
        }
    }

    /// <summary>
    /// Waits until the look-at callback fires. Sharp turns (89 degrees or more), running, alerted
    /// enemies and cops use finishCompletely false. Those turns report done within 45 degrees while
    /// TacticsUnitLookAt finishes the rest at constant speed, so movement starts sooner.
    /// </summary>
    private IEnumerator LookAtCoroutine(Vector3 target)
    {
        var angle = LookAtController.GetAngleTowardsTarget(target);
        bool finished = false;
        var finishCompletely = angle < 89f && !isRunning;

        if (unit is Enemy && ((Enemy)unit).IsInAlert)
        {
            finishCompletely = false;
        }

        if (unit is Cop)
        {
            finishCompletely = false;
        }

        LookAtPosition(
            target,
            false,
            finishCompletely,
            () =>
            {
                finished = true;
            });

        while (!finished)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Returns the first index at or after startIndex whose step to the next cell crosses a low or
    /// mid fence, open window or low wall, with edge set to that type. Otherwise it returns the
    /// last index, and edge holds the last edge checked.
    /// </summary>
    private int GetPathEndOnClimb(List<CellData> cells, int startIndex, out EdgeTypes edge)
    {
        edge = EdgeTypes.None;
        var source = cells.Count - 1;

        for (int i = startIndex; i < cells.Count - 1; ++i)
        {
            var currentCell = cells[i];
            var nextCell = cells[i + 1];
            edge = battle.grid.GetEdgeBetweenCells(currentCell.PositionX, currentCell.PositionY, nextCell.PositionX, nextCell.PositionY);
            if (edge == EdgeTypes.LowFence || edge == EdgeTypes.MidFence || edge == EdgeTypes.WindowOpen || edge == EdgeTypes.LowWall)
            {
                source = i;
                break;
            }
        }

        return source;
    }

    /// <summary>
    /// In fast mode this snaps to goal and returns before the DistanceMoved update. Otherwise it
    /// starts the climb animation (the mid-fence variant for MidFence) and waits for a state tagged
    /// climbing. While that state lasts, root motion moves the unit through OnAnimatorMove.
    /// </summary>
    private IEnumerator ClimbWallCoroutine(
        Vector3 start,
        Vector3 goal,
        EdgeTypes edgeType,
        bool moveFast,
        Vector3? destinationDirection)
    {
        if (moveFast)
        {
            SetPosition(goal);
            yield break;
        }

        SetPosition(start);

        bool rotationBlend = false;
        bool positionBlend = false;

        animationLibrary.StartClimbing(
            edgeType == EdgeTypes.MidFence,
            () =>
        {
            rotationBlend = true;
        },
            () =>
        {
            positionBlend = true;
        });

        // wait for climbing to start
        while (Animator.GetCurrentAnimatorStateInfo(0).tagHash != climbingTagHash)
        {
            yield return 0;
        }

        Climbing = true;

        // With a facing given, once the animation signals the rotation blend, rotation and later
        // position are eased toward their targets each frame until the climbing state ends.
        if (destinationDirection != null)
        {
            while (!rotationBlend)
            {
                yield return null;
            }

            var destinationRotation = Quaternion.LookRotation(destinationDirection.Value);

            while (Animator.GetCurrentAnimatorStateInfo(0).tagHash == climbingTagHash)
            {
                if (rotationBlend)
                {
                    // At 60 fps the factor is 0.05, so rotation closes about 5% of the remaining
                    // gap per frame.
                    SetRotation(Quaternion.Lerp(transform.rotation, destinationRotation, Time.deltaTime * 3f));
                }

                if (positionBlend)
                {
                    // At 60 fps the factor is 0.5, halving the distance to goal each frame.
                    SetPosition(Vector3.Lerp(transform.position, goal, Time.deltaTime * 30f));
                }

                yield return null;
            }
        }
        else while (Animator.GetCurrentAnimatorStateInfo(0).tagHash == climbingTagHash)
            {
                yield return 0;
            }

        Climbing = false;

        // A climb counts as one cell of travel.
        DistanceMoved += CellData.CellSize;

        yield return null;
    }

    /// <summary>
    /// Walks the smoothed points in order. Each point after the first that maps to a cell makes it
    /// currentCell and runs newCellCallback. A non-Continue result stops the unit on that cell's
    /// centre. canMoveFast for the step then chooses between snapping and an animated segment. The
    /// unit ends exactly on the final point with speed zeroed.
    /// </summary>
    private IEnumerator FollowPathPieceCoroutine(SmoothPath path, float maxSpeed, Vector3? destinationDirection)
    {
        var destination = path[path.Count - 1];
        var start = Vector3.zero;
        var goal = Vector3.zero;
        Vector3? next = null;
        int nodeIndex = 0;
        bool shouldMoveFast = false;

        while (true)
        {
            if (nodeIndex > 0)
            {
                var nextCell = path.GetCellForIndex(nodeIndex);

                if (nextCell != null)
                {
                    var previousCell = currentCell;
                    currentCell = nextCell;
                    currentAction = newCellCallback(previousCell, currentCell);

                    if (currentAction != PathActions.Continue)
                    {
                        wasRunning = isRunning;
                        SetRootMotionSpeed(0f);
                        SetPosition(nextCell.PositionWorldSpace3D);
                        yield break;
                    }

                    shouldMoveFast = canMoveFast(previousCell, currentCell);
                }
            }
            else
            {
                shouldMoveFast = canMoveFast(currentCell, currentCell);
            }

            nodeIndex += 1;

            if (nodeIndex >= path.Count)
            {
                break;
            }

            start = path[nodeIndex - 1];
            goal = path[nodeIndex];

            if (nodeIndex < path.Count - 1)
            {
                next = path[nodeIndex + 1];
            }
            else
            {
                next = null;
            }

            // The cell ahead is prepared once as the unit heads into it; lastUpdatingCell prevents
            // repeat calls across segments within the same cell.
            var lastValidCell = path.GetNextCellForIndex(nodeIndex - 1);

            if (lastValidCell != null && lastValidCell != lastUpdatingCell)
            {
                lastUpdatingCell = lastValidCell;
                PrepareToMoveToNewCell(lastValidCell);
            }

            if (shouldMoveFast)
            {
                SetPosition(goal);

                var newRot = goal - start;
                newRot.y = 0;
                if (newRot != Vector3.zero)
                {
                    newRot.Normalize();
                    SetRotation(Quaternion.LookRotation(newRot));
                }

                DistanceMoved += Vector3.Distance(start, goal);
            }
            else
            {
                yield return StartCoroutine(FollowPathSingleMoveCoroutine(start, goal, next, destinationDirection, maxSpeed));

                DistanceMoved += Vector3.Distance(start, goal);
            }
        }

        SetRootMotionSpeed(0f);
        SetPosition(destination);
    }

    /// <summary>
    /// Aims from the current position rather than start, so drift from earlier segments is
    /// corrected. The loop runs each frame until distanceToGoal reaches 0. On the final segment
    /// with a facing, the unit starts turning toward it within StoppingDistance and stops turning
    /// along the path.
    /// </summary>
    private IEnumerator FollowPathSingleMoveCoroutine(
        Vector3 start,
        Vector3 goal,
        Vector3? next,
        Vector3? destinationDirection,
        float maxSpeed)
    {
        var position = transform.position;
        var desiredVector = goal - position;
        distanceToGoal = desiredVector.magnitude;
        var desiredNormalized = desiredVector / distanceToGoal;
        desiredDirection = desiredNormalized;
        var destinationRotation = Quaternion.identity;
        var willDoDestinationRotation = false;

        if (next == null && destinationDirection != null)
        {
            destinationRotation = Quaternion.LookRotation(destinationDirection.Value);
            willDoDestinationRotation = true;
        }

        moving = true;
        var doingDestinationRotation = false;

        do
        {
            if (willDoDestinationRotation)
            {
                if (!doingDestinationRotation && distanceToGoal <= StoppingDistance)
                {
                    doingDestinationRotation = true;
                }

                if (doingDestinationRotation)
                {
                    SetRotation(Quaternion.Lerp(transform.rotation, destinationRotation, Time.deltaTime * 3f));
                }
            }

            FollowPath(start, goal, next, maxSpeed, !doingDestinationRotation);

            yield return null;
        }
        while (distanceToGoal > 0f);

        moving = false;
    }

    /// <summary>
    /// Accelerates by Acceleration per second up to maxSpeed unless this is the last segment and
    /// within StoppingDistance. There, speed is the captured speed times the remaining fraction,
    /// clamped to MinSpeed and maxSpeed. From 6 at 0.5 away, 0.25 gives 3 and 0.04 gives 0.48,
    /// raised to 0.51. Under 0.01 the unit snaps to goal.
    /// </summary>
    private void FollowPath(Vector3 start, Vector3 goal, Vector3? next, float maxSpeed, bool canRotate)
    {
        if (next != null || distanceToGoal > StoppingDistance)
        {
            speedBeforeStopping = null;

            desiredSpeed += Acceleration * Time.deltaTime;
            if (desiredSpeed > maxSpeed)
            {
                desiredSpeed = maxSpeed;
            }
        }
        else
        {
            if (!speedBeforeStopping.HasValue)
            {
                speedBeforeStopping = desiredSpeed;
            }

            var percentage = distanceToGoal / StoppingDistance;

            desiredSpeed = Mathf.Clamp(speedBeforeStopping.Value * percentage, MinSpeed, maxSpeed);

            if (distanceToGoal < 0.01f)
            {
                distanceToGoal = 0f;
                desiredDirection = Vector3.zero;
                desiredSpeed = 0f;
                SetPosition(goal);
            }
        }

        if (canRotate && distanceToGoal > 0)
        {
            var desiredMoveDir = goal - start;
            desiredMoveDir.y = 0;
            var mag = desiredMoveDir.magnitude;
            if (mag > 0)
            {
                desiredMoveDir /= mag;
                // At 60 fps the factor is about 0.17, so the heading settles within a few frames.
                SetRotation(Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(desiredMoveDir), Time.deltaTime * 10f));
            }
        }

        // The animator turns this speed into root motion, which OnAnimatorMove applies.
        SetRootMotionSpeed(desiredSpeed);
    }

    /// <summary>
    /// For cops only, starts a fog-of-war update at the cell being entered.
    /// </summary>
    private void PrepareToMoveToNewCell(CellData cell)
    {
        var cop = unit as Cop;
        if (cop != null)
        {
            battle.Battleground.FogOfWar.StartUpdatingForCop(cop, cell.PositionX, cell.PositionY, 2, true);
        }
    }

    /// <summary>
    /// Re-applying the current pose copies it onto the carried unit.
    /// </summary>
    public void SyncCarryingUnit()
    {
        SetPosition(transform.position);
        SetRotation(transform.rotation);
    }

    private void SetPosition(Vector3 position)
    {
        transform.position = position;

        if (carryingUnit != null)
        {
            // The carried unit is lifted 0.05 above the carrier's position.
            carryingUnit.transform.position = position + new Vector3(0f, 0.05f, 0f);
        }
    }

    private void SetRotation(Quaternion rotation)
    {
        transform.rotation = rotation;

        if (carryingUnit != null)
        {
            carryingUnit.transform.rotation = rotation;
        }
    }

    private void SetTurnIndex(int value)
    {
        Animator.SetInteger(MecanimParameters.TurnIndex, value);

        if (carryingUnit != null)
        {
            carryingUnit.SetInteger(MecanimParameters.TurnIndex, value);
        }
    }

    private void SetRootMotionSpeed(float value)
    {
        Animator.SetFloat(MecanimParameters.RootMotionSpeed, value);

        if (carryingUnit != null)
        {
            carryingUnit.SetFloat(MecanimParameters.RootMotionSpeed, value);
        }
    }

    /// <summary>
    /// Non-cops get 1 or 2 at random, since the integer Range excludes 3. Cops get 2 once the alarm
    /// is raised and 1 before. Having no weapon or being empty-handed overrides both with 0.
    /// </summary>
    private void SetMoveIndex()
    {
        int moveIndex = UnityEngine.Random.Range(1, 3);
        if (unit is Cop)
        {
            if (battle.PhaseController.AlarmIsRaised)
            {
                moveIndex = 2;
            }
            else
            {
                moveIndex = 1;
            }
        }

        if (unit.ActiveWeapon == null || unit.ActiveWeapon.WeaponType == WeaponTypes.EmptyHanded)
        {
            moveIndex = 0;
        }

        Animator.SetInteger(MecanimParameters.MoveIndex, moveIndex);
    }

    /// <summary>
    /// Editor menu action that turns animator root motion off again on this component.
    /// </summary>
    [ContextMenu("Fix Apply Root Motion")]
    private void FixApplyRootMotion()
    {
        Animator.applyRootMotion = false;
    }
}
