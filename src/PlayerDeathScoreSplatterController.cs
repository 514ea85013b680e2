/*
 * Flies this object along an arc from its start position to a point in front of the third camera
 * transform listed by CameraController, turning to face it, over duration seconds. When the flight
 * is almost done, it hides its renderer, shows splatterImage and destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerDeathScoreSplatterController : MonoBehaviour
{
    public float radius = 1;
    public float duration = 5;
    public float arcHeight = 2;
    public MeshRenderer renderer;
    public GameObject splatterImage;
    public Text text_FinalScore;
    public Text text_GainedCoins;

    public float targetVerticalOffset = 1;

    Transform target;
    Vector3 lastTargetPos;
    Vector3 startPos;
    float lerpFactor = 0;
    float nearZ;
    
    void Start()
    {
        GameControllerSingletone instance = GameControllerSingletone.Instance;

        target = Camera.main.GetComponent<CameraController>().cams[2];

        nearZ = Camera.main.nearClipPlane;
        lastTargetPos = target.position;
        startPos = transform.position;
    }

    void Update()
    {
        // Smooths the target by moving a tenth of the way toward its current offset position each
        // frame.
        Vector3 targetPos = Vector3.Lerp(lastTargetPos, TargetPosWithOffset(), 0.1f);
        transform.position = Vector3.Lerp(startPos, targetPos, lerpFactor);
        // The sine term is zero at both ends and adds arcHeight on both Y and Z at the halfway
        // point.
        transform.position += new Vector3(0, 1, 1) * Mathf.Sin(lerpFactor * Mathf.PI) * arcHeight;
        lerpFactor = Mathf.Min(1, lerpFactor + Time.deltaTime / duration);

        transform.LookAt(target.position);

        lastTargetPos = targetPos;

        // The flight ends at 0.95 of the way, which is 4.75 seconds with the default duration of
        // 5.
        if (lerpFactor > 0.95f)
        {
            Destroy(gameObject);

            renderer.enabled = false;

            splatterImage.SetActive(true);
        }
    }

    Vector3 TargetPosWithOffset()
    {
        // Lies targetVerticalOffset above the target and 1.1 radii beyond the near clip plane
        // along its forward axis.
        return target.position
            + target.up * targetVerticalOffset
            + target.forward * (nearZ + 1.1f * radius);
    }
}
