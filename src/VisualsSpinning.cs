using UnityEngine;

/// <summary>
/// Spins the visuals about this object's own pivot by spinRate degrees per second.
/// </summary>
public class VisualsSpinning : MonoBehaviour
{
    public Transform visuals;
    public float spinRate = 480f;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void FixedUpdate()
    {
        float dT = Time.fixedDeltaTime;
        visuals.RotateAround(transform.position, Vector3.up, spinRate*dT);
    }
}
