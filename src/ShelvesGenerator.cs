/*
 * Maintains a left row and a right row of shelves taken from pools and filled by ShelfFiller.
 * Start creates one SpawnPool per library entry, then GenerationOnStart lays shelves end to end
 * from startSpawnDistance ahead of each spawn point back to the point itself. After that, Update
 * spawns a new shelf at each point once the world has had time to move the last shelf's width at
 * WorldZMovement.WorldSpeed. SwitchShelvesLibrary runs the same setup again with a new library.
 */
using UnityEngine;
using ObjectPooling;

public class ShelvesGenerator : MonoBehaviour
{
    public float startSpawnDistance = 150;
    public float shelvesCollierAdditionalWidth;
    
    [Space(10)]
    public Transform spawnPoint_Left;
    public Transform spawnPoint_Right;

    [Space(10)]
    public ShelfFiller shelfFiller;
    
    /// <summary>
    /// Pairs a prefab, which must carry a PooledObject, with the shelf type passed to ShelfFiller.
    /// </summary>
    [System.Serializable]
    public class Entry
    {
        public GameObject prefab;
        public ShelfFiller.ShelfType shelfType;
    }
    
    [SerializeField, Header("Shelves")]
    private Entry[] library = new Entry[0];
    
    private class PoolWithType
    {
        public SpawnPool spawnPool;
        public ShelfFiller.ShelfType shelfType;
    }
    
    /// <summary>
    /// Runs parallel to the library: pool i uses library[i].prefab and library[i].shelfType.
    /// </summary>
    private PoolWithType[] spawnPools;
    
    /// <summary>
    /// The width last placed on each side, which sets the delay before that side's next spawn.
    /// </summary>
    private float lastShelfWidth_Left;
    private float lastShelfWidth_Right;
    private float lastSpawnTime_Left;
    private float lastSpawnTime_Right;
    
    private void Start()
    {
        InitSpawnPools();
        GenerationOnStart();
    }
    
    public void SwitchShelvesLibrary(Entry[] library)
    {
        this.library = library;
        
        InitSpawnPools();
        GenerationOnStart();
    }
    
    private void GenerationOnStart()
    {
        // left side
        Vector3 pos = spawnPoint_Left.position + Vector3.forward * startSpawnDistance;
        // Each shelf extends back from pos by its width, so the loop ends once the row reaches or
        // passes the spawn point.
        while (pos.z > spawnPoint_Left.position.z)
        {
            lastShelfWidth_Left = SpawnShelf(pos, spawnPoint_Left.rotation);
            pos -= Vector3.forward * lastShelfWidth_Left;
        }
        // How far the last shelf's back edge lies behind the spawn point. For example, a 4 m shelf
        // placed 2 m ahead of the point stores 2, and Update waits for the world to move that
        // distance.
        lastShelfWidth_Left = spawnPoint_Left.position.z - pos.z;
        
        // right side
        pos = spawnPoint_Right.position + Vector3.forward * startSpawnDistance;
        while (pos.z > spawnPoint_Right.position.z)
        {
            lastShelfWidth_Right = SpawnShelf(pos, spawnPoint_Right.rotation);
            pos -= Vector3.forward * lastShelfWidth_Right;
        }
        lastShelfWidth_Right = spawnPoint_Right.position.z - pos.z;
        
        lastSpawnTime_Left  = Time.time;
        lastSpawnTime_Right = Time.time;
    }
    
    private void Update()
    {
        float time = Time.time;
        // Waits width divided by speed; for example, a 6 m shelf at speed 50 gives 0.12 s. A
        // WorldSpeed of zero makes the delay infinite, so no new shelf spawns.
        if(time - lastSpawnTime_Left > lastShelfWidth_Left / Mathf.Abs(WorldZMovement.WorldSpeed))
        {
            lastSpawnTime_Left = time;
            lastShelfWidth_Left = SpawnShelf(spawnPoint_Left.position, spawnPoint_Left.rotation);
        }
        
        if(time - lastSpawnTime_Right > lastShelfWidth_Right / Mathf.Abs(WorldZMovement.WorldSpeed))
        {
            lastSpawnTime_Right = time;
            lastShelfWidth_Right = SpawnShelf(spawnPoint_Right.position, spawnPoint_Right.rotation);
        }
    }
    
    private void InitSpawnPools()
    {
        // Pools added by an earlier call are removed first, so switching libraries keeps only the
        // new pools on this object.
        if(spawnPools != null)
        {
            for(int i = 0; i < spawnPools.Length; i++)
                Destroy(spawnPools[i].spawnPool);
        }
        
        // Destroy all objects that were already spawned 
        GameObject[] shelfObjects = GameObject.FindGameObjectsWithTag("FilledShelf");
        for (int i = 0; i < shelfObjects.Length; i++)
            Destroy(shelfObjects[i]);
        
        spawnPools = new PoolWithType[library.Length];
        for(int i = 0; i < spawnPools.Length; i++)
        {
            spawnPools[i] = new PoolWithType();
            spawnPools[i].spawnPool = gameObject.AddComponent<SpawnPool>();
            spawnPools[i].shelfType = library[i].shelfType;

            //set pool's prefab
            PooledObject pooledObject = library[i].prefab.GetComponent<PooledObject>();
            // A prefab without a PooledObject is only logged, and its pool receives a null prefab.
            if (!pooledObject)
            {
                Debug.LogError("Generator error! Prefab in prefabs library has no PooledObject component so it can't be used in SpawnPools.");
            }
            spawnPools[i].spawnPool.prefab = pooledObject;
        }
    }
    
    private float SpawnShelf(Vector3 position, Quaternion rotation)
    {
        // Each library entry has an equal chance.
        int r = Random.Range(0, spawnPools.Length);
        GameObject shelf = spawnPools[r].spawnPool.Pool(position, rotation).gameObject;
        shelfFiller.FillShelf(shelf, spawnPools[r].shelfType);
        
        // collider addition & move
        var shelfParams = shelf.GetComponent<Shelf>();
        // The spacing width is size.x minus shelvesCollierAdditionalWidth; for example, 5 minus
        // 0.5 gives 4.5.
        float shelfActualWidth = shelfParams.size.x - shelvesCollierAdditionalWidth;
        // Moves the shelf back by half its width, so a shelf centred on its pivot ends at the
        // given point and extends back from it.
        shelf.transform.position -= Vector3.forward * 0.5f * shelfActualWidth;

        return shelfActualWidth;
    }
    
    private void OnDrawGizmos()
    {
        // Draws editor markers at both spawn points.
        if (spawnPoint_Left != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawCube(spawnPoint_Left.position, Vector3.one * 1);
        }
        if (spawnPoint_Right != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawCube(spawnPoint_Right.position, Vector3.one * 1);
        }
    }
}
