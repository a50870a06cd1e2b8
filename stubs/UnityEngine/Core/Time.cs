// Stand-in for the Unity engine: Time, frames of 1/60 s scaled by timeScale. Written from how the game's scripts call it.
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameSeconds = 1f / 60f;
        internal static bool inFixedStep;
        private static float scaledDelta;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : scaledDelta; }
        }

        internal static void Advance()
        {
            frameCount++;
            unscaledTime += FrameSeconds;
            scaledDelta = FrameSeconds * timeScale;
            time += scaledDelta;
        }

        internal static void ResetState()
        {
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            time = unscaledTime = scaledDelta = 0f;
            frameCount = 0;
            inFixedStep = false;
        }
    }
}
