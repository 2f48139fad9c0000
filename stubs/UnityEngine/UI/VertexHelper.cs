// Stand-in for UnityEngine.UI.VertexHelper: the mesh a Graphic fills (no vertices are kept).
using System;

namespace UnityEngine.UI
{
    public class VertexHelper : IDisposable
    {
        public void Clear() { }
        public void Dispose() { }
    }
}
