/*
 * Randomizes a character's look on Awake: the hair tint, whether hair, mustache, beard and hat are
 * shown, the mesh variant of the first renderer, and one material for all listed renderers. Hair,
 * mustache and beard share one material instance, tinted once from the HairColor gradient by the
 * first of them that is set. Material choices draw from a static pool of indices per Id, so
 * characters that share an Id take their variations from one list. ResetRandomization drops every
 * pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using System;

#pragma warning disable 649
public class CharacterCustomizer : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances and keyed by Id; entries persist until ResetRandomization clears
    /// them.
    /// </summary>
    static Dictionary<string, List<int>> materialRandomizationDic = new Dictionary<string, List<int>>();
    public static void ResetRandomization()
    {
        materialRandomizationDic.Clear();
    }

    [SerializeField]
    [Tooltip("Unique Id for this character's randomization pool, to use all of the material variations before starting over.")]
    string Id;
    [SerializeField]
    Renderer Hair;
    [SerializeField]
    Renderer Beard;
    [SerializeField]
    Renderer Mustache;
    [SerializeField]
    [FormerlySerializedAs("Color")]
    Gradient HairColor;
    [SerializeField]
    Renderer Hat;

    [SerializeField]
    [Space]
    Material[] MaterialVariations;
    [SerializeField]
    Renderer[] MeshRenderers;

    [SerializeField]
    Mesh[] MeshVariations;


    void Awake()
    {
        Material mat = null;
        if (Hair != null)
        {
            // Reading .material gives this renderer its own copy, so the tint does not alter the
            // material asset other characters use.
            mat = Hair.material;
            mat.color = HairColor.Evaluate(UnityEngine.Random.value);
            // Each of hair, mustache and beard is shown with a 50% chance, rolled separately.
            Hair.gameObject.SetActive(UnityEngine.Random.value < 0.5f);
            // Storing the instance as sharedMaterial lets the mustache and beard below reuse the
            // same tinted material instead of tinting their own.
            Hair.sharedMaterial = mat;
        }

        if (Mustache != null)
        {
            if (mat == null)
            {
                mat = Mustache.material;
                mat.color = HairColor.Evaluate(UnityEngine.Random.value);
            }
            Mustache.gameObject.SetActive(UnityEngine.Random.value < 0.5f);
            Mustache.sharedMaterial = mat;
        }

        if (Beard != null)
        {
            if (mat == null)
            {
                mat = Beard.material;
                mat.color = HairColor.Evaluate(UnityEngine.Random.value);
            }
            Beard.gameObject.SetActive(UnityEngine.Random.value < 0.5f);
            Beard.sharedMaterial = mat;
        }

        if (Hat != null)
        {
            // The hat is shown with a 75% chance.
            Hat.gameObject.SetActive(UnityEngine.Random.value < 0.75f);
        }

        if (MeshVariations != null && MeshVariations.Length > 0)
        {
            if (MeshRenderers == null || MeshRenderers.Length == 0)
            {
                Debug.LogError("Didn't set any meshese for mesh variations.");
                // Returning here also skips UpdateMaterial, so this character gets no material
                // variation either.
                return;
            }
            else
            {
                // The int overload of Range excludes the maximum, so every index from 0 to
                // Length-1 can be picked.
                var index = UnityEngine.Random.Range(0, MeshVariations.Length);
                var mesh = MeshVariations[index];
                ((SkinnedMeshRenderer)MeshRenderers[0]).sharedMesh = mesh;
            }
        }

        UpdateMaterial();
    }

    void UpdateMaterial()
    {
        if (MaterialVariations == null || MaterialVariations.Length == 0)
        {
            return;
        }

        if (MeshRenderers == null || MeshRenderers.Length == 0)
        {
            Debug.LogError("Didn't set any meshese for material variations.");
            return;
        }

        List<int> materialRandomizationIndices = null;

        if (string.IsNullOrEmpty(Id) == false)
        {
            materialRandomizationDic.TryGetValue(Id, out materialRandomizationIndices);

            if(materialRandomizationIndices == null)
            {
                materialRandomizationIndices = new List<int>();
                materialRandomizationDic[Id] = materialRandomizationIndices;
            }

            // An empty pool is refilled with every variation index, for example [0, 1, 2] for
            // three materials; this happens on an Id's first use or after the list has been
            // emptied.
            if (materialRandomizationIndices.Count == 0)
            {
                for (int i = 0; i < MaterialVariations.Length; i++)
                {
                    materialRandomizationIndices.Add(i);
                }
            }
        }

        Material material = null;

        if (materialRandomizationIndices != null)
        {
            material = MaterialVariations[materialRandomizationIndices.PopRandomItem()];
        }
        else
        {
            // Without an Id, each character picks independently, so the same material can repeat.
            material = MaterialVariations[UnityEngine.Random.Range(0, MaterialVariations.Length)];
        }

        for (int i = 0; i < MeshRenderers.Length; i++)
        {
            var meshRenderer = MeshRenderers[i];
            // Assigning .material gives each renderer its own instance of the chosen variation.
            meshRenderer.material = material;
        }
    }
}
