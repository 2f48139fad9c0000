// Stand-in for UnityEngine.Graphics, UnityEngine.Gizmos and UnityEngine.RenderSettings: nothing is drawn; settings are stored.
namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>
        /// Copies nothing into dest, unlike Unity.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class Gizmos
    {
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
    }
}
