// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, LineRenderer)
// and MeshFilter: they hold the values set on them, a renderer its box from data; nothing is drawn. Like Unity,
// `material`/`materials` give the renderer its own copies of its shared materials the first time they are read
// (a blank one when it has none).
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material[] sharedMaterials = new Material[0];
        [NonSerialized] private bool instanced;
        [NonSerialized] private MaterialPropertyBlock block;

        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        [SerializeField] private Bounds m_LocalBounds;

        // No mesh is measured: the box that data gives the renderer (m_LocalBounds, about the object; an empty box
        // at the object's position where none is given), as the world box around it turned and scaled.
        public Bounds bounds
        {
            get
            {
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 e = m_LocalBounds.extents;
                return new Bounds
                {
                    center = m.MultiplyPoint3x4(m_LocalBounds.center),
                    extents = new Vector3(Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                        Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                        Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z)
                };
            }
        }

        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
        }

        public Material material
        {
            get => materials[0];
            set { sharedMaterial = value; instanced = true; }
        }

        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    if (sharedMaterials.Length == 0) sharedMaterials = new Material[1];
                    for (int i = 0; i < sharedMaterials.Length; i++)
                        sharedMaterials[i] = sharedMaterials[i] != null ? new Material(sharedMaterials[i]) : new Material { name = name };
                    instanced = true;
                }
                return (Material[])sharedMaterials.Clone();
            }
            set { sharedMaterials = value; instanced = true; }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.properties.Clear();
            if (block != null) foreach (var p in block.properties) properties.properties[p.Key] = p.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = new MaterialPropertyBlock();
            foreach (var p in properties.properties) block.properties[p.Key] = p.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [field: SerializeField] public Transform[] bones { get; set; } = new Transform[0];
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [field: SerializeField] public Sprite sprite { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPositions(Vector3[] positions) => Array.Copy(positions, this.positions, Math.Min(positions.Length, this.positions.Length));
    }

    public sealed class MeshFilter : Component
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }
}
