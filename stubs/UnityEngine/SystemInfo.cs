// Stand-in for UnityEngine.SystemInfo and UnityEngine.FrameTimingManager (+FrameTiming): the host's OS; no GPU timings.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
    }

    public struct FrameTiming
    {
        public double cpuFrameTime, gpuFrameTime;
    }

    public static class FrameTimingManager
    {
        public static void CaptureFrameTimings() { }
        public static uint GetLatestTimings(uint numFrames, FrameTiming[] timings) => 0;
    }
}
