/*
 * Each frame, turns the visuals toward a direction made from the sideways movement since the last
 * frame and a fixed -z heading.
 */
using UnityEngine;

public class VisualsTurning : MonoBehaviour
{
    public Transform visuals;

    public float sidewaysTurningAmount = 30f;

    private Vector3 lastPos;

    // Use this for initialization
    void Start()
    {
        lastPos = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        float dT = Time.deltaTime;
        Vector3 delta = transform.position - lastPos;
        // Each frame moves the forward vector a fraction sidewaysTurningAmount times dT toward the
        // target. At 30 and 1/60 s, that is half the remaining gap.
        visuals.forward = visuals.forward +
                          sidewaysTurningAmount*dT*(new Vector3(delta.x, 0, -1).normalized - visuals.forward);

        lastPos = transform.position;
    }
}
