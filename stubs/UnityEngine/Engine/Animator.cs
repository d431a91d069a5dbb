// Stand-in for the Unity engine (UnityEngine.Animator and friends): keeps parameters and the current state; plays no clips.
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

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    /// <summary>
    /// Parameters are kept by hash whatever their type (a bool or trigger is 0 or 1). A state set by
    /// Play lasts 1 second, as there are no clips; its normalizedTime grows with Update.
    /// </summary>
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        private readonly Dictionary<int, float> values = new Dictionary<int, float>();
        private AnimatorStateInfo state = new AnimatorStateInfo { length = 1f };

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
        public void SetTrigger(int id) => SetBool(id, true);
        public void ResetTrigger(int id) => SetBool(id, false);

        /// <summary>Makes the named state current ("Layer.State" or "State", base layer assumed).</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string shortName = stateName.Substring(stateName.LastIndexOf('.') + 1);
            string fullPath = shortName == stateName ? "Base Layer." + stateName : stateName;
            state.shortNameHash = StringToHash(shortName);
            state.fullPathHash = StringToHash(fullPath);
            state.normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => state;

        public void Update(float deltaTime)
        {
            state.normalizedTime += deltaTime * speed / state.length;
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
