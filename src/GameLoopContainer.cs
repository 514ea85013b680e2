/*
 * An asset grouping worlds, each with an id, a floor material, shelf entries, a tint, music and an
 * ordered list of named game loop entries.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Game Loop Container", menuName = "DashingAshes/GameLoopContainer")]
public class GameLoopContainer : ScriptableObject
{
    public World[] worlds;

    [System.Serializable]
    public class World
    {
        [TextArea]
        public string name;

        /// <summary>
        /// This asset does not check uniqueness itself. The header only shows the warning in the
        /// inspector.
        /// </summary>
        [Header("MAKE IT UNIQUE!")]
        public int uniqueId;

        [Header("Environment")]
        public Material floorMaterial;

        [Space(10)] public ShelvesGenerator.Entry[] shelves;

        [Space(10)] public Color tint;

        [Space(10)] public AudioClip music;

        [Space(40)]
        public GameStageEntry[] gameStages;
    }

    [System.Serializable]
    public class GameStageEntry
    {
        public string name;
        public GameLoop gameLoop;
        /// <summary>
        /// Defaults to one.
        /// </summary>
        public int unlocksNNextStages = 1;
    }
}
