// Stand-in for UnityEngine.Resources: nothing to unload; the operation is done at once.
namespace UnityEngine
{
    public sealed class Resources
    {
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
