// The start's scenes: the objects the game's first scene holds, made from the game's real classes.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Start
    {
        /// <summary>The first scene the game loads.</summary>
        public const string FirstScene = "Boot";

        /// <summary>Resets the engine, registers the game's scenes and loads the first one.</summary>
        public static void Boot()
        {
            EngineLoop.Reset();
            EngineLoop.RegisterScene(FirstScene, BuildFirstScene);
            SceneManager.LoadScene(FirstScene);
        }

        public static void Run(int frames)
        {
            EngineLoop.Run(frames);
        }

        static void BuildFirstScene()
        {
            InGameTime.CheckInstance();
        }
    }
}
