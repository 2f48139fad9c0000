// Stand-in for UnityEngine.EventSystems.RaycastResult: one hit of a UI raycast.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public BaseRaycaster module;
        public float distance;
        public int depth;

        public GameObject gameObject { get; set; }
    }
}
