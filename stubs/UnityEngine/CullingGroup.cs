// Stand-in for UnityEngine.CullingGroup (+CullingGroupEvent, BoundingSphere): holds its spheres; nothing is culled,
// so every sphere is visible and no state change is raised.
using System;

namespace UnityEngine
{
    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;

        public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
    }

    public struct CullingGroupEvent
    {
        public int index { get; }
        public bool hasBecomeVisible { get; }
        public bool hasBecomeInvisible { get; }
    }

    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        BoundingSphere[] spheres;
        int sphereCount;

        public StateChanged onStateChanged { get; set; }
        public Camera targetCamera { get; set; }

        public void SetBoundingSpheres(BoundingSphere[] array) { spheres = array; sphereCount = array.Length; }
        public void SetBoundingSphereCount(int count) => sphereCount = count;
        public bool IsVisible(int index) => true;
        public void Dispose() { }
    }
}
