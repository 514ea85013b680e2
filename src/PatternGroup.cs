/*
 * An asset bundling patterns, each with a z variation and a mirror toggle, together with a
 * strict-order flag and a map from one GameObject to another.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "New Pattern Group", menuName = "DashingAshes/PatternGroup")]
public class PatternGroup : ScriptableObject
{
    /// <summary>
    /// A concrete, non-generic subclass, because Unity's serializer does not store generic types
    /// directly.
    /// </summary>
    [Serializable]
    public class GOGODictionary : SerializableDictionary<GameObject, GameObject>
    { }

    [Serializable]
    public class PatternInfo
    {
        public Pattern pattern;

        public float zAxisVariation = 0;

        [HideInInspector]
        public string name = "NULL";

        public bool enableMirror = true;
    }

    [SerializeField]
    public GOGODictionary prefabLibraryOverrides;

    public bool strictOrder;

    [SerializeField]
    public PatternInfo[] patterns;
}
