/*
 * Draws an outline for one object at a time. A second orthographic camera renders the object's
 * renderers with a replacement shader into a temporary render texture. A quad under the game
 * camera shows that texture at the object's screen position. Initialize must run first to wire the
 * cameras, material and culling group; SetOutlineObject then gathers renderers and starts
 * visibility tracking, and ClearOutline undoes it and rolls back the TacticsUnit counters. Each
 * frame Update refreshes culling, LateUpdate moves camera and quad, and OnPreCull/OnPostRender put
 * the renderers on the outline layer and restore them.
 */
using System.Collections.Generic;
using UnityEngine;

public class OutlineEffect : MonoBehaviour
{

	[SerializeField] private Shader OutlinedObjectShader;
	[SerializeField] private LayerMask OutlineLayer;
	[SerializeField] private float WindowSize = 2f;
	[SerializeField] private Camera outlineCamera;
	[SerializeField] private MeshRenderer Quad;
	private float outlineThikness = 3f;
	private Color color;
	public bool IsActive { get; private set; }
	/// <summary>
	/// Thickness is scaled to the current texture height, so thickness 3 at height 540 sends 3 *
	/// 540 / 1080 = 1.5 to the shader.
	/// </summary>
	public float OutlineThikness { get { return outlineThikness; } set { outlineThikness = value; material.SetFloat("_OutlineDist", OutlineThikness * (height / 1080f)); } }
	public Color Color { get { return color; } set { color = value; UpdateColor(); } }
	/// <summary>
	/// The first entry is the primary object passed to SetOutlineObject; any additional object
	/// comes after it.
	/// </summary>
	public GameObject OutlinedObject { get { if (!IsCleared) { return outlinedObjects[0]; } return null; } }
	public bool IsCleared { get { return outlinedObjects.Count == 0; } }
	public bool IsHandledManually { get; set; }
	public void Initialize(OutlineEffectManager manager)
	{
		this.manager = manager;
		gameCamera = manager.GameCamera;
		gameObject.hideFlags = HideFlags.DontSave;
		gameObject.transform.SetParent(gameCamera.transform, false);
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = Vector3.one;
		outlineCamera.clearFlags = CameraClearFlags.Color;
		outlineCamera.backgroundColor = Color.clear;
		outlineCamera.orthographicSize = WindowSize;
		outlineCamera.cullingMask = OutlineLayer;
		// Lower depth makes the outline camera render before the game camera, so the texture is
		// filled before the quad is drawn.
		outlineCamera.depth = gameCamera.depth - 1;
		outlineCamera.farClipPlane = gameCamera.farClipPlane;
		// An empty replacement tag makes every renderer this camera draws use
		// OutlinedObjectShader.
		outlineCamera.SetReplacementShader(OutlinedObjectShader, "");
		material = Quad.material;
		Quad.gameObject.SetActive(false);
		outlineCamera.enabled = false;
		zOffsetId = Shader.PropertyToID("_OutlineZOffset");
		// The camera's forward vector is flattened onto the horizontal plane; SetImagePosition
		// measures depth along it.
		depthNormal = gameCamera.transform.forward;
		depthNormal.y = 0;
		depthNormal.Normalize();
		cullingGroup = new CullingGroup();
		cullingGroup.targetCamera = manager.GameCamera;
		// The group's single bounding sphere is supplied later by GetRenderers.
		cullingGroup.onStateChanged = CullingChanged;
	}
	private void CullingChanged(CullingGroupEvent sphere)
	{
		if (!IsActive)
			return;
		if (sphere.hasBecomeVisible && !isVisible)
		{
			IsVisible = true;
		}
		else if (sphere.hasBecomeInvisible && isVisible)
		{
			IsVisible = false;
		}
	}
	public bool IsVisible
	{
		get { return isVisible; }
		// isVisible always keeps the culling result, but while a Hide override is set, that
		// override decides what is applied.
		private set
		{
			isVisible = value;
			if (!overrideVisibility.HasValue)
			{
				SetVisibility(value);
			}
			else
			{
				SetVisibility(overrideVisibility.Value);
			}
		}
	}
	private void SetVisibility(bool visible)
	{
		// With the threshold at 0, the quad stays off until OnPostRender has rendered at least one
		// frame into the texture.
		Quad.gameObject.SetActive(visible && numActiveFrames > minActiveFramesBeforeShowingQuad);
		outlineCamera.enabled = visible;
		if (unit != null)
		{
			// VisibleOutlineCount changes only on a real transition, tracked by wasVisible, so
			// ClearOutline can undo exactly one increment.
			if (visible != wasVisible)
			{
				if (visible)
					unit.VisibleOutlineCount++;
				else
					unit.VisibleOutlineCount--;
			}
		}
		wasVisible = visible;
	}
	public void SetOutlineObject(GameObject obj, GameObject additional, Color color)
	{
		// Clearing first releases the previous unit's counters before this object is counted.
		ClearOutline();
		unit = obj.GetComponent<TacticsUnit>();
		if (unit != null)
		{
			unit.OutlineCount++;
		}
		outlinedObjects.Add(obj);
		if (additional != null)
		{
			outlinedObjects.Add(additional);
		}
		GetRenderers();
		// When no usable renderer was found, GetRenderers has already cleared the outline, so the
		// effect stays inactive.
		if (meshes.Count == 0)
		{
			return;
		}
		gameObject.SetActive(true);
		outlineCamera.enabled = true;
		Color = color;
		IsActive = true;
		numActiveFrames = 0;
		IsVisible = cullingGroup.IsVisible(0);
	}
	public void UpdateColor()
	{
		material.color = new Color(color.r, color.g, color.b, color.a * OutlineEffectManager.Alpha);
	}
	/// <summary>
	/// GetRenderers appends to meshes, so the list is emptied first to avoid duplicates.
	/// </summary>
	public void UpdateRenderers()
	{
		meshes.Clear();
		GetRenderers();
	}
	private void GetRenderers()
	{
		mainRenderer = null;
		// The renderer with the largest extents magnitude sets the culling sphere and window size,
		// e.g. extents (1,1,1) give about 1.73.
		Bounds b = new Bounds();
		float mainExtent = 0;
		for (int i = 0; i < outlinedObjects.Count; i++)
		{
			tempList.Clear();
			outlinedObjects[i].GetComponentsInChildren(false, tempList);
			for (int j = 0; j < tempList.Count; j++)
			{
				var mesh = tempList[j];
				if (mesh is ParticleSystemRenderer || mesh is SpriteRenderer)
					continue;
				if (!mesh.gameObject.activeInHierarchy)
					continue;
				if (mesh.gameObject.CompareTag("IgnoreOutline"))
					continue;
				meshes.Add(mesh);
				var currentBounds = mesh.bounds;
				float extent = currentBounds.extents.magnitude;
				if (extent > mainExtent)
				{
					b = currentBounds;
					mainExtent = extent;
					mainRenderer = mesh;
				}
			}
		}
		if (meshes.Count == 0)
		{
			Debug.LogError("tried to set outline for a disable object");
			// An active, automatically managed outline is cleared through the manager; otherwise
			// it is cleared here directly.
			if (IsActive && !IsHandledManually)
				OutlineEffectManager.ClearOutline(outlinedObjects[0]);
			else
				ClearOutline();
			return;
		}
		// Assume no part of the unit is on any other layer, only the root.
		objectsLayer = outlinedObjects[0].layer;
		if (mainRenderer != null)
		{
			BoundingSpheres[0] = new BoundingSphere(b.center, mainExtent);
			cullingGroup.SetBoundingSpheres(BoundingSpheres);
			SetWindowSize(mainExtent);
		}
	}
	private void SetWindowSize(float size)
	{
		// Take the ceiling to the next half, because outlines are always even (pixelwise) and
		// I wouldn't want a slightly dithered outline.
		size = Mathf.Clamp(Mathf.CeilToInt(size * 2f) / 2f, 0.5f, 4f);
		// Example: extent 1.73 gives CeilToInt(3.46) / 2 = 2, so the texture is rebuilt only when
		// the half-unit step changes.
		if (WindowSize == size)
			return;
		WindowSize = size;
		outlineCamera.orthographicSize = WindowSize;
		CreateRenderTexture();
	}
	public void ClearOutline()
	{
		IsActive = false;
		if (IsHandledManually)
		{
			IsHandledManually = false;
			manager.OnOutlineManuallyCleared(this);
		}
		outlinedObjects.Clear();
		meshes.Clear();
		// Outlines can be cleared before they're actually Awake
		if (Quad != null)
		{
			Quad.gameObject.SetActive(false);
		}
		if (outlineCamera != null)
		{
			outlineCamera.enabled = false;
		}
		// The visible count is decremented only if SetVisibility had counted this outline as
		// visible.
		if (unit != null)
		{
			unit.OutlineCount--;
			if (wasVisible)
			{
				unit.VisibleOutlineCount--;
			}
			unit = null;
		}
		overrideVisibility = null;
		wasVisible = false;
		gameObject.SetActive(false);
	}
	public void Hide()
	{
		// The override makes later culling events apply hidden until Show clears it.
		overrideVisibility = false;
		if (isVisible)
		{
			IsVisible = false;
		}
	}
	public void Show()
	{
		overrideVisibility = null;
		// Re-applies when either the culling flag or the applied state is off, such as after a
		// Hide.
		if (!isVisible || !wasVisible)
		{
			IsVisible = true;
		}
	}
	public void SetDirtyCulling()
	{
		cullingDirty = true;
	}
	private Camera gameCamera;
	private int zOffsetId;
	private Vector3 depthNormal;
	private OutlineEffectManager manager;
	private static int outlineLayer;
	/// <summary>
	/// A one-element array reused on every SetBoundingSpheres call; Update edits its element in
	/// place.
	/// </summary>
	private BoundingSphere[] BoundingSpheres = new BoundingSphere[1];
	private CullingGroup cullingGroup;
	private bool isVisible;
	private bool wasVisible;
	private List<GameObject> outlinedObjects = new List<GameObject>();
	private TacticsUnit unit;
	private List<Renderer> tempList = new List<Renderer>();
	private List<Renderer> meshes = new List<Renderer>();
	private const int minActiveFramesBeforeShowingQuad = 0;
	private int numActiveFrames;
	private Renderer mainRenderer;
	private int objectsLayer;
	/// <summary>
	/// Filled in OnPreCull and read back by index in OnPostRender, so it must follow the order of
	/// meshes.
	/// </summary>
	private List<bool> meshEnableStates = new List<bool>();
	private RenderTexture renderTexture;
	private int height;
	private int outlineSize;
	private Material material;
	private bool? overrideVisibility;
	private bool cullingDirty;
	const float designHeight = 1920f;
	const float averageDistance = 20f;
	void Awake()
	{
		// Converts the mask to a layer index, e.g. 256 gives 8; the static field is shared by all
		// instances.
		outlineLayer = BitmaskToLayer(OutlineLayer);
	}
	private void OnEnable()
	{
		CreateRenderTexture();
	}
	private void OnDisable()
	{
		DestroyRenderTexture();
	}
	private void OnPreCull()
	{
		if (!isVisible || !IsActive)
			return;
		for (int i = 0; i < meshes.Count; i++)
		{
			var mesh = meshes[i];
			meshEnableStates.Add(mesh.enabled);
			mesh.enabled = true;
			// Moving the renderer onto the outline layer lets the outline camera's culling mask
			// pick it up; it is forced on even if disabled.
			mesh.gameObject.layer = outlineLayer;
		}
	}
	private void OnPostRender()
	{
		if (!isVisible || !IsActive)
			return;
		for (int i = 0; i < meshes.Count; i++)
		{
			var mesh = meshes[i];
			mesh.gameObject.layer = objectsLayer;
			mesh.enabled = meshEnableStates[i];
		}
		meshEnableStates.Clear();
		if (numActiveFrames == minActiveFramesBeforeShowingQuad && Quad != null)
		{
			Quad.gameObject.SetActive(true);
		}
		// Counting frames lets SetVisibility show the quad only once the texture has content.
		numActiveFrames++;
	}
	private void CreateRenderTexture()
	{
		if (gameCamera == null)
			return;
		DestroyRenderTexture();
		height = Mathf.RoundToInt(gameCamera.pixelHeight * GameSettings.TransparentResolutionScale);
		// The texture spans the same share of screen height as the window: height 1080, window 2
		// and game orthographic size 10 give 216 pixels square.
		outlineSize = Mathf.RoundToInt(height * WindowSize / gameCamera.orthographicSize);
		renderTexture = RenderTexture.GetTemporary(outlineSize, outlineSize, 16, RenderTextureFormat.Default);
		renderTexture.filterMode = FilterMode.Bilinear;
		outlineCamera.targetTexture = renderTexture;
		Quad.transform.localScale = new Vector3(WindowSize * 2f, WindowSize * 2f, WindowSize * 2f);
		material.mainTexture = renderTexture;
		// Reassigning recomputes the shader thickness for the new height.
		OutlineThikness = outlineThikness;
	}
	private void DestroyRenderTexture()
	{
		if (renderTexture != null)
		{
			outlineCamera.targetTexture = null;
			RenderTexture.ReleaseTemporary(renderTexture);
			renderTexture = null;
		}
	}
	private void LateUpdate()
	{
		if (!IsActive || !isVisible)
			return;
		// The texture is rebuilt when resolution or resolution scale changes.
		if (Mathf.RoundToInt(gameCamera.pixelHeight * GameSettings.TransparentResolutionScale) != height)
		{
			CreateRenderTexture();
		}
		Vector3 pos;
		if (mainRenderer != null)
		{
			pos = mainRenderer.bounds.center;
		}
		else
		{
			pos = outlinedObjects[0].transform.position;
		}
		SetCameraPosition(pos);
		SetImagePosition(pos);
	}
	private void Update()
	{
		// Reads as (unit moving) or cullingDirty; only the sphere's centre is updated, its radius
		// stays from GetRenderers.
		if (unit != null && unit.IsMoving || cullingDirty)
		{
			cullingDirty = false;
			ref var sphere = ref BoundingSpheres[0];
			sphere.position = mainRenderer.bounds.center;
			cullingGroup.SetBoundingSpheres(BoundingSpheres);
			var newVisible = cullingGroup.IsVisible(0);
			if (newVisible != isVisible)
			{
				IsVisible = newVisible;
			}
		}
	}
	private void SetCameraPosition(Vector3 objectPos)
	{
		Vector3 screenPoint = gameCamera.WorldToScreenPoint(objectPos);
		// Normalises to -0.5..0.5 around the screen centre, then scales to the game camera's
		// orthographic units; pixel 1440 of 1920 gives 0.25.
		screenPoint.x = (screenPoint.x / gameCamera.pixelWidth) - 0.5f;
		screenPoint.y = (screenPoint.y / gameCamera.pixelHeight) - 0.5f;
		screenPoint.x *= gameCamera.aspect * gameCamera.orthographicSize * 2;
		screenPoint.y *= gameCamera.orthographicSize * 2;
		screenPoint.z = 0;
		transform.localPosition = screenPoint;
	}
	private void SetImagePosition(Vector3 objectPos)
	{
		// An object that is in front of another world wise, will get a closer depth in the image.
		Vector3 objectDiff = objectPos - gameCamera.transform.position;
		// Example: 30 units along the flattened forward becomes 0.3, putting the quad at z 19.7
		// with a z offset of 0.6.
		float depthDist = Vector3.Dot(depthNormal, objectDiff);
		// This doesn't make much actual-world sense, but this is just how big the outline effect needs to be to look it's best
		depthDist *= 0.01f;
		// Move the quad back along the cameras forward vector depending on depth
		Quad.transform.localPosition = new Vector3(0, 0, averageDistance - depthDist);
		// Do this internally as to not screw up our position
		Quad.material.SetFloat(zOffsetId, depthDist * 2);
	}
	/// <summary>
	/// Sets the layer on obj and every descendant, depth first, skipping null entries.
	/// </summary>
	static void SetLayerRecursively(GameObject obj, int newLayer)
	{
		if (null == obj)
		{
			return;
		}
		obj.layer = newLayer;
		foreach (Transform child in obj.transform)
		{
			if (null == child)
				continue;
			SetLayerRecursively(child.gameObject, newLayer);
		}
	}
	static int BitmaskToLayer(int bitmask)
	{
		// Returns the index of the highest set bit. A zero or negative mask returns 31.
		int result = bitmask > 0 ? 0 : 31;
		while (bitmask > 1)
		{
			bitmask = bitmask >> 1;
			result++;
		}
		return result;
	}
	void OnDestroy()
	{
		// The culling group holds native resources and must be disposed explicitly.
		cullingGroup.Dispose();
		outlinedObjects.Clear();
	}
}
