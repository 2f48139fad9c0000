/*
 * Sways a lantern by turning its local rotation from a damped 2D offset driven by noise. Each
 * frame, Perlin noise gives a wind push and a spring term pulls the offset back toward the centre.
 * Damping then drains the velocity, and the offset is clamped to MaxDistance before the transform
 * is aimed almost straight down.
 */
using UnityEngine;

public class Lantern : MonoBehaviour
{
	[SerializeField]
	private Light Light;

	[SerializeField]
	private ParticleSystem Glow;

	[SerializeField]
	private float WindForce = 1f;

	[SerializeField]
	private float GravityForce = 1f;

	[SerializeField]
	private float WindFrequency = 1f;

	[SerializeField]
	private int Octaves = 2;

	[SerializeField]
	private float MaxDistance = 0.1f;

	[SerializeField]
	private float Damping = 0.9f;

	private Vector2 currentPos;

	private Vector2 angularVelocity = Vector2.zero;

	private float noisePos;

	private void Start()
	{
		currentPos = Random.insideUnitCircle;
		noisePos = Random.value;
	}

	private void Update()
	{
		noisePos += Time.deltaTime * WindFrequency;
		Vector2 wind = Vector2.zero;
		for (int i = 0; i < Octaves; i++)
		{
			float frequency = i + 1;
			wind.x = (1f - 2f * Mathf.PerlinNoise(noisePos * frequency, 0f)) / frequency;
			wind.y = (1f - 2f * Mathf.PerlinNoise(0f, (noisePos + 0.5f) * frequency)) / frequency;
		}
		wind *= WindForce;
		// The pull back grows with the offset, so GravityForce acts as a spring constant.
		Vector2 acceleration = wind - currentPos * GravityForce;
		angularVelocity += acceleration * Time.deltaTime;
		// Example: at 60 fps with Damping 0.9, velocity is multiplied by about 0.885 each frame.
		angularVelocity *= (1f - Time.deltaTime) * Damping;
		currentPos += angularVelocity * Time.deltaTime;
		currentPos.x = Mathf.Clamp(currentPos.x, 0f - MaxDistance, MaxDistance);
		currentPos.y = Mathf.Clamp(currentPos.y, 0f - MaxDistance, MaxDistance);
		// With the down component at -10 and the offset clamped to ±0.1 by default, the tilt stays
		// under one degree.
		base.transform.localRotation = Quaternion.LookRotation(new Vector3(currentPos.x, -10f, currentPos.y), Vector3.right);
	}
}
