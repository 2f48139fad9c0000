// Stand-in for UnityEngine.Physics (+RaycastHit, Collider, BoxCollider, Rigidbody): no colliders are simulated,
// so rays hit nothing; the components hold their values.
namespace UnityEngine
{
    public struct RaycastHit { }

    public class Collider : Component { }

    public class BoxCollider : Collider { }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => false;
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results) => 0;
    }
}
