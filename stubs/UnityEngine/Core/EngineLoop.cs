// Stand-in for the Unity engine: the frame loop that the host and the tests drive (not a Unity name).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Advances the game frame by frame, as the Unity player loop does.</summary>
    public static class EngineLoop
    {
        /// <summary>Raised once per fixed step, after every FixedUpdate (the physics step).</summary>
        public static Action fixedStepListeners;

        /// <summary>Raised at the end of each frame.</summary>
        public static Action endOfFrameListeners;

        /// <summary>Unscaled seconds that one frame lasts.</summary>
        public static float frameTime = 0.02f;

        static readonly List<(Object target, float time)> sDestroyQueue = new List<(Object, float)>();
        static readonly Dictionary<string, Action> sScenes = new Dictionary<string, Action>();
        internal static readonly List<string> sSceneOrder = new List<string>();
        static float sFixedAccumulator;

        /// <summary>Exceptions the game threw inside engine calls (logged, as Unity does).</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        /// <summary>Registers the code that builds a scene: what loading that scene name instantiates.</summary>
        public static void RegisterScene(string name, Action build)
        {
            if (!sScenes.ContainsKey(name)) sSceneOrder.Add(name);
            sScenes[name] = build;
        }

        internal static bool TryGetScene(string name, out Action build) { return sScenes.TryGetValue(name, out build); }

        internal static void ScheduleDestroy(Object obj, float delay) { sDestroyQueue.Add((obj, Time.time + delay)); }

        /// <summary>Runs frames until the condition holds or the limit is reached; true when it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        /// <summary>One frame: scene loads, Start, fixed steps, Update, coroutines, LateUpdate, end of frame.</summary>
        public static void Step()
        {
            Time.BeginFrame(frameTime);
            SceneManager.ProcessPendingLoads();
            Lifecycle.RunStarts();
            sFixedAccumulator += Time.deltaTime;
            while (sFixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                sFixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                Time.fixedTime += Time.fixedDeltaTime;
                Lifecycle.Run(Lifecycle.Running(), "FixedUpdate");
                fixedStepListeners?.Invoke();
                ResumeCoroutines(Coroutine.Phase.FixedUpdate);
                Time.inFixedTimeStep = false;
            }
            Lifecycle.Run(Lifecycle.Running(), "Update");
            ResumeCoroutines(Coroutine.Phase.Update);
            Lifecycle.Run(Lifecycle.Running(), "LateUpdate");
            ResumeCoroutines(Coroutine.Phase.EndOfFrame);
            endOfFrameListeners?.Invoke();
            ProcessDestroys();
        }

        static void ResumeCoroutines(Coroutine.Phase phase)
        {
            foreach (GameObject go in GameObject.sAll.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.mComponents.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.mCoroutines.Count == 0) continue;
                    foreach (Coroutine co in mb.mCoroutines.ToArray())
                    {
                        if (co.Ready(phase) && go.activeInHierarchy) co.Step();
                    }
                }
            }
        }

        static void ProcessDestroys()
        {
            foreach (var entry in sDestroyQueue.ToArray())
            {
                if (entry.time > Time.time) continue;
                sDestroyQueue.Remove(entry);
                if (entry.target) entry.target.DestroyNow();
            }
        }

        /// <summary>Destroys every object and starts time again: a new run of the game in the same process.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.sAll.ToArray()) if (go.transform.parent == null) go.DestroyNow();
            GameObject.sAll.Clear();
            foreach (ScriptableObject so in ScriptableObject.sAll) so.mDestroyed = true;
            ScriptableObject.sAll.Clear();
            sDestroyQueue.Clear();
            sScenes.Clear();
            sSceneOrder.Clear();
            exceptions.Clear();
            sFixedAccumulator = 0f;
            Time.Reset();
            SceneManager.Reset();
        }
    }

    public static class Time
    {
        static float sTimeScale = 1f;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static int renderedFrameCount { get { return frameCount; } }
        public static bool inFixedTimeStep { get; internal set; }
        internal static float levelLoadTime;
        static float sDeltaTime;

        public static float deltaTime { get { return inFixedTimeStep ? fixedDeltaTime : sDeltaTime; } }

        public static float timeScale
        {
            get { return sTimeScale; }
            set { sTimeScale = Mathf.Max(0f, value); }
        }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            sDeltaTime = Mathf.Min(dt, maximumDeltaTime) * sTimeScale;
            time += sDeltaTime;
        }

        internal static void Reset()
        {
            time = unscaledTime = fixedTime = levelLoadTime = sDeltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            sTimeScale = 1f;
            fixedDeltaTime = 0.02f;
            inFixedTimeStep = false;
        }
    }
}
