using UnityEngine;

public static class MathExtensions
{
    // Signed angle in degrees around the Y axis from one direction to another; positive turns right.
    public static float GetAngleTowards(Vector3 from, Vector3 to)
    {
        return (float)System.Math.Atan2(from.z * to.x - from.x * to.z, from.x * to.x + from.z * to.z) * Mathf.Rad2Deg;
    }
}
