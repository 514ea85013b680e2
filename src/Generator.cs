/*
 * Spawns obstacles ahead of the player in alternating phases: Update starts a coroutine that plays
 * one randomly chosen pattern for the current difficulty, and when that pattern finishes a second
 * coroutine scatters single random obstacles across the gap before the next one. Start first
 * merges every pattern's prefabs into one shared library and rewrites each pattern entry to index
 * it. It then creates one SpawnPool per library entry at the same index, so prefab ids in
 * processed patterns address spawnPools directly. Both coroutines turn distances into wait times
 * by dividing by the obstacle speed sampled when the pattern began. Awake publishes the play-area
 * bounds that OutOfPlayAreaPooledObjectRecycler reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using ObjectPooling;

public class Generator : MonoBehaviour
{
	private GameObject[] _spawnLines = null;
	/// <summary>
	/// Looked up by tag on first access and then cached, sorted by ascending x so index 0 is the
	/// leftmost line; lines tagged after the first access are not picked up.
	/// </summary>
	public GameObject[] SpawnLines
	{
		get
		{
			if (_spawnLines != null)
			{
				return _spawnLines;
			}

			_spawnLines = GameObject.FindGameObjectsWithTag(tag_SpawnLine);
			Array.Sort(_spawnLines, (GameObject a, GameObject b) => { return a.transform.position.x.CompareTo(b.transform.position.x); });
			return _spawnLines;
		}
	}
	private Pattern.Difficulty currentDifficulty;

	public float timeEasy = 10e00f;
	public float timeMedium = 20e00f;
	public float distanceBetweenPatterns = 20e00f;
	public float minNonPaternDistance = 5e00f;
	public float maxNonPaternDistance = 20e00f;
	public float minNonPatterDistanceToPattern = 20e00f;
	public Pattern[] patterns = new Pattern[0];
	[Header("Random spawn")]
	public float spawnIntervalMean = 1e00f;
	public float spawnIntervalDispersion = 1e00f;
	public float spawnStartDelay = 1e00f;
	public string noCollideLayerName = "NoCollide";
	[Space(10)]
	public string tag_SpawnLine = "SpawnLine";

	private List<GameObject> prefabLibrary = new List<GameObject>();
	private List<NonPatternSpawnPoolInfo> nonPatternSpawnPools = new List<NonPatternSpawnPoolInfo>();
	/// <summary>
	/// Per difficulty, a list of patterns, each a list of creation data whose prefabId has already
	/// been remapped to a prefabLibrary index.
	/// </summary>
	private Dictionary<Pattern.Difficulty, List<List<Pattern.ObjectCreationData>>> processedPatterns = new Dictionary<Pattern.Difficulty, List<List<Pattern.ObjectCreationData>>>();

	/// <summary>
	/// Pairs an obstacle's lane width and anchor with the pool that spawns it, for the random fill
	/// between patterns.
	/// </summary>
	class NonPatternSpawnPoolInfo
	{
		public ObstacleInfo obstacleInfo;
		public int spawnPoolId;

		public NonPatternSpawnPoolInfo(ObstacleInfo _obstacleInfo, int _spawnPoolId)
		{
			obstacleInfo = _obstacleInfo;
			spawnPoolId = _spawnPoolId;
		}
	}

	[Header("Play area")]
	public Transform playAreaAnchor1 = null;
	public Transform playAreaAnchor2 = null;

	[Space(10)]
	public LayerMask spawnCollisionCheckMask;

	// SpawnPools index should be the same as prefabLibrary index
	private SpawnPool[] spawnPools;
	private float nextSpawnTime;
	private int noCollideLayer;
	private IEnumerator createPatternCoroutine;
	private IEnumerator nonPatternGenerationCoroutine;

	private void Awake()
	{
		// Both anchors must be assigned before Awake runs. The bounds are centred midway between
		// the anchors and sized by the absolute per-axis distance, so the anchors can be any two
		// opposite corners: (-5,0,0) and (5,4,100) give centre (0,2,50) and size (10,4,100).
		OutOfPlayAreaPooledObjectRecycler.playAreaBounds = new Bounds(
			0.5e00f * (playAreaAnchor1.position + playAreaAnchor2.position),
			new Vector3(Mathf.Abs(playAreaAnchor1.position.x - playAreaAnchor2.position.x),
						Mathf.Abs(playAreaAnchor1.position.y - playAreaAnchor2.position.y),
						Mathf.Abs(playAreaAnchor1.position.z - playAreaAnchor2.position.z)));
	}

	private void Start ()
	{
		// Order matters: InitSpawnPools sizes the pools from prefabLibrary, which ProcessPatterns
		// fills.
		ProcessPatterns();
		InitSpawnPools();
		nextSpawnTime = Time.time + spawnStartDelay;
		noCollideLayer = LayerMask.NameToLayer(noCollideLayerName);
	}

	private void ProcessPatterns()
	{
		processedPatterns.Add(Pattern.Difficulty.Easy, new List<List<Pattern.ObjectCreationData>>());
		processedPatterns.Add(Pattern.Difficulty.Medium, new List<List<Pattern.ObjectCreationData>>());
		processedPatterns.Add(Pattern.Difficulty.Hard, new List<List<Pattern.ObjectCreationData>>());
		for (int patternId = 0; patternId < patterns.Length; ++patternId)
		{
			Pattern pattern = patterns[patternId];
			List<Pattern.ObjectCreationData> newPattern = new List<Pattern.ObjectCreationData>();

			// Maps this pattern's local prefab index to the shared library index; a prefab used by
			// several patterns is added to the library once, so it gets a single pool.
			Dictionary<int, int> prefabLibraryIds = new Dictionary<int, int>();
			for (int libraryObjectId = 0; libraryObjectId < pattern.PrefabLibraryCount; ++libraryObjectId)
			{
				GameObject libraryPrefab = pattern.GetPrefab(libraryObjectId);
				int generatorLibraryObjectId = prefabLibrary.IndexOf(libraryPrefab);
				if (generatorLibraryObjectId == -1)
				{
					prefabLibrary.Add(libraryPrefab);
					generatorLibraryObjectId = prefabLibrary.Count - 1;
				}
				prefabLibraryIds.Add(libraryObjectId, generatorLibraryObjectId);
			}

			for (int objectId = 0; objectId < pattern.Count; ++objectId)
			{
				Pattern.ObjectCreationData creationData = pattern[objectId];
				// Replaces the pattern-local prefab index with the shared library index.
				prefabLibraryIds.TryGetValue(creationData.prefabId, out creationData.prefabId);
				newPattern.Add(creationData);
			}

			List<List<Pattern.ObjectCreationData>> processedPattern;
			processedPatterns.TryGetValue(pattern.difficulty, out processedPattern);
			processedPattern.Add(newPattern);
		}
	}

	private void InitSpawnPools()
	{
		// Pools from an earlier call are removed from this GameObject before new ones are added.
		if (spawnPools != null)
		{
			for (int spawnPoolId = 0; spawnPoolId < spawnPools.Length; ++spawnPoolId)
			{
				Destroy(spawnPools[spawnPoolId]);
			}
		}
		spawnPools = new SpawnPool[prefabLibrary.Count];
		for (int prefabId = 0; prefabId < spawnPools.Length; ++prefabId)
		{
			spawnPools[prefabId] = gameObject.AddComponent<SpawnPool>();
			PooledObject spawnPoolPrefab = prefabLibrary[prefabId].GetComponent<PooledObject>();
			// The error is logged, but the pool is still created with a null prefab.
			if (spawnPoolPrefab == null)
			{
				Debug.LogError("Generator error! Prefab in prefabs library has no PooledObject component so it can't be used in SpawnPools.");
			}
			spawnPools[prefabId].prefab = spawnPoolPrefab;

			ObstacleInfo obstacleInfo = prefabLibrary[prefabId].GetComponent<ObstacleInfo>();
			// Only prefabs that carry ObstacleInfo can be picked by the random spawner that runs
			// between patterns.
			if (obstacleInfo != null)
			{
				nonPatternSpawnPools.Add(new NonPatternSpawnPoolInfo(obstacleInfo, prefabId));
			}
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Only one phase runs at a time, a pattern and then the gap after it; a new pattern starts
		// on the first frame in which neither coroutine is active.
		if (nonPatternGenerationCoroutine != null || createPatternCoroutine != null)
		{
			return;
		}

		List<List<Pattern.ObjectCreationData>> patternsList;
		processedPatterns.TryGetValue(currentDifficulty, out patternsList);
		// The speed is read once here and stays fixed for this pattern and the gap that follows
		// it, even if the world speed changes in the meantime.
		createPatternCoroutine = CreatePatternCoroutine(patternsList[UnityEngine.Random.Range(0, patternsList.Count)], WorldZMovement.WorldSpeed + ObstacleMovementSpeedController.Speed);
		StartCoroutine(createPatternCoroutine);
	}

	private IEnumerator CreatePatternCoroutine(List<Pattern.ObjectCreationData> pattern, float objectsMovementSpeed)
	{
		float lastDistance = 0e00f;
		int objectId = 0;

		// Each pass spawns one group of objects that share a distance, then waits for the world to
		// travel to the next group: at speed 10, groups at distances 0 and 15 are 1.5 s apart.
		while (objectId < pattern.Count)
		{
			lastDistance = CreateObjects(pattern, ref objectId);
			if (objectId < pattern.Count)
			{
				yield return new WaitForSeconds((pattern[objectId].distanceFromStart - lastDistance) / objectsMovementSpeed);
			}
		}

		// The gap coroutine is started before createPatternCoroutine is cleared, so Update never
		// sees both fields null in between.
		nonPatternGenerationCoroutine = NonPatternGenerationCoroutine(distanceBetweenPatterns, objectsMovementSpeed);
		StartCoroutine(nonPatternGenerationCoroutine);

		createPatternCoroutine = null;
	}

	private IEnumerator NonPatternGenerationCoroutine(float emptySpaceDistance, float objectsMovementSpeed)
	{
		float generationFinishTime = Time.time + distanceBetweenPatterns / objectsMovementSpeed;

		while (Time.time < generationFinishTime)
		{
			float deltaTime = generationFinishTime - Time.time;
			float minTimeTillNextPattern = minNonPatterDistanceToPattern / objectsMovementSpeed;
			// Nothing spawns in the last minNonPatterDistanceToPattern worth of travel, which
			// keeps the start of the next pattern clear of random obstacles.
			if (deltaTime <= minTimeTillNextPattern)
			{
				yield return new WaitForSeconds(deltaTime);
			}
			else
			{
				// With distanceBetweenPatterns 60 at speed 10 the window is 6 s and the reserve 2
				// s, so the first wait is min(4, 0.5 to 2 s). Obstacles keep coming until under 2
				// s remain, and that remainder is then simply waited out. With the default value
				// of 20 for both distances the window equals the reserve, so the gap has no
				// spawns.
				float waitTime = Mathf.Min(deltaTime - minTimeTillNextPattern, UnityEngine.Random.Range(minNonPaternDistance, maxNonPaternDistance) / objectsMovementSpeed);
				yield return new WaitForSeconds(waitTime);

				NonPatternSpawnPoolInfo spawnPoolInfo = nonPatternSpawnPools[UnityEngine.Random.Range(0, nonPatternSpawnPools.Count)];
				ObstacleInfo obstacleInfo = spawnPoolInfo.obstacleInfo;
				int minLineIndex = 0;
				int maxLineIndex = SpawnLines.Length;
				// The upper bound of the lane range is exclusive. With 5 lines and width 3, Middle
				// allows anchors 1 to 3 and Right allows 2 to 4, so the obstacle's lanes stay
				// within 0 to 4.
				switch (obstacleInfo.anchor)
				{
					case ObstacleAnchor.Left:
						// The lane range is narrowed by the obstacle width so a multi-lane
						// obstacle stays within the spawn lines; its anchor lane is one of them.
						maxLineIndex -= obstacleInfo.width - 1;
						break;
					case ObstacleAnchor.Middle:
						int leftRightOffset = obstacleInfo.width / 2;
						minLineIndex += leftRightOffset;
						maxLineIndex -= leftRightOffset;
						break;
					case ObstacleAnchor.Right:
						minLineIndex += obstacleInfo.width - 1;
						break;
				}

				SpawnPrefabOnLine(spawnPoolInfo.spawnPoolId, UnityEngine.Random.Range(minLineIndex, maxLineIndex), 0e00f, false);
			}
		}

		nonPatternGenerationCoroutine = null;
	}

	/// <summary>
	/// Spawns objectId and every following object whose distance is within 0.01 of the one before
	/// it, moves objectId past them and returns the last spawned distance. objectId must be below
	/// pattern.Count. Distances 0, 0.005, 0.012 and 5 spawn three objects in one call, because each
	/// is compared with its predecessor, and return 0.012.
	/// </summary>
	private float CreateObjects(List<Pattern.ObjectCreationData> pattern, ref int objectId)
	{
		float batchCreationTimeDelta = 1e-02f;
		float distanceFromStart = objectId > 0 ? pattern[objectId - 1].distanceFromStart : 0e00f;
		bool objectsHasSameSpawnTime = true;
		Pattern.ObjectCreationData creationData = pattern[objectId];
		do
		{
			SpawnPrefabOnLine(creationData.prefabId, creationData.spawnLineId, creationData.height, false);
			distanceFromStart = creationData.distanceFromStart;
			++objectId;
			if (objectId < pattern.Count)
			{
				creationData = pattern[objectId];
				if (Mathf.Abs(creationData.distanceFromStart - distanceFromStart) > batchCreationTimeDelta)
				{
					objectsHasSameSpawnTime = false;
				}
			}
			else
			{
				objectsHasSameSpawnTime = false;
			}
		} while (objectsHasSameSpawnTime);
		return distanceFromStart;
	}

	private void RandomSpawnBehaviour()
	{
		float lastSpawnTimeSavedValue = Time.time;
		if (lastSpawnTimeSavedValue > nextSpawnTime)
		{
			int spawnPoolId = UnityEngine.Random.Range(0, spawnPools.Length);
			int spawnLineId = UnityEngine.Random.Range(0, SpawnLines.Length);
			if (SpawnPrefabOnLine(spawnPoolId, spawnLineId, 0e00f))
			{
				nextSpawnTime = lastSpawnTimeSavedValue + LMath.GaussianRandom(spawnIntervalMean, spawnIntervalDispersion);
			}
		}
	}

	/// <summary>
	/// Takes an object from pool prefabId at the line's position, raised by height along this
	/// generator's up axis. With checkCollisions set, the object's collider bounds are tested
	/// against spawnCollisionCheckMask; on any overlap the object goes through DestroyPooledObject
	/// and false is returned.
	/// </summary>
	bool SpawnPrefabOnLine(int prefabId, int lineId, float height, bool checkCollisions = false)
	{
		Vector3 spawnPosition = SpawnLines[lineId].transform.position;
		spawnPosition += gameObject.transform.up * height;
		Quaternion spawnRotation = Quaternion.identity;
		PooledObject spawnedObject = spawnPools[prefabId].Pool(spawnPosition, spawnRotation);
		if (checkCollisions)
		{
			Collider spawnedObjectCollider = spawnedObject.GetComponentInChildren<Collider>();
			Bounds spawnedObjectBounds = spawnedObjectCollider.bounds;
			int spawnedObjectLayer = spawnedObject.gameObject.layer;
			// The object moves to the no-collide layer for the query, so that when that layer is
			// outside the mask its own collider is not counted as an overlap. Its layer is
			// restored right after.
			spawnedObject.gameObject.layer = noCollideLayer;
			bool noCollisions = Physics.OverlapBox(spawnedObjectBounds.center, spawnedObjectBounds.extents, Quaternion.identity, spawnCollisionCheckMask).Length == 0;
			spawnedObject.gameObject.layer = spawnedObjectLayer;
			if (!noCollisions)
			{
				spawnedObject.DestroyPooledObject();
				spawnedObject = null;
			}
		}
		return spawnedObject != null;
	}

	private void OnDrawGizmos()
	{
		// Draws the same box that Awake computes; the null check lets the gizmo run in the editor
		// before the anchors are assigned.
		if (playAreaAnchor1 != null && playAreaAnchor2 != null)
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawWireCube(
				(playAreaAnchor1.position + playAreaAnchor2.position) * 0.5f,
				new Vector3(Mathf.Abs(playAreaAnchor1.position.x - playAreaAnchor2.position.x),
							Mathf.Abs(playAreaAnchor1.position.y - playAreaAnchor2.position.y),
							Mathf.Abs(playAreaAnchor1.position.z - playAreaAnchor2.position.z)));
		}

		// Reading SpawnLines here also fills its cache in the editor.
		for (int spawnLineId = 0; spawnLineId < SpawnLines.Length; ++spawnLineId)
		{
			Gizmos.DrawCube(
				SpawnLines[spawnLineId].transform.position,
				Vector3.one * 0.5f);
		}
	}
}
