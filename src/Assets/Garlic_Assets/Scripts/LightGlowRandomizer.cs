/*
 * Makes a glow flicker and occasionally burst. During an up period the tint follows layered Perlin
 * noise. Once that period has run out and the glow is fully dark, the script shows the sparks,
 * plays a burst sound and stays idle for a random down period, after which a new up period is
 * drawn. Tint is applied through a property block, leaving the shared material unchanged.
 */
using UnityEngine;

public class LightGlowRandomizer : MonoBehaviour {
	[SerializeField]
	float BlinkingFrequency = 0.5f;

	[SerializeField]
	float BlinkingMultiplier = 2;

	/// <summary>
	/// With multiplier 2 and threshold -1.5, the glow is lit only when the noise is above 0.75;
	/// e.g. 1.0 gives 0.5 and 0.6 gives 0.
	/// </summary>
	[SerializeField]
	float BlinkingThreshold = -1.5f;

	[SerializeField]
	ParticleSystemRenderer Glow;

	[SerializeField]
	GameObject Sparks;

	[SerializeField]
	float MinUpTimeAfterSparks = 10;

	[SerializeField]
	float MaxUpTimeAfterSparks = 15;

	[SerializeField]
	float MinDownTimeAfterSparks = 3;

	[SerializeField]
	float MaxDownTimeAfterSparks = 5;

	[SerializeField]
	string MaterialColorId = "_TintColor";

	float defaultAlpha = -1;
	int ColorShaderId = -1;

	float downTime;
	float upTime;
	float blinkingT;
	float blinkingFactor;

	MaterialPropertyBlock propertyBlock;

	void Reset() {
		Glow = GetComponent<ParticleSystemRenderer>();

		if (Sparks == null && transform.childCount > 0) {
			Sparks = transform.GetChild(0).gameObject;
		}
	}

	void Start() {
		// A random start phase in 0..BlinkingFrequency places each instance at a different point
		// in the noise.
		blinkingT = Random.value * BlinkingFrequency;
		upTime = Random.Range(MinUpTimeAfterSparks, MaxUpTimeAfterSparks);
	}

	void Update() {
		// This is to avoid creating a new Material instance, which would make this object not sharable.
		if (downTime > 0) {
			// While down, the tint is not updated and keeps its last, dark value.
			downTime -= Time.deltaTime;

			if (downTime <= 0) {
				upTime = Random.Range(MinUpTimeAfterSparks, MaxUpTimeAfterSparks);
			}
		} else {
			upTime -= Time.deltaTime;

			RandomizeColor();
			UpdateMaterial();

			// Both conditions are needed, so a burst waits past the up time until the noise takes
			// the glow to zero.
			if (blinkingFactor <= 0 && upTime <= 0) {
				if (Sparks != null) {
					Sparks.gameObject.SetActive(true);
				}

				SoundEffectManager.PlaySound3D("LightBulbBurst", transform.position, 10, loop: true);

				downTime = Random.Range(MinDownTimeAfterSparks, MaxDownTimeAfterSparks);
				upTime = 0;
			}
		}
	}

	void RandomizeColor() {
		blinkingT += BlinkingFrequency * Time.deltaTime;

		var noise0 = Mathf.PerlinNoise(blinkingT, 0);
		var noise1 = Mathf.PerlinNoise(0.5f + blinkingT * 2, 0);
		var noise2 = Mathf.PerlinNoise(0.25f + blinkingT * 4, 0);

		// Add the noises together so the result is smoother when multiple noises are blended together.
		var noise = (noise0 + noise1 + noise2) / 1.5f;

		blinkingFactor = Mathf.Clamp01(noise * BlinkingMultiplier + BlinkingThreshold);
	}

	void UpdateMaterial() {
		if (propertyBlock == null) {
			propertyBlock = new MaterialPropertyBlock();
		}

		if (ColorShaderId == -1) {
			ColorShaderId = Shader.PropertyToID(MaterialColorId);
		}

		if (defaultAlpha == -1) {
			// Read once from the shared material; -1 means it has not been read yet.
			defaultAlpha = Glow.sharedMaterial.GetColor(ColorShaderId).a;
		}

		var v = blinkingFactor;
		propertyBlock.SetColor(ColorShaderId, new Color(v, v, v, defaultAlpha));
		Glow.SetPropertyBlock(propertyBlock);
	}
}
