// Stand-in for the Unity engine (UnityEngine.SceneManagement): a load destroys what is not kept across loads,
// runs the code the host registered for that scene name, then raises sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int mHandle;
        internal string mName;
        internal int mBuildIndex;

        public string name { get { return mName; } }
        public int buildIndex { get { return mBuildIndex; } }

        public GameObject[] GetRootGameObjects()
        {
            int h = mHandle;
            return GameObject.Roots().Where(g => g.scene.mHandle == h).ToArray();
        }

        /// <summary>
        /// This Scene defines Equals but no == or != operators, which Unity's Scene has.
        /// </summary>
        public override bool Equals(object o) { return o is Scene s && s.mHandle == mHandle; }
        public override int GetHashCode() { return mHandle; }
    }

    public static class SceneManager
    {
        static int sNextHandle = 1;
        internal static readonly List<Scene> sLoaded = new List<Scene>();
        internal static Scene dontDestroyScene = new Scene { mHandle = -1, mName = "DontDestroyOnLoad", mBuildIndex = -1 };
        static Scene sActive;
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> sPending = new List<(string, LoadSceneMode, AsyncOperation)>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            sLoaded.Clear();
            sPending.Clear();
            sActive = new Scene { mHandle = sNextHandle++, mName = "", mBuildIndex = -1 };
            sLoaded.Add(sActive);
        }

        public static Scene GetActiveScene() { return sActive; }

        public static Scene GetSceneByName(string name) { return sLoaded.FirstOrDefault(s => s.mName == name); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return Queue(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Queue(NameOf(sceneBuildIndex), LoadSceneMode.Single); }

        static string NameOf(int index) { return index >= 0 && index < EngineLoop.sSceneOrder.Count ? EngineLoop.sSceneOrder[index] : "#" + index; }

        static AsyncOperation Queue(string sceneName, LoadSceneMode mode)
        {
            if (!EngineLoop.TryGetScene(sceneName, out _))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            sPending.Add((sceneName, mode, op));
            return op;
        }

        static void Unload(Scene scene)
        {
            foreach (GameObject go in scene.GetRootGameObjects()) go.DestroyNow();
            sLoaded.RemoveAll(s => s.mHandle == scene.mHandle);
            sceneUnloaded?.Invoke(scene);
        }

        /// <summary>Carries out the loads asked for since the last frame.</summary>
        internal static void ProcessPendingLoads()
        {
            foreach (var pending in sPending.ToArray())
            {
                if (!pending.op.allowSceneActivation) continue;
                sPending.Remove(pending);
                EngineLoop.TryGetScene(pending.name, out Action build);
                var scene = new Scene { mHandle = sNextHandle++, mName = pending.name, mBuildIndex = EngineLoop.sSceneOrder.IndexOf(pending.name) };
                if (pending.mode == LoadSceneMode.Single)
                {
                    foreach (Scene old in sLoaded.ToArray()) Unload(old);
                }
                sLoaded.Add(scene);
                if (pending.mode == LoadSceneMode.Single) sActive = scene;
                Time.levelLoadTime = Time.time;
                Scene keep = sActive;
                sActive = scene;
                build();
                sActive = pending.mode == LoadSceneMode.Single ? scene : keep;
                pending.op.Complete();
                sceneLoaded?.Invoke(scene, pending.mode);
            }
        }
    }
}
