/*
 * After a start delay, instantiates a random prefab at a random point in the box between two
 * anchors. The rotation is random or taken from angleOverride. A spawn is skipped if the spot is
 * occupied, and it is retried on the next frame. The box is drawn as a gizmo.
 */
using UnityEngine;

public class VolumeSpawner : MonoBehaviour
{
    public Transform anchor1;
    public Transform anchor2;
    public Transform parent;

    public Transform[] prefabs = new Transform[] {null};

    public bool randomAngle = true;
    public Vector3 angleOverride = Vector3.zero;

    public bool randomScale = true;

    public float spawnIntervalMean = 1f;
    public float spawnIntervalDispersion = 1f;
    public float spawnStartDelay = 1f;
    private float nextSpawnTime = -1f;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // The value -1 marks that no spawn has been scheduled yet, so the delay counts from the
        // first frame rather than from load.
        if (nextSpawnTime < 0)
        {
            nextSpawnTime = Time.time + spawnStartDelay;
        }
        float t = Time.time;

        if (t > nextSpawnTime)
        {
            // The integer Random.Range excludes its upper bound, so any prefab index can be
            // chosen.
            var index = Random.Range(0, prefabs.Length);
            var p = new Vector3(Random.Range(anchor1.position.x, anchor2.position.x), Random.Range(anchor1.position.y, anchor2.position.y),
                Random.Range(anchor1.position.z, anchor2.position.z));

            var r = randomAngle ? Random.rotation : Quaternion.Euler(angleOverride);
            var scale = Vector3.one;
	        // Looks for colliders in a box with half-extents of 0.9, centred one unit above the
	        // point.
	        var colliders = Physics.OverlapBox(p + Vector3.up*scale.y, scale*0.9f);
            // When the spot is occupied, nextSpawnTime stays in the past, so the next frame picks
            // a new point and tries again.
            if (colliders.Length == 0)
            {
                Instantiate(prefabs[index], p, r, parent);
            
                nextSpawnTime = t + LMath.GaussianRandom(spawnIntervalMean, spawnIntervalDispersion);
            }
        }
    }

    private void OnDrawGizmos()
    {
        if (anchor1 != null && anchor2 != null)
        {
            Gizmos.color = Color.blue;
            // Centres the box between the anchors and sizes it by their absolute difference on
            // each axis, so the anchors may be given in any order.
            Gizmos.DrawWireCube((anchor1.position + anchor2.position) * 0.5f, new Vector3(Mathf.Abs(anchor1.position.x - anchor2.position.x), Mathf.Abs(anchor1.position.y - anchor2.position.y), Mathf.Abs(anchor1.position.z - anchor2.position.z)));
        }
    }
}
