/*
 * Uses the inherited deathTime field as landingHeight and birthTime as initialHeight, so writing
 * either property overwrites that time.
 */
namespace BloodyPhysicsParticles {

    public class TopDownBloodyParticle : BloodyParticle {
        public float landingHeight {
            get { return deathTime; }
            set { deathTime = value; }
        }

        public float initialHeight {
            get { return birthTime; }
            set { birthTime = value; }
        }
    }
}
