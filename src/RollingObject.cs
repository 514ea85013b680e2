/*
 * Rolls an object back and forth along X between two ends fixed on enable, and spins it about Z to
 * match the distance covered. Each frame Update sets or adjusts horizontalSpeed according to
 * rollType, moves the object by that speed, and rotates it by the speed divided by the
 * circumference. The direction field records which end was reached last, and EaseIn uses it to
 * decelerate against the travel.
 */
using UnityEngine;

public class RollingObject : MonoBehaviour
{
    public float rollAmount = 1;                                     // in meters
    public float rollTime = 1;                                       // in seconds
    public float radiusMultiplier = 1;

    public enum RollType { Linear, EaseIn, EaseInOut }
    public RollType rollType = RollType.EaseInOut;
    
    private float leftX;
    private float rightX;
    private float middleX;

    /// <summary>
    /// Starts at zero; because the object begins exactly at one end, Linear and EaseIn get their
    /// starting speed on the first frame.
    /// </summary>
    private float horizontalSpeed;
    private float direction = 1f;

    private void OnEnable()
    {
        // Objects facing under 90 degrees roll toward +X and the rest toward -X; the second case
        // starts at the right end.
        if (transform.rotation.eulerAngles.y < 90f)
        {
            leftX = transform.position.x;
            rightX = transform.position.x + rollAmount;
            middleX = transform.position.x + 0.5f * rollAmount;
        }
        else
        {
            leftX = transform.position.x - rollAmount;
            rightX = transform.position.x;
            middleX = transform.position.x - 0.5f * rollAmount;
        }
    }

    private void Update()
    {
        float dt = Time.deltaTime;

        switch (rollType)
        {
            case RollType.Linear:
                if (transform.position.x >= rightX)
                {
                    // A constant speed that covers rollAmount in rollTime, for example 1 m in 1 s
                    // gives 1 m/s, with the sign flipped at each end.
                    horizontalSpeed = -rollAmount / rollTime;
                    direction = -1f;
                }
                if (transform.position.x <= leftX)
                {
                    horizontalSpeed = rollAmount / rollTime;
                    direction = 1f;
                }
                break;
            case RollType.EaseIn:
                // Decelerates at rollAmount/rollTime per second against the current direction of
                // travel.
                horizontalSpeed -= direction * rollAmount / rollTime * dt;
                if (transform.position.x >= rightX)
                {
                    // A kick of sqrt(2·a²/T) against a deceleration of a/T travels exactly a
                    // before stopping; for a = 1 and T = 1 the kick is about 1.414 and the object
                    // stops after 1 m, at the far end, where it is kicked back.
                    horizontalSpeed = -Mathf.Sqrt(rollAmount * rollAmount * 2 / rollTime);
                    direction = -1f;
                }
                if (transform.position.x <= leftX)
                {
                    horizontalSpeed = Mathf.Sqrt(rollAmount * rollAmount * 2 / rollTime);
                    direction = 1f;
                }
                break;
            case RollType.EaseInOut:
                // The acceleration is proportional to the offset from middleX, so starting at rest
                // at one end the object swings about the middle and slows near both ends.
                horizontalSpeed += (middleX - transform.position.x) / rollTime * dt;
                if (transform.position.x >= rightX)
                    direction = -1f;
                if (transform.position.x <= leftX)
                    direction = 1f;
                break;
        }

        transform.position += Vector3.right * (horizontalSpeed * dt);

        // Turns 360 degrees per circumference travelled, scaled by lossyScale.x and radiusMultiplier.
        transform.Rotate(Vector3.forward, horizontalSpeed * dt * (360 / ((2 * Mathf.PI) * transform.lossyScale.x * radiusMultiplier)));
    }
}
