/*
 * Keeps a secondary camera mirrored across a plane relative to Camera.main. Start builds the
 * reflection matrix once from the plane (0, 1, 0, 0) and sets a horizontally flipped projection.
 * LateUpdate then reflects the main camera's position and orientation again each frame. On the
 * main camera itself, the component removes itself.
 */
using UnityEngine;

[RequireComponent (typeof(Camera))]
public class PlanarReflection : MonoBehaviour
{
    private Camera mainCamera;
    private Camera reflectionCamera;
    private Matrix4x4 reflectionMatrix = new Matrix4x4();

	void Start () {
        mainCamera = Camera.main;
        reflectionCamera = GetComponent<Camera>();

        if (!reflectionCamera.Equals(mainCamera))
        {
            LMath.CalculateReflectionMatrix(ref reflectionMatrix, new Vector4(0.0f, 1.0f, 0.0f, 0.0f));
            UpdateReflectionCameraTransform();

            // Uses the main camera's projection with view-space x negated. It is set only once, so
            // later changes to the main camera's projection are not picked up.
            reflectionCamera.projectionMatrix = mainCamera.projectionMatrix * Matrix4x4.Scale(new Vector3(-1.0f, 1.0f, 1.0f));
        }
        else
        {
            Destroy(this);
        }
	}

    private void LateUpdate()
    {
        UpdateReflectionCameraTransform();
    }

    private void UpdateReflectionCameraTransform()
    {
        transform.position = reflectionMatrix.MultiplyPoint(mainCamera.transform.position);

        Vector3 newForward = reflectionMatrix.MultiplyVector(mainCamera.transform.forward);
        Vector3 newUp = reflectionMatrix.MultiplyVector(mainCamera.transform.up);
        // Forward and up are reflected separately and the rotation is rebuilt from them, because a
        // reflection cannot be written as a rotation.
        transform.rotation = Quaternion.LookRotation(newForward, newUp);
    }
}
