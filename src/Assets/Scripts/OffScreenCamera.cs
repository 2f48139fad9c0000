/*
 * Renders a camera at reduced resolution into its own render texture and scales the result back up
 * to the screen. SetOffscreenCamera attaches it with the game's resolution scale. Each frame,
 * OnPreRender points the camera at a texture sized to the scaled screen. OnRenderImage then blits
 * with the chosen filter, and OnPostRender clears the target again.
 */
using UnityEngine;

[ExecuteInEditMode]
public class OffscreenCamera : MonoBehaviour {
	[SerializeField]
	Camera Camera;
	[SerializeField, Range(0.1f, 1.0f)]
	float ResolutionScale = 1.0f;
	[SerializeField]
	FilterMode FilterMode = FilterMode.Bilinear;

	public RenderTexture RenderTexture { get; private set; }

	public static OffscreenCamera SetOffscreenCamera(Camera camera)
	{
		if (Application.platform == RuntimePlatform.XboxOne && Screen.width > 1920)
		{
			// Downsampling on Xbox is done at scan-out level
			return null;
		}
		// On the macOS player, no component is added and callers get null.
		if( Application.platform == RuntimePlatform.OSXPlayer)
			return null;
		OffscreenCamera comp = camera.gameObject.AddComponent<OffscreenCamera>();
		comp.Initialize(camera, GameSettings.ResolutionScale);
		return comp;
	}

	public void Initialize(Camera camera, float scaling)
	{
		Camera = camera;
		Camera.allowDynamicResolution = false;
		ResolutionScale = scaling;
	}

	void Reset()
	{
		Camera = GetComponent<Camera>();
	}

	void OnPreRender()
	{
		// A scale of exactly 1 leaves the camera rendering straight to the screen.
		if (Camera == null || ResolutionScale == 1.0f)
		{
			return;
		}

		// For example, 1920 by 1080 at 0.5 gives 960 by 540.
		int newWidth = Mathf.RoundToInt(Screen.width * ResolutionScale);
		int newHeight = Mathf.RoundToInt(Screen.height * ResolutionScale);
		// The texture is rebuilt only when the scaled size changes. The old one is detached from
		// the camera before it is destroyed.
		if (RenderTexture == null || RenderTexture.width != newWidth || RenderTexture.height != newHeight)
		{
			if (RenderTexture != null)
			{
				Camera.targetTexture = null;
				Destroy(RenderTexture);
			}

			Debug.Log("Creating a new render texture for offscreen camera");
			RenderTexture = new RenderTexture(newWidth, newHeight, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
			RenderTexture.useDynamicScale = false;
		}
		Camera.targetTexture = RenderTexture;
	}

	void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		if (Camera == null)
		{
			return;
		}

		// The filter mode decides how the small image is sampled when it is stretched to dest.
		src.filterMode = FilterMode;
		Graphics.Blit(src, dest);
	}

	void OnPostRender()
	{
		if (Camera == null || RenderTexture == null)
		{
			return;
		}

		Camera.targetTexture = null;
		RenderTexture.active = null;
	}

	void OnDestroy()
	{
		if (RenderTexture != null)
		{
			if (Camera != null)
			{
				Camera.targetTexture = null;
			}
			RenderTexture.active = null;
			Destroy(RenderTexture);
			RenderTexture = null;
		}
	}
}
