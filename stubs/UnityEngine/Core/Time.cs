// Stand-in for UnityEngine.Time (Unity can't run here): the clock of EngineHost's player loop. Scaled time
// advances by dt * timeScale each frame; inside FixedUpdate, time and deltaTime read the fixed-step values.
namespace UnityEngine
{
    public static class Time
    {
        // Kept in double so long runs don't drift; Unity's API gives floats.
        internal static double s_Time;
        internal static double s_FixedTime;
        internal static double s_LevelLoadTime;
        internal static float s_DeltaTime;
        internal static bool s_InFixedStep;
        private static float s_TimeScale = 1f;

        public static float time
        {
            get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); }
        }

        public static float deltaTime
        {
            get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        // Scaled seconds since the last scene load.
        public static float timeSinceLevelLoad
        {
            get { return (float)(s_Time - s_LevelLoadTime); }
        }

        public static int frameCount { get; internal set; }

        internal static void ResetClock()
        {
            s_Time = 0;
            s_FixedTime = 0;
            s_LevelLoadTime = 0;
            s_DeltaTime = 0f;
            s_InFixedStep = false;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
