/*
 * Runs a rain effect that follows an orthographic camera. Awake records the camera's starting size
 * and each particle system's emission rate. Rate, clamped to 0..1, scales those stored rates and
 * speeds up the simulation. Update steps the particles by hand with unscaled time, so a change in
 * time scale does not change the rain. LateUpdate scales the root with the camera zoom and fixes
 * the ground and raindrop heights.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TacticsRain : MonoBehaviour
{
	[SerializeField]
	private Transform Root;

	[SerializeField]
	private Transform Ground;

	[SerializeField]
	private Transform RainDrops;

	[SerializeField]
	private Camera Camera;

	[SerializeField]
	private MeshRenderer Fog;

	[SerializeField]
	private ParticleSystem[] Particles;

	private float defaultCameraSize;

	[NonSerialized]
	private List<float> rates = new List<float>();

	private float rate = 1f;

	private float speed = 1f;

	public float Rate
	{
		get
		{
			return rate;
		}
		set
		{
			rate = Mathf.Clamp01(value);
			// Example: setting 0.5 halves each stored emission rate and sets simulation speed to
			// 1.25 times speed.
			SetRate(rate);
		}
	}

	private void SetRate(float value)
	{
		if (Particles == null)
		{
			return;
		}
		for (int i = 0; i < Particles.Length; i++)
		{
			ParticleSystem.EmissionModule emission = Particles[i].emission;
			// rates[i] is the emission rate recorded in Awake, so each change scales from that
			// value instead of compounding on the last one.
			emission.rateOverTimeMultiplier = value * rates[i];
			ParticleSystem.MainModule main = Particles[i].main;
			main.simulationSpeed = (1f + value * 0.5f) * speed;
		}
	}

	public void SetRain(bool value)
	{
		Root.gameObject.SetActive(value);
	}

	public void SetFog(bool value)
	{
		Fog.gameObject.SetActive(value);
	}

	public void SetFogColor(Color color)
	{
		// A new block replaces any earlier per-renderer overrides on the fog.
		MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
		materialPropertyBlock.SetColor("_TintColor", color);
		Fog.SetPropertyBlock(materialPropertyBlock);
	}

	private void Awake()
	{
		defaultCameraSize = Camera.orthographicSize;
		if (Particles != null)
		{
			for (int i = 0; i < Particles.Length; i++)
			{
				ParticleSystem.EmissionModule emission = Particles[i].emission;
				rates.Add(emission.rateOverTimeMultiplier);
			}
		}
	}

	private void Update()
	{
		if (Particles != null)
		{
			for (int i = 0; i < Particles.Length; i++)
			{
				Particles[i].Simulate(Time.unscaledDeltaTime, withChildren: true, restart: false);
			}
		}
	}

	private void LateUpdate()
	{
		// Zooming out to twice the starting size doubles the root's scale, so the rain covers the
		// same share of the view.
		float scale = Camera.orthographicSize / defaultCameraSize;
		Root.localScale = new Vector3(scale, scale, scale);
		// The ground stays at the world origin and the drops stay at height 0.01, however the
		// parent moves.
		Ground.transform.position = Vector3.zero;
		Vector3 position = RainDrops.position;
		position.y = 0.01f;
		RainDrops.position = position;
	}
}
