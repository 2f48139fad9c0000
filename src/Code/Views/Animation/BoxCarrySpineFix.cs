/*
 * Twists the spine bone by a fixed angle about world up while a box is carried and the base
 * layer's current state is tagged moving. The twist fades in and out instead of snapping. Setting
 * IsHoldingBox also enables or disables the component. Awake starts it disabled, so LateUpdate
 * runs only while carrying.
 */
using UnityEngine;

public class BoxCarrySpineFix : MonoBehaviour
{
	public bool IsHoldingBox
	{
		get
		{
			return this.isCarrying;
		}
		set
		{
			this.isCarrying = value;
			// Enabling the component ties LateUpdate to carrying; seeding previousRotation keeps
			// the first frame from lerping from a stale pose.
			base.enabled = value;
			if (this.IsHoldingBox)
			{
				this.previousRotation = this.Spine.rotation;
			}
		}
	}

	private void Reset()
	{
		this.Animator = base.GetComponent<Animator>();
		this.Spine = base.transform.Find("Hips/Spine");
		// Registers itself with the CharacterAnimation on the same object.
		base.GetComponent<CharacterAnimation>().BoxCarrySpine = this;
	}

	private void Awake()
	{
		base.enabled = false;
	}

	private void LateUpdate()
	{
		if (this.Animator.GetCurrentAnimatorStateInfo(0).tagHash == BoxCarrySpineFix.movingTagHash)
		{
			this.targetRotation = Quaternion.AngleAxis(this.RotationAngle, Vector3.up) * this.Spine.rotation;
			// Smooths toward the twisted pose at deltaTime*10; at 60 fps each frame covers about a
			// sixth of the gap.
			this.targetRotation = Quaternion.Lerp(this.previousRotation, this.targetRotation, Time.deltaTime * 10f);
			// The blend ramps at 5 per second, so a full fade in or out takes 0.2 s.
			this.blendFactor = Mathf.Clamp01(this.blendFactor + Time.deltaTime * 5f);
		}
		else
		{
			this.blendFactor = Mathf.Clamp01(this.blendFactor - Time.deltaTime * 5f);
		}
		if (this.blendFactor > 0f)
		{
			Quaternion r = Quaternion.Lerp(this.Spine.rotation, this.targetRotation, this.blendFactor);
			this.Spine.rotation = r;
			this.previousRotation = r;
		}
		else
		{
			// Follows the animated pose so the next fade-in starts from it.
			this.previousRotation = this.Spine.rotation;
		}
	}

	[SerializeField]
	private Animator Animator;

	[SerializeField]
	private Transform Spine;

	[SerializeField]
	private float RotationAngle = 30f;

	private bool isCarrying;

	private float blendFactor;

	private Quaternion targetRotation;

	private Quaternion previousRotation;

	private const float BlendSpeed = 5f;

	private static readonly int movingTagHash = Animator.StringToHash("moving");
}
