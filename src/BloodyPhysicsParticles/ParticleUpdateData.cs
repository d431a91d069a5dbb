/*
 * Plain container grouping one BloodyParticle with a linecast result and per-step values such as
 * forceScale, velocity and next position; it has no behaviour.
 */
using UnityEngine;

namespace BloodyPhysicsParticles
{

    public class ParticleUpdateData
    {
        public BloodyParticle particle;
        public Vector2 hitPoint;
        public Vector2 hitNormal;
        public float hitFraction;

        public float currentTime;
        public float forceScale;
        public float stickinessLinear;
        public float deltaTime;
        public float oneMinusDampen;

        public Vector2 velocity;
        public Vector2 nextPos;
        public bool hitSomething;
    }

}
