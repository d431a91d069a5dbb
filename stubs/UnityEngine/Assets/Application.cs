// Stand-in for the Unity engine (UnityEngine.Application): the data folder (GAME_DATA_PATH, else a folder under the
// temp folder), the play state and quitting (raised by Quit, which the host calls at the end of its run).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static bool isPlaying { get { return true; } }

        public static event Action quitting;

        public static void Quit()
        {
            quitting?.Invoke();
        }
    }
}
