/*
 * Places the object partway between its start position and a follow point, offset from a target,
 * per axis, then adds random jitter. Start captures the offset and anchor.
 */
using System;
using UnityEngine;

/// <summary>
/// Перемещает текущий объект в сторону заданного объекта наблюдения.
/// </summary>
public class TrackingCamera : MonoBehaviour
{
    [SerializeField]
    private Transform objectToTrack;

    private Vector3 offset;
    private Vector3 anchor;

    [Range(0.0f, 1.0f)]
    public float trackAmountX = 0.5f;
    [Range(0.0f, 1.0f)]
    public float trackAmountY = 0.5f;
    [Range(0.0f, 1.0f)]
    public float trackAmountZ = 0.5f;
    
    public float screenShakeAmount = 0.1f;

    private void Start()
    {
        // With no target, the offset is the start position, so the follow point equals the anchor
        // and the object stays put apart from the shake.
        offset = objectToTrack != null ? transform.position - objectToTrack.transform.position : transform.position;
        anchor = transform.position;
    }
    
    private void Update()
    {
        Vector3 trackedObjectPosition = objectToTrack != null ? objectToTrack.transform.position + offset : Vector3.zero + offset;

        // A track amount of 0 pins that axis to the anchor and 1 follows fully. Example: at 0.5, a
        // target that moved 4 units moves the object 2.
        transform.position = new Vector3(Mathf.Lerp(anchor.x, trackedObjectPosition.x, trackAmountX),
                                         Mathf.Lerp(anchor.y, trackedObjectPosition.y, trackAmountY),
                                         Mathf.Lerp(anchor.z, trackedObjectPosition.z, trackAmountZ));

        DoTheScreenShake();
    }

    private void DoTheScreenShake()
    {
        // The jitter does not build up, because the position is rebuilt from the anchor every
        // frame before it is added.
        transform.position += new Vector3(
              LMath.GaussianRandom(0, screenShakeAmount),
              LMath.GaussianRandom(0, screenShakeAmount),
              LMath.GaussianRandom(0, screenShakeAmount)
          );
    }
}
