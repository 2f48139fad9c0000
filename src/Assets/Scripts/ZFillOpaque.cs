/*
 * Creates a child camera that copies the main camera, renders one step earlier, and draws with
 * ZFillShader in place of each shader's RenderType. The main camera then stops clearing, so it
 * draws over the child camera's output. LateUpdate copies the orthographic size to the child each
 * frame.
 */
using UnityEngine;

public class ZFillOpaque : MonoBehaviour
{
	[SerializeField]
	private Camera Camera;
	[SerializeField]
	private Shader ZFillShader;

	private Camera zFillCamera;

	private void Reset()
	{
		Camera = GetComponent<Camera>();
	}

	private void Awake()
	{
		GameObject go = new GameObject("Z-Fill Camaera");
		go.transform.SetParent(Camera.transform, false);
		zFillCamera = go.AddComponent<Camera>();
		zFillCamera.CopyFrom(Camera);
		zFillCamera.depth -= 1;
		zFillCamera.SetReplacementShader(ZFillShader, "RenderType");

		Camera.clearFlags = CameraClearFlags.Nothing;
	}

	private void LateUpdate()
	{
		zFillCamera.orthographicSize = Camera.orthographicSize;
	}
}
