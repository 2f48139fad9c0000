// Stand-in for UnityEngine.Cloth and ClothSkinningCoefficient: no cloth is simulated (no vertices).
namespace UnityEngine
{
    public struct ClothSkinningCoefficient
    {
        public float maxDistance;
    }

    public sealed class Cloth : Component
    {
        public ClothSkinningCoefficient[] coefficients { get; set; } = new ClothSkinningCoefficient[0];
        public Vector3[] vertices => new Vector3[0];

        /// <summary>
        /// Does nothing here; Unity fades the cloth simulation in or out.
        /// </summary>
        public void SetEnabledFading(bool enabled) { }
    }
}
