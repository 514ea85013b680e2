/*
 * Moves the object this script is on toward one of several anchor transforms and eases between
 * them. Setting CurrentCamId records the current position and forward direction and restarts the
 * blend. LateUpdate then interpolates from that record toward the chosen anchor, so each switch
 * takes about camSwitchDuration seconds.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public Transform[] cams = new Transform[1];
    public float camSwitchDuration = 0.5f;

    private int _currentCamId;
    public int CurrentCamId
    {
        get
        {
            return _currentCamId;
        }

        set
        {
            lerpFromPos = transform.position;
            lerpFromForward = transform.forward;
            lerpFactor = 0.0f;

            _currentCamId = value;
        }
    }

    public bool stable
    {
        get
        {
            // Reports arrival once the distance to the selected anchor is within 1e-07.
            return (transform.position - cams[CurrentCamId].position).magnitude <= 1e-07f;
        }
    }

    private void Start()
    {
        lerpFromPos = transform.position;
        lerpFromForward = transform.forward;
    }

    private Vector3 lerpFromPos;
    private Vector3 lerpFromForward;
    private float lerpFactor;
    private void LateUpdate()
    {
        float deltaTime = Time.deltaTime;

        transform.position = Vector3.Lerp(lerpFromPos,
                                          cams[CurrentCamId].position,
                                          lerpFactor);

        transform.forward = Vector3.Lerp(lerpFromForward,
                                          cams[CurrentCamId].forward,
                                          lerpFactor);

        // The factor advances after it is used, so the first frame after a switch stays at the
        // recorded pose. Example: a duration of 0.5 at 60 fps adds about 0.033 per frame and
        // reaches 1 after about 30 frames. After that the clamp holds the camera on the anchor.
        lerpFactor = Mathf.Clamp01(lerpFactor + (deltaTime / camSwitchDuration));
    }
}
