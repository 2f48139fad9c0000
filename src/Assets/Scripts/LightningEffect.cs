/*
 * Fires lightning flashes at random intervals and can fade out an attached rain sound. Update
 * counts down only while lightning is enabled and no flash is running, then starts DoLightning.
 * DoLightning plays a random thunder clip and drives the light and ambient colour along Curve. The
 * light and ambient values captured in Start are the base for every flash, and they are sent back
 * to TacticsLighting listeners when this object is destroyed.
 */
using System.Collections;
using UnityEngine;

public class LightningEffect : MonoBehaviour
{
	[SerializeField]
	private Light Light;

	[SerializeField]
	private AnimationCurve Curve;

	[SerializeField]
	private AudioClip[] LightningSounds;

	[SerializeField]
	private float MinTimeBetween = 5f;

	[SerializeField]
	private float MaxTimeBetween = 10f;

	private Color defaultLightColor;

	private float defaultLightIntensity;

	private Color defaultAmbient;

	private AudioSource rainSound;

	private float timeTillNext;

	private bool doingLightning;

	public bool LightningEnabled { get; set; } = true;


	private void Start()
	{
		defaultLightColor = Light.color;
		defaultLightIntensity = Light.intensity;
		defaultAmbient = RenderSettings.ambientLight;
		timeTillNext = Random.Range(MinTimeBetween, MaxTimeBetween);
		// The rain sound is the AudioSource on this same object; FadeOutRainSound lowers its
		// volume.
		rainSound = GetComponent<AudioSource>();
		rainSound.outputAudioMixerGroup = SoundEffectManager.FXAudioChannel;
	}

	public void FadeOutRainSound(float duration)
	{
		StartCoroutine(FadeOutRainSoundCoroutine(duration));
	}

	private IEnumerator FadeOutRainSoundCoroutine(float duration)
	{
		while (rainSound.volume > 0f)
		{
			// Volume falls by 1/duration per second, so starting from full volume a 4-second fade
			// takes about 4 seconds.
			rainSound.volume -= Time.deltaTime / duration;
			yield return null;
		}
		rainSound.Stop();
	}

	private void Update()
	{
		if (!doingLightning && LightningEnabled)
		{
			timeTillNext -= Time.deltaTime;
			if (timeTillNext <= 0f)
			{
				timeTillNext = Random.Range(MinTimeBetween, MaxTimeBetween);
				StartCoroutine(DoLightning());
			}
		}
	}

	private IEnumerator DoLightning()
	{
		doingLightning = true;
		// Random.Range with int arguments leaves out the upper bound, so this returns 1 and each
		// flash lasts one second.
		float duration = Random.Range(1, 2);
		float strength = Random.Range(0.75f, 1.25f);
		SoundEffectManager.PlaySound(LightningSounds[Random.Range(0, LightningSounds.Length)], loop: false, fireAndForget: true).volume = 0.3f * strength;
		float time = 0f;
		while (time < 1f)
		{
			// time is scaled to run from 0 to 1 over the flash, so Curve is read across that
			// range.
			time += Time.deltaTime / duration;
			SetLight(Curve.Evaluate(time) * strength);
			yield return null;
		}
		SetLight(0f);
		doingLightning = false;
	}

	private void SetLight(float t)
	{
		// t is clamped for the colour blends but not for intensity; for example, t = 1.2 gives
		// full white and 2.2 times the base intensity.
		Light.color = Color.Lerp(defaultLightColor, Color.white, Mathf.Clamp01(t));
		Light.intensity = defaultLightIntensity * (1f + t);
		RenderSettings.ambientLight = Color.Lerp(defaultAmbient, Color.black, Mathf.Clamp01(t));
		// Listeners get the same values, so other lighting follows the flash.
		TacticsLighting.UpdateListeners(Light.intensity, Light.color, RenderSettings.ambientLight);
	}

	private void OnDestroy()
	{
		TacticsLighting.UpdateListeners(defaultLightIntensity, defaultLightColor, defaultAmbient);
	}
}
