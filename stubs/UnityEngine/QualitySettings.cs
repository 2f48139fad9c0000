// Stand-in for UnityEngine.QualitySettings (+ShadowQuality, ShadowResolution) and UnityEngine.ScalableBufferManager:
// values are stored, nothing is rendered.
namespace UnityEngine
{
    /// <summary>
    /// Unity also defines All (hard and soft shadows), which this stub lacks.
    /// </summary>
    public enum ShadowQuality { Disable = 0, HardOnly = 1 }

    /// <summary>
    /// Unity also defines VeryHigh, which this stub lacks.
    /// </summary>
    public enum ShadowResolution { Low = 0, Medium = 1, High = 2 }

    public static class QualitySettings
    {
        public static int masterTextureLimit { get; set; }
        public static float shadowDistance { get; set; }
        public static ShadowResolution shadowResolution { get; set; }
        public static ShadowQuality shadows { get; set; }
        public static int vSyncCount { get; set; }
    }

    public static class ScalableBufferManager
    {
        public static float widthScaleFactor { get; private set; } = 1f;
        public static float heightScaleFactor { get; private set; } = 1f;

        public static void ResizeBuffers(float widthScale, float heightScale)
        {
            widthScaleFactor = widthScale;
            heightScaleFactor = heightScale;
        }
    }
}
