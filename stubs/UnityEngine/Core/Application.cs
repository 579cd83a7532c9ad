// Stand-in for Unity's Application (engine stand-in): the data folder (TURRETFUSION_DATA), the platform, URLs and quit.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        LinuxPlayer = 13
    }

    public static class Application
    {
        public static int targetFrameRate = -1;

        public static bool isPlaying
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            // Always LinuxPlayer here; Unity returns the platform actually running.
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("TURRETFUSION_DATA");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".turretfusion");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void OpenURL(string url)
        {
            // Only logs; Unity opens the URL in the default browser.
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            Engine.Quit();
        }
    }
}
