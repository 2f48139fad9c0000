// Stand-in for UnityEngine.Camera (+CameraClearFlags, DepthTextureMode): holds its settings and does the projection
// maths from its transform (the camera looks along its +Z); nothing is rendered. Data may give its projection
// (m_Orthographic, m_OrthographicSize).
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    [System.Flags]
    public enum DepthTextureMode { None = 0, DepthNormals = 2 }

    public sealed class Camera : Behaviour
    {
        public bool allowDynamicResolution { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public RenderTexture targetTexture { get; set; }
        public bool useOcclusionCulling { get; set; } = true;

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
        public void Render() { }
        public void SetReplacementShader(Shader shader, string replacementTag) { }

        // Copies the other camera's settings and its position and rotation.
        public void CopyFrom(Camera other)
        {
            foreach (FieldInfo f in typeof(Camera).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                f.SetValue(this, f.GetValue(other));
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        // Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
        Vector2 HalfExtent()
        {
            float h = orthographic ? orthographicSize : (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        // Viewport (0..1 across the view, z = depth along the camera's forward) from a world point.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 e = HalfExtent();
            float scale = orthographic ? 1f : p.z;
            return new Vector3((p.x / (e.x * scale) + 1f) * 0.5f, (p.y / (e.y * scale) + 1f) * 0.5f, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        // position.z is the depth along the camera's forward.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector2 e = HalfExtent();
            float scale = orthographic ? 1f : position.z;
            var p = new Vector3((position.x / pixelWidth * 2f - 1f) * e.x * scale, (position.y / pixelHeight * 2f - 1f) * e.y * scale, position.z);
            return transform.position + transform.rotation * p;
        }

        // From the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.rotation * Vector3.forward : near - transform.position;
            return new Ray(near, direction);
        }
    }
}
