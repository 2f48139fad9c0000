/*
 * Fades a roof in and out. SetVisibility sets the target, Update moves alpha toward 1 or 0 at
 * FadeSpeed per second, and UpdateAlpha applies each value in three places: per-material property
 * blocks, the alpha of shared fade materials, and the active state of extra objects. While the
 * roof is partly transparent, every collected material sits in the transparent render queue; at
 * full opacity it returns to the opaque queue. Shadow casters switch to shadow-only at zero alpha,
 * so the hidden roof still casts shadows. Editor context-menu commands tidy the arrays and look up
 * the roof's id from the battle grid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

public class TacticsRoof : MonoBehaviour
{
    public bool IsVisible { get; private set; }

    /// <summary>
    /// Only records the target; the fade itself runs in Update, so repeating the current value does
    /// nothing.
    /// </summary>
    public void SetVisibility(bool visible)
    {
        if (IsVisible == visible)
        {
            return;
        }

        IsVisible = visible;

        if (IsVisible)
        {
            SetVisiblityForObjects();
        }
    }

    [SerializeField]
    public MeshRenderer[] ObjectsToDisable;
    [SerializeField]
    public MeshRenderer[] ShadowCasters;

    [SerializeField]
    private Material[] FadeMaterials;
    [SerializeField]
    private GameObject[] ObjectsToDisableOnFullTransparency;

    [SerializeField]
    private int RoofId;

    private const float FadeSpeed = 2f;

    /// <summary>
    /// Authored alpha of each FadeMaterials entry, captured in Awake; index i matches
    /// FadeMaterials[i]. It stays null when there are no fade materials.
    /// </summary>
    private List<float> fadeMaterialAlphas;

    private MaterialPropertyBlock propertyBlock;
    private MaterialPropertyBlock shadowCasterPropertyBlock;
    /// <summary>
    /// Shader id for _Color, looked up once when the property blocks are first created.
    /// </summary>
    private static int ColorPropertyHash = -1;

    /// <summary>
    /// Materials of both renderer arrays; their render queue switches between 2000 (opaque
    /// geometry) and 3000 (transparent) during a fade.
    /// </summary>
    private List<Material> materials = new List<Material>();
    /// <summary>
    /// Shadow mode to restore for each ShadowCasters entry, filled in Awake in the same order as
    /// ShadowCasters, so that array must keep its order afterwards.
    /// </summary>
    private List<ShadowCastingMode> shadowCasting = new List<ShadowCastingMode>();

    private float alpha = 1;
    /// <summary>
    /// Starts at -1 so the first UpdateAlpha call never matches and always applies.
    /// </summary>
    private float previousAlpha = -1;

    /// <summary>
    /// True while the materials are in the transparent queue, so the queue loop runs only when
    /// crossing between opaque and faded.
    /// </summary>
    private bool setMaterialsToTransparent = false;

    private void Awake()
    {
        // With no shadow casters assigned, every MeshRenderer among the children is used.
        if (ShadowCasters == null || ShadowCasters.Length == 0)
        {
            ShadowCasters = GetComponentsInChildren<MeshRenderer>();
        }

        if (FadeMaterials.Length > 0)
        {
            fadeMaterialAlphas = new List<float>();

            for (int i = 0; i < FadeMaterials.Length; i++)
            {
                fadeMaterialAlphas.Add(FadeMaterials[i].color.a);
            }
        }

        foreach (MeshRenderer renderer in ObjectsToDisable)
        {
            materials.AddRange(renderer.materials);
        }

        foreach (MeshRenderer renderer in ShadowCasters)
        {
            materials.AddRange(renderer.materials);

            // Renderers whose name contains RoofShadow are remembered as shadow-only, so they cast
            // shadows without being drawn even while the roof is visible.
            if (renderer.name.Contains("RoofShadow"))
            {
                shadowCasting.Add(ShadowCastingMode.ShadowsOnly);
            }
            else
            {
                shadowCasting.Add(renderer.shadowCastingMode);
            }
        }

        IsVisible = true;
        alpha = 1;
        // Starts fully visible; UpdateAlpha(1) sets the opaque state and property blocks before
        // the first frame.
        UpdateAlpha(1);
        SetVisiblityForObjects();
    }

    private void Update()
    {
        // Nothing to do once alpha has reached the end that matches the target.
        if ((IsVisible && alpha == 1f) || (!IsVisible && alpha == 0f))
        {
            return;
        }

        if (IsVisible)
        {
            // At FadeSpeed 2 a full fade takes 0.5 s; at 60 frames per second, alpha moves by
            // about 0.033 each frame.
            alpha += Time.deltaTime * FadeSpeed;

            if (alpha < 1f)
            {
                UpdateAlpha(alpha);
            }
            else
            {
                // Clamped to exactly 1 so that both the early exit in Update and the opaque-queue
                // branch in UpdateAlpha match.
                alpha = 1f;
                UpdateAlpha(alpha);
                SetVisiblityForObjects();
            }
        }
        else
        {
            alpha -= Time.deltaTime * FadeSpeed;

            if (alpha > 0f)
            {
                UpdateAlpha(alpha);
            }
            else
            {
                alpha = 0;
                UpdateAlpha(0f);
                IsVisible = false;
                SetVisiblityForObjects();
            }
        }
    }

    private void UpdateAlpha(float alpha)
    {
        if (previousAlpha == alpha)
        {
            return;
        }

        previousAlpha = alpha;

        for (int i = 0; i < ObjectsToDisableOnFullTransparency.Length; i++)
        {
            // Extra objects stay active while any part of the roof shows, and are turned off only
            // at alpha 0.
            ObjectsToDisableOnFullTransparency[i].SetActive(alpha > 0f);
        }

        if (alpha == 1f && setMaterialsToTransparent)
        {
            setMaterialsToTransparent = false;
            for (int i = 0; i < materials.Count; i++)
            {
                materials[i].renderQueue = 2000;
            }
        }
        else if (alpha < 1f && !setMaterialsToTransparent)
        {
            setMaterialsToTransparent = true;
            for (int i = 0; i < materials.Count; i++)
            {
                materials[i].renderQueue = 3000;
            }
        }

        if (propertyBlock == null)
        {
            propertyBlock = new MaterialPropertyBlock();
            shadowCasterPropertyBlock = new MaterialPropertyBlock();
            ColorPropertyHash = Shader.PropertyToID("_Color");
        }

        for (int i = 0; i < ObjectsToDisable.Length; i++)
        {
            MeshRenderer renderer = ObjectsToDisable[i];
            if (renderer == null)
            {
                Debug.LogWarning("Missing renderer in roof.", gameObject);
                continue;
            }

            for (int j = 0; j < renderer.materials.Length; j++)
            {
                var materialColor = renderer.materials[j].color;

                // Keeps the material's own RGB and replaces only alpha; the block applies to
                // material slot j of this renderer alone.
                propertyBlock.SetColor(ColorPropertyHash, new Color(materialColor.r, materialColor.g, materialColor.b, alpha));

                renderer.SetPropertyBlock(propertyBlock, j);
            }
        }

        for (int i = 0; i < ShadowCasters.Length; i++)
        {
            MeshRenderer renderer = ShadowCasters[i];
            if (renderer == null)
            {
                Debug.LogWarning("Missing renderer in roof.", gameObject);
                continue;
            }

            // At alpha 0 the renderer switches to shadow-only and shadow alpha is forced to 1, so
            // the hidden roof still casts full shadows; otherwise the mode saved in Awake comes
            // back.
            renderer.shadowCastingMode = alpha == 0 ? ShadowCastingMode.ShadowsOnly : shadowCasting[i];
            var castShadowAlpha = alpha == 0 ? 1f : alpha;

            for (int j = 0; j < renderer.materials.Length; j++)
            {
                var materialColor = renderer.materials[j].color;

                shadowCasterPropertyBlock.SetColor(ColorPropertyHash, new Color(materialColor.r, materialColor.g, materialColor.b, castShadowAlpha));

                renderer.SetPropertyBlock(shadowCasterPropertyBlock, j);
            }
        }

        if (fadeMaterialAlphas != null)
        {
            for (int i = 0; i < fadeMaterialAlphas.Count; i++)
            {
                var color = FadeMaterials[i].color;

                // Scales the authored alpha: a material authored at 0.8 shows 0.4 at half fade.
                color.a = fadeMaterialAlphas[i] * alpha;

                FadeMaterials[i].color = color;
            }
        }
    }

    private void OnDestroy()
    {
        // Puts back the alpha captured in Awake, because UpdateAlpha writes straight to these
        // shared materials rather than to property blocks.
        if (fadeMaterialAlphas != null)
        {
            for (int i = 0; i < fadeMaterialAlphas.Count; i++)
            {
                if (FadeMaterials[i] != null)
                {
                    var color = FadeMaterials[i].color;

                    color.a = fadeMaterialAlphas[i];

                    FadeMaterials[i].color = color;
                }
            }
        }
    }

    private void SetVisiblityForObjects()
    {
        // Only reports missing entries in ObjectsToDisable; no renderer is changed here.
        for (int i = 0; i < ObjectsToDisable.Length; i++)
        {
            if (ObjectsToDisable[i] == null)
            {
                Debug.LogWarning("Missing renderer in roof.", gameObject);
                continue;
            }
        }
    }

    [ContextMenu("Hide")]
    private void Hide()
    {
        // Sets the flag directly, so Update fades alpha toward 0 from its current value.
        IsVisible = false;
        SetVisiblityForObjects();
    }

    [ContextMenu("Show")]
    private void Show()
    {
        IsVisible = true;
        SetVisiblityForObjects();
    }

    [ContextMenu("Cleanup Renderers")]
    private void CleanupRenderers()
    {
        // Drops unassigned or destroyed entries from each serialized array, since Unity's == null
        // also matches destroyed objects.
        var objectsToDisable = new List<MeshRenderer>(ObjectsToDisable);
        objectsToDisable.RemoveAll((a) => a == null);
        ObjectsToDisable = objectsToDisable.ToArray();

        var shadowCasters = new List<MeshRenderer>(ShadowCasters);
        shadowCasters.RemoveAll((a) => a == null);
        ShadowCasters = shadowCasters.ToArray();

        var fadeMaterials = new List<Material>(FadeMaterials);
        fadeMaterials.RemoveAll((a) => a == null);
        FadeMaterials = fadeMaterials.ToArray();

        var objectsToDisableOnFullTransparency = new List<GameObject>(ObjectsToDisableOnFullTransparency);
        objectsToDisableOnFullTransparency.RemoveAll((a) => a == null);
        ObjectsToDisableOnFullTransparency = objectsToDisableOnFullTransparency.ToArray();
    }

    [ContextMenu("Get Meshes")]
    private void GetMeshes()
    {
        // Replaces the whole ShadowCasters array with the child MeshRenderers, the same set Awake
        // falls back to.
        ShadowCasters = GetComponentsInChildren<MeshRenderer>();
    }

    [ContextMenu("Setup Roof ID")]
    private void SetupRoofId()
    {
        var battle = FindObjectOfType<Battle>();
        if (battle == null)
        {
            return;
        }

        // Averages the bounds centers of both renderer arrays: centers at (0,0,0) and (2,0,4) give
        // (1,0,2). With no renderers, the transform position is used.
        var averagePosition = Vector3.zero;
        int numObjects = 0;

        if (ShadowCasters != null)
        {
            foreach (var renderer in ShadowCasters)
            {
                averagePosition += renderer.bounds.center;
                numObjects++;
            }
        }

        if (ObjectsToDisable != null)
        {
            foreach (var renderer in ObjectsToDisable)
            {
                averagePosition += renderer.bounds.center;
                numObjects++;
            }
        }

        if (numObjects == 0)
        {
            averagePosition = transform.position;
        }
        else
        {
            averagePosition /= numObjects;
        }

        // The averaged point picks a grid cell; its CellRoofAreas entry becomes RoofId, and the
        // roof registers with the battle under that id. If no cell is found, RoofId is left
        // unchanged.
        var cell = battle.grid.GetCellByWorldCoords(averagePosition);

        if (cell == null)
        {
            return;
        }

        var index = battle.grid.GetCellIndex(cell.PositionX, cell.PositionY);
        RoofId = battle.grid.CellRoofAreas[index];
        battle.SetRoof(RoofId, this);
    }
}
