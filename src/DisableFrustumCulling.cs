/*
 * Before each cull it swaps the camera's culling matrix for a huge orthographic box so objects are
 * not frustum culled. It restores the normal matrix when disabled.
 */
using UnityEngine;

public class DisableFrustumCulling : MonoBehaviour
{
    private Camera cam;

    private void Start()
    {
        cam = GetComponent<Camera>();
    }

    private void OnPreCull()
    {
        // The box spans plus or minus 99999 and is shifted back by half its depth, so it reaches
        // both in front of and behind the camera.
        cam.cullingMatrix = Matrix4x4.Ortho(-99999.0f, 99999.0f, -99999.0f, 99999.0f, 0.001f, 99999.0f)
             * Matrix4x4.Translate(Vector3.forward * -99999.0f / 2.0f) * cam.worldToCameraMatrix
        ;
    }

    private void OnDisable()
    {
        cam.ResetCullingMatrix();
    }
}
