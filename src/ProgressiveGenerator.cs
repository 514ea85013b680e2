/*
 * Spawns patterns back to back while stepping through a list of difficulty levels, each lasting a
 * random number of patterns. Update starts one coroutine at a time: it picks a random pattern from
 * the current level, may mirror it across the lanes, and raises the shared obstacle speed by one,
 * up to maxSpeed, after each pick. The coroutine spawns the pattern's objects group by group
 * through SpawnPoolsController, then waits out a fixed gap before clearing itself so that Update
 * can start the next pattern.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using ObjectPooling;

public class ProgressiveGenerator : MonoBehaviour
{
	[Serializable]
	public class PatternInfo
	{
		public Pattern pattern;
		public bool enableMirror = true;
	}

	[Serializable]
	public struct DifficultyLevel
	{
		public int minLength;
		public int maxLength;
		[HideInInspector]
		public int length;
		public PatternInfo[] patterns;
	}

	private GameObject[] _spawnLines = null;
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

	/// <summary>
	/// Starts at 0 and only ever increases.
	/// </summary>
	private int currentDifficulty { get; set; }

	public DifficultyLevel[] difficultyLevels;

	public float distanceBetweenPatterns = 20e00f;
	public float maxSpeed = 80f;

	public string noCollideLayerName = "NoCollide";
	[Space(10)]
	public string tag_SpawnLine = "SpawnLine";

	[Header("Play area")]
	public Transform playAreaAnchor1 = null;
	public Transform playAreaAnchor2 = null;

	[Space(10)]
	public LayerMask spawnCollisionCheckMask;

	private int noCollideLayer;
	private IEnumerator createPatternCoroutine;
	private float lastDifficultyChangeTime;
	private int currentDifficultyLevelSpawnedPatternsCounter;

	private void Start()
	{
		noCollideLayer = LayerMask.NameToLayer(noCollideLayerName);
		// The +1 makes maxLength inclusive, since the int overload of Random.Range excludes its
		// upper bound: limits of 3 and 5 give 3, 4 or 5.
		for (int diffLevelId = 0; diffLevelId < difficultyLevels.Length; ++diffLevelId)
		{
			(difficultyLevels[diffLevelId].length) = UnityEngine.Random.Range(difficultyLevels[diffLevelId].minLength, difficultyLevels[diffLevelId].maxLength + 1);
		}
		CleanUpNullPatterns();
	}

	/// <summary>
	/// Drops entries that have no Pattern assigned, so Update never picks an empty slot.
	/// </summary>
	private void CleanUpNullPatterns()
	{
		for (int diffLevelId = 0; diffLevelId < difficultyLevels.Length; ++diffLevelId)
		{
			List<PatternInfo> tmpPatterns = new List<PatternInfo>();
			for (int patternId = 0; patternId < difficultyLevels[diffLevelId].patterns.Length; ++patternId)
			{
				if (difficultyLevels[diffLevelId].patterns[patternId].pattern != null)
				{
					tmpPatterns.Add(difficultyLevels[diffLevelId].patterns[patternId]);
				}
			}
			difficultyLevels[diffLevelId].patterns = tmpPatterns.ToArray();
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (createPatternCoroutine != null)
		{
			return;
		}
		// A level advances once its length patterns have been spawned, and the last level repeats
		// indefinitely. With a length of 3, patterns one to three come from level 0 and the fourth
		// comes from level 1.
		if (currentDifficulty < (difficultyLevels.Length - 1) && currentDifficultyLevelSpawnedPatternsCounter >= difficultyLevels[currentDifficulty].length)
		{
			++currentDifficulty;
			currentDifficultyLevelSpawnedPatternsCounter = 0;
		}
		PatternInfo[] patterns = difficultyLevels[currentDifficulty].patterns;
		int patternId = UnityEngine.Random.Range(0, patterns.Length);
		// A pattern is mirrored half of the time, and only when its entry allows it.
		createPatternCoroutine = CreatePatternCoroutine(patterns[patternId].pattern, WorldZMovement.WorldSpeed + ObstacleMovementSpeedController.Speed, patterns[patternId].enableMirror && UnityEngine.Random.value < 0.5f);
		++currentDifficultyLevelSpawnedPatternsCounter;
		// The speed passed above was read before this increment, so each pattern runs at the speed
		// from before its own step. Starting from 10, the obstacle part of the speed goes 10, 11,
		// 12 and so on, and stops at maxSpeed.
		ObstacleMovementSpeedController.Speed = Mathf.Min(ObstacleMovementSpeedController.Speed + 1, maxSpeed);
		StartCoroutine(createPatternCoroutine);
	}

	private IEnumerator CreatePatternCoroutine(Pattern pattern, float objectsMovementSpeed, bool mirrored)
	{
		float lastDistance = 0e00f;
		int objectId = 0;

		while (objectId < pattern.Count)
		{
			lastDistance = CreateObjects(pattern, ref objectId, mirrored);
			if (objectId < pattern.Count)
			{
				yield return new WaitForSeconds((pattern[objectId].distanceFromStart - lastDistance) / objectsMovementSpeed);
			}
		}

		// Leaves a fixed stretch of empty travel after the pattern before the next one can start.
		yield return new WaitForSeconds(distanceBetweenPatterns / objectsMovementSpeed);

		createPatternCoroutine = null;
	}

	/// <summary>
	/// Uses the same grouping rule as Generator: objects whose distance is within 0.01 of their
	/// predecessor spawn in one call, and the last spawned distance is returned.
	/// </summary>
	private float CreateObjects(Pattern pattern, ref int objectId, bool mirrored)
	{
		float batchCreationTimeDelta = 1e-02f;
		float distanceFromStart = objectId > 0 ? pattern[objectId - 1].distanceFromStart : 0e00f;
		bool objectsHasSameSpawnTime = true;
		do
		{
			SpawnPatternObject(pattern, objectId, mirrored, false);
			distanceFromStart = pattern[objectId].distanceFromStart;
			++objectId;
			if (objectId < pattern.Count)
			{
				if (Mathf.Abs(pattern[objectId].distanceFromStart - distanceFromStart) > batchCreationTimeDelta)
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

	bool SpawnPatternObject(Pattern pattern, int objectId, bool mirrored, bool checkCollisions = false)
	{
		Pattern.ObjectCreationData creationData = pattern[objectId];

		int spawnLineId = creationData.spawnLineId;
		if (mirrored)
		{
			// Flips lanes left to right: with 5 lines, lane 0 becomes 4 and lane 1 becomes 3. Lane
			// ids from the pattern must be below SpawnLines.Length.
			spawnLineId = SpawnLines.Length - 1 - spawnLineId;
		}

		Vector3 spawnPosition = SpawnLines[spawnLineId].transform.position;
		spawnPosition += gameObject.transform.up * creationData.height;
		Quaternion spawnRotation = Quaternion.identity;
		// The pattern's own prefab is passed directly, so no shared library or index remapping is
		// needed here.
		PooledObject spawnedObject = SpawnPoolsController.Instance.SpawnPooledObject(pattern.GetPrefab(creationData.prefabId), spawnPosition, spawnRotation);
		if (checkCollisions)
		{
			Collider spawnedObjectCollider = spawnedObject.GetComponentInChildren<Collider>();
			Bounds spawnedObjectBounds = spawnedObjectCollider.bounds;
			int spawnedObjectLayer = spawnedObject.gameObject.layer;
			// Same layer swap as in Generator, so the object's own collider is kept out of the
			// overlap query.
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
}
