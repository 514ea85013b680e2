/*
 * Every frame, moves the object along z by the world speed, which all instances share, plus its
 * own speed. With the default of -20 and a speed of 0, it moves 20 units per second toward +z.
 */
using UnityEngine;

public class WorldZMovement : MonoBehaviour
{
    private static float _worldSpeed = -20f;

    public float speed;

    public static float WorldSpeed
    {
        get { return _worldSpeed; }
        set { _worldSpeed = value; }
    }

    // Update is called once per frame
    void Update()
    {
        transform.position += Time.deltaTime*Vector3.back*(WorldSpeed + speed);
    }
}
