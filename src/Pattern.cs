/*
 * A pattern asset storing object placements, each referring to its prefab by index into a prefab
 * library with no duplicates. Add reuses a prefab's existing index or appends the prefab to the
 * library. Each entry keeps a spawn line id, a distance from the start, a height and a yaw. Clear
 * empties both lists together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Pattern", menuName = "DashingAshes/Pattern")]
public class Pattern : ScriptableObject
{
    [SerializeField]
    private List<ObjectCreationData> patternEntries = new List<ObjectCreationData>();

    [SerializeField]
    private List<GameObject> prefabLibrary = new List<GameObject>();

    public Difficulty difficulty;

    public int Count
    {
        get { return patternEntries.Count; }
    }

    public int PrefabLibraryCount { get { return prefabLibrary.Count; } }

    /// <summary>
    /// Indexes the entries directly, so an index outside 0 to Count minus 1 throws from the list.
    /// </summary>
    public ObjectCreationData this[int i]
    {
        get { return patternEntries[i]; }
    }

    public GameObject GetPrefab(int index)
    {
        return prefabLibrary[index];
    }

    public IEnumerable<GameObject> PrefabLibrary
    {
        get { return prefabLibrary; }
    }

    public IEnumerable<ObjectCreationData> PatternEntries
    {
        get { return patternEntries; }
    }

    public void Add(PatternObject o, float distanceFromStart, float height, float yaw)
    {
        // Adding prefabs A, B, A gives the library [A, B] and the prefab ids 0, 1, 0.
        int id = prefabLibrary.IndexOf(o.prefab);
        if (id == -1)
        {
            prefabLibrary.Add(o.prefab);
            id = prefabLibrary.Count - 1;
        }

        patternEntries.Add(new ObjectCreationData()
        {
            prefabId = id,
            spawnLineId = o.spawnLineId,
            distanceFromStart = distanceFromStart,
            height = height,
            yaw = yaw
        });
    }

    public class PatternObject
    {
        [ReadOnly]
        public GameObject prefab;
        [ReadOnly]
        public int spawnLineId;
    }

    public enum Difficulty
    {
        Easy = 0,
        Medium = 1,
        Hard = 2
    }

    [Serializable]
    public struct ObjectCreationData
    {
        /// <summary>
        /// An index into prefabLibrary, not a reference to the prefab itself.
        /// </summary>
        public int prefabId;
        public int spawnLineId;
        public float distanceFromStart;
        public float height;
        public float yaw;
    }

    /// <summary>
    /// Both lists are cleared together, because entries left behind would point at library indices
    /// that no longer exist.
    /// </summary>
    public void Clear()
    {
        prefabLibrary.Clear();
        patternEntries.Clear();
    }
}
