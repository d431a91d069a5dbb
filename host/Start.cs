// The start's scenes: a scene is the list of root prefabs in Resources/Scenes/<name>.txt (one Resources path a
// line), instantiated from the game's real classes when the game loads that scene name.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Start
    {
        /// <summary>The first scene the game loads.</summary>
        public const string FirstScene = "Boot";

        static string ScenesFolder { get { return Path.Combine(AppContext.BaseDirectory, "Resources", "Scenes"); } }

        /// <summary>Resets the engine, registers the game's scenes (the first one first, the rest by name) and loads
        /// the first scene, or the one given.</summary>
        public static void Boot(string scene = FirstScene)
        {
            EngineLoop.Reset();
            LayerMask.SetLayerName(8, "Movement");
            LayerMask.SetLayerName(9, "PathPreprocessor");
            var names = Directory.GetFiles(ScenesFolder, "*.txt").Select(Path.GetFileNameWithoutExtension)
                .OrderBy(n => n == FirstScene ? 0 : 1).ThenBy(n => n, StringComparer.Ordinal);
            foreach (string name in names)
            {
                string sceneName = name;
                EngineLoop.RegisterScene(sceneName, () => BuildScene(sceneName));
            }
            SceneManager.LoadScene(scene);
        }

        /// <summary>Instantiates the scene's root prefabs, each named as its prefab, as a scene holds them.</summary>
        static void BuildScene(string name)
        {
            foreach (string line in File.ReadAllLines(Path.Combine(ScenesFolder, name + ".txt")))
            {
                string path = line.Trim();
                if (path.Length == 0 || path.StartsWith("#")) continue;
                GameObject prefab = Resources.Load<GameObject>(path);
                if (prefab == null)
                {
                    Debug.LogError("Scene " + name + ": no prefab at Resources/" + path);
                    continue;
                }
                UnityEngine.Object.Instantiate(prefab).name = prefab.name;
            }
        }

        /// <summary>Runs frames, feeding the timed inputs to the input stand-in before each.</summary>
        public static void Run(int frames, Inputs inputs = null)
        {
            for (int i = 0; i < frames; i++)
            {
                inputs?.Apply(Time.frameCount + 1);
                EngineLoop.Step();
            }
        }
    }
}
