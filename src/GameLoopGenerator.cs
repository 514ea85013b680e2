/*
 * Runs an endless obstacle spawner and the world and level selection behind it. Start loads the
 * saved world and level, then SwitchWorld and SwitchGameLoop apply the visuals and music, reset
 * speed and rebuild the per-stage spawn counters; StartGenerator needs currentGameLoop, which this
 * sets. While Active, Update starts one stage coroutine at a time. Each stage picks a variant
 * group and runs its pattern coroutines one after another. Each pattern spawns pooled objects on
 * the sorted spawn lines, timed by distance over speed, and obstacle speed rises after every
 * pattern. Level and world switching is capped by the player's last opened stage and saved to
 * PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObjectPooling;
using UnityEngine;

public class GameLoopGenerator : MonoBehaviour
{
    /// <summary>
    /// Static so other code can read it; Update sets it every active frame from the current speed
    /// stage.
    /// </summary>
    public static float currentPatternZMultiplier = 1;

    [SerializeField]
    public GameLoopContainer gameLoopContainer;

    public static readonly string PlayerPrefs_WorldId = "WorldId";
    public static readonly string PlayerPrefs_GameLoopId = "GameLoopId";
    /// <summary>
    /// Prefix only; the full key is prefix + world uniqueId + "_" + level id, e.g. uniqueId 7 and
    /// level 2 give "LevelCompleted_7_2".
    /// </summary>
    public static readonly string PlayerPrefs_LevelCompleted = "LevelCompleted_";

    private int _worldId;
    /// <summary>
    /// The setter also refreshes worldUniqueId, so the value must be a valid index into worlds or
    /// the setter throws.
    /// </summary>
    private int WorldId {
        get => _worldId;
        set {
            _worldId = value;
            worldUniqueId = gameLoopContainer.worlds[_worldId].uniqueId;
        }
    }
    private int worldUniqueId;
    private int gameLoopId;
    private GameLoop currentGameLoop;

    public ShelvesGenerator shelvesGenerator;
    public MeshRenderer floor;
    /// <summary>
    /// Spawn counts indexed [variant group][pattern] per Stage; rebuilt in SwitchGameLoop and read
    /// by the weighted pattern pick.
    /// </summary>
    public Dictionary<Stage, int[][]> patternSpawnCounter;

    [Header("Play area")]
    public Transform playAreaAnchor1;
    public Transform playAreaAnchor2;

    [Space(10)]
    public LayerMask spawnCollisionCheckMask;
    private int noCollideLayer;

    public string noCollideLayerName = "NoCollide";
    [Space(10)]
    public string tag_SpawnLine = "SpawnLine";

    public Transform spawnLinesHolder;
    /// <summary>
    /// The holder's z moves from the start to the end distance over the crawl-back duration,
    /// counting only time while Active.
    /// </summary>
    public float spawnLinesHolderStartDistance = 40;
    public float spawnLinesHolderEndDistance = 131;
    public float spawnLinesHolderCrawlBackDuration = 10;

    [Space(30)]
    public BGMController bgmController;

    private GameObject[] _spawnLines;
    /// <summary>
    /// Found once and cached, sorted by x ascending so index 0 is the leftmost line; mirroring
    /// depends on this order, and lines tagged after the first access are not picked up.
    /// </summary>
    public GameObject[] SpawnLines {
        get {
            if (_spawnLines == null)
            {
                _spawnLines = GameObject.FindGameObjectsWithTag(tag_SpawnLine);
                Array.Sort(_spawnLines, (a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
            }
            return _spawnLines;
        }
    }

    public bool Active { get; private set; }

    /// <summary>
    /// Non-null means that coroutine is still running; each coroutine clears its own field when
    /// done, and Update starts a new stage only when both are null.
    /// </summary>
    private IEnumerator createStageCoroutine;
    private IEnumerator createPatternCoroutine;

    private int currentStage;
    private int currentSpeedStage;

    /// <summary>
    /// Resumes from the stored stage and speed stage, e.g. after StopGenerator or
    /// MoveToPreviousStage.
    /// </summary>
    public void StartGenerator()
    {
        StartGenerator(currentStage, currentSpeedStage);
    }


    /// <summary>
    /// Resets obstacle speed to the speed stage's start speed, so increments gained earlier are
    /// lost; no coroutine starts here, as Update launches the stage on the next frame.
    /// </summary>
    public void StartGenerator(int stage, int speedStage)
    {
        if (Active)
        {
            Debug.LogWarning("Ignoring StartGenerator call. Generator was already started.");
            return;
        }
        currentStage = stage;
        currentSpeedStage = speedStage;
        ObstacleMovementSpeedController.Speed = currentGameLoop.speedStages[currentSpeedStage].startSpeed;
        Active = true;
    }

    public void StopGenerator()
    {
        if (!Active)
        {
            Debug.LogWarning("Ignoring StopGenerator call. Generator was already stopped.");
            return;
        }

        // Stopping mid-stage skips the stage's closing currentStage++, so a restart replays that
        // stage from its start; spawn counts already added are kept.
        Active = false;
        if (createPatternCoroutine != null)
            StopCoroutine(createPatternCoroutine);
        if (createStageCoroutine != null)
            StopCoroutine(createStageCoroutine);
        createPatternCoroutine = null;
        createStageCoroutine = null;
    }

    public GeneratorState CurrentState()
    {
        return new GeneratorState(currentStage, currentSpeedStage);
    }

    public void MoveToPreviousStage()
    {
        // Clamped at 0; it takes effect when the next stage coroutine starts.
        currentStage--;
        if (currentStage < 0)
        {
            currentStage = 0;
        }
    }

    // Use this for initialization
    void Start()
    {
        // Center is the midpoint of the anchors, size the per-axis absolute difference; anchors
        // (-5,0,0) and (5,2,100) give center (0,1,50) and size (10,2,100).
        OutOfPlayAreaPooledObjectRecycler.playAreaBounds = new Bounds(
            0.5f * (playAreaAnchor1.position + playAreaAnchor2.position),
            new Vector3(Mathf.Abs(playAreaAnchor1.position.x - playAreaAnchor2.position.x),
                        Mathf.Abs(playAreaAnchor1.position.y - playAreaAnchor2.position.y),
                        Mathf.Abs(playAreaAnchor1.position.z - playAreaAnchor2.position.z)));

        int savedWorldId = PlayerPrefs.GetInt(PlayerPrefs_WorldId, 0);
        // A saved world or level index may no longer exist in the container, so it falls back to 0
        // and the saved value is overwritten. The check comes first, as the WorldId setter indexes
        // the worlds.
        if (gameLoopContainer.worlds.Length <= savedWorldId)
        {
            savedWorldId = 0;
            PlayerPrefs.SetInt(PlayerPrefs_WorldId, 0);
            PlayerPrefs.Save();
        }
        WorldId = savedWorldId;
        // The saved level index is checked against the chosen world's level count, so the world
        // must be settled first.
        gameLoopId = PlayerPrefs.GetInt(PlayerPrefs_GameLoopId, 0);
        if (gameLoopContainer.worlds[WorldId].gameStages.Length <= gameLoopId)
        {
            gameLoopId = 0;
            PlayerPrefs.SetInt(PlayerPrefs_GameLoopId, 0);
        }
        SwitchWorld();
        bgmController.mainBGM = gameLoopContainer.worlds[WorldId].music;
        bgmController.PlayMainBGM();
        // Started once per scene; it runs alongside the generator and ends when the holder reaches
        // the end distance.
        StartCoroutine(SpawnLinesHolderCrawlBackCoroutine());
    }

    private IEnumerator SpawnLinesHolderCrawlBackCoroutine()
    {

        // Progress grows only while Active, but the position is written every frame. With a
        // duration of 10 at 60 fps each active frame adds about 1/600; Lerp clamps, so the last
        // frame lands exactly on the end distance.
        float lerpFactor = 0;
        while (lerpFactor < 1)
        {
            if (Active)
            {
                lerpFactor += Time.deltaTime / spawnLinesHolderCrawlBackDuration;
            }
            spawnLinesHolder.position = new Vector3(
                spawnLinesHolder.position.x,
                spawnLinesHolder.position.y,
                Mathf.Lerp(spawnLinesHolderStartDistance, spawnLinesHolderEndDistance, lerpFactor));
            yield return null;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!Active)
        {
            return;
        }
        // Set each frame so a speed stage change made inside the stage coroutine shows at once.
        currentPatternZMultiplier = currentGameLoop.speedStages[currentSpeedStage].patternZMultiplier;

        if (createStageCoroutine == null && createPatternCoroutine == null)
        {
            // print logs the stage index to the Unity console each time a stage starts.
            if (currentStage < currentGameLoop.stages.Length)
            {
                print(currentStage);
                createStageCoroutine = CreateStageCoroutine(currentGameLoop.stages[currentStage]);
                StartCoroutine(createStageCoroutine);
            }
            else if (currentGameLoop.loopNLastStages > 0)
            {
                currentStage -= currentGameLoop.loopNLastStages;
                createStageCoroutine = CreateStageCoroutine(currentGameLoop.stages[currentStage]);
                StartCoroutine(createStageCoroutine);
            }
            else
            {
                // With no tail to loop, the generator stops after the last stage.
                StopGenerator();
            }
        }
    }

    /// <summary>
    /// Picks at random among the non-null patterns with the lowest spawn count in this group, so
    /// rarely used patterns come first. Counts [2, null, 1, 1] give minimum 1 and pick index 2 or
    /// 3; a group of only null slots returns -1.
    /// </summary>
    private int GetWeightedRandomPatternId(Stage stage, int patternGroupId)
    {
        PatternGroup patternGroup = stage.variants[patternGroupId];
        patternSpawnCounter.TryGetValue(stage, out int[][] stageSpawnCounter);

        int firstNonNullPatternId;
        // The empty loop body only advances the index past leading null slots.
        for (firstNonNullPatternId = 0; firstNonNullPatternId < patternGroup.patterns.Length && patternGroup.patterns[firstNonNullPatternId].pattern == null; firstNonNullPatternId++) ;
        if (firstNonNullPatternId < patternGroup.patterns.Length)
        {
            int minSpawnedPatternId = firstNonNullPatternId;
            // The counter row has the same length as the patterns array, as SwitchGameLoop sizes
            // it from that array.
            for (int patternId = minSpawnedPatternId + 1; patternId < stageSpawnCounter[patternGroupId].Length; patternId++)
            {
                if (patternGroup.patterns[patternId].pattern != null && stageSpawnCounter[patternGroupId][patternId] < stageSpawnCounter[patternGroupId][minSpawnedPatternId])
                {
                    minSpawnedPatternId = patternId;
                }
            }
            List<int> minSpawnPatternsIdList = new List<int>();
            // Second pass gathers every pattern tied at the minimum count, so ties are broken
            // uniformly.
            for (int patternId = firstNonNullPatternId; patternId < stageSpawnCounter[patternGroupId].Length; patternId++)
            {
                if (patternGroup.patterns[patternId].pattern != null && stageSpawnCounter[patternGroupId][patternId] == stageSpawnCounter[patternGroupId][minSpawnedPatternId])
                {
                    minSpawnPatternsIdList.Add(patternId);
                }
            }
            return minSpawnPatternsIdList[UnityEngine.Random.Range(0, minSpawnPatternsIdList.Count)];
        }
        return -1;
    }

    private IEnumerator CreateStageCoroutine(Stage stage)
    {

        // The integer Random.Range excludes its upper bound, so any variant index can come up.
        int selectedGroupId = UnityEngine.Random.Range(0, stage.variants.Length);
        PatternGroup patternGroup = stage.variants[selectedGroupId];
        // strictOrder plays every slot in order; otherwise the length is random from minLength to
        // maxLength inclusive, hence the +1.
        int length = patternGroup.strictOrder ? patternGroup.patterns.Length : UnityEngine.Random.Range(stage.minLength, stage.maxLength + 1);

        patternSpawnCounter.TryGetValue(stage, out int[][] stageSpawnCounter);
        for (int i = 0; i < length; i++)
        {
            int selectedPatternId;
            if (patternGroup.strictOrder)
            {
                selectedPatternId = i;
                // Null slots are skipped and i advances with them, so they count against length;
                // if only nulls remain, the index reaches patterns.Length and the check below ends
                // the stage.
                while (i < length && patternGroup.patterns[selectedPatternId].pattern == null)
                {
                    selectedPatternId++;
                    i++;
                }
            }
            else
            {
                selectedPatternId = GetWeightedRandomPatternId(stage, selectedGroupId);
            }
            // No pattern left to play (trailing null slots, or a group of null slots) ends the
            // stage.
            if (selectedPatternId < 0 || selectedPatternId >= patternGroup.patterns.Length)
                break;

            PatternGroup.PatternInfo patternInfo = patternGroup.patterns[selectedPatternId];
            // Counted before spawning, so the next weighted pick already sees this use.
            stageSpawnCounter[selectedGroupId][selectedPatternId]++;
            // The movement speed is taken once, as world speed plus obstacle speed, and used for
            // every wait in this pattern even if speed changes later; mirroring is a coin flip and
            // only where the pattern allows it.
            createPatternCoroutine = CreatePatternCoroutine(patternInfo.pattern,
                patternGroup.prefabLibraryOverrides,
                WorldZMovement.WorldSpeed + ObstacleMovementSpeedController.Speed,
                patternInfo.enableMirror && UnityEngine.Random.value < 0.5f,
                patternInfo.zAxisVariation);
            StartCoroutine(createPatternCoroutine);
            // The stage waits until the pattern coroutine clears its own field.
            yield return new WaitUntil(() => createPatternCoroutine == null);

            // Speed rises after each pattern, and the speed stage advances by at most one step per
            // pattern; with increment 0.5 and next start speed 12, going from 11.6 to 12.1
            // advances it.
            ObstacleMovementSpeedController.Speed += currentGameLoop.speedStages[currentSpeedStage].speedIncrement;
            if (currentSpeedStage < currentGameLoop.speedStages.Length - 1
                && ObstacleMovementSpeedController.Speed >= currentGameLoop.speedStages[currentSpeedStage + 1].startSpeed)
            {
                currentSpeedStage++;
            }
        }
        // Reached when the loop completes or breaks, and lets Update pick the next stage.
        currentStage++;
        createStageCoroutine = null;
    }

    private IEnumerator CreatePatternCoroutine(Pattern pattern, Dictionary<GameObject, GameObject> prefabLibraryOverrides, float objectsMovementSpeed, bool mirrored, float zAxisVariation)
    {
        float lastDistance = 0;
        // objectId is advanced by CreateObjects through ref, one batch at a time.
        for (int objectId = 0; objectId < pattern.Count;)
        {
            lastDistance = CreateObjects(pattern, prefabLibraryOverrides, ref objectId, mirrored, zAxisVariation);
            if (objectId < pattern.Count)
            {
                // Wait = multiplier × distance gap / speed; a gap of 10 units, multiplier 1.5 and
                // speed 20 gives 0.75 s.
                yield return new WaitForSeconds(currentGameLoop.speedStages[currentSpeedStage].patternZMultiplier * (pattern[objectId].distanceFromStart - lastDistance) / objectsMovementSpeed);
            }
        }
        // Gap before the next pattern, turned into seconds the same way.
        yield return new WaitForSeconds(currentGameLoop.speedStages[currentSpeedStage].distanceBetweenPatterns / objectsMovementSpeed);
        createPatternCoroutine = null;
    }

    /// <summary>
    /// Spawns every following object whose distance is within 0.01 of the one before it as one
    /// batch, moves objectId past them and returns the batch's distance. objectId must be below
    /// pattern.Count on entry.
    /// </summary>
    private float CreateObjects(Pattern pattern, Dictionary<GameObject, GameObject> prefabLibraryOverrides, ref int objectId, bool mirrored, float zAxisVariation)
    {
        float threshold = 0.01f;
        float currentDistance = objectId > 0 ? pattern[objectId - 1].distanceFromStart : 0;
        bool shouldCreateNext = true;
        do
        {
            SpawnPatternObject(pattern, prefabLibraryOverrides, objectId, mirrored, zAxisVariation);
            currentDistance = pattern[objectId].distanceFromStart;
            objectId++;
            if (objectId < pattern.Count)
            {
                // Each object is compared with the previous one in the batch, not the first, so
                // small steps can chain a batch along.
                if (Mathf.Abs(pattern[objectId].distanceFromStart - currentDistance) > threshold)
                {
                    shouldCreateNext = false;
                }
            }
            else
            {
                shouldCreateNext = false;
            }
        } while (shouldCreateNext);
        return currentDistance;

    }

    /// <summary>
    /// Returns whether the object stays spawned; with checkCollisions true, an object overlapping
    /// anything in spawnCollisionCheckMask is returned to the pool at once.
    /// </summary>
    private bool SpawnPatternObject(Pattern pattern, Dictionary<GameObject, GameObject> prefabLibraryOverrides, int objectId, bool mirrored, float zAxisVariation = 0, bool checkCollisions = false)
    {
        Pattern.ObjectCreationData data = pattern[objectId];

        int spawnLineId = data.spawnLineId;
        if (mirrored)
        {
            spawnLineId = (SpawnLines.Length - 1) - spawnLineId;
        }
        Vector3 spawnPosition = SpawnLines[spawnLineId].transform.position;
        // Height is along the generator's own up axis, not world up.
        spawnPosition += gameObject.transform.up * data.height;

        // Random z offset spread evenly across [-zAxisVariation/2, +zAxisVariation/2].
        spawnPosition += Vector3.forward * (UnityEngine.Random.value - 0.5f) * zAxisVariation;
        Quaternion spawnRotation = Quaternion.Euler(0, data.yaw + (mirrored ? 180 : 0), 0);


        GameObject prefab = pattern.GetPrefab(data.prefabId);
        // A variant group can swap a library prefab for another one.
        if (prefabLibraryOverrides != null && prefabLibraryOverrides.TryGetValue(prefab, out GameObject overridePrefab))
        {
            prefab = overridePrefab;
        }
        PooledObject spawnedObject = SpawnPoolsController.Instance.SpawnPooledObject(prefab, spawnPosition, spawnRotation, null);

        if (checkCollisions)
        {
            Collider collider = spawnedObject.GetComponentInChildren<Collider>();
            Bounds bounds = collider.bounds;
            int layer = spawnedObject.gameObject.layer;
            // The root object moves to noCollideLayer for the overlap test and gets its layer back
            // straight after.
            spawnedObject.gameObject.layer = noCollideLayer;
            // OverlapBox takes half extents, which Bounds.extents gives, axis-aligned with no
            // rotation.
            bool isValid = Physics.OverlapBox(bounds.center, bounds.extents, Quaternion.identity, spawnCollisionCheckMask).Length == 0;
            spawnedObject.gameObject.layer = layer;
            if (!isValid)
            {
                spawnedObject.DestroyPooledObject();
                spawnedObject = null;
            }
        }
        return spawnedObject != null;
    }

    public bool IsLevelAvailable(int levelId)
    {
        return levelId >= 0 && levelId < gameLoopContainer.worlds[WorldId].gameStages.Length;
    }

    public bool IsLevelUnlocked(int levelId)
    {
        // With no PlayerProgressController instance, every level reads as locked.
        return IsLevelAvailable(levelId)
            && PlayerProgressController.Instance != null
            && levelId <= PlayerProgressController.Instance.playerProgress.GetLastOpenedStage(worldUniqueId);
    }

    public bool IsLevelSelected(int levelId)
    {
        return gameLoopId == levelId;
    }

    public bool IsLevelCompleted(int levelId)
    {
        string playerPrefsHandler = PlayerPrefs_LevelCompleted + worldUniqueId + "_" + levelId;

        // A completion flag found in PlayerPrefs is copied into player progress once; the result
        // always comes from player progress.
        if (PlayerPrefs.GetInt(playerPrefsHandler, 0) == 1)
        {
            if (!PlayerProgressController.Instance.playerProgress.IsStageCompleted(playerPrefsHandler))
            {
                PlayerProgressController.Instance.playerProgress.SetStageCompleted(playerPrefsHandler);
            }
        }
        return PlayerProgressController.Instance.playerProgress.IsStageCompleted(playerPrefsHandler);
    }

    public string GetCurrentLevelCompletedPlayerPrefsHandler()
    {
        return PlayerPrefs_LevelCompleted + worldUniqueId + "_" + gameLoopId;
    }

    public bool checkIfLevelCompleted(int worldId, int levelId)
    {

        // The key is built from the worldId passed in; the char '_' is added as text since the
        // left side is already a string.
        return PlayerPrefs.GetInt(PlayerPrefs_LevelCompleted + worldId + '_' + levelId) == 1;
    }


    public void SwitchToNextWorld()
    {
        // WorldId is set first so worldUniqueId names the new world before progress is looked up;
        // with 3 worlds, index 2 wraps to 0.
        WorldId = (WorldId + 1) % gameLoopContainer.worlds.Length;
        gameLoopId = PlayerProgressController.Instance.playerProgress.GetLastOpenedStage(worldUniqueId);
        SwitchWorld();
    }
    public void SwitchToPrevWorld()
    {
        int prevWorld = WorldId - 1;
        if (prevWorld < 0)
        {
            // Stepping back from the first world wraps to the last one.
            WorldId = gameLoopContainer.worlds.Length - 1;
        }
        else
        {
            WorldId = prevWorld;
        }
        gameLoopId = PlayerProgressController.Instance.playerProgress.GetLastOpenedStage(worldUniqueId);
        SwitchWorld();
    }

    public bool SwitchToGameLoop(int id)
    {
        // Clamped to the valid range and then refused if past the last opened level; with 5
        // levels, id 9 becomes 4.
        int loopId = Math.Min(Math.Max(0, id), gameLoopContainer.worlds[WorldId].gameStages.Length - 1);
        if (loopId <= PlayerProgressController.Instance.playerProgress.GetLastOpenedStage(worldUniqueId))
        {
            gameLoopId = loopId;
            SwitchGameLoop();
            return true;
        }
        return false;
    }

    public void SwitchToNextGameLoop()
    {
        // Wraps to 0 after the last level, then is capped at the last opened one; at the cap the
        // same level reloads, which resets its stage and speed.
        gameLoopId = (gameLoopId + 1) % gameLoopContainer.worlds[WorldId].gameStages.Length;
        int maxGameLoop = PlayerProgressController.Instance.playerProgress.GetLastOpenedStage(worldUniqueId);
        if (gameLoopId > maxGameLoop)
        {
            gameLoopId = maxGameLoop;
        }
        SwitchGameLoop();
    }

    public void SwitchToPrevGameLoop()
    {
        // Stepping back from level 0 wraps to the last opened level.
        gameLoopId--;
        if (gameLoopId < 0)
        {
            gameLoopId = PlayerProgressController.Instance.playerProgress.GetLastOpenedStage(worldUniqueId);
        }
        SwitchGameLoop();
    }

    public bool CanSwitchGameLoopNext()
    {
        int maxGameLoop = PlayerProgressController.Instance.playerProgress.GetLastOpenedStage(worldUniqueId);
        return gameLoopId < maxGameLoop;
    }

    public bool CanSwitchGameLoopPrev()
    {
        return gameLoopId > 0;
    }

    public string GetWorldName()
    {
        return gameLoopContainer.worlds[WorldId].name;
    }

    public int GetWorldId()
    {
        return WorldId;
    }

    public int GetWorldUniqueId()
    {
        return gameLoopContainer.worlds[WorldId].uniqueId;
    }

    public int GetWorldSize()
    {
        return gameLoopContainer.worlds[WorldId].gameStages.Length;
    }

    public string GetGameLoopName()
    {
        return gameLoopContainer.worlds[WorldId].gameStages[gameLoopId].name;
    }

    public int GetGameLoopId()
    {
        return gameLoopId;
    }

    /// <summary>
    /// Saves the world index and applies its shelves, floor material, the global "_Tint" shader
    /// color and music before loading the selected level.
    /// </summary>
    private void SwitchWorld()
    {
        PlayerPrefs.SetInt(PlayerPrefs_WorldId, WorldId);
        if (shelvesGenerator != null)
        {
            shelvesGenerator.SwitchShelvesLibrary(gameLoopContainer.worlds[WorldId].shelves);
        }
        if (floor != null)
        {
            floor.material = gameLoopContainer.worlds[WorldId].floorMaterial;
        }
        Shader.SetGlobalColor("_Tint", gameLoopContainer.worlds[WorldId].tint);
        bgmController.mainBGM = gameLoopContainer.worlds[WorldId].music;
        bgmController.PlayMainBGM();

        SwitchGameLoop();
    }

    private void SwitchGameLoop()
    {
        // Saves the level, then resets stage, speed stage and speed to the level's start values.
        PlayerPrefs.SetInt(PlayerPrefs_GameLoopId, gameLoopId);
        PlayerPrefs.Save();
        currentGameLoop = gameLoopContainer.worlds[WorldId].gameStages[gameLoopId].gameLoop;
        currentSpeedStage = currentGameLoop.startSpeedStage;
        currentStage = currentGameLoop.startStage;
        ObstacleMovementSpeedController.Speed = currentGameLoop.speedStages[currentSpeedStage].startSpeed;
        // New counters for each level load, so spawn balancing starts over.
        patternSpawnCounter = new Dictionary<Stage, int[][]>();
        for (int stageId = 0; stageId < currentGameLoop.stages.Length; stageId++)
        {
            // A Stage listed more than once in stages shares one counter entry.
            if (!patternSpawnCounter.ContainsKey(currentGameLoop.stages[stageId]))
            {
                int[][] stageArr = new int[currentGameLoop.stages[stageId].variants.Length][];
                for (int patternGroup = 0; patternGroup < stageArr.Length; patternGroup++)
                {
                    stageArr[patternGroup] = new int[currentGameLoop.stages[stageId].variants[patternGroup].patterns.Length];
                    for (int pattern = 0; pattern < stageArr[patternGroup].Length; pattern++)
                    {
                        stageArr[patternGroup][pattern] = 0;
                    }
                }
                patternSpawnCounter.Add(currentGameLoop.stages[stageId], stageArr);
            }
        }
    }
}
