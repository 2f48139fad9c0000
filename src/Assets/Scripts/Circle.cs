/*
 * Draws a ring on a UI Image by giving it a material built from the assigned shader and feeding
 * that shader radius values on enable, on inspector edits and every frame. The RectTransform is
 * sized Radius by Radius, the shader's outer radius stays at 0.99, and the inner radius is pulled
 * in by Thickness measured in steps of one over Radius.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class Circle : MonoBehaviour
{
    [SerializeField]
    private float Thickness = 10f;
    [SerializeField]
    private float Radius = 100f;
    [SerializeField]
    private RectTransform RectTransform = null;
    [SerializeField]
    private Image Image = null;
    [SerializeField]
    private Shader Shader = null;

    [NonSerialized]
    private Material material = null;

    /// <summary>
    /// Shader property IDs shared by all instances; zero means they have not been looked up yet.
    /// </summary>
    private static int MinRadiusId = 0;
    private static int MaxRadiusId = 0;
    private static int ResolutionId = 0;
    private static int PixelSizeId = 0;

    private const float MaxRadius = 0.99f;

    void OnEnable()
    {
        InitializeMaterial();
    }

    void OnValidate()
    {
        if (RectTransform != null)
            RectTransform.sizeDelta = new Vector2(Radius, Radius);
        UpdateShader();
    }

    void LateUpdate()
    {
        if (RectTransform != null)
            RectTransform.sizeDelta = new Vector2(Radius, Radius);

        UpdateShader();
    }

    private void InitializeMaterial()
    {
        // Each component builds its material only once, even though OnEnable and every
        // UpdateShader call come through here.
        if (material != null)
            return;

        material = new Material(Shader);
        if (Image != null)
            Image.material = material;
    }

    private void UpdateShader()
    {
        InitializeMaterial();

        if (MinRadiusId == 0)
        {
            MinRadiusId = Shader.PropertyToID("_MinRadius");
            MaxRadiusId = Shader.PropertyToID("_MaxRadius");
            ResolutionId = Shader.PropertyToID("_Resolution");
            PixelSizeId = Shader.PropertyToID("_PixelSize");
        }

        // With Thickness 10 and Radius 100, pixelSize is 0.01 and the inner radius is 0.99 - 10 *
        // 0.01 = 0.89.
        var resolution = Radius;
        var pixelSize = 1f / Radius;

        material.SetFloat(ResolutionId, resolution);
        material.SetFloat(PixelSizeId, pixelSize);
        material.SetFloat(MaxRadiusId, MaxRadius);
        material.SetFloat(MinRadiusId, MaxRadius - Thickness * pixelSize);
    }
}
