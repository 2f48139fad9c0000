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
		Vector2 vector = Vector2.zero;
		for (int i = 0; i < Octaves; i++)
		{
			float frequency = i + 1;
			vector.x = (1f - 2f * Mathf.PerlinNoise(noisePos * frequency, 0f)) / frequency;
			vector.y = (1f - 2f * Mathf.PerlinNoise(0f, (noisePos + 0.5f) * frequency)) / frequency;
		}
		vector *= WindForce;
		Vector2 vector2 = vector - currentPos * GravityForce;
		angularVelocity += vector2 * Time.deltaTime;
		angularVelocity *= (1f - Time.deltaTime) * Damping;
		currentPos += angularVelocity * Time.deltaTime;
		currentPos.x = Mathf.Clamp(currentPos.x, 0f - MaxDistance, MaxDistance);
		currentPos.y = Mathf.Clamp(currentPos.y, 0f - MaxDistance, MaxDistance);
		base.transform.localRotation = Quaternion.LookRotation(new Vector3(currentPos.x, -10f, currentPos.y), Vector3.right);
	}
}
