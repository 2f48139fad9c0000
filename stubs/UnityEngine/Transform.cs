// Stand-in for UnityEngine.Transform (shell, to be filled).
namespace UnityEngine
{
    public class Transform : Component
    {
    }
}
