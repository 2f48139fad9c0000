/*
 * Animates the helicopter's rotors and engine sounds from the 0–1 EnginePower value. Each
 * LateUpdate spins both blades in proportion to the power and fades in the blur renderers over the
 * upper half of the power range, using per-renderer property blocks. It then crossfades the
 * arriving and idle sounds, depending on whether the Animator's base layer is in FinalState.
 */
using UnityEngine;

public class FinalMissionHelicopter : MonoBehaviour
{
	[SerializeField]
	private Transform SmallBlade;

	[SerializeField]
	private Renderer SmallBladeBlur;

	[SerializeField]
	private Transform BigBlade;

	[SerializeField]
	private Renderer BigBladeBlur;

	[SerializeField]
	private float SmallBladeMaxSpeed = 5f;

	[SerializeField]
	private float BigBladeMaxSpeed = 5f;

	[SerializeField, Range(0, 1)]
	private float EnginePower;

	[SerializeField]
	private AudioSource ArrivingSound;

	[SerializeField]
	private AudioSource IdleSound;

	[SerializeField]
	private Animator Animator;

	/// <summary>
	/// Static so that all instances share one shader property lookup; -1 means the lookup has not
	/// happened yet.
	/// </summary>
	private static int TintColorHash = -1;

	private MaterialPropertyBlock smallBladePropertyBlock;
	private MaterialPropertyBlock bigBladePropertyBlock;

	private float smallAngle;
	private float bigAngle;

	private bool playedArriveSound;

	private void Awake()
	{
		ArrivingSound.outputAudioMixerGroup = SoundEffectManager.FXAudioChannel;
		IdleSound.outputAudioMixerGroup = SoundEffectManager.FXAudioChannel;
	}

	private void LateUpdate()
	{
		// Property blocks are created lazily and reused every frame; they tint each blur renderer
		// without creating material copies.
		if (smallBladePropertyBlock == null)
		{
			smallBladePropertyBlock = new MaterialPropertyBlock();
		}

		if (bigBladePropertyBlock == null)
		{
			bigBladePropertyBlock = new MaterialPropertyBlock();
		}

		if (TintColorHash == -1)
		{
			TintColorHash = Shader.PropertyToID("_Color");
		}

		// Blur alpha stays 0 up to power 0.5 and then rises linearly: power 0.75 gives 0.5 and
		// power 1 gives 1.
		Color color = new Color(1f, 1f, 1f, Mathf.Clamp01(EnginePower - 0.5f) * 2f);
		smallBladePropertyBlock.SetColor(TintColorHash, color);
		SmallBladeBlur.SetPropertyBlock(smallBladePropertyBlock);

		bigBladePropertyBlock.SetColor(TintColorHash, color);
		BigBladeBlur.SetPropertyBlock(bigBladePropertyBlock);

		// The angle is in degrees, at power × max speed revolutions per second. At power 1 and the
		// default of 5, that is 1800 degrees a second. The small blade turns about Z and the big
		// blade about Y.
		smallAngle += Time.deltaTime * EnginePower * SmallBladeMaxSpeed * 360f;
		SmallBlade.localRotation = Quaternion.Euler(0f, 0f, smallAngle);

		bigAngle += Time.deltaTime * EnginePower * BigBladeMaxSpeed * 360f;
		BigBlade.localRotation = Quaternion.Euler(0f, bigAngle, 0f);

		UpdateSound();
	}

	private void UpdateSound()
	{
		// In FinalState the arriving sound fades out and the idle sound fades in, each by one
		// volume unit per second; in any other state the fades run the other way.
		if (Animator.GetCurrentAnimatorStateInfo(0).IsName("FinalState"))
		{
			if (ArrivingSound.isPlaying)
			{
				ArrivingSound.volume -= Time.deltaTime;
				if (ArrivingSound.volume <= 0f)
				{
					ArrivingSound.Stop();
				}
			}

			if (!IdleSound.isPlaying)
			{
				IdleSound.Play();
			}

			IdleSound.volume += Time.deltaTime;
		}
		else
		{
			// The arriving sound is started only once per enable, because OnEnable clears the
			// flag.
			if (!playedArriveSound)
			{
				if (!ArrivingSound.isPlaying)
				{
					ArrivingSound.Play();
				}

				playedArriveSound = true;
			}

			ArrivingSound.volume += Time.deltaTime;

			IdleSound.volume -= Time.deltaTime;
			if (IdleSound.volume <= 0f)
			{
				IdleSound.Stop();
			}
		}
	}

	private void OnEnable()
	{
		playedArriveSound = false;
	}
}
