// Stand-in for the Unity engine (UnityEngine.ParticleSystem): keeps its settings and play state; its particles are points
// that fly from the system along its right (a 2D weapon's aim) at the start speed for their lifetime and, with the
// collision module on, die on the first solid collider they cross, which is sent OnParticleCollision that frame.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Carries no data here; Unity's event holds the intersection point, normal, velocity and
    /// collider of each hit.
    /// </summary>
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

            /// <summary>
            /// Only stored, since Update never reads it; Unity simulates a whole cycle up front
            /// when a looping system with prewarm starts.
            /// </summary>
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

        private struct Particle
        {
            public Vector2 position;
            public Vector2 velocity;
            public float age;
        }

        private float duration = 5f;
        private bool prewarm;
        [SerializeField]
        private bool emissionEnabled = true;
        private MinMaxCurve rateOverTime = new MinMaxCurve(10f);

        public MainModule main => new MainModule { system = this };
        public EmissionModule emission => new EmissionModule { system = this };

        [SerializeField]
        private bool collisionEnabled;
        private readonly List<Particle> particles = new List<Particle>();
        private float emissionDebt;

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
            for (int i = 0; i < count; i++)
            {
                particles.Add(new Particle { position = transform.position, velocity = (Vector2)transform.right * startSpeed });
            }
        }

        private readonly Dictionary<GameObject, int> collisionCounts = new Dictionary<GameObject, int>();
        private readonly RaycastHit2D[] hit = new RaycastHit2D[1];

        /// <summary>The collisions of this system's particles with go in this frame.</summary>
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

        /// <summary>Emits over time while playing, moves the particles and reports what they hit.</summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            if (isPlaying && emissionEnabled)
            {
                emissionDebt += rateOverTime.constantMax * dt;
                int count = (int)emissionDebt;
                emissionDebt -= count;
                Emit(count);
            }
            collisionCounts.Clear();
            var solid = new ContactFilter2D { useTriggers = false };
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                Vector2 next = p.position + p.velocity * dt;
                p.age += dt;
                if (collisionEnabled && Physics2D.Linecast(p.position, next, solid, hit) > 0)
                {
                    GameObject go = hit[0].collider.gameObject;
                    int count;
                    collisionCounts.TryGetValue(go, out count);
                    collisionCounts[go] = count + 1;
                    particles.RemoveAt(i);
                }
                else if (p.age >= startLifetime)
                {
                    particles.RemoveAt(i);
                }
                else
                {
                    p.position = next;
                    particles[i] = p;
                }
            }
            foreach (GameObject go in new List<GameObject>(collisionCounts.Keys))
            {
                // Sent only to this system's own object, with the hit object as argument; Unity
                // also sends OnParticleCollision to scripts on the collider's object.
                gameObject.SendMessage("OnParticleCollision", go, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>Plays on awake, as a new system does in Unity.</summary>
        private void Awake()
        {
            Play();
        }
    }
}
