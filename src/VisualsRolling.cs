using UnityEngine;

/// <summary>
/// Rolls the visuals about the hitbox centre to match distance travelled, including world
/// scrolling, and bobs by bounce.
/// </summary>
public class VisualsRolling : MonoBehaviour
{
    public Transform visuals;
    public Collider hitbox;

    public float forwardRollingRadius = 1f;

    public float bounce;
    public bool sidewaysRollEnabled=false;

    private Vector3 lastPos;
    private float angleTotal;
    private float defaultY;

    // Use this for initialization
    void Start()
    {
        lastPos = transform.position;
        defaultY = transform.position.y;
    }

    // Update is called once per frame
    void FixedUpdate()
    {
        float dT = Time.fixedDeltaTime;
        Vector3 delta = transform.position - lastPos;
        // Sideways movement is doubled so side rolls look stronger.
        delta = new Vector3(delta.x * 2, delta.y, delta.z);
        // The world scrolls past instead of the object moving, so world travel is added to z.
        delta = new Vector3(delta.x, delta.y, delta.z + WorldZMovement.WorldSpeed * dT);
        Vector3 rotationAxis;
        if (sidewaysRollEnabled)
        {
            rotationAxis = Vector3.Cross(Vector3.up, delta);
        }
        else
        {
            rotationAxis = Vector3.right;
        }

        float angle;
        if (bounce<0.001f)
        {
            // Degrees rolled equal distance over circumference times 360. With radius 1 and 0.5
            // travelled, about 28.6 degrees.
            angle = 360f*(delta.z/(2*Mathf.PI*forwardRollingRadius));
        }
        else
        {
            // A bouncing object rolls as if its radius grew by an eighth of bounce.
            angle = 360f*(delta.z/(2*Mathf.PI*(forwardRollingRadius+0.25f*0.5f*bounce)));
        }

        // The angle wraps at 720 degrees; since |sin| has a 180-degree period, the bob stays
        // continuous.
        angleTotal = (angleTotal + angle) % (360*2);
        visuals.RotateAround(hitbox.bounds.center, rotationAxis, angle);
        // The bob is measured from the height the object started at.
        transform.position = new Vector3(transform.position.x, defaultY + 0.5f*bounce*Mathf.Abs(Mathf.Sin(Mathf.Deg2Rad*angleTotal)), transform.position.z);

        lastPos = transform.position;
    }
}
