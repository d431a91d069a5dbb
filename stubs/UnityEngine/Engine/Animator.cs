// Stand-in for the Unity engine (UnityEngine.Animator and friends): keeps parameters and the current state; plays no
// clips, so a state of the prefab's animator data names its animation events, sent when the state reaches their time:
//   { "type": "UnityEngine.Animator", "fields": { "states": [ { "name": "Hide", "conditions": [ { "parameter": "TR_Hide" } ],
//     "length": 0.5, "events": [ { "functionName": "OnAnimationEnded", "time": 0.5 } ] } ] } }
// A state may also hold children of the object at a pose (its clip's curves at one value), set as it is entered:
//     "poses": [ { "path": "Muzzle", "localPosition": [0.4, -0.3, 0] } ]
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash;
        public int shortNameHash;
        public float normalizedTime;
        public float length;

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == fullPathHash || hash == shortNameHash;
        }
    }

    /// <summary>A clip's event: the function sent to the animator's object at its time (seconds into the state).</summary>
    [Serializable]
    public class AnimationEvent
    {
        public string functionName;
        public float time;
    }

    /// <summary>An animator state's entry condition (not a Unity type): the parameter equals value (a bool or trigger is 0
    /// or 1; a trigger is consumed when its state is entered).</summary>
    [Serializable]
    public class AnimatorCondition
    {
        public string parameter;
        public float value = 1f;
    }

    /// <summary>A state of an animator's data (not a Unity type): its name, the conditions that enter it, its length in
    /// seconds and its events.</summary>
    [Serializable]
    public class AnimatorState
    {
        public string name;
        public AnimatorCondition[] conditions;
        public float length = 1f;
        public AnimationEvent[] events;
        public AnimatorPose[] poses = new AnimatorPose[0];
    }

    /// <summary>A child's place in a state (not a Unity type): its path under the animator's object and the local
    /// position the state's clip holds it at.</summary>
    [Serializable]
    public class AnimatorPose
    {
        public string path;
        public Vector3 localPosition;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    /// <summary>
    /// Parameters are kept by hash whatever their type (a bool or trigger is 0 or 1). Each update enters the first
    /// listed state whose conditions all hold, consuming its triggers. The current state stays until its length has
    /// passed, its other conditions fail, its trigger comes again or a state listed before it holds; then the first
    /// state that holds is entered (itself again, if it still holds), else none. Its events are sent as its time passes
    /// theirs. A state set by Play and not in the data lasts 1 second.
    /// </summary>
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorState[] states = new AnimatorState[0];

        private readonly Dictionary<int, float> values = new Dictionary<int, float>();
        private readonly HashSet<int> triggers = new HashSet<int>();
        private AnimatorStateInfo state = new AnimatorStateInfo { length = 1f };
        [NonSerialized] private int current = -1;
        [NonSerialized] private float timeInState;

        /// <summary>FNV-1a hash of the name: the same string always gives the same id.</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }

        public void SetFloat(int id, float value) => values[id] = value;
        public float GetFloat(int id) => values.TryGetValue(id, out float value) ? value : 0f;
        public void SetInteger(int id, int value) => SetFloat(id, value);
        public int GetInteger(int id) => (int)GetFloat(id);
        public void SetBool(int id, bool value) => SetFloat(id, value ? 1f : 0f);
        public bool GetBool(int id) => GetFloat(id) != 0f;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id)
        {
            triggers.Add(id);
            SetBool(id, true);
        }

        public void ResetTrigger(int id) => SetBool(id, false);

        /// <summary>Makes the named state current ("Layer.State" or "State", base layer assumed).</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string shortName = stateName.Substring(stateName.LastIndexOf('.') + 1);
            string fullPath = shortName == stateName ? "Base Layer." + stateName : stateName;
            state.shortNameHash = StringToHash(shortName);
            state.fullPathHash = StringToHash(fullPath);
            current = Array.FindIndex(states, s => s.name == shortName);
            state.length = current < 0 ? 1f : states[current].length;
            if (current >= 0)
            {
                foreach (AnimatorPose pose in states[current].poses)
                {
                    transform.Find(pose.path).localPosition = pose.localPosition;
                }
            }
            timeInState = (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime) * state.length;
            state.normalizedTime = timeInState / state.length;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => state;

        public void Update(float deltaTime)
        {
            Transition();
            float from = timeInState, to = timeInState += deltaTime * speed;
            state.normalizedTime = timeInState / state.length;
            if (current < 0) return;
            foreach (AnimationEvent e in states[current].events)
            {
                // Animation events reach disabled scripts too, as in Unity.
                if (e.time >= from && e.time < to && !Messages.Send(gameObject, e.functionName, null, true))
                {
                    Debug.LogError("AnimationEvent '" + e.functionName + "' has no receiver!");
                }
            }
        }

        /// <summary>Enters the first listed state that holds, as the class summary says, or none.</summary>
        private void Transition()
        {
            bool ended = current >= 0 && timeInState > state.length;
            for (int i = 0; i < states.Length; i++)
            {
                bool holds = true, triggered = true, hasTrigger = false;
                foreach (AnimatorCondition c in states[i].conditions)
                {
                    int id = StringToHash(c.parameter);
                    bool equal = GetFloat(id) == c.value;
                    if (triggers.Contains(id))
                    {
                        hasTrigger = true;
                        triggered &= equal;
                    }
                    else holds &= equal;
                }
                if (!holds) continue;
                if (i == current && !ended && !(hasTrigger && triggered)) return;
                if (!triggered) continue;
                foreach (AnimatorCondition c in states[i].conditions)
                {
                    int id = StringToHash(c.parameter);
                    if (triggers.Contains(id)) ResetTrigger(id);
                }
                Play(states[i].name);
                return;
            }
            if (current < 0) return;
            current = -1;
            timeInState = 0f;
            state = new AnimatorStateInfo { length = 1f };
        }

        private void Update()
        {
            Update(Time.deltaTime);
        }
    }

    /// <summary>The legacy animation component: there are no clips, so nothing is ever playing.</summary>
    public class Animation : Behaviour
    {
        public bool isPlaying => false;
    }
}
