using UnityEngine;

/// <summary>
/// Bounces the object up and down from its starting height in a parabola set by bounceHeight and
/// bounceTime.
/// </summary>
public class BouncingObject : MonoBehaviour
{
    public float bounceHeight = 1;                                   // in meters
    public float bounceTime = 1;                                     // in seconds
    
    private float defaultY;

    private float verticalSpeed;
    private float gravity = 1;
    private float jumpStartSpeed = 1;
    
    private void Start()
    {
        defaultY = transform.position.y;
        RefreshParameters();
    }

    private void FixedUpdate()
    {
        // Recomputed every step so inspector changes take effect during play.
        RefreshParameters();

        float dt = Time.fixedDeltaTime;

        verticalSpeed -= gravity * dt;
        // Reaching the start height relaunches the object at once, with no bounce loss.
        if (transform.position.y <= defaultY)
            verticalSpeed = jumpStartSpeed;

        transform.position += Vector3.up * (verticalSpeed * dt);
    }
    
    private void RefreshParameters()
    {        
        // y = 0.5 * g * t^2;
        // V = g * t;

        // V = g*(t/2);

        gravity = 8 * bounceHeight / (bounceTime * bounceTime);
        jumpStartSpeed = 0.5f * gravity * bounceTime; // as if there was collision immediately after start
    }
}
