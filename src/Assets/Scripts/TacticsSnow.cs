/*
 * Runs a snow effect that follows an orthographic camera: it scales its root with the camera zoom
 * and steps its particles with unscaled time. Rate scales the authored emission rates, and Speed
 * and SpeedMultiplier both multiply the simulation speed. Awake records those rates and applies
 * the serialized rate, and OnValidate applies it again in the editor once the rates have been
 * recorded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TacticsSnow : MonoBehaviour
{
	[SerializeField]
	private Transform Root;

	[SerializeField]
	private Camera Camera;

	[SerializeField]
	[Range(0f, 1f)]
	private float rate = 1f;

	private float speedMultiplier = 1f;

	private float speed = 1f;

	[SerializeField]
	private ParticleSystem[] Particles;

	[NonSerialized]
	private List<float> rates = new List<float>();

	private float defaultCameraSize;

	public float Rate
	{
		get
		{
			return rate;
		}
		set
		{
			// Rate is not clamped, so a value such as 1.2 goes past the inspector's 0..1 range and
			// emits more than the authored rate.
			rate = value;
			SetRate(value);
		}
	}

	public float SpeedMultiplier
	{
		get
		{
			return speedMultiplier;
		}
		set
		{
			if (speedMultiplier != value)
			{
				speedMultiplier = value;
				// SetSpeed ignores its argument and recomputes the speed from both stored fields,
				// so either property can call it after updating its own field.
				SetSpeed(value);
			}
		}
	}

	public float Speed
	{
		get
		{
			return speed;
		}
		set
		{
			if (speed != value)
			{
				speed = value;
				SetSpeed(value);
			}
		}
	}

	public void ClearSnow()
	{
		for (int i = 0; i < Particles.Length; i++)
		{
			Particles[i].Clear();
		}
	}

	private void SetRate(float value)
	{
		for (int i = 0; i < Particles.Length; i++)
		{
			ParticleSystem.EmissionModule emission = Particles[i].emission;
			emission.rateOverTimeMultiplier = value * rates[i];
			ParticleSystem.MainModule main = Particles[i].main;
			// Example: rate 0.5, speed 1.2 and multiplier 1 give a simulation speed of 1.25 × 1.2
			// = 1.5.
			main.simulationSpeed = (1f + value * 0.5f) * speed * speedMultiplier;
		}
	}

	private void SetSpeed(float value)
	{
		for (int i = 0; i < Particles.Length; i++)
		{
			ParticleSystem.MainModule main = Particles[i].main;
			main.simulationSpeed = (1f + rate * 0.5f) * speed * speedMultiplier;
		}
	}

	private void Awake()
	{
		defaultCameraSize = Camera.orthographicSize;
		for (int i = 0; i < Particles.Length; i++)
		{
			ParticleSystem.EmissionModule emission = Particles[i].emission;
			rates.Add(emission.rateOverTimeMultiplier);
		}
		// The serialized rate is applied only after the authored rates have been recorded.
		SetRate(rate);
	}

	private void Update()
	{
		for (int i = 0; i < Particles.Length; i++)
		{
			// Stepping with unscaled time keeps snow falling even when Time.timeScale is zero.
			Particles[i].Simulate(Time.unscaledDeltaTime, withChildren: true, restart: false);
		}
	}

	private void LateUpdate()
	{
		float scale = Camera.orthographicSize / defaultCameraSize;
		Root.localScale = new Vector3(scale, scale, scale);
	}

	private void OnValidate()
	{
		// The count check stops SetRate from indexing rates before Awake has filled the list.
		if (Particles != null && rates.Count == Particles.Length)
		{
			SetRate(rate);
		}
	}
}
