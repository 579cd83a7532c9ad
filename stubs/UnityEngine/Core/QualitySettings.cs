// Stand-in for Unity's QualitySettings (engine stand-in): holds the quality level and vSync count.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int level = 2;

        public static int vSyncCount = 1;

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index)
        {
            level = index;
        }
    }
}
