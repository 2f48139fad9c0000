// Stand-in for UnityEngine.Application: a desktop player of the running OS, in English. streamingAssetsPath is
// the data folder next to the program; persistentDataPath a folder under the user's local app data (settable).
using System;
using System.IO;

namespace UnityEngine
{
    public class Application
    {
        static string s_PersistentDataPath;

        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>
        /// Always English here; Unity gives the language of the user's operating system.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;

        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "data");

        public static string persistentDataPath
        {
            get
            {
                s_PersistentDataPath ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ripton");
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; }
        }

        public static void Quit() => EnginePlayer.QuitRequested = true;
    }
}
