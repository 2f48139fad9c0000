// Stand-in for UnityEngine.GameObject (shell, to be filled).
namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        public Transform transform { get; }
    }
}
