// Stand-in for UnityEngine.Mesh, BoneWeight and CombineInstance: a mesh holds its arrays; CombineMeshes appends
// the meshes' arrays (vertices moved by their matrices when asked). Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct BoneWeight : IEquatable<BoneWeight>
    {
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }

        public bool Equals(BoneWeight other) => boneIndex0 == other.boneIndex0 && boneIndex1 == other.boneIndex1 && boneIndex2 == other.boneIndex2 && boneIndex3 == other.boneIndex3;
        public override bool Equals(object other) => other is BoneWeight w && Equals(w);
        public override int GetHashCode() => HashCode.Combine(boneIndex0, boneIndex1, boneIndex2, boneIndex3);
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public int subMeshCount { get; set; } = 1;
        public int vertexCount => vertices.Length;

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
            colors = new Color[0];
            boneWeights = new BoneWeight[0];
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        /// <summary>
        /// Only channel 0 is kept, whereas Unity stores the other channels as further UV sets.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        /// <summary>
        /// The submesh is ignored and all triangles are replaced, while Unity sets only that
        /// submesh's indices.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh) => this.triangles = triangles.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void GetColors(List<Color> colors) { colors.Clear(); colors.AddRange(this.colors); }
        /// <summary>
        /// This method and the next do nothing here, whereas Unity computes bounds and normals from
        /// the vertices.
        /// </summary>
        public void RecalculateBounds() { }
        public void RecalculateNormals() { }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var v = new List<Vector3>(); var t = new List<int>(); var u = new List<Vector2>(); var c = new List<Color>(); var w = new List<BoneWeight>();
            foreach (var ci in combine)
            {
                foreach (int i in ci.mesh.triangles) t.Add(v.Count + i);
                foreach (var p in ci.mesh.vertices) v.Add(useMatrices ? ci.transform.MultiplyPoint3x4(p) : p);
                u.AddRange(ci.mesh.uv); c.AddRange(ci.mesh.colors); w.AddRange(ci.mesh.boneWeights);
            }
            vertices = v.ToArray(); triangles = t.ToArray(); uv = u.ToArray(); colors = c.ToArray(); boneWeights = w.ToArray();
            // Unmerged, only the count changes and one triangle array holds all, while Unity gives
            // each instance its own submesh.
            subMeshCount = mergeSubMeshes ? 1 : combine.Length;
        }
    }
}
