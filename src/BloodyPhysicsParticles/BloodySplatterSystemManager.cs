/*
 * Holds the IBloodySplatterSystem that callers use, falling back to BloodySplatterSystem.instance
 * when nothing is registered. RegisterSystem replaces the current system, and UnregisterSystem
 * clears it only when passed the system currently held, so a replaced system's unregister keeps
 * the newer one.
 */
using UnityEngine;

namespace BloodyPhysicsParticles
{

    public class BloodySplatterSystemManager
    {
        protected static IBloodySplatterSystem mCurrentSystem;

        public static IBloodySplatterSystem currentSystem
        {
            get
            {
                if (mCurrentSystem == null)
                {
                    mCurrentSystem = BloodySplatterSystem.instance;
                }
                return mCurrentSystem;
            }
            protected set
            {
                mCurrentSystem = value;
            }
        }

        public static void RegisterSystem(IBloodySplatterSystem system)
        {
            currentSystem = system;
        }

        public static void UnregisterSystem(IBloodySplatterSystem system)
        {
            if (mCurrentSystem == system)
            {
                currentSystem = null;
            }
        }
    }

}
