/*
 * Steps the scene sun light and ambient colour through a list of lighting presets as battle turns
 * pass, and tells registered listeners about every change. Start applies the first preset. Each
 * Update compares the turn number with the StartTurn of the next preset and, once it is reached,
 * starts a coroutine that blends to that preset over LightChangeDuration seconds. The listener
 * list and the last pushed light values are static, so every instance shares them. OnDestroy
 * resets them to white at intensity 1. The current preset index can be written to a save state and
 * restored from it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.Serialization;

public class TacticsLighting : MonoBehaviour
{
	[SerializeField]
	private Battle Battle;
	[SerializeField]
	private Light SunLight;

	[SerializeField]
	[FormerlySerializedAs("LighCycles")]
	private TacticsLightingData[] LightCycles;

	[SerializeField]
	private bool ChangeLightByTurns = true;

	[SerializeField]
	private float LightChangeDuration = 4;

	[SerializeField]
	private int TestIndex;

	[SerializeField]
	private PostProcessingProfile CustomPostEffect;

	// Light change event

	private static List<ITacticsLightChangeListener> listeners = new List<ITacticsLightChangeListener>();

	private static float currentIntensity = 1.0f;
	private static Color currentLightColor = Color.white;
	private static Color currentAmbient = Color.white;

	public static void RegisterListener(ITacticsLightChangeListener listener)
	{
		// The new listener gets the current values at once, so it does not have to wait for the
		// next change.
		listeners.Add(listener);
		listener.OnLightChanged(currentIntensity, currentLightColor, currentAmbient);
	}

	public static void UpdateListeners()
	{
		for (int i = 0; i < listeners.Count; i++)
		{
			listeners[i].OnLightChanged(currentIntensity, currentLightColor, currentAmbient);
		}
	}

	/// <summary>
	/// Stores the values first, so listeners added later through RegisterListener receive the
	/// latest state.
	/// </summary>
	public static void UpdateListeners(float lightIntensity, Color lightColor, Color ambientColor)
	{
		currentIntensity = lightIntensity;
		currentLightColor = lightColor;
		currentAmbient = ambientColor;
		for (int i = 0; i < listeners.Count; i++)
		{
			listeners[i].OnLightChanged(currentIntensity, currentLightColor, currentAmbient);
		}
	}

	/// <summary>
	/// Set while a blend is running, so Update does not start a second blend coroutine.
	/// </summary>
	private bool changingLigth = false;
	private int currentIndex = 0;

	public void SaveState(TacticsSaveState state)
	{
		if (LightCycles == null || LightCycles.Length == 0)
		{
			return;
		}
		state.CurrentLightCycle = currentIndex;
	}

	public void LoadFromSavedState(TacticsSaveState state)
	{
		if (LightCycles == null || LightCycles.Length == 0)
		{
			return;
		}
		// Stops any blend that is running, so it cannot move the index or overwrite the restored
		// preset.
		StopAllCoroutines();
		changingLigth = false;
		currentIndex = state.CurrentLightCycle;
		LightCycles[currentIndex].Apply(SunLight);
		UpdateListeners(LightCycles[currentIndex].LightIntensity, LightCycles[currentIndex].LightColor, LightCycles[currentIndex].AmbientLight);
		enabled = currentIndex < LightCycles.Length;
	}

	public void ChangeToNextLighting()
	{
		// Returns when there is no later preset to blend to, since the coroutine reads the entry
		// after currentIndex.
		if (currentIndex >= LightCycles.Length - 1)
		{
			return;
		}
		changingLigth = true;
		StartCoroutine(ChangeLightCoroutine());
	}

	private void Reset()
	{
		Battle = GameObject.FindObjectOfType<Battle>();
		SunLight = GameObject.FindObjectOfType<Light>();
	}

	private void Awake()
	{
		// Replaces the camera's post-processing profile and gives the same profile to the quality
		// setter, so both components use this scene's profile.
		if (CustomPostEffect != null)
		{
			// Override profile.
			Battle.CameraController.GetComponent<PostProcessingBehaviour>().profile = CustomPostEffect;
			// Change the quality filters too.
			Battle.CameraController.GetComponent<PostProcessQualitySetter>().PostEffect = CustomPostEffect;
		}
	}

	private void Start()
	{
		if(LightCycles == null || LightCycles.Length == 0)
		{
			// With no presets, Update never runs, which keeps it from indexing an empty array.
			enabled = false;
		}
		else
		{
			LightCycles[0].Apply(SunLight);
			UpdateListeners(LightCycles[0].LightIntensity, LightCycles[0].LightColor, LightCycles[0].AmbientLight);
		}
	}

	private void Update()
	{
		// Blending by turn needs a started battle, no blend already running, a later preset to
		// move to, and ChangeLightByTurns switched on.
		if (Battle == null || !Battle.GameStarted || changingLigth || currentIndex >= LightCycles.Length-1 || !ChangeLightByTurns)
		{
			return;
		}

		TacticsLightingData next = LightCycles[currentIndex + 1];
		int currentTurn = Battle.PhaseController.TurnNumber;

		if (currentTurn >= next.StartTurn)
		{
			changingLigth = true;
			StartCoroutine(ChangeLightCoroutine());
		}
	}

	private void OnDestroy()
	{
		currentIntensity = 1.0f;
		currentLightColor = Color.white;
		currentAmbient = Color.white;
		listeners.Clear();
	}

	private IEnumerator ChangeLightCoroutine()
	{
		TacticsLightingData current = LightCycles[currentIndex];
		TacticsLightingData next = LightCycles[currentIndex + 1];

		for(float time=0; time<LightChangeDuration; time += Time.deltaTime)
		{
			// Blend fraction from 0 toward 1. For example, with a 4 s duration, 1 s in gives p =
			// 0.25, so each colour is a quarter of the way to the next preset.
			float p = time / LightChangeDuration;
			Color ambient = Color.Lerp(current.AmbientLight, next.AmbientLight, p);
			Color lightColor = Color.Lerp(current.LightColor, next.LightColor, p);
			float lightInt = Mathf.Lerp(current.LightIntensity, next.LightIntensity, p);
			UpdateListeners(lightInt, lightColor, ambient);
			RenderSettings.ambientLight = ambient;
			SunLight.intensity = lightInt;
			SunLight.color = lightColor;

			yield return null;
		}

		// The loop stops before p reaches 1, so the next preset is applied exactly here to finish
		// the blend.
		next.Apply(SunLight);
		currentIndex++;
		// Update is switched off once the last preset is current, because no further blend is
		// possible.
		if (currentIndex >= LightCycles.Length-1)
		{
			enabled = false;
		}
		changingLigth = false;
	}

	#region Debug

	/// <summary>
	/// Editor context-menu helper that stores the scene's current lighting into the preset at
	/// TestIndex.
	/// </summary>
	[ContextMenu("Collect Light data to index")]
	private void CollectDayLight()
	{
		if (LightCycles == null || LightCycles.Length <= TestIndex)
		{
			return;
		}
		LightCycles[TestIndex].CollectData(SunLight);
	}

	[ContextMenu("Apply Light from data by index")]
	private void ApplyDayLight()
	{
		if (LightCycles == null || LightCycles.Length <= TestIndex)
		{
			return;
		}
		LightCycles[TestIndex].Apply(SunLight);
	}

	#endregion

}

[System.Serializable]
public class TacticsLightingData
{
	public float LightIntensity = 1;
	public Color LightColor = Color.white;
	public Color AmbientLight = Color.gray;
	public int StartTurn;

	/// <summary>
	/// Collects the sun light data for later usage.
	/// </summary>
	/// <param name="sunLight">The sun light, replaced by the first directional light found.</param>
	public void CollectData(Light sunLight)
	{
		// Searches all lights and uses the first directional one it finds; the found light is
		// assigned only to the local parameter.
		Light[] lights = GameObject.FindObjectsOfType<Light>();
		for(int i=0; i<lights.Length; i++)
		{
			if(lights[i].type == LightType.Directional)
			{
				sunLight = lights[i];
				break;
			}
		}
		if (sunLight == null)
		{
			Debug.LogError("Couldn't find the sun light.");
			return;
		}
		LightIntensity = sunLight.intensity;
		LightColor = sunLight.color;
		AmbientLight = RenderSettings.ambientLight;
	}

	/// <summary>
	/// Sets the data to the lights.
	/// </summary>
	public void Apply(Light sunLight)
	{
		if(sunLight == null)
		{
			Debug.LogError ("not setup the light data.");
			return;
		}
		sunLight.intensity = LightIntensity;
		sunLight.color = LightColor;
		RenderSettings.ambientLight = AmbientLight;
	}
}
