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
        public int handle { get { return mHandle; } }
        public bool isLoaded { get { int h = mHandle; return h != 0 && SceneManager.sLoaded.Any(s => s.mHandle == h); } }
        public bool IsValid() { return mHandle != 0; }
        public int rootCount { get { return GetRootGameObjects().Length; } }

        public GameObject[] GetRootGameObjects()
        {
            int h = mHandle;
            return GameObject.Roots().Where(g => g.scene.mHandle == h).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.mHandle == b.mHandle; }
        public static bool operator !=(Scene a, Scene b) { return a.mHandle != b.mHandle; }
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
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            sLoaded.Clear();
            sPending.Clear();
            sActive = new Scene { mHandle = sNextHandle++, mName = "", mBuildIndex = -1 };
            sLoaded.Add(sActive);
        }

        public static int sceneCount { get { return sLoaded.Count; } }

        public static int sceneCountInBuildSettings { get { return EngineLoop.sSceneOrder.Count; } }

        public static Scene GetActiveScene() { return sActive; }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Scene old = sActive;
            sActive = scene;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static Scene GetSceneAt(int index) { return sLoaded[index]; }

        public static Scene GetSceneByName(string name) { return sLoaded.FirstOrDefault(s => s.mName == name); }

        public static Scene GetSceneByBuildIndex(int buildIndex) { return sLoaded.FirstOrDefault(s => s.mBuildIndex == buildIndex); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single); }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(NameOf(sceneBuildIndex), mode); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return Queue(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Queue(NameOf(sceneBuildIndex), LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Queue(NameOf(sceneBuildIndex), mode); }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Scene s = GetSceneByName(sceneName);
            if (s.IsValid()) Unload(s);
            op.Complete();
            return op;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) { go.transform.root.gameObject.scene = scene; }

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
                Scene previous = sActive;
                if (pending.mode == LoadSceneMode.Single) sActive = scene;
                Time.levelLoadTime = Time.time;
                if (pending.mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(previous, scene);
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
