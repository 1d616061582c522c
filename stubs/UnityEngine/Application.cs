// Stand-in for UnityEngine's Application and its enums RuntimePlatform, SystemLanguage, NetworkReachability (an Android development build here).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public enum SystemLanguage
    {
        Dutch = 6,
        English = 10
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    public static class Application
    {
        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        /// <summary>
        /// The build output folder.
        /// </summary>
        public static string dataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
        }

        /// <summary>
        /// The folder named by UNITY_PERSISTENT_DATA_PATH (read on every call), else "persistent"
        /// under the system temp folder; created if missing.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "persistent");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return SystemLanguage.English; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
        }

        /// <summary>
        /// Raised by LoadLevelAdditiveAsync with the scene's name, where Unity would create the scene's
        /// objects: a test standing in for the scene builds them here.
        /// </summary>
        public static event Action<string> LevelLoadRequested;

        /// <summary>
        /// No scene is shipped: nothing loads and the operation is complete at once.
        /// </summary>
        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            Debug.Log("LoadLevelAdditiveAsync: no scene " + levelName + " here; nothing loaded.");
            if (LevelLoadRequested != null)
            {
                LevelLoadRequested(levelName);
            }
            return new AsyncOperation();
        }
    }
}
