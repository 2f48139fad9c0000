/*
 * Drives one light value from a slider: the ambient colour as a grey level, or the intensity of
 * the first directional light found, as IsAmbientColor selects. OnEnable copies the current value
 * into the slider before enabling updates.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TacticsLightChanger : MonoBehaviour
{
	[SerializeField] private Slider Slider;
	[SerializeField] private bool IsAmbientColor;
	[SerializeField] private TextMeshProUGUI Value;

	private Light sunLight;
	/// <summary>
	/// Still false while SetSlider assigns the slider, so that assignment does not write back to
	/// the light. It stays false if no directional light is found, and the slider then changes
	/// nothing.
	/// </summary>
	private bool canUpdateLights;

	public void OnSliderValueChanged(float value)
	{
		if (canUpdateLights)
		{
			UpdateLight(value);

			Value.text = $"{value:0.00}";
		}
	}

	private void OnEnable()
	{
		if (IsAmbientColor)
		{
			SetSlider(RenderSettings.ambientLight.grayscale);
			canUpdateLights = true;
		}
		else
		{
			Light[] lights = FindObjectsOfType<Light>();
			foreach (Light light in lights)
			{
				if (light.type == LightType.Directional)
				{
					sunLight = light;
					SetSlider(light.intensity);
					canUpdateLights = true;
					break;
				}
			}
		}
	}

	private void OnDisable()
	{
		canUpdateLights = false;
	}

	private void SetSlider(float value)
	{
		Slider.value = value;
		Value.text = $"{value:0.00}";
	}

	private void UpdateLight(float value)
	{
		if (IsAmbientColor)
		{
			RenderSettings.ambientLight = new Color(value, value, value);
		}
		else
		{
			sunLight.intensity = value;
		}

		Value.text = $"{value:0.00}";
	}
}
