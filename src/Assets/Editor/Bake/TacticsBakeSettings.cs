/*
 * Inspector component that holds the bake options: a ground grid layer, optional raised-area
 * layers, texture size, shader choice, camera background colour and an extra culling radius.
 */
using UnityEngine;


public class TacticsBakeSettings : MonoBehaviour
{
	[Space(20)]
	[SerializeField] public TacticsBakingGroundLayer Ground;

	[Space(20)]
	[SerializeField] public bool HasRaisedRenderingLayer;

	[Space(20)]
	[SerializeField] public TacticsBakingGroundLayer[] RaisedAreas;

	/// <summary>
	/// TextureSize defaults to 4 * 1024, which is 4096.
	/// </summary>
	[Space(20)]
	[SerializeField] public int TextureSize = 4 * 1024;
	[SerializeField] public bool UseReplacementShaders = true;
	[SerializeField] public Color CameraBackgroundColor;
	
	[Tooltip("How much to add to the auto-generated culling radius.")]
	public float CullingRadiusOffset;

}
