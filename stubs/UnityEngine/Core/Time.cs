// Stand-in for UnityEngine.Time: simulated time that advances by a fixed 1/60 s each frame, so runs repeat exactly.
namespace UnityEngine {
    public static class Time {
        public const float FrameStep = 1f / 60f;
        static float scale = 1f;
        static bool inFixedStep;
        static float scaledDelta;

        public static float timeScale {
            get => scale;
            set => scale = Mathf.Max(0f, value);
        }

        public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = FrameStep;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float time { get; private set; }
        public static double timeAsDouble => time;
        public static float fixedTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static double unscaledTimeAsDouble => unscaledTime;
        public static float realtimeSinceStartup => (float)realtimeSinceStartupAsDouble;
        public static double realtimeSinceStartupAsDouble { get; private set; }
        /// <summary>
        /// Equal to the total scaled time in this stub, unlike Unity, which restarts this count
        /// when a scene is loaded.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Returns the current step unchanged in this stub, unlike Unity, which smooths deltaTime
        /// over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        internal static void BeginFrame() {
            frameCount++;
            unscaledDeltaTime = FrameStep;
            scaledDelta = FrameStep * scale;
            unscaledTime += FrameStep;
            time += scaledDelta;
            realtimeSinceStartupAsDouble += FrameStep;
        }

        internal static void BeginFixedStep() {
            inFixedStep = true;
            fixedTime += fixedDeltaTime;
        }

        internal static void EndFixedStep() => inFixedStep = false;

        internal static void Reset() {
            scale = 1f;
            inFixedStep = false;
            scaledDelta = 0f;
            unscaledDeltaTime = 0f;
            fixedDeltaTime = FrameStep;
            time = 0f;
            fixedTime = 0f;
            unscaledTime = 0f;
            realtimeSinceStartupAsDouble = 0;
            frameCount = 0;
        }
    }
}
