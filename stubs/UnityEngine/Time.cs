// Stand-in for UnityEngine.Time: a fixed step per frame (EnginePlayer.FrameSeconds), scaled by timeScale.
namespace UnityEngine
{
    public class Time
    {
        internal static double s_Time, s_UnscaledTime, s_LevelLoadTime;
        internal static float s_DeltaTime = 1f / 30f, s_UnscaledDeltaTime = 1f / 30f;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime => s_DeltaTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float time => (float)s_Time;
        public static float unscaledTime => (float)s_UnscaledTime;
        public static float timeSinceLevelLoad => (float)(s_Time - s_LevelLoadTime);

        /// <summary>
        /// Adds a fixed step per frame, unlike Unity, which measures real elapsed time.
        /// </summary>
        internal static void Advance(float frameSeconds)
        {
            s_UnscaledDeltaTime = frameSeconds;
            s_DeltaTime = frameSeconds * timeScale;
            s_Time += s_DeltaTime;
            s_UnscaledTime += frameSeconds;
        }
    }
}
