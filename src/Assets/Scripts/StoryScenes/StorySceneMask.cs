/*
 * Renders a set of mask objects into an offscreen texture through a hidden child camera that sees
 * only the configured mask layer. The component stores itself as the static instance in Awake, and
 * GenerateMask forwards to that instance, throwing if none has woken yet. OnEnable builds the
 * render texture at the main camera's pixel size and creates the mask camera once; that camera
 * stays disabled, so it draws only when asked. Each GenerateMask call turns the given objects on,
 * renders once, turns them off again and returns the same shared texture, so a later call
 * overwrites what an earlier caller holds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StorySceneMask : MonoBehaviour
{
    [SerializeField]
    private Camera Camera;
    [SerializeField]
    private LayerMask MaskLayer;

    private static StorySceneMask instance;

    private RenderTexture renderTexture;
    private int width;
    private int height;
    private Camera maskCamera;

    public static Texture GenerateMask(List<GameObject> maskObjects)
    {
        if (instance == null)
        {
            throw new Exception("Story scene mask is not initialized yet!");
        }
        return instance.GenerateMaskInternal(maskObjects);
    }

    /// <summary>
    /// The mask objects are active only around the manual Render call, so they never appear in
    /// normal frames; the returned value is the renderTexture field itself, shared by every caller.
    /// </summary>
    private Texture GenerateMaskInternal(List<GameObject> maskObjects)
    {
        if (renderTexture == null)
        {
            CreateRenderTexture();
        }

        for (int i = 0; i < maskObjects.Count; i++)
        {
            maskObjects[i].SetActive(true);
        }

        maskCamera.Render();

        for (int i = 0; i < maskObjects.Count; i++)
        {
            maskObjects[i].SetActive(false);
        }

        return renderTexture;
    }

    private void Reset()
    {
        Camera = GetComponent<Camera>();
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        CreateRenderTexture();
    }

    private void Update()
    {
    }

    /// <summary>
    /// The static reference is cleared only while it still points at this component, so a newer
    /// instance that already registered in Awake keeps its place.
    /// </summary>
    private void OnDestroy()
    {
        DestroyRenderTexture();
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Releasing the old texture first keeps repeated OnEnable calls from piling up textures; the
    /// size is read once here, so a later screen resize is picked up only when this runs again.
    /// </summary>
    private void CreateRenderTexture()
    {
        DestroyRenderTexture();

        width = Camera.pixelWidth;
        height = Camera.pixelHeight;

        Debug.Log("Creating a render texture for the story scene mask");
        renderTexture = new RenderTexture(width, height, 16, RenderTextureFormat.Default);

        renderTexture.filterMode = FilterMode.Bilinear;

        SetupCamera();

        maskCamera.targetTexture = renderTexture;
    }

    private void SetupCamera()
    {
        if (maskCamera != null)
        {
            return;
        }

        // DontSave keeps the generated camera out of saved scenes.
        GameObject maskCameraObject = new GameObject("Mask Camera", typeof(Camera))
        {
            hideFlags = HideFlags.DontSave
        };

        maskCameraObject.transform.SetParent(Camera.transform, false);
        maskCameraObject.transform.localPosition = Vector3.zero;
        maskCameraObject.transform.localScale = Vector3.one;

        maskCamera = maskCameraObject.GetComponent<Camera>();

        // Copy the camera settings
        maskCamera.orthographic = Camera.orthographic;
        maskCamera.orthographicSize = Camera.orthographicSize;
        maskCamera.cullingMask = MaskLayer;
        maskCamera.clearFlags = CameraClearFlags.SolidColor;
        // A transparent black clear leaves every pixel not covered by a mask object at zero alpha.
        maskCamera.backgroundColor = new Color(0, 0, 0, 0);
        maskCamera.depth = Camera.depth - 1;
        maskCamera.allowMSAA = false;
        maskCamera.useOcclusionCulling = false;
        // Disabled so the camera never renders by itself, only on the explicit Render call in
        // GenerateMaskInternal.
        maskCamera.enabled = false;
    }

    private void DestroyRenderTexture()
    {
        if (renderTexture != null)
        {
            if (maskCamera != null)
            {
                maskCamera.targetTexture = null;
            }

            renderTexture.Release();
            renderTexture = null;
        }
    }
}
