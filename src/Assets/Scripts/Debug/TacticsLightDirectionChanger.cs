/*
 * Two sliders set the X and Y Euler angles of the first directional light found. On enable the
 * light's current angles are loaded into the sliders before updates are allowed, and every change
 * rebuilds the whole rotation from the stored vector.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TacticsLightDirectionChanger : UnityEngine.MonoBehaviour
{
	[SerializeField] private Slider SliderX;
	[SerializeField] private TextMeshProUGUI ValueX;
	[SerializeField] private Slider SliderY;
	[SerializeField] private TextMeshProUGUI ValueY;

	private Light sunLight;
	private bool canUpdateLights;
	/// <summary>
	/// Shared by both handlers, so moving X keeps the last Y and the reverse.
	/// </summary>
	private Vector3 rotation;

	public void OnSliderXValueChanged(float value)
	{
		if (canUpdateLights)
		{
			rotation.x = value;
			sunLight.transform.rotation = Quaternion.Euler(rotation);

			ValueX.text = Mathf.RoundToInt(value).ToString();
		}
	}

	public void OnSliderYValueChanged(float value)
	{
		if (canUpdateLights)
		{
			rotation.y = value;
			sunLight.transform.rotation = Quaternion.Euler(rotation);

			ValueY.text = Mathf.RoundToInt(value).ToString();
		}
	}

	private void OnEnable()
	{
		Light[] lights = FindObjectsOfType<Light>();
		foreach (Light light in lights)
		{
			if (light.type == LightType.Directional)
			{
				sunLight = light;
				SetSliders();
				canUpdateLights = true;
				break;
			}
		}
	}

	private void OnDisable()
	{
		canUpdateLights = false;
	}

	/// <summary>
	/// Wraps each angle into 0 to 360, so -30 becomes 330, to match the slider range. Z is zeroed,
	/// so any roll the light had is dropped on the first slider change.
	/// </summary>
	private void SetSliders()
	{
		rotation = sunLight.transform.rotation.eulerAngles;

		while (rotation.x < 0f) rotation.x += 360f;
		while (rotation.x > 360f) rotation.x -= 360f;

		while (rotation.y < 0f) rotation.y += 360f;
		while (rotation.y > 360f) rotation.y -= 360f;

		rotation.z = 0f;
		SliderX.value = rotation.x;
		ValueX.text = Mathf.RoundToInt(rotation.x).ToString();
		SliderY.value = rotation.y;
		ValueY.text = Mathf.RoundToInt(rotation.y).ToString();
	}
}
