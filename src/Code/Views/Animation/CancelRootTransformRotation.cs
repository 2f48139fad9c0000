/*
 * Runs after animation each frame to counter root motion on this transform. It adds a fixed
 * offset, then undoes the yaw gathered while the base layer is in a turning-tagged state. It also
 * undoes the position drift gathered while in a climbing-tagged state. On the transition out of a
 * turn, it blends back to the pose saved before the turn.
 */
using UnityEngine;

public class CancelRootTransformRotation : MonoBehaviour
{
	private void LateUpdate()
	{
		base.transform.localPosition += this.Offset;
		this.UpdateTurning();
		this.UpdateClimbing();
	}

	private void UpdateTurning()
	{
		bool inTransition = this.Animator.IsInTransition(0);
		bool isTurning = this.Animator.GetCurrentAnimatorStateInfo(0).tagHash == CancelRootTransformRotation.TurningHash;
		// wasTurning keeps cancellation active through the transition out of a turning state.
		if ((this.wasTurning && inTransition) || isTurning)
		{
			this.wasTurning = true;
			float deltaAngle = this.Animator.deltaRotation.eulerAngles.y;
			// Wraps the frame's yaw into -180..180: 350 becomes -10, so a small turn is not
			// counted as almost a full revolution.
			while (deltaAngle > 180f)
			{
				deltaAngle -= 360f;
			}
			while (deltaAngle < -180f)
			{
				deltaAngle += 360f;
			}
			this.angle += deltaAngle;
			if (inTransition)
			{
				float t = Mathf.Clamp01(this.Animator.GetAnimatorTransitionInfo(0).normalizedTime);
				// Blends by transition progress from the last cancelled pose back to the pre-turn
				// pose.
				base.transform.localRotation = Quaternion.Lerp(this.turningRotation, this.normalRotation, t);
				base.transform.localPosition = Vector3.Lerp(this.turningPosition, this.normalPosition, t);
			}
			else
			{
				// Rotating by the negative summed yaw undoes the turn for both position and
				// rotation.
				Quaternion quaternion = Quaternion.Euler(0f, -this.angle, 0f);
				base.transform.localPosition = quaternion * base.transform.localPosition;
				base.transform.rotation = quaternion * base.transform.rotation;
				this.turningRotation = base.transform.localRotation;
				this.turningPosition = base.transform.localPosition;
			}
		}
		else
		{
			this.wasTurning = false;
			this.angle = 0f;
			// Outside a turn, clear the sum and keep this pose as the blend target.
			this.normalRotation = base.transform.localRotation;
			this.normalPosition = base.transform.localPosition;
		}
	}

	private void UpdateClimbing()
	{
		if (this.Animator.GetCurrentAnimatorStateInfo(0).tagHash == CancelRootTransformRotation.ClimbingHash)
		{
			// Sums the animator's world delta in parent space since climbing began, then subtracts
			// the total so the root stays put.
			this.climbingDeltaPosition += Quaternion.Inverse(base.transform.parent.rotation) * this.Animator.deltaPosition;
			Vector3 localPosition = base.transform.localPosition;
			localPosition -= this.climbingDeltaPosition;
			base.transform.localPosition = localPosition;
		}
		else
		{
			this.climbingDeltaPosition = Vector3.zero;
		}
	}

	[SerializeField]
	private Animator Animator;

	[SerializeField]
	private Vector3 Offset;

	private float angle;

	private bool wasTurning;

	private Quaternion normalRotation;

	private Vector3 normalPosition;

	private Quaternion turningRotation;

	private Vector3 turningPosition;

	private Vector3 climbingDeltaPosition;

	private static readonly int TurningHash = Animator.StringToHash("turning");

	private static readonly int ClimbingHash = Animator.StringToHash("climbing");
}
