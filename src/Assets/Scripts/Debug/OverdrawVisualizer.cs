/*
 * On Awake, makes the camera draw over a solid black background with a replacement shader, matched
 * by each shader's RenderType tag.
 */
using UnityEngine;

public class OverdrawVisualizer : MonoBehaviour
{
	[SerializeField]
	private Shader OverdrawShader;

	[SerializeField]
	private Camera Camera;

	private void Reset()
	{
		Camera = GetComponent<Camera>();
	}

	private void Awake()
	{
		Camera.clearFlags = CameraClearFlags.Color;
		Camera.backgroundColor = Color.black;
		Camera.SetReplacementShader(OverdrawShader, "RenderType");
	}
}
