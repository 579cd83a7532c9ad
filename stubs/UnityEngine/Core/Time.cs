// Stand-in for Unity's Time (engine stand-in): game time advances 1/60 s a frame; real time follows game time.
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameTime = 1f / 60f;

        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }

        public static float deltaTime
        {
            get { return FrameTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return FrameTime; }
        }

        public static float smoothDeltaTime
        {
            get { return FrameTime; }
        }

        public static float realtimeSinceStartup
        {
            get { return time; }
        }

        public static float timeSinceLevelLoad
        {
            get { return time; }
        }
    }
}
