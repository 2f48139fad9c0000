/*
 * Flickers a light with Perlin noise: it jitters the light's local position, dims its color and
 * range together, and tints an optional glow particle to match. Defaults are captured in Awake,
 * and each effect runs only while its strength is above zero. Range and glow reuse the blinking
 * factor computed by RandomizeColor, so they change only while BlinkingRandomization is above
 * zero.
 */
using UnityEngine;

public class LightAnimation : MonoBehaviour {
	[SerializeField]
	float MovementRandomization = 0.1f;

	[SerializeField]
	float MovementFrequency = 1;

	[SerializeField]
	float BlinkingRandomization = 1;

	[SerializeField]
	float BlinkingFrequency = 5;

	[SerializeField]
	float BlinkingMultiplier = 1;

	[SerializeField]
	float BlinkingThreshold = 0.5f;

	[SerializeField]
	Light Light;

	[SerializeField]
	float RangeRandomization = 1;

	[SerializeField]
	ParticleSystemRenderer Glow;

	Vector3 defaultPosition;
	float defaultRange;
	Color defaultColor;
	float posT;
	float blinkingT;
	float blinkingFactor;

	Material glowMaterial;
	float defaultAlpha = -1;
	static int TintShaderId = -1;

	void Reset() {
		Light = GetComponent<Light>();
	}

	void Awake() {
		defaultPosition = transform.localPosition;
		defaultRange = Light.range;
		defaultColor = Light.color;
	}

	void Update() {
		if (MovementRandomization > 0) {
			RandomizePosition();
		}

		if (BlinkingRandomization > 0) {
			RandomizeColor();
		}

		if (RangeRandomization > 0) {
			RandomizeRange();
		}

		if (Glow != null) {
			UpdateMaterial();
		}
	}

	void RandomizePosition() {
		posT += MovementFrequency * Time.deltaTime;
		
		Vector3 factor;

		// Maps noise from about 0..1 to about -1..1 on each axis; different sample coordinates
		// keep the axes from moving in step.
		factor.x = ((Mathf.PerlinNoise(posT, 0.5f) - 0.5f) * 2);
		factor.y = ((Mathf.PerlinNoise(0.5f, posT) - 0.5f) * 2);
		factor.z = ((Mathf.PerlinNoise(posT, posT) - 0.5f) * 2);

		transform.localPosition = defaultPosition + factor * MovementRandomization;
	}

	void RandomizeColor() {
		blinkingT += BlinkingFrequency * Time.deltaTime;

		var noise0 = Mathf.PerlinNoise(blinkingT, 0);
		var noise1 = Mathf.PerlinNoise(0.5f + blinkingT * 2, 0);
		var noise2 = Mathf.PerlinNoise(0.25f + blinkingT * 4, 0);
		// Three octaves at 1x, 2x and 4x frequency are summed and divided by 1.5, giving about
		// 0..2; with multiplier 1 and threshold 0.5, a result of 0.3 gives a factor of 0.8, and
		// anything at or above 0.5 clamps to 1.
		var noise = (noise0 + noise1 + noise2) / 1.5f;

		blinkingFactor = Mathf.Clamp01(noise * BlinkingMultiplier + BlinkingThreshold);

		// A weight of 0 keeps the default color and a weight of 1 applies the full factor.
		Light.color = defaultColor * Mathf.Lerp(1, blinkingFactor, BlinkingRandomization);
	}

	void RandomizeRange() {
		Light.range = defaultRange * Mathf.Lerp(1, blinkingFactor, RangeRandomization);
	}

	void UpdateMaterial() {
		// One material copy per light, assigned back to the glow, so tint changes stay on this
		// renderer.
		if (glowMaterial == null) {
			glowMaterial = new Material(Glow.material);
			Glow.material = glowMaterial;
		}

		if (TintShaderId == -1) {
			TintShaderId = Shader.PropertyToID("_TintColor");
		}

		// -1 marks the alpha as not yet read; it is read once from the tint and kept, so only RGB
		// flickers.
		if (defaultAlpha == -1) {
			defaultAlpha = glowMaterial.GetColor(TintShaderId).a;
		}

		glowMaterial.SetColor(TintShaderId, new Color(blinkingFactor, blinkingFactor, blinkingFactor, defaultAlpha));
	}
}
