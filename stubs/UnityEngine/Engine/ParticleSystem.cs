// Stand-in for the Unity engine (UnityEngine.ParticleSystem): keeps its settings and play state; simulates no particles, so its collision events are those the host or a test sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct ParticleCollisionEvent
    {
    }

    public class ParticleSystem : Component
    {
        /// <summary>Only the constant mode: constant and constantMax are the same value.</summary>
        public struct MinMaxCurve
        {
            public float constantMax;

            public MinMaxCurve(float constant)
            {
                constantMax = constant;
            }

            public float constant
            {
                get { return constantMax; }
                set { constantMax = value; }
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            internal ParticleSystem system;

            public float duration => system.duration;

            public bool prewarm
            {
                get { return system.prewarm; }
                set { system.prewarm = value; }
            }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return system.rateOverTime; }
                set { system.rateOverTime = value; }
            }

            public float rateOverTimeMultiplier
            {
                get { return system.rateOverTime.constantMax; }
                set { system.rateOverTime.constantMax = value; }
            }
        }

        private float duration = 5f;
        private bool prewarm;
        private bool emissionEnabled = true;
        private MinMaxCurve rateOverTime = new MinMaxCurve(10f);

        public MainModule main => new MainModule { system = this };
        public EmissionModule emission => new EmissionModule { system = this };

        public Color startColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public float startSize { get; set; } = 1f;
        public float startSpeed { get; set; } = 5f;
        public float startLifetime { get; set; } = 5f;
        public float startRotation { get; set; }

        public bool isPlaying { get; private set; }
        public bool isStopped => !isPlaying;

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void Emit(int count)
        {
        }

        private readonly Dictionary<GameObject, int> collisionCounts = new Dictionary<GameObject, int>();

        /// <summary>Not Unity's: the engine's part, telling how many of this system's particles hit go.</summary>
        public void SetCollisionEvents(GameObject go, int count)
        {
            collisionCounts[go] = count;
        }

        /// <summary>The events set for go with SetCollisionEvents, else none.</summary>
        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            int count;
            collisionCounts.TryGetValue(go, out count);
            for (int i = 0; i < count; i++)
            {
                collisionEvents.Add(new ParticleCollisionEvent());
            }
            return count;
        }

        /// <summary>Plays on awake, as a new system does in Unity.</summary>
        private void Awake()
        {
            Play();
        }
    }
}
