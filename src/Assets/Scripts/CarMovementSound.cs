/*
 * Plays looping engine audio that follows the object's speed across the ground plane, measured
 * each frame from how far it moved. Start adds two silent looping sources. LateUpdate works out
 * the speed and passes it to UpdateSounds, which fades one loop in and the other out depending on
 * the speed band. Below the stop threshold both loops fade out four times faster and the stop clip
 * is started. The playedStopSound flag lets that clip start again only after the speed has passed
 * twice the stop threshold.
 */
using UnityEngine;

public class CarMovementSound : MonoBehaviour
{
	[SerializeField]
	private AudioClip SlowSound;

	[SerializeField]
	private AudioClip FastSound;

	[SerializeField]
	private AudioClip StopSound;

	[SerializeField]
	private float FastSpeedThreshold = 10f;

	[SerializeField]
	private float StopSpeedThreshold = 2f;

	private Vector3 lastPosition;

	private AudioSource slowSource;

	private AudioSource fastSource;

	private bool playedStopSound;

	private void Start()
	{
		lastPosition = base.transform.position;
		// Height is zeroed here and in LateUpdate, so vertical motion never counts toward speed.
		lastPosition.y = 0f;
		slowSource = base.gameObject.AddComponent<AudioSource>();
		slowSource.spread = 1f;
		slowSource.outputAudioMixerGroup = SoundEffectManager.FXAudioChannel;
		slowSource.maxDistance = 50f;
		slowSource.loop = true;
		slowSource.volume = 0f;
		slowSource.clip = SlowSound;
		fastSource = base.gameObject.AddComponent<AudioSource>();
		fastSource.spread = 1f;
		fastSource.outputAudioMixerGroup = SoundEffectManager.FXAudioChannel;
		fastSource.maxDistance = 50f;
		fastSource.loop = true;
		fastSource.volume = 0f;
		fastSource.clip = FastSound;
	}

	private void LateUpdate()
	{
		// A zero delta, as when time is paused, would divide by zero, so the frame is skipped and
		// lastPosition is left unchanged.
		if (!(Time.deltaTime == 0f))
		{
			Vector3 position = base.transform.position;
			position.y = 0f;
			// Example: moving 0.5 units in a 0.02 s frame gives 25 units/s, which is above the
			// default fast threshold of 10.
			float speed = Vector3.Distance(position, lastPosition) / Time.deltaTime;
			UpdateSounds(speed);
			lastPosition = position;
		}
	}

	private void UpdateSounds(float speed)
	{
		// With the default stop threshold of 2, the stop clip can start again only after the speed
		// goes above 4.
		if (speed > 2f * StopSpeedThreshold)
		{
			playedStopSound = false;
		}
		if (speed > FastSpeedThreshold)
		{
			if (!fastSource.isPlaying)
			{
				fastSource.Play();
			}
			// Volume rises by deltaTime each frame, so a fade from 0 to full takes about one
			// second.
			fastSource.volume += Time.deltaTime;
			if (slowSource.isPlaying)
			{
				slowSource.volume -= Time.deltaTime;
				if (slowSource.volume <= 0f)
				{
					slowSource.Stop();
				}
			}
		}
		else if (speed > StopSpeedThreshold)
		{
			if (!slowSource.isPlaying)
			{
				slowSource.Play();
			}
			slowSource.volume += Time.deltaTime;
			if (fastSource.isPlaying)
			{
				fastSource.volume -= Time.deltaTime;
				if (fastSource.volume <= 0f)
				{
					fastSource.Stop();
				}
			}
		}
		else
		{
			if (fastSource.isPlaying)
			{
				fastSource.volume -= Time.deltaTime * 4f;
				if (fastSource.volume <= 0f)
				{
					fastSource.Stop();
				}
			}
			if (slowSource.isPlaying)
			{
				slowSource.volume -= Time.deltaTime * 4f;
				if (slowSource.volume <= 0f)
				{
					slowSource.Stop();
				}
			}
			if (!playedStopSound)
			{
				playedStopSound = true;
				SoundEffectManager.PlaySound3D(StopSound, base.transform.position, 50f, looping: true);
			}
		}
	}
}
