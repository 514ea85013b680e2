/*
 * Assigns a random mesh from meshLibrary to meshFilter at start, then removes this component.
 */
using UnityEngine;

public class PickRandomMesh : MonoBehaviour
{
    public MeshFilter meshFilter;
    public Mesh[] meshLibrary;

    private void Start()
    {
        // A null or empty library leaves the mesh unchanged.
        if (meshLibrary != null && meshLibrary.Length > 0)
            meshFilter.mesh = meshLibrary[Random.Range(0, meshLibrary.Length)];

        // remove this component
        Destroy(this);
    }
}
