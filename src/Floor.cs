/*
 * Each frame passes the negated shared world speed to the floor material's shader property.
 */
using UnityEngine;

public class Floor : MonoBehaviour
{
    public MeshRenderer meshRenderer;

    void Start()
    {
    }

    void Update()
    {
        meshRenderer.material.SetFloat("_WorldMoveSpeed", -WorldZMovement.WorldSpeed);
    }
}
