/*
 * Draws the objects on one layer through a second, hidden camera into a render texture sized from
 * the main camera and GameSettings.TransparentResolutionScale, then composites that texture over
 * the main camera's image using a material built from the overlay shader. The texture is built on
 * enable, rebuilt whenever the scaled pixel size changes and released on disable. Each rebuild
 * binds the texture both as the helper camera's target and as the material's _OverlayTex. The
 * helper camera is made once and copies the main camera's zoom every frame.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class ObjectHighlightEffect : MonoBehaviour
{
    [SerializeField]
    private Color highlightColor = new Color(1f, 1f, 1f, 0.25f);

    public Color HighlightColor
    {
        get
        {
            return highlightColor;
        }
        set
        {
            highlightColor = value;
            // Writes straight to the material, so it relies on CreateMaterial having run already,
            // which CreateRenderTexture does on enable.
            material.SetColor("_Color", highlightColor);
        }
    }

    public Color DefaultColor { get; private set; }

    [SerializeField]
    private Camera GameCamera;
    [SerializeField]
    private Shader OverlayShader;
    [SerializeField]
    private LayerMask ObjectsLayer;

    private Material material;
    private RenderTexture renderTexture;

    private int width;
    private int height;

    private Camera highlightCamera;

    private void Awake()
    {
        // Keeps the serialized color from load time, so callers can return to it after changing
        // HighlightColor.
        DefaultColor = highlightColor;
    }

    private void Reset()
    {
        // Reset runs when the component is added or reset in the editor, so a camera on the same
        // object is picked up by default.
        GameCamera = GetComponent<Camera>();
    }

    private void OnEnable()
    {
        CreateRenderTexture();
    }

    private void OnDisable()
    {
        DestroyRenderTexture();
    }

    private void Update()
    {
        // Example: a 1920×1080 camera with a scale of 0.5 gives 960×540; only a change in these
        // rounded numbers rebuilds the texture.
        int newWidth = Mathf.RoundToInt(GameCamera.pixelWidth * GameSettings.TransparentResolutionScale);
        int newHeight = Mathf.RoundToInt(GameCamera.pixelHeight * GameSettings.TransparentResolutionScale);

        if (newWidth != width || newHeight != height)
        {
            CreateRenderTexture();
        }
    }

    private void LateUpdate()
    {
        // Copied every frame so that zooming the main orthographic camera keeps the overlay lined
        // up with the scene.
        highlightCamera.orthographicSize = GameCamera.orthographicSize;
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        CreateMaterial();

        // Blits the camera image through the material that carries the highlight texture and the
        // tint.
        Graphics.Blit(source, destination, material);
    }

    private void CreateMaterial()
    {
        if (material == null)
        {
            material = new Material(OverlayShader);
            material.SetColor("_Color", highlightColor);
        }
    }

    private void CreateRenderTexture()
    {
        // The old texture is released first; the camera and material are then pointed at the new
        // one below.
        DestroyRenderTexture();

        width = Mathf.RoundToInt(GameCamera.pixelWidth * GameSettings.TransparentResolutionScale);
        height = Mathf.RoundToInt(GameCamera.pixelHeight * GameSettings.TransparentResolutionScale);
        Debug.Log("Creating a render texture for object highlights");
        renderTexture = new RenderTexture(width, height, 16, RenderTextureFormat.Default);
        renderTexture.filterMode = FilterMode.Bilinear;

        SetupCamera();
        // SetupCamera must come first because the helper camera does not exist before the first
        // rebuild.
        highlightCamera.targetTexture = renderTexture;

        CreateMaterial();
        material.SetTexture("_OverlayTex", renderTexture);
    }

    private void SetupCamera()
    {
        if (highlightCamera != null)
        {
            return;
        }

        // DontSave keeps the helper camera out of saved scenes; parenting it with zero local
        // offset makes it share the main camera's position and rotation.
        var cameraObject = new GameObject("Objects Camera", typeof(Camera));
        cameraObject.hideFlags = HideFlags.DontSave;
        cameraObject.transform.SetParent(GameCamera.transform, false);
        cameraObject.transform.localPosition = Vector3.zero;
        cameraObject.transform.localScale = Vector3.one;

        highlightCamera = cameraObject.GetComponent<Camera>();
        highlightCamera.orthographic = GameCamera.orthographic;
        highlightCamera.orthographicSize = GameCamera.orthographicSize;
        highlightCamera.cullingMask = ObjectsLayer;
        // Clearing to fully transparent black keeps alpha at zero wherever no layer object is
        // drawn.
        highlightCamera.clearFlags = CameraClearFlags.SolidColor;
        highlightCamera.backgroundColor = new Color(0, 0, 0, 0);
        // One below the main camera's depth, so it renders earlier in the frame.
        highlightCamera.depth = GameCamera.depth - 1;
        highlightCamera.allowMSAA = false;
        highlightCamera.useOcclusionCulling = false;
        highlightCamera.allowHDR = true;
    }

    private void DestroyRenderTexture()
    {
        if (renderTexture != null)
        {
            renderTexture.Release();
            renderTexture = null;
        }
    }
}
