/*
 * A component on every object handed out by a SpawnPool. It remembers its owning pool and carries
 * the create and destroy callbacks that the pool invokes. It returns itself to that pool, or is
 * destroyed outright when it has no pool.
 */
using UnityEngine;

namespace ObjectPooling
{
    public class PooledObject : MonoBehaviour
    {
        [HideInInspector] public SpawnPool spawnPool;

        public delegate void OnPooledObjectCreate();
        public delegate void OnPooledObjectDestroy();

        public OnPooledObjectCreate onPooledObjectCreateDelegate;
        public OnPooledObjectDestroy onPooledObjectDestroyDelegate;

        private void Start()
        {
            // FillThePool sets the pool right after instantiating, before the first activation
            // runs Start, so a null here means the object was created some other way.
            if (spawnPool == null)
            {
                Debug.LogError("Error! PooledObject was not initialized properly.");
            }
        }

        public void DestroyPooledObject()
        {
            if (spawnPool != null)
            {
                spawnPool.DestroyPooledObject(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
