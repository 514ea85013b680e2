/*
 * Holds a shelf's size, and ShelvesGenerator takes size.x as its length along Z.
 */
using UnityEngine;

public class Shelf : MonoBehaviour
{
    public Vector3 size = new Vector3(1.0f, 1.0f, 1.0f);
}
