/*
 * Tilts the visuals around the forward and right axes in proportion to the change in per-frame
 * movement, clamped to plus or minus wiggleAngle. The tilt is applied on top of the rotation this
 * object had at Start.
 */
using UnityEngine;

public class VisualsWiggling : MonoBehaviour
{
    public Transform visuals;

    public float wiggleAngle = 30f;
    public float movementAmplification = 1f;
    [Range(0, 1)] public float lagAmount = 0.25f;
    private Vector3 lastPos;
    private Vector3 lastPosDelta = Vector3.zero;
    private Vector3 acceleration = Vector3.zero;

    private Quaternion defaultRotation;

    void Start()
    {
        lastPos = transform.position;
        defaultRotation = transform.rotation;
    }

    void Update()
    {
        float dT = Time.deltaTime;
        Vector3 delta = (transform.position - lastPos)*movementAmplification;
        acceleration = delta - lastPosDelta;
        // With a wiggleAngle of 30, an x acceleration of 0.5 tilts 15 degrees, while an x
        // acceleration of 2 is clamped to 30 degrees.
        Quaternion deltaRotation = Quaternion.AngleAxis(Mathf.Clamp(wiggleAngle*acceleration.x, -wiggleAngle, wiggleAngle), Vector3.forward)*
                                   Quaternion.AngleAxis(Mathf.Clamp(wiggleAngle*acceleration.z, -wiggleAngle, wiggleAngle), Vector3.right)*
                                   defaultRotation;
        visuals.rotation = deltaRotation;


        lastPos = transform.position;
        // Smooths the stored movement: with a lag of 0.25, it keeps 75% of the new delta and 25%
        // of the old one.
        lastPosDelta = Vector3.Lerp(delta, lastPosDelta, lagAmount);
    }
}
