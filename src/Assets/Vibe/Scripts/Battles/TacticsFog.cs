/*
 * Animates scrolling fog by pushing global shader values: "_FogTex" (a white texture when none is
 * assigned), "_FogParams" and "_FogSecondary". Because of ExecuteInEditMode, the values are also
 * pushed in the editor. OnEnable and OnValidate rebind the texture and parameters. Update advances
 * both offsets every frame and re-sends them.
 */
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class TacticsFog : MonoBehaviour 
{

	#region Settings
	[SerializeField]
	[FormerlySerializedAs("FogHeigh")]
	public float FogHeight = 0.25f;
	[SerializeField]
	public float FogAmount = 0.5f;
	[SerializeField]
	public Vector2 FogSpeed = new Vector2(1f, 1f);
	[SerializeField]
	public Vector2 FogSpeed2 = new Vector2(1f, 1f);
	[SerializeField]
	private Texture FogTexture;
	#endregion
	#region PrivateFields
	private Texture2D fogOfWar;
	#endregion
	#region Static

	/// <summary>
	/// Property ids are shared by all instances and looked up lazily on first use. A value of 0
	/// means not yet looked up.
	/// </summary>
	private static int FogParamsId;
	private static int FogSecondaryId;

	#endregion

	#region UnityMessages

	void OnEnable()
	{
		if(FogTexture != null)
		{
			Shader.SetGlobalTexture("_FogTex", FogTexture);
		}
		else
		{
			Shader.SetGlobalTexture("_FogTex", Texture2D.whiteTexture);
		}
		UpdateShaderParameters();
	}
	
	void OnValidate()
	{
		if(FogTexture != null)
		{
			Shader.SetGlobalTexture("_FogTex", FogTexture);
		}
		else
		{
			Shader.SetGlobalTexture("_FogTex", Texture2D.whiteTexture);
		}
		UpdateShaderParameters();
	}

	private Vector2 secondaryOffset;

	private Vector2 fogOffset;

	private void UpdateShaderParameters()
	{
		if (FogParamsId == 0)
		{
			FogParamsId = Shader.PropertyToID("_FogParams");
			FogSecondaryId = Shader.PropertyToID("_FogSecondary");
		}
		// Packs the accumulated primary offset into x and y, with height in z and amount in w.
		Shader.SetGlobalVector(FogParamsId, new Vector4(fogOffset.x, fogOffset.y, FogHeight, FogAmount));
		Shader.SetGlobalVector(FogSecondaryId, secondaryOffset);
	}

	void Start()
	{
		// The secondary offset starts at a random point in [0,1] on each axis, while the primary
		// offset starts at zero.
		secondaryOffset = new Vector2(Random.Range(0f, 1f), Random.Range(0f, 1f));
	}

	void Update()
	{
		// Offsets grow without bound. A speed of (1,1) adds about 1/60 per axis at 60 frames per
		// second.
		fogOffset += FogSpeed * Time.deltaTime;
		secondaryOffset += FogSpeed2 * Time.deltaTime;
		UpdateShaderParameters();
	}
	#endregion
}
