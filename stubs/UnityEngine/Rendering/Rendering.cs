// Stand-in for UnityEngine.Rendering: CommandBuffer (holds its name; records nothing), CameraEvent, ShadowCastingMode.
using System;

namespace UnityEngine.Rendering
{
    public enum CameraEvent { BeforeForwardAlpha = 16 }

    public enum ShadowCastingMode { Off = 0, On = 1, ShadowsOnly = 3 }

    public class CommandBuffer : IDisposable
    {
        public string name { get; set; }

        public void Clear() { }
        public void DrawRenderer(Renderer renderer, Material material) { }
        public void Dispose() { }
    }
}
