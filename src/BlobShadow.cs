/*
 * Keeps the object at a fixed height just above ground level and lays it flat with only its yaw
 * kept, both in Start and in LateUpdate, which runs after all Update calls each frame, so motion
 * applied in those calls cannot lift or tilt it.
 */
using UnityEngine;

public class BlobShadow : MonoBehaviour
{
    public static readonly float height = 0.005f;
    // Use this for initialization
    void Start()
    {
        transform.position = new Vector3(transform.position.x, height, transform.position.z);
        Vector3 euler = transform.rotation.eulerAngles;
        transform.rotation = Quaternion.Euler(90, euler.y, 0);
    }

    // Update is called once per frame
    void LateUpdate()
    {
        transform.position = new Vector3(transform.position.x, height, transform.position.z);
        Vector3 euler = transform.rotation.eulerAngles;
        transform.rotation = Quaternion.Euler(90, euler.y, 0);
    }
}
