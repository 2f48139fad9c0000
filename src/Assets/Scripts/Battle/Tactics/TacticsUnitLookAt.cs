/*
 * Turns a unit on the horizontal plane toward a target, either by turn animations or by direct
 * rotation. Turns above 22.5 degrees pick one of eight animations by signed angle. OnAnimatorMove
 * samples each frame's root-motion yaw, clamped to the angle left, and LateUpdate applies it,
 * blending toward the target late in each cycle. Once close enough, the rest is rotated at
 * TurnSpeed, and Update then fires the callback. Smaller turns go straight to that constant-speed
 * rotation. LookAtFast snaps instantly. Rotations are copied to a carried unit when set.
 */
using UnityEngine;
using System;

public class TacticsUnitLookAt : MonoBehaviour
{
    [SerializeField]
    private Animator Animator = null;

    [SerializeField]
    [Tooltip("Turn degrees in one second")]
    private float TurnSpeed = 180f;

    /// <summary>
    /// True from LookAtDirection until Update delivers the callback.
    /// </summary>
    private bool doingLookAt;
    private Action lookAtTargetCallback;
    private Vector3 targetDirection;
    private Quaternion targetRotation;
    /// <summary>
    /// Signed yaw still to turn; its sign chooses the turn animation and the direction of
    /// constant-speed rotation.
    /// </summary>
    private float remainingDeltaAngle;
    /// <summary>
    /// Constant-speed rotation in LateUpdate; it can keep running after the callback has fired.
    /// </summary>
    private bool finishingTurningAsync;
    private bool finishCompletely;
    private Animator carryingUnit;
    /// <summary>
    /// Written in OnAnimatorMove and consumed in the following LateUpdate, then reset at the next
    /// animator move.
    /// </summary>
    private float animationDeltaAngle;
    private bool turnAnimationStarted;
    private bool turningFinished;
    /// <summary>
    /// Keeps the highest blend reached, so blending never slides back when the animation loops.
    /// </summary>
    private float maxBlend;

    /// <summary>
    /// Only the last 20% of each cycle blends; normalizedTime 0.9 gives (0.9 - 0.8) / 0.2 = 0.5.
    /// </summary>
    private const float blendPercentage = 0.2f;
    private static int TurnHash = Animator.StringToHash("turning");
    private const float MinRotation = 45f;

    public void Reset()
    {
        Animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Stays true during constant-speed finishing, even after the callback.
    /// </summary>
    public bool DoingLookAt { get { return doingLookAt || finishingTurningAsync; } }

    public void LookAt(Vector3 target, bool finishCompletely, Action callback)
    {
        Vector3 targetDirection = target - transform.position;
        targetDirection.y = 0;
        targetDirection.Normalize();

        LookAtDirection(targetDirection, finishCompletely, callback);
    }

    /// <summary>
    /// Snaps with no animation and ends any look-at in progress.
    /// </summary>
    public void LookAtFast(Vector3 target)
    {
        SetTurnIndex((int)TurnIndices.None);

        Vector3 targetDirection = target - transform.position;
        targetDirection.y = 0;
        targetDirection.Normalize();
        targetRotation = Quaternion.LookRotation(targetDirection);
        transform.rotation = targetRotation;

        doingLookAt = false;
        finishingTurningAsync = false;
    }

    /// <summary>
    /// direction is expected horizontal and normalized, as LookAt prepares it.
    /// </summary>
    public void LookAtDirection(Vector3 direction, bool finishCompletely, Action callback)
    {
        lookAtTargetCallback = callback;

        targetDirection = direction;
        targetRotation = Quaternion.LookRotation(targetDirection);

        this.finishCompletely = finishCompletely;
        turnAnimationStarted = false;
        turningFinished = false;
        finishingTurningAsync = false;
        doingLookAt = true;
        maxBlend = 0f;

        remainingDeltaAngle = GetAngleTowards(targetDirection);

        // Past half of a 45-degree step, movement speed is zeroed and a turn animation is chosen;
        // otherwise rotation goes straight to LateUpdate.
        if (Mathf.Abs(remainingDeltaAngle) > 22.5f)
        {
            SetRootMotionSpeed(0f);
            SetTurnIndex((int)GetTurnIndex(remainingDeltaAngle));
        }
        else
        {
            SetTurnIndex(0);
            finishingTurningAsync = true;
        }
    }

    public void SetCarryingUnit(Animator carryingUnit)
    {
        this.carryingUnit = carryingUnit;
    }

    public void StopImmediately()
    {
        SetTurnIndex((int)TurnIndices.None);
        SetRootMotionSpeed(0f);
        lookAtTargetCallback = null;
        doingLookAt = false;
        finishingTurningAsync = false;
        turnAnimationStarted = false;
        turningFinished = false;

        StopAllCoroutines();
    }

    private void OnAnimatorMove()
    {
        animationDeltaAngle = 0f;

        if (doingLookAt && !turningFinished && turnAnimationStarted)
        {
            var deltaRot = Animator.deltaRotation;
            // eulerAngles.y lies in 0 to 360; 350 becomes -10. It is then capped at the remaining
            // angle so a turn never overshoots.
            animationDeltaAngle = deltaRot.eulerAngles.y;

            while (animationDeltaAngle > 180f)
            {
                animationDeltaAngle -= 360f;
            }

            if (Mathf.Abs(animationDeltaAngle) >= Mathf.Abs(remainingDeltaAngle))
            {
                animationDeltaAngle = remainingDeltaAngle;
            }
        }
    }

    private void LateUpdate()
    {
        if (finishingTurningAsync)
        {
            // With TurnSpeed 180 at 60 fps this is 3 degrees per frame; within one step the
            // rotation snaps to the target.
            var turnAngle = TurnSpeed * Time.deltaTime;
            var signedTurnAngle = turnAngle * Mathf.Sign(remainingDeltaAngle);
            RotateByDeltaAngle(signedTurnAngle);
            remainingDeltaAngle = GetAngleTowards(targetDirection);
            if (Mathf.Abs(remainingDeltaAngle) <= turnAngle)
            {
                finishingTurningAsync = false;
                transform.rotation = targetRotation;
                return;
            }
        }

        if (!doingLookAt || turningFinished)
        {
            return;
        }

        var currentState = Animator.GetCurrentAnimatorStateInfo(0);

        // Normalize time together with blend factor
        var blendFactor = Mathf.Clamp01(((currentState.normalizedTime % 1f) - (1 - blendPercentage)) / blendPercentage);

        var isTurning = currentState.tagHash == TurnHash;
        if (isTurning || turnAnimationStarted)
        {
            maxBlend = Mathf.Max(blendFactor, maxBlend);
            RotateByRootMotionDelta(maxBlend);
        }

        remainingDeltaAngle = GetAngleTowards(targetDirection);

        // Reads as (not finishCompletely and within 45 degrees) or within one frame's turn. Either
        // case hands the rest to constant-speed rotation and lets Update fire the callback.
        if (!finishCompletely && Mathf.Abs(remainingDeltaAngle) <= MinRotation || Mathf.Abs(remainingDeltaAngle) <= TurnSpeed * Time.deltaTime)
        {
            SetTurnIndex(0);

            turningFinished = true;
            finishingTurningAsync = true;
        }
        else if (!turnAnimationStarted && isTurning)
        {
            turnAnimationStarted = true;
        }
    }

    private void Update()
    {
        if (!doingLookAt)
        {
            return;
        }

        if (turningFinished)
        {
            // Cleared before invoking, so the callback runs once.
            var callback = lookAtTargetCallback;
            lookAtTargetCallback = null;

            if (callback != null)
            {
                callback();
            }

            doingLookAt = false;
        }
    }

    public float GetAngleTowards(Vector3 lookAtDirection)
    {
        return MathExtensions.GetAngleTowards(transform.forward, lookAtDirection);
    }

    public float GetAngleTowardsTarget(Vector3 target)
    {
        var targetVector = target - transform.position;
        targetVector.y = 0;
        targetVector.Normalize();

        return MathExtensions.GetAngleTowards(transform.forward, targetVector);
    }

    /// <summary>
    /// Maps the signed angle into 45-degree sectors, negative to the Left variants: -100 gives
    /// Left90 and 30 gives Right45. Angles within 22.5 degrees never get here.
    /// </summary>
    private TurnIndices GetTurnIndex(float angle)
    {
        if (angle < -157.5f)
        {
            return TurnIndices.Left180;
        }
        else if (angle < -112.5f)
        {
            return TurnIndices.Left135;
        }
        else if (angle < -67.5f)
        {
            return TurnIndices.Left90;
        }
        else if (angle < 0)
        {
            return TurnIndices.Left45;
        }
        else if (angle <= 67.5f)
        {
            return TurnIndices.Right45;
        }
        else if (angle <= 112.5f)
        {
            return TurnIndices.Right90;
        }
        else if (angle <= 157.5f)
        {
            return TurnIndices.Right135;
        }
        else
        {
            return TurnIndices.Right180;
        }
    }

    private void RotateByRootMotionDelta(float blendFactor)
    {
        var rotation = transform.rotation * Quaternion.Euler(0, animationDeltaAngle, 0);
        rotation = Quaternion.Lerp(rotation, targetRotation, blendFactor);
        transform.rotation = rotation;

        if (carryingUnit != null)
        {
            carryingUnit.transform.rotation = rotation;
        }
    }

    private void RotateByDeltaAngle(float angle)
    {
        var rotation = Quaternion.Euler(0, angle, 0);
        transform.rotation = transform.rotation * rotation;

        if (carryingUnit != null)
        {
            carryingUnit.transform.rotation = transform.rotation;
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

    /// <summary>
    /// Also picks a random MoveIndex of 1 or 2, on this unit's Animator only.
    /// </summary>
    private void SetRootMotionSpeed(float value)
    {
        int moveIndex = UnityEngine.Random.Range(1, 3);
        Animator.SetInteger(MecanimParameters.MoveIndex, moveIndex);
        Animator.SetFloat(MecanimParameters.RootMotionSpeed, value);

        if (carryingUnit != null)
        {
            carryingUnit.SetFloat(MecanimParameters.RootMotionSpeed, value);
        }
    }

    /// <summary>
    /// None is 0, matching the SetTurnIndex(0) calls that clear a turn.
    /// </summary>
    private enum TurnIndices
    {
        None,
        Left180,
        Left135,
        Left90,
        Left45,
        Right45,
        Right90,
        Right135,
        Right180
    }
}
