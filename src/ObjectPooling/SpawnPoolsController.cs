using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObjectPooling
{
    /// <summary>
    /// This script is intended for communication with spawn pools.
    /// All acess(both read & write) should happen with this script.
    /// </summary>
    /// 
    /// 
    /// <example>
    /// 
    /// Pooling objects with spawn pool (usage example):
    /// 
    /// using UnityEngine;
    /// 
    /// public class SpawnPoolsUsageExample : MonoBehaviour 
    /// {
    ///     void Start ()
    ///     {
    ///         SpawnPoolsController.Instance.SpawnPooledObject(regularBullet, transform.position, transform.rotation, transform);
    ///     }
    /// }
    /// 
    /// </example>
    public class SpawnPoolsController : MonoBehaviour
    {
        #region Pooling

        /// <summary>
        /// Objects, which should be included in pooling proccess by default.
        /// </summary>
        public PooledObject[] presetPooledObjects;

        /// <summary>
        /// Pools are keyed by prefab name; each list holds pools for different prefabs that share a
        /// name.
        /// </summary>
        private Dictionary<string, List<SpawnPool>> spawnPools = new Dictionary<string, List<SpawnPool>>();

        /// <summary>
        /// If true, creates new Spawn Pools for SpawnPooledObject(PooledObject o) calls if needed.
        /// Else just returns null.
        /// </summary>
        /// <remarks>
        /// Other SpawnPooledObject() calls don't have this option as Spawn Pool should always exist for them.
        /// </remarks>
        public bool lazySpawnPoolCreation = true;

        #endregion Pooling
        #region Singleton

        private static SpawnPoolsController _instance = null;

        public static SpawnPoolsController Instance
        {
            get
            {
                if (_instance == null)
                {
                    Debug.LogError("SpawnPoolsController is accessed before it has been initialized. Check if there is a SpawnPoolsController on your scene or check Script Execution Order menu and make this script first in order.");
                }

                return _instance;
            }
        }

        #endregion Singleton

        void Start()
        {
            foreach (var pooledObject in presetPooledObjects)
            {
                AddPooledObject(pooledObject);
            }
            // The instance is set only after preset pools exist, so Instance stays null until this
            // Start has run.
            _instance = this;
        }

        #region Pooling



        /// <summary>
        /// Creates at most one SpawnPool per prefab, added as a component on this object. Calling
        /// again with the same prefab does nothing.
        /// </summary>
        public void AddPooledObject(PooledObject o)
        {
            string name = o.gameObject.name;

            var list = spawnPools.ContainsKey(name) ? spawnPools[name] : new List<SpawnPool>();
            bool had = false;
            foreach (var p in list)
            {
                if (p.prefab == o)
                {
                    had = true;
                    break;
                }
            }
            if (!had)
            {
                var spawnPool = gameObject.AddComponent<SpawnPool>();
                spawnPool.prefab = o;
                list.Add(spawnPool);
            }
            // Storing the list back is needed only when it was newly created.
            spawnPools[name] = list;
        }


        public PooledObject SpawnPooledObject(GameObject o)
        {
            return SpawnPooledObject(o, Vector3.zero, Quaternion.identity, null);
        }
        public PooledObject SpawnPooledObject(GameObject o, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            PooledObject pooledObject = o.GetComponent<PooledObject>();

            if (pooledObject == null)
            {
                Debug.LogError("Object " + o + "has no PooledObject script.");
                return null;
            }

            return SpawnPooledObject(pooledObject, position, rotation, parent);
        }


        public PooledObject SpawnPooledObject(PooledObject o)
        {
            return SpawnPooledObject(o, Vector3.zero, Quaternion.identity, null);
        }
        /// <summary>
        /// The name lookup only narrows the search; the pool is chosen by prefab reference.
        /// </summary>
        public PooledObject SpawnPooledObject(PooledObject o, Vector3 position, Quaternion rotation, Transform parent)
        {
            string name = o.gameObject.name;

            if (!spawnPools.ContainsKey(name) || lazySpawnPoolCreation)
            {
                // Without lazy creation, an unknown name returns null, and a known name whose
                // prefab differs reaches the error below. Lazy creation adds a pool for any prefab
                // that has none yet.
                if (lazySpawnPoolCreation)
                {
                    AddPooledObject(o);
                }
                else
                {
                    return null;
                }
            }

            var list = spawnPools[name];
            SpawnPool spauPool = null;
            foreach (var p in list)
            {
                if (p.prefab == o)
                {
                    spauPool = p;
                    break;
                }
            }

            if (spauPool == null)
            {
                Debug.LogError("Couldn't find objects's SpawnPool. Object name: " + name);
                return null;
            }

            return spauPool.Pool(position, rotation, parent);
        }

        #endregion Pooling
    }
}
