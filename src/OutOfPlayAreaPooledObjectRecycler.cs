/*
 * Calls DestroyPooledObject on this object when its position falls outside the static
 * playAreaBounds, which is checked each frame.
 */
using UnityEngine;
using ObjectPooling;

[RequireComponent(typeof(PooledObject))]
public class OutOfPlayAreaPooledObjectRecycler : MonoBehaviour
{
    public static Bounds playAreaBounds;
    public PooledObject pooledObject;

    void Update()
    {
        if (!playAreaBounds.Contains(gameObject.transform.position))
            pooledObject.DestroyPooledObject();
    }
}
