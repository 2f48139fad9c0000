/*
 * Merges several skinned meshes into one SkinnedMeshRenderer placed under rootTransform. Bone
 * lists are concatenated, and each vertex's bone indices are shifted by the number of bones that
 * came before it. Bind poses are built relative to the root, and the source GameObjects are
 * destroyed afterwards. The root is moved to the origin while this runs and restored at the end.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkinnedMeshCombine
{
    #region Methods
    public static SkinnedMeshRenderer Combine(List<SkinnedMeshRenderer> smRenderers, Transform rootTransform)
    {
        // The root is zeroed so that every localToWorldMatrix and bind pose below is taken in the
        // root's own frame, independent of where the root stood.
        Vector3 position = rootTransform.position;
        Quaternion rotation = rootTransform.rotation;
        rootTransform.position = Vector3.zero;
        rootTransform.rotation = Quaternion.identity;
        List<Transform> list = new List<Transform>();
        List<BoneWeight> combinedBoneWeights = new List<BoneWeight>();
        List<CombineInstance> combineInstances = new List<CombineInstance>();
        int subMeshCount = 0;
        foreach (SkinnedMeshRenderer skinnedMeshRenderer in smRenderers)
        {
            subMeshCount += skinnedMeshRenderer.sharedMesh.subMeshCount;
        }
        int[] vertexCounts = new int[subMeshCount];
        int boneOffset = 0;
        for (int i = 0; i < smRenderers.Count; i++)
        {
            SkinnedMeshRenderer skinnedMeshRenderer2 = smRenderers[i];
            BoneWeight[] boneWeights = skinnedMeshRenderer2.sharedMesh.boneWeights;
            foreach (BoneWeight boneWeight in boneWeights)
            {
                BoneWeight item = boneWeight;
                // If the first renderer has 12 bones, a weight in the second renderer that points
                // at its bone 3 becomes 15, which is that bone's position in the combined list.
                item.boneIndex0 += boneOffset;
                item.boneIndex1 += boneOffset;
                item.boneIndex2 += boneOffset;
                item.boneIndex3 += boneOffset;
                combinedBoneWeights.Add(item);
            }
            boneOffset += skinnedMeshRenderer2.bones.Length;
            foreach (Transform item2 in skinnedMeshRenderer2.bones)
            {
                list.Add(item2);
            }
        }
        for (int k = 0; k < smRenderers.Count; k++)
        {
            SkinnedMeshRenderer skinnedMeshRenderer3 = smRenderers[k];
            CombineInstance item3 = default(CombineInstance);
            item3.mesh = skinnedMeshRenderer3.sharedMesh;
            vertexCounts[k] = item3.mesh.vertexCount;
            item3.transform = skinnedMeshRenderer3.transform.localToWorldMatrix;
            combineInstances.Add(item3);
        }
        List<Matrix4x4> bindposes = new List<Matrix4x4>();
        for (int l = 0; l < list.Count; l++)
        {
            // A missing bone gets an identity bind pose so bind poses stay aligned with the bone
            // list by index.
            if (list[l] == null)
            {
                bindposes.Add(Matrix4x4.identity);
            }
            else
            {
                bindposes.Add(list[l].worldToLocalMatrix * rootTransform.localToWorldMatrix);
            }
        }
        GameObject gameObject = new GameObject("Combined Mesh");
        gameObject.transform.SetParent(rootTransform, false);
        SkinnedMeshRenderer skinnedMeshRenderer4 = gameObject.AddComponent<SkinnedMeshRenderer>();
        skinnedMeshRenderer4.sharedMesh = new Mesh();
        // Submeshes are merged into one, and each instance's transform is applied. Vertices are
        // appended in renderer order, the same order the bone weights were collected in, so
        // weights line up with vertices. Only the first renderer's material is used.
        skinnedMeshRenderer4.sharedMesh.CombineMeshes(combineInstances.ToArray(), true, true);
        // smRenderers must hold at least one renderer; an empty list throws here.
        skinnedMeshRenderer4.sharedMaterial = smRenderers[0].sharedMaterial;
        skinnedMeshRenderer4.bones = list.ToArray();
        skinnedMeshRenderer4.sharedMesh.boneWeights = combinedBoneWeights.ToArray();
        skinnedMeshRenderer4.sharedMesh.bindposes = bindposes.ToArray();
        skinnedMeshRenderer4.sharedMesh.RecalculateBounds();
        for (int m = 0; m < smRenderers.Count; m++)
        {
            // Sources are destroyed immediately, so the renderers in the list are unusable after
            // the call.
            Object.DestroyImmediate(smRenderers[m].gameObject);
        }
        rootTransform.position = position;
        rootTransform.rotation = rotation;
        return skinnedMeshRenderer4;
    }
    #endregion
}
