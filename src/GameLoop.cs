/*
 * An editable asset, created from the project menu, that holds the settings for one game loop:
 * which speed stage and stage to start at, the speed stages with their start speed, increment,
 * pattern spacing and z multiplier, the stages to play, and a count of last stages.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "New Game Loop", menuName = "DashingAshes/GameLoop")]
public class GameLoop : ScriptableObject
{
    [Header("Settings")]
    public int startSpeedStage = 0;

    public int startStage = 0;

    [Space(10)]
    public SpeedStage[] speedStages = new SpeedStage[]{
        new SpeedStage(50, 0.8f, 20),
        new SpeedStage(80, 0, 20)
    };

    [Space(10)]
    public Stage[] stages;

    public int loopNLastStages = 1;

    [System.Serializable]
    public class SpeedStage
    {
        [HideInInspector]
        public string name;
        public float startSpeed;
        public float speedIncrement = 1f;
        public float distanceBetweenPatterns = 20f;
        public float patternZMultiplier = 1f;

        public SpeedStage(float startSpeed, float speedIncrement, float distanceBetweenPatterns)
        {
            // Concatenating with an empty string turns the start speed into text, so the first
            // default stage is labelled "50".
            name = "" + startSpeed;
            this.startSpeed = startSpeed;
            this.speedIncrement = speedIncrement;
            this.distanceBetweenPatterns = distanceBetweenPatterns;
        }
    }
}
