/*
 * Randomizes a character's look once, when Unity wakes the component. It shows at most one hair,
 * facial hair and hat, keeps one body object, picks one skinned mesh and one material from the
 * serialized arrays, and switches the rest off. Hair and facial hair share one tinted material
 * instance so their colors match. Material picks go through a static dictionary keyed by Id, so
 * characters with the same Id draw from one list of indexes that refills once it is empty.
 * ResetRandomization empties every such list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class CharacterCustomizerAdvanced : MonoBehaviour
{
    /// <summary>
    /// Clears every Id's list, so the next UpdateMaterial for any Id refills it with all indexes.
    /// The dictionary is static, so without this call the lists outlive individual characters and
    /// scenes.
    /// </summary>
    public static void ResetRandomization()
    {
        materialRandomizationDic.Clear();
    }
    [SerializeField]
    [Tooltip("Unique Id for this character's randomization pool, to use all of the material variations before starting over.")]
    private string Id;
    [SerializeField]
    private Renderer[] Hairs;   
    [SerializeField]
    private Renderer[] FacialHairs;
    [SerializeField]
    private GameObject[] BodyMeshes;
    [FormerlySerializedAs("Color")]
    [SerializeField]
    private Gradient HairColor;
    [SerializeField]
    private Renderer[] Hats;
    [Space]
    [SerializeField]
    private Material[] MaterialVariations;
    [SerializeField]
    private Renderer[] MeshRenderers;
    [SerializeField]
    private Mesh[] MeshVariations;
    private void Awake()
    {
        var sharedHairMaterial = (Material)null;

        if (this.Hairs != null && this.Hairs.Length > 0)
        {
            // Range(int, int) excludes its upper bound, so this yields -1 to Length-1. The value
            // -1 matches no index and hides every hair. With 3 hairs, each of -1, 0, 1 and 2 has a
            // 1 in 4 chance.
            var indexWithOne = UnityEngine.Random.Range(-1, this.Hairs.Length);
            for (var i = 0; i < this.Hairs.Length; i++)
            {
                var hair = this.Hairs[i];
                if (i == indexWithOne)
                {
                    hair.gameObject.SetActive(true);
                    // Reading material gives this renderer its own instance, so tinting it leaves
                    // other characters that use the same asset untouched. The instance is kept so
                    // facial hair can reuse it and match the color.
                    sharedHairMaterial = hair.material;
                    // Sets a random color for the hair.
                    sharedHairMaterial.color = this.HairColor.Evaluate(UnityEngine.Random.value);
                    hair.sharedMaterial = sharedHairMaterial;
                }
                else
                {
                    hair.gameObject.SetActive(false);
                }
            }
        }

        if (this.FacialHairs != null && this.FacialHairs.Length > 0)
        {
            // No hair was shown, or none exist, so the first facial hair's own instance is tinted
            // and becomes the shared one. This happens even if that facial hair ends up hidden.
            if (sharedHairMaterial == null)
            {
                sharedHairMaterial = this.FacialHairs[0].material;
                sharedHairMaterial.color = this.HairColor.Evaluate(UnityEngine.Random.value);
            }

            // Same -1 rule as for hair, so a character may have no facial hair.
            var indexWithOne = UnityEngine.Random.Range(-1, this.FacialHairs.Length);
            for (var i = 0; i < this.FacialHairs.Length; i++)
            {
                if (i == indexWithOne)
                {
                    this.FacialHairs[i].gameObject.SetActive(true);
                    this.FacialHairs[i].sharedMaterial = sharedHairMaterial;
                }
                else
                {
                    this.FacialHairs[i].gameObject.SetActive(false);
                }
            }
        }

        if (this.Hats != null && this.Hats.Length > 0)
        {
            var indexWithOne = UnityEngine.Random.Range(-1, this.Hats.Length);
            for (var i = 0; i < this.Hats.Length; i++)
            {
                this.Hats[i].gameObject.SetActive(i == indexWithOne);
            }
        }

        // Needs at least two entries, and a single body is left as authored. Range(0, Length)
        // never gives -1, so exactly one body stays active.
        if (this.BodyMeshes != null && this.BodyMeshes.Length > 1)
        {
            var indexWithOne = UnityEngine.Random.Range(0, this.BodyMeshes.Length);
            for (var i = 0; i < this.BodyMeshes.Length; i++)
            {
                this.BodyMeshes[i].SetActive(i == indexWithOne);
            }
        }

        if (this.MeshVariations != null && this.MeshVariations.Length > 0)
        {
            // Returning here ends Awake, so UpdateMaterial is skipped as well.
            if (this.MeshRenderers == null || this.MeshRenderers.Length == 0)
            {
                Debug.LogError("Didn't set any meshese for mesh variations.");
                return;
            }
            else
            {
                // Only the first renderer receives the mesh, and it has to be a
                // SkinnedMeshRenderer.
                var mesh = this.MeshVariations[UnityEngine.Random.Range(0, this.MeshVariations.Length)];
                (this.MeshRenderers[0] as SkinnedMeshRenderer).sharedMesh = mesh;
            }
        }

        this.UpdateMaterial();
    }

    private void UpdateMaterial()
    {
        // With no variations, the renderers keep their authored materials.
        if (this.MaterialVariations == null || this.MaterialVariations.Length == 0)
        {
            return;
        }

        if (this.MeshRenderers == null || this.MeshRenderers.Length == 0)
        {
            Debug.LogError("Didn't set any meshese for material variations.");
            return;
        }

        var remainingItemIndexes = (List<int>)null;
        // Each Id's list is created on first use. While it is empty, it is filled with every index
        // of this character's MaterialVariations, so 4 variations give 0, 1, 2, 3.
        if (!String.IsNullOrEmpty(this.Id))
        {
            materialRandomizationDic.TryGetValue(this.Id, out remainingItemIndexes);
            if (remainingItemIndexes == null)
            {
                remainingItemIndexes = new List<int>();
                materialRandomizationDic[this.Id] = remainingItemIndexes;
            }
            if (remainingItemIndexes.Count == 0)
            {
                for (var i = 0; i < this.MaterialVariations.Length; i++)
                {
                    remainingItemIndexes.Add(i);
                }
            }
        }

        var material = (Material)null;
        if (remainingItemIndexes != null)
        {
            // The index comes from the shared list via PopRandomItem instead of a fresh uniform
            // roll.
            material = this.MaterialVariations[remainingItemIndexes.PopRandomItem()];
        }
        else
        {
            material = this.MaterialVariations[UnityEngine.Random.Range(0, this.MaterialVariations.Length)];
        }

        // Every renderer gets the same picked material.
        for (var i = 0; i < this.MeshRenderers.Length; i++)
        {
            this.MeshRenderers[i].material = material;
        }
    }

    private static Dictionary<string, List<int>> materialRandomizationDic = new Dictionary<string, List<int>>();
}
