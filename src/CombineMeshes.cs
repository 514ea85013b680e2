/*
 * Static helper that merges several meshes into one new Mesh in the local space of a parent. Each
 * input's matrix takes its vertices to world space and then into the parent's space.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombineMeshes
{
    /// <summary>
    /// Private constructor so the class is used only through Combine.
    /// </summary>
    private CombineMeshes()
    {
    }

    public static Mesh Combine(List<MeshFilter> meshes, Transform parentTransform)
    {
        CombineInstance[] combine = new CombineInstance[meshes.Count];

        for (int i = 0; i < meshes.Count; i++)
        {
            combine[i].mesh = meshes[i].sharedMesh;
            combine[i].transform = parentTransform.transform.worldToLocalMatrix * meshes[i].transform.localToWorldMatrix;
        }

        Mesh tempMesh = new Mesh();
        // By default this merges everything into one submesh and uses 16-bit indices, which limits
        // the result to 65535 vertices.
        tempMesh.CombineMeshes(combine);
        return tempMesh;
    }
}
