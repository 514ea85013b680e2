/*
 * Keeps a queue of inactive instances of one prefab and hands them out, placed, parented and
 * activated. In growable mode, Pool takes from the queue, growing it when empty, and
 * DestroyPooledObject deactivates the object and queues it again. In fixed mode, every instance
 * stays in the queue and Pool cycles through it, reusing the oldest even while it is active. Start
 * must fill the pool before the first Pool call.
 */
using System;
using UnityEngine;

namespace ObjectPooling
{
    public class SpawnPool : MonoBehaviour
    {
        public int poolSize = 10;
        public int poolGrowthAmount = 10;
        public bool poolSizeFixed = false;
        public PooledObject prefab;

        private System.Collections.Generic.Queue<PooledObject> pool = new System.Collections.Generic.Queue<PooledObject>();

        private void Start()
        {
            // With a growth of zero, FillThePool would add nothing to an empty queue, and the
            // following Dequeue would throw.
            if (poolGrowthAmount <= 0)
            {
                Debug.LogError("SpawnPool poolGrowthAmount is less or equal to zero(0) which is unacceptable. poolGrowthAmount is set to one(1).");
                poolGrowthAmount = 1;
            }

            FillThePool(poolSize);
        }
        public PooledObject Pool()
        {
            return Pool(Vector3.zero, Quaternion.identity, null);
        }

        public PooledObject Pool(Vector3 position, Quaternion rotation, Transform parent = null)
        {
            PooledObject instance = null;

            if (pool.Count == 0 && !poolSizeFixed)
            {
                FillThePool(poolGrowthAmount);
            }

            // In growable mode the queue is non-empty here, because the refill above adds at least
            // one instance.
            instance = pool.Dequeue();

            // In fixed mode an instance still in use is taken over. Its destroy callback runs
            // first so it can reset before it is reused.
            if (poolSizeFixed && instance.isActiveAndEnabled)
            {
                instance.onPooledObjectDestroyDelegate?.Invoke();
            }

            instance.transform.position = position;
            instance.transform.rotation = rotation;
            instance.transform.SetParent(parent);
            instance.gameObject.SetActive(true);
            instance.onPooledObjectCreateDelegate?.Invoke();

            // Re-enqueuing makes the queue a rotation: with 3 instances, the fourth call reuses
            // the first.
            if (poolSizeFixed)
            {
                pool.Enqueue(instance);
            }

            return instance;
        }

        public void DestroyPooledObject(GameObject o)
        {
            PooledObject instance = o.GetComponent<PooledObject>();

            if (instance == null)
            {
                Debug.LogError("Error! Object '" + o + "' is not a PooledObject.");
                Destroy(o);
            }
            else
            {
                DestroyPooledObject(instance);
            }
        }

        public void DestroyPooledObject(PooledObject pooledObject)
        {
            pooledObject.onPooledObjectDestroyDelegate?.Invoke();
            pooledObject.gameObject.SetActive(false);

            // In fixed mode the instance never left the queue, so enqueuing it again would add a
            // duplicate entry.
            if (!poolSizeFixed)
            {
                pool.Enqueue(pooledObject);
            }
        }

        /// <summary>
        /// Tops the queue up to the required count rather than adding that many: with 3 queued and
        /// 10 required, it creates 7. It then records the required count as poolSize.
        /// </summary>
        private void FillThePool(int requiredPoolSize)
        {
            while (pool.Count < requiredPoolSize)
            {
                PooledObject instance = Instantiate(prefab);

                instance.spawnPool = this;
                instance.gameObject.SetActive(false);

                pool.Enqueue(instance);
            }

            poolSize = requiredPoolSize;
        }

        /// <summary>
        /// Only queued instances are destroyed here. In growable mode, objects currently handed out
        /// are not in the queue. The null check skips instances that were already destroyed.
        /// </summary>
        private void OnDestroy()
        {
            while (pool.Count > 0)
            {
                PooledObject obj = pool.Dequeue();

                if (obj != null)
                {
                    Destroy(obj.gameObject);
                }
            }
        }
    }
}
