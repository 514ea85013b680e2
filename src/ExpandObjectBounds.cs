using UnityEngine;

/// <summary>
/// Replaces the mesh bounds with a cube of side newBoundsValue, centred on the object.
/// </summary>
[RequireComponent(typeof (MeshFilter))]
public class ExpandObjectBounds : MonoBehaviour
{
    public float newBoundsValue = 1000f;
    // Use this for initialization
    void Start()
    {
        // Mesh bounds are in the object's local space, so the centre is its origin.
        Bounds newBounds = new Bounds(Vector3.zero, Vector3.one * newBoundsValue);
        // Reading .mesh makes an instance copy, so the shared mesh keeps its bounds.
        GetComponent<MeshFilter>().mesh.bounds = newBounds;
    }
}
