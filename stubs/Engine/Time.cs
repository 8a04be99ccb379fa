// Stand-in for the Unity engine: Time on the virtual clock that the host advances frame by frame.
namespace UnityEngine
{
    public static class Time
    {
        private static float _timeScale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return _timeScale; }
            set { _timeScale = value; }
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // This follows only the host's simulated frames, unlike Unity, where it is real
            // elapsed time.
            realtimeSinceStartup += dt;
            deltaTime = dt * _timeScale;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void ResetClock()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = timeSinceLevelLoad = 0f;
            frameCount = 0;
            _timeScale = 1f;
        }
    }
}
