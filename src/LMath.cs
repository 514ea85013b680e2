using UnityEngine;

/// <summary>
/// Math helpers the engine lacks.
/// </summary>
public static class LMath
{
    /// <summary>
    /// A normally distributed random value (Box-Muller) around mean with the given spread.
    /// </summary>
    public static float GaussianRandom(float mean, float dispersion)
    {
        float u1 = 1f - Random.value;
        if (u1 <= 0f) u1 = float.Epsilon;
        float u2 = Random.value;
        float normal = (float)(System.Math.Sqrt(-2.0 * System.Math.Log(u1)) * System.Math.Cos(2.0 * System.Math.PI * u2));
        return mean + dispersion * normal;
    }

    /// <summary>
    /// Fills reflectionMat with the reflection across the plane (a, b, c, d): ax + by + cz + d = 0.
    /// </summary>
    public static void CalculateReflectionMatrix(ref Matrix4x4 reflectionMat, Vector4 plane)
    {
        reflectionMat.m00 = (1f - 2f * plane.x * plane.x);
        reflectionMat.m01 = (-2f * plane.x * plane.y);
        reflectionMat.m02 = (-2f * plane.x * plane.z);
        reflectionMat.m03 = (-2f * plane.w * plane.x);

        reflectionMat.m10 = (-2f * plane.y * plane.x);
        reflectionMat.m11 = (1f - 2f * plane.y * plane.y);
        reflectionMat.m12 = (-2f * plane.y * plane.z);
        reflectionMat.m13 = (-2f * plane.w * plane.y);

        reflectionMat.m20 = (-2f * plane.z * plane.x);
        reflectionMat.m21 = (-2f * plane.z * plane.y);
        reflectionMat.m22 = (1f - 2f * plane.z * plane.z);
        reflectionMat.m23 = (-2f * plane.w * plane.z);

        reflectionMat.m30 = 0f;
        reflectionMat.m31 = 0f;
        reflectionMat.m32 = 0f;
        reflectionMat.m33 = 1f;
    }
}
