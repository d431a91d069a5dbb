/*
 * Holds the IBloodyParticleSystem that emitters use. When nothing is registered, the getter falls
 * back to BloodyParticleSystem.instance, whose setter calls RegisterSystem and UnregisterSystem.
 * UnregisterSystem clears the slot only when given the system it currently holds, so unregistering
 * an old system leaves a newer one in place.
 */
using UnityEngine;

namespace BloodyPhysicsParticles
{

    public class BloodyParticleSystemManager
    {
        protected static IBloodyParticleSystem mCurrentSystem;

        public static IBloodyParticleSystem currentSystem
        {
            get
            {
                if (mCurrentSystem == null)
                {
                    mCurrentSystem = BloodyParticleSystem.instance;
                }
                return mCurrentSystem;
            }
            protected set
            {
                mCurrentSystem = value;
            }
        }

        public static void RegisterSystem(IBloodyParticleSystem system)
        {
            currentSystem = system;
        }

        public static void UnregisterSystem(IBloodyParticleSystem system)
        {
            if (mCurrentSystem == system)
            {
                currentSystem = null;
            }
        }
    }

}
