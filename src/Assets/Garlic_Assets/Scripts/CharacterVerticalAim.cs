using UnityEngine;

// This class rotates the spine to aim at the target.
public class CharacterVerticalAim : MonoBehaviour {
	[SerializeField]
	Transform Spine;

	[SerializeField, Tooltip("The transform that is used to check the aim direction of the character, it should be something like the gun or head.")]
	Transform Aim;

	[ContextMenu("Setup")]
	public void Reset() {
		Spine = transform.FindChildRecursive("Spine");
		Aim = transform.FindChildRecursive("Spine1");
	}

	Transform target;
	float blendFactor;
	Quaternion targetRotation;
	Quaternion previousRotation;

	public void StartAiming(Transform target) {
		this.target = target;
		enabled = true;
		// Seeds the smoothing with the current pose so the first frame blends from where the spine
		// is.
		previousRotation = Spine.rotation;
	}

	/// <summary>
	/// Only clears the target. The blend then falls over up to one second, and the component
	/// disables itself.
	/// </summary>
	public void StopAiming() {
		target = null;
	}

	/// <summary>
	/// Stays disabled until StartAiming so LateUpdate does not touch the animated spine.
	/// </summary>
	void Awake() {
		enabled = false;
	}

	void LateUpdate() {
		// Note that the math is not particularly intuitive. It was written experimenting and was not
		// necessarily made with a deep understanding. The reason we need to do this in the late update
		// is to compute the delta rotations of the spine. i.e. we can't do this in Update.
		if (target != null) {
			var aimDirection = (target.position - Aim.position).normalized;
			// Asin of (forward × aim) · right gives the pitch towards the target. Negative results
			// are clamped to 0, so only targets below bend the spine.
			var angle = Mathf.Asin(Vector3.Dot(Vector3.Cross(transform.forward, aimDirection), transform.right)) * Mathf.Rad2Deg;

			if (angle < 0) {
				angle = 0;
			}

			targetRotation = Quaternion.AngleAxis(angle, transform.right) * Spine.rotation;

			// The animation overwrites Spine.rotation every frame, so smoothing starts from last
			// frame's output at a rate of deltaTime × 10.
			targetRotation = Quaternion.Lerp(previousRotation, targetRotation, Time.deltaTime * 10);
			// The blend weight goes from 0 to 1 over one second of aiming and back to 0 over one
			// second after stopping.
			blendFactor = Mathf.Clamp01(blendFactor + Time.deltaTime);
		} else {
			blendFactor = Mathf.Clamp01(blendFactor - Time.deltaTime);
		}

		if (blendFactor > 0) {
			var finalRotation = Quaternion.Lerp(Spine.rotation, targetRotation, blendFactor);
			Spine.rotation = finalRotation;
			previousRotation = finalRotation;
		} else {
			// Disable to avoid overriding the result of the animation.
			if (target == null) {
				previousRotation = Spine.rotation;
				enabled = false;
			}
		}
	}
}
