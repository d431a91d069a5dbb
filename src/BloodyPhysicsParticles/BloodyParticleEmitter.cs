/*
 * Spawns particles into the current IBloodyParticleSystem from this object's transform, either
 * along a line or across an arc. A fractional counter collects a steady per-second rate plus
 * one-off streak bursts at set times. Each frame the whole part of the counter is spent on
 * CreateParticle calls and the remainder carries over. Streaks fire by index in time order, and
 * when a cycle of length duration ends, the streaks either restart or the component disables
 * itself; OnEnable resets the cycle.
 */
using System.Collections.Generic;
using UnityEngine;
using GARNOVO.Math;

namespace BloodyPhysicsParticles
{

    public class BloodyParticleEmitter : MonoBehaviour
    {

        /// <summary>
        /// Line spreads spawn points along transform.right and fires along transform.up. Circle
        /// fires in a random direction within an arc around transform.up.
        /// </summary>
        public enum EmitterType {
            Line,
            Circle
        }

        /// <summary>
        /// Only read for Circle. Center spawns at the transform position, Shell at distance
        /// emitterSize along the impulse direction, and Volume at a random distance from 0 to
        /// emitterSize.
        /// </summary>
        public enum EmissionMode {
            Center,
            Shell,
            Volume
        }

        /// <summary>
        /// A burst added to the counter once per cycle, when the cycle time reaches time. amount is
        /// drawn on each firing and scaled by emissionMultiplier.
        /// </summary>
        [System.Serializable]
        public struct StreakInfo {
            public float time;
            public NumericPair amount;
        }

        public EmitterType emitterType;
        /// <summary>
        /// For Line this sets the spawn spread along transform.right, giving offsets within
        /// ±emitterSize*0.5. For Circle it is the Shell or Volume radius.
        /// </summary>
        [HideInInspector] public float emitterSize = 1.0f;
        /// <summary>
        /// Full arc width in degrees for Circle; impulses are rotated by up to half of it on either
        /// side of transform.up.
        /// </summary>
        [HideInInspector] public float emitterSizeAux = 1.0f;
        [HideInInspector] public EmissionMode emissionMode;

        public float particlesPerSecond = 10.0f;

        public float duration = 4.0f;
        public bool loop = true;
        /// <summary>
        /// Time elapsed in the current cycle; it is reset to 0 on enable and when a looping cycle
        /// ends.
        /// </summary>
        protected float currentTime;
        /// <summary>
        /// Index of the next unfired streak in the sorted streaks array.
        /// </summary>
        protected int lastStreakIndex;
        [Header("Streaks over time")]
        public StreakInfo[] streaks = new StreakInfo[0];
        public float emissionMultiplier = 1.0f;
        [Space]
        public ColorPair color;
        public NumericPair lifeTime;
        public NumericPair size;

        public NumericPair impulse;

        /// <summary>
        /// Fractional particles still owed; only whole units are emitted. Example: 10 per second at
        /// 0.016 s per frame adds 0.16 per frame, so the seventh frame reaches 1.12, emits one
        /// particle and keeps 0.12.
        /// </summary>
        protected float cumulativeParticles = 0.0f;

        protected IBloodyParticleSystem physicsParticleSystem;


        private void Start()
        {
            physicsParticleSystem = BloodyParticleSystemManager.currentSystem;

            if (physicsParticleSystem == null)
            {
                Debug.LogError("No BloodyParticleSystem found");
                return;
            }

            List<StreakInfo> list = new List<StreakInfo>(streaks);
            // Sorted ascending by time because OnEnable and Update stop scanning at the first
            // streak whose time is still in the future.
            list.Sort((StreakInfo x, StreakInfo y) => 
            {
                if(x.time < y.time)
                {
                    return -1;
                }
                if(x.time > y.time)
                {
                    return 1;
                }
                return 0;
            });
            streaks = list.ToArray();
        }

        private void OnEnable()
        {
            // Unity calls OnEnable before Start on first activation, so the system is also looked
            // up here.
            if (physicsParticleSystem == null)
            {
                physicsParticleSystem = BloodyParticleSystemManager.currentSystem;
                if (physicsParticleSystem == null)
                {
                    Debug.LogError("No BloodyParticleSystem found");
                    return;
                }
            }

            currentTime = 0.0f;
            lastStreakIndex = 0;
            cumulativeParticles = 0;

            int streaksLength = streaks.Length;
            // Streaks with time 0 or less fire immediately on enable.
            for (int i = lastStreakIndex; i < streaksLength; ++i)
            {
                var item = streaks[i];
                if (item.time <= currentTime)
                {
                    cumulativeParticles += item.amount.random * emissionMultiplier;
                    lastStreakIndex++;
                }
                else break;
            }

            EmitCurrentParticles();
        }

        private void Update()
        {
            float deltaCurrentTime = Time.deltaTime;
            currentTime += deltaCurrentTime;

            int streaksLength = streaks.Length;
            for (int i = lastStreakIndex; i < streaksLength; ++i)
            {
                var item = streaks[i];
                if(item.time <= currentTime)
                {
                    cumulativeParticles += item.amount.random * emissionMultiplier;
                    lastStreakIndex++;
                }
                else break;
            }

            // The continuous rate is added after the streaks, so both feed the same counter and
            // are emitted in one EmitCurrentParticles call.
            cumulativeParticles += deltaCurrentTime * particlesPerSecond * emissionMultiplier;

            EmitCurrentParticles();

            // Any time past duration is dropped rather than carried into the next cycle. A
            // non-looping emitter disables itself, and re-enabling it goes through OnEnable, which
            // resets the cycle.
            if (currentTime > duration)
            {
                if(!loop)
                {
                    this.enabled = false;
                    return;
                }

                lastStreakIndex = 0; 
                currentTime = 0.0f;
            }
        }

        /// <summary>
        /// Emits floor(cumulativeParticles) particles and subtracts them, leaving a remainder below
        /// 1. Example: 2.7 emits 2 and keeps 0.7. Color, size and lifetime are drawn separately for
        /// each particle.
        /// </summary>
        protected void EmitCurrentParticles()
        {
            if (cumulativeParticles >= 1.0f)
            {
                Vector2 middlePos = transform.position;
                Vector2 point = middlePos;
                Vector2 preImpulse = middlePos;

                int currentParticles = Mathf.FloorToInt(cumulativeParticles);

                Vector3 transformUp = transform.up;
                if(emitterType == EmitterType.Circle)
                {
                    float halfAngle = emitterSizeAux * 0.5f;

                    for (int i = 0; i < currentParticles; ++i)
                    {
                        preImpulse = this.SpawnImpulseInArc(halfAngle, transformUp);
                        
                        if (emissionMode == EmissionMode.Shell)
                        {
                            // Unity returns the zero vector when normalizing a near-zero impulse,
                            // so in that case the particle spawns at the centre.
                            point = preImpulse.normalized * emitterSize + middlePos;
                        }
                        else if(emissionMode == EmissionMode.Volume)
                        {
                            point = preImpulse.normalized * Random.Range(0.0f, emitterSize) + middlePos;
                        }

                        physicsParticleSystem.CreateParticle(
                            point,
                            preImpulse,
                            color.random,
                            size.random,
                            lifeTime.random
                        );
                    }
                }
                else
                {
                    // transform.right has unit length, so the offset is at most emitterSize*0.5 on
                    // either side of the centre.
                    Vector2 right = 0.5f * transform.right;

                    for (int i = 0; i < currentParticles; ++i)
                    {
                        preImpulse = this.SpawnImpulseInLine(transformUp);
                        point = middlePos + Random.Range(-emitterSize, emitterSize) * right;

                        physicsParticleSystem.CreateParticle(
                            point,
                            preImpulse,
                            color.random,
                            size.random,
                            lifeTime.random
                        );
                    }
                }

                cumulativeParticles -= currentParticles;
            }
        }

        /// <summary>
        /// Impulse along transform.up with a magnitude drawn uniformly between impulse.min and
        /// impulse.max; only x and y are kept.
        /// </summary>
        protected Vector2 SpawnImpulseInLine(Vector3 transformUp)
        {
            float impulseForce = Random.Range(impulse.min, impulse.max);
            Vector2 res = Constants.V2_ZERO;
            res.x = transformUp.x * impulseForce;
            res.y = transformUp.y * impulseForce;
            return res;
        }

        /// <summary>
        /// Scales transform.up by a random force, then rotates it about Constants.V3_FORWARD by a
        /// random angle in degrees within ±halfAngle. The z part is dropped.
        /// </summary>
        protected Vector2 SpawnImpulseInArc(float halfAngle, Vector3 transformUp)
        {
            float impulseForce = Random.Range(impulse.min, impulse.max);
            transformUp.x *= impulseForce;
            transformUp.y *= impulseForce;
            transformUp.z *= impulseForce;

            Vector3 impuse = Quaternion.AngleAxis(Random.Range(-halfAngle, halfAngle), Constants.V3_FORWARD) * transformUp;

            Vector2 res = Constants.V2_ZERO;
            res.x = impuse.x;
            res.y = impuse.y;
            return res;
        }

    }

}
