/*
 * Copies a Cloth's per-vertex max distances and vertex positions into serialized arrays, on Reset
 * or from the context menu. GetMaxDistanceFromCloth then finds the stored distance for a mesh
 * vertex by matching its position within 0.001.
 */
using UnityEngine;

public class ClothFix : MonoBehaviour
{
	[SerializeField]
	private Cloth Cloth;

	[SerializeField]
	private SkinnedMeshRenderer SkinnedMesh;

	[SerializeField]
	private float[] Distances;

	[SerializeField]
	private Vector3[] Positions;

	private void Reset()
	{
		Cloth = GetComponent<Cloth>();
		SkinnedMesh = GetComponent<SkinnedMeshRenderer>();
		CollectCoefficients();
	}

	[ContextMenu("CollectCoefficients")]
	private void CollectCoefficients()
	{
		if (Cloth == null)
		{
			Debug.LogError("No cloth is set", base.gameObject);
			return;
		}
		Distances = new float[Cloth.coefficients.Length];
		for (int i = 0; i < Distances.Length; i++)
		{
			Distances[i] = Cloth.coefficients[i].maxDistance;
		}
		Positions = new Vector3[Cloth.vertices.Length];
		for (int j = 0; j < Cloth.vertices.Length; j++)
		{
			Positions[j] = Cloth.vertices[j];
		}
		// The lookup pairs Positions[i] with Distances[i], so the two arrays must be the same
		// length; a mismatch is only logged.
		if (Distances.Length != Positions.Length)
		{
			Debug.LogError("The number of vertices and coefficients doesn't match");
		}
	}

	private float GetMaxDistanceFromCloth(Vector3 meshVertex)
	{
		for (int i = 0; i < Positions.Length; i++)
		{
			if (Vector3.Distance(Positions[i], meshVertex) < 0.001f)
			{
				return Distances[i];
			}
		}
		// If no stored position lies within tolerance, the result is float.MaxValue. Each call
		// searches all positions in order.
		return float.MaxValue;
	}
}
