/*
 * Stores serialized per-quad layout data and offers two editor commands. One recalculates the
 * normals of the shared mesh. The other flattens every tagged dirt mesh on the same grid to tiny
 * stepped heights, so each group of four vertices, treated as one quad, sits slightly above the
 * one before it.
 */
using System.Collections.Generic;
using UnityEngine;

public class EraseableMesh : MonoBehaviour
{
	[SerializeField]
	public List<Vector4> quadPositions;

	[SerializeField]
	public List<float> quadWidth;

	[SerializeField]
	public List<float> quadFloorHeight;

	[SerializeField]
	public List<Vector3> rotationAngle;

	[SerializeField]
	public Vector2 meshGrid;

	[SerializeField]
	public float zOrderOfCell;

	[SerializeField]
	public bool raycast;

	[ContextMenu("Recalculate Normals")]
	private void RecalculateNormals()
	{
		MeshFilter component = GetComponent<MeshFilter>();
		Mesh mesh = component.sharedMesh;
		// This changes the shared mesh itself, so every object that uses it gets the new normals.
		mesh.RecalculateNormals();
		component.sharedMesh = mesh;
	}

	[ContextMenu("Push Behind the Grid")]
	private void PushBehindTheGrid()
	{
		GameObject[] dirtMeshes = GameObject.FindGameObjectsWithTag("GeneratedDirtMesh");
		List<GameObject> list = new List<GameObject>();
		foreach (GameObject gameObject in dirtMeshes)
		{
			EraseableMesh component = gameObject.GetComponent<EraseableMesh>();
			// Matching on meshGrid picks meshes on the same grid, including this object if it has
			// the tag.
			if (component != null && component.meshGrid == meshGrid)
			{
				list.Add(gameObject);
			}
		}
		float heightStep = 0.00002f;
		// The start height is random in [0.00002, 0.0001], and the running height carries over
		// from one mesh to the next.
		float height = Random.Range(heightStep, heightStep * 5f);
		foreach (GameObject item in list)
		{
			MeshFilter meshFilter = item.GetComponent<MeshFilter>();
			if (!(meshFilter == null) && !(meshFilter.sharedMesh == null))
			{
				List<Vector3> vertices = new List<Vector3>();
				vertices.AddRange(meshFilter.sharedMesh.vertices);
				int quadVertex = 0;
				for (int j = 0; j < vertices.Count; j++)
				{
					// Example: vertices 0–3 get the start height, vertices 4–7 get it plus
					// 0.00002, and so on.
					if (quadVertex == 4)
					{
						height += heightStep;
						quadVertex = 0;
					}
					vertices[j] = new Vector3(vertices[j].x, height, vertices[j].z);
					quadVertex++;
				}
				meshFilter.sharedMesh.SetVertices(vertices);
			}
		}
	}
}
