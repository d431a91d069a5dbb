/*
 * Simulates a pooled set of 2D blood particles and renders them as one dynamic quad mesh on this
 * GameObject. A singleton instance registers with BloodyParticleSystemManager, and emitters reach
 * CreateParticle and CreateStreak through that manager. Each Update compacts live particles to the
 * front of the array while moving them and linecasts each step against collisionLayer. On a hit it
 * mixes bounce, slide and a stickiness factor, and then DrawParticles writes four vertices per
 * live particle. Impacts are also counted in a per-frame spatial grid that spreads crowded hits
 * apart and is emptied in LateUpdate.
 */
using System.Collections.Generic;
using UnityEngine;
using GARNOVO.Math;

namespace BloodyPhysicsParticles
{

    public class BloodyParticleSystem : MonoBehaviour, IBloodyParticleSystem
    {
        /// <summary>
        /// Backing field for instance; Awake and OnDestroy compare against it to detect duplicates.
        /// </summary>
        protected static IBloodyParticleSystem mInstance;

        /// <summary>
        /// Lazily returns the registered system. If none is found in the scene, it instantiates the
        /// Resources prefab named BloodyParticleSystem and relies on that object's Awake assigning
        /// mInstance during Instantiate, so the prefab needs this component active for a non-null
        /// result.
        /// </summary>
        public static IBloodyParticleSystem instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = FindObjectOfType<BloodyParticleSystem>();
                    if (mInstance == null)
                    {
                        Instantiate(Resources.Load("BloodyParticleSystem"));
                    }
                }
                return mInstance;
            }
            // Keeps BloodyParticleSystemManager in step. A non-null value registers the new
            // system; null unregisters the outgoing instance before the field is cleared.
            protected set
            {
                if(value != null)
                {
                    BloodyParticleSystemManager.RegisterSystem(value);
                }
                else
                {
                    BloodyParticleSystemManager.UnregisterSystem(mInstance);
                }
                mInstance = value;
            }
        }

        /// <summary>
        /// Max particles allowed instantiate at the same time
        /// </summary>
        public int maxParticles = 1000;
        /// <summary>
        /// Between frames this equals particlesCount, because each update path ends by setting
        /// insertIndex to it. Read during Update, it is the compaction cursor instead.
        /// </summary>
        public int activeParticlesCount { get { return insertIndex; } }

        /// <summary>
        /// Besides scaling the reflected velocity, this value clamped to 0..1 is the blend weight
        /// between sliding and bouncing on impact.
        /// </summary>
        public float bounciness = 0.5f;
        /// <summary>
        /// Fraction of the sliding velocity removed on each impact; the slide is multiplied by 1 −
        /// dampen.
        /// </summary>
        public float dampen = 0.1f;
        [Tooltip("How probable is that it sticks to a collider upon a collision up")]
        [Range(0.0f, 1.0f)]
        public float stickiness = 0.5f;
        [Tooltip("How fast do particles unstick")]
        [Range(0.0f, 1.0f)]
        public float stickinessRestorationFactor = 0.1f;
        [Tooltip("Gravity scale")]
        public float gravityScale = 1.0f;
        /// <summary>
        /// A value of 0 or 1 runs UpdateContinuously. Any N above 1 makes each particle linecast
        /// only every N frames, in UpdateNoPhysics.
        /// </summary>
        [Tooltip("Use for tuning performance. Each point above 1 skips one frame, so the siulation gets less reliable")]
        public int physicsUpdateInterval;
        /// <summary>
        /// Multiplied by wateryFactor into wateryFactored on every update. That value, times the
        /// earlier impacts in a grid cell, is the push that spreads particles landing in a crowded
        /// cell.
        /// </summary>
        [HideInInspector]
        public float watery = 0.001f;
        public float wateryFactor = 1.0f;
        protected float wateryFactored = 0.001f;

        /// <summary>
        /// The layer mask that should be used when raycasting
        /// </summary>
        public LayerMask collisionLayer;
        [Tooltip("How does the size change over lifetime")]
        public AnimationCurve sizeOverLifetime;

        /// <summary>
        /// Side length of a hit grid cell; Awake treats 0 as cells of size 1.
        /// </summary>
        public float partitionSize = 0.25f;
        private float invPartitionSize = 0.25f;

        /// <summary>
        /// A single slot, so only the first hit of each linecast is handled.
        /// </summary>
        protected RaycastHit2D[] hits = new RaycastHit2D[1];

        protected ContactFilter2D contactFilter;
        protected int currentFrameCount;
        protected float currentTime;

        /// <summary>
        /// These buffers are sized maxParticles*4 in BuildMesh, and particle slot i owns entries 4i
        /// to 4i+3.
        /// </summary>
        protected Vector3[] vertices;
        protected Color[] colors;
        protected Vector2[] uvs;
        protected int[] indices;

        /// <summary>
        /// Pool of particle objects. Entries 0 to particlesCount−1 are live, and non-null entries
        /// after them are dead objects that CreateParticle reuses.
        /// </summary>
        protected BloodyParticle[] particles;
        private int insertIndex;
        protected int particlesCount;

        /// <summary>
        /// Hit grid keyed by HashPartitionVector2. It is cleared in every LateUpdate, so it only
        /// holds this frame's impacts.
        /// </summary>
        protected Dictionary<int, HitData> hitPartitions;

        protected MeshFilter meshFilter;
        public Material bloodMaterial;
        protected Bounds bounds;

        protected Mesh mesh;

        /// <summary>
        /// Point of the first impact recorded in a cell this frame, and how many impacts that cell
        /// has taken.
        /// </summary>
        public struct HitData
        {
            public Vector2 hit;
            public int impacts;
            public HitData(Vector2 hit_, int impacts_)
            {
                hit = hit_;
                impacts = impacts_;
            }
        }

        /// <summary>
        /// A second instance removes only this component, not its GameObject. Time is cached before
        /// InitializeParticles, so the pre-created particles get a deathTime equal to now and are
        /// dropped on the first Update. particlesCount is zeroed afterwards because those
        /// CreateParticle calls incremented it.
        /// </summary>
        private void Awake()
        {
            if (mInstance == null)
            {
                instance = this;
            }
            else if (mInstance != this)
            {
                Destroy(this);
                return;
            }

            currentFrameCount = Time.frameCount;
            currentTime = Time.time;

            contactFilter = new ContactFilter2D();

            InitializeParticles();

            particlesCount = 0;

            hitPartitions = new Dictionary<int, HitData>();

            // Guards the division below; a partitionSize of 0 gives cells of size 1.
            if(partitionSize == 0.0f)
                invPartitionSize = 1.0f;
            else
                invPartitionSize = 1.0f / partitionSize;
            
            // Must run after the fields above, because it sizes every buffer from maxParticles.
            BuildMesh();
        }

        /// <summary>
        /// Allocates maxParticles slots and fills the first third with particle objects, for
        /// example 333 of 1000, so early emissions reuse them instead of allocating. insertIndex is
        /// then reset so those objects are overwritten first.
        /// </summary>
        private void InitializeParticles()
        {
            particles = new BloodyParticle[maxParticles];
            contactFilter = new ContactFilter2D();
            contactFilter.SetLayerMask(collisionLayer);
            contactFilter.useLayerMask = true;
            contactFilter.useTriggers = false;
            contactFilter.useDepth = false;
            contactFilter.useNormalAngle = false;
            int initialCreationIndex = maxParticles / 3;
            for (int i = 0; i < initialCreationIndex; ++i)
            {
                CreateParticle(Constants.V3_ZERO, Constants.V3_ZERO, Color.black, 0.0f, 0.0f);
            }
            insertIndex = 0;
        }

        private void OnDestroy()
        {
            if (mInstance == this)
            {
                instance = null;
            }
        }

        private void Update()
        {
            currentFrameCount = Time.frameCount;
            currentTime = Time.time;
            float deltaTime = Time.deltaTime;
            Vector2 gravityStep = Physics2D.gravity * deltaTime * gravityScale;
            // Maps stickiness onto 0..1 through acos: 0 gives 0 and 1 gives 1. For 0.5, acos is
            // about 1.047, and (1.047 − 1.571)/(0 − 1.571) ≈ 0.333. This value sets the impact
            // threshold boost < −1 + stickinessLinear, which is −0.667 for stickiness 0.5.
            float stickinessLinear = Mathf.InverseLerp(Mathf.PI * 0.5f, 0, Mathf.Acos(stickiness));
            float oneMinusDampen = 1.0f - dampen;

            // Starts from the mesh's current bounds so that DrawParticles only has to set the min
            // and max.
            if (mesh != null)
                bounds = mesh.bounds;

            // Resets the write cursor for compaction; both update paths restore it to
            // particlesCount at the end.
            insertIndex = 0;
            if (physicsUpdateInterval <= 1)
            {
                UpdateContinuously(currentTime, deltaTime, gravityStep, stickinessLinear, oneMinusDampen);
            }
            else
            {
                UpdateNoPhysics(currentTime, deltaTime, gravityStep, stickinessLinear, oneMinusDampen);
            }
        }

        /// <summary>
        /// Full step for every live particle on every frame: gravity, integration, linecast,
        /// collision response, then bounds and drawing.
        /// </summary>
        private void UpdateContinuously(float currentTime, float deltaTime, Vector2 gravityStep, float stickinessLinear, float oneMinusDampen)
        {
            wateryFactored = watery * wateryFactor;
            int hitsCount = 0;
            int layerMask = collisionLayer.value;
            // Captured before dead particles are removed, so DrawParticles knows how many old
            // vertex slots to clear.
            int initialParticleCount = particlesCount;
            Vector2 velocity = Constants.V2_ZERO;
            Vector2 pos = Constants.V2_ZERO;
            Vector2 nextPos = Constants.V2_ZERO;
            float scaledTime;
            float lifeSpanInv;
            BloodyParticle particle;
            HitData hitdata;
            Vector2 finalVelocity;
            RaycastHit2D hit;
            Vector2 hitPoint;
            Vector2 hitNormal;
            float boundsMinX = float.PositiveInfinity;
            float boundsMaxX = float.NegativeInfinity;
            float boundsMinY = float.PositiveInfinity;
            float boundsMaxY = float.NegativeInfinity;

            // Walks the pool until all live particles are packed. A dead particle lowers
            // particlesCount and stays where it is. A live one is swapped into slot insertIndex,
            // which moves the dead object behind the live block for reuse. Example: [A dead, B, C]
            // with count 3 ends as [B, C, A] with count 2.
            for (int i = 0; i < maxParticles && insertIndex < particlesCount; i++)
            {
                particle = particles[i];

                float deathTime = particle.deathTime;
                if (deathTime <= currentTime)
                {
                    particlesCount--;
                    continue;
                }
                else
                {
                    if (insertIndex != i)
                    {
                        particles[i] = particles[insertIndex];
                        particles[insertIndex] = particle;
                    }
                    insertIndex++;

                    lifeSpanInv = particle.invLifeSpan;
                }

                float forceScale = particle.forceScale;
                // The previous velocity plus this frame's gravity step is scaled by the value
                // FloorToIntNoCheckShort returns for forceScale.
                float fsFloor = GARNOVO.Math.Math.FloorToIntNoCheckShort(forceScale);
                velocity.x = (particle.velocity.x + gravityStep.x) * fsFloor;
                velocity.y = (particle.velocity.y + gravityStep.y) * fsFloor;

                // Integrate velocity so that the particle has a new positon
                pos = particle.position;
                nextPos.x = pos.x + velocity.x * deltaTime;
                nextPos.y = pos.y + velocity.y * deltaTime;

                // Raycast this particle between previous position and next position to test for collisions
                hitsCount = Physics2D.Linecast(pos, nextPos, contactFilter, hits);

                // Handle outcome of raycast, whether it hit something or not
                if (hitsCount > 0)
                {
                    // Normalised age, 0 at birth and 1 at death, sampled from sizeOverLifetime.
                    // Size is refreshed here because the particle is pushed off the surface by it
                    // below.
                    scaledTime = (currentTime - particle.birthTime) * lifeSpanInv;
                    particle.size = particle.initialSize * sizeOverLifetime.Evaluate(scaledTime);

                    // Okay.. it did.
                    hit = hits[0];
                    hitPoint = hit.point;
                    hitNormal = hit.normal;

                    // Calculate impact force and its related slippage
                    forceScale *= Mathf.Max(0, (forceScale * (1.0f - (stickiness * (1 - GARNOVO.Math.Math.Clamp01(VectorMath.V2_Dot(hitNormal, Constants.V2_UP)))))));

                    // boost is the velocity's component along the normal, negative when moving
                    // into the surface. Removing it leaves the sliding component in finalVelocity.
                    float boost = VectorMath.V2_Dot(velocity, hitNormal);
                    finalVelocity.x = velocity.x - hitNormal.x * boost;
                    finalVelocity.y = velocity.y - hitNormal.y * boost;

                    // A repeat hit in a cell pushes the slide velocity away from the cell's first
                    // hit point by wateryFactored × earlier impacts. For example, watery 0.001,
                    // factor 1 and 5 impacts add 0.005. Hits with fraction 0 are only counted, and
                    // the stored point stays the first hit.
                    int hash = HashPartitionVector2(hitPoint);
                    if (hitPartitions.TryGetValue(hash, out hitdata))
                    {
                        if (hit.fraction != 0.0f)
                        {
                            Vector2 directionVector = hitPoint; directionVector.x -= hitdata.hit.x; directionVector.y -= hitdata.hit.y; VectorMath.V2_Normalize(ref directionVector);
                            int impacts = hitdata.impacts;
                            float scaledDir = wateryFactored * impacts;
                            finalVelocity.x += directionVector.x * scaledDir;
                            finalVelocity.y += directionVector.y * scaledDir;
                        }
                        hitdata.impacts++;
                        hitPartitions[hash] = hitdata;
                    }
                    else
                    {
                        hitPartitions.Add(hash, new HitData(hitPoint, 1));
                    }

                    // Only impacts that push into the surface harder than the threshold apply and
                    // store the reduced forceScale; softer ones leave particle.forceScale
                    // unchanged.
                    if (boost < -1.0f + stickinessLinear)
                    {
                        velocity.x *= forceScale;
                        velocity.y *= forceScale;
                        particle.forceScale = forceScale;                    
                    }

                    // Reflect old velocity with the collider normal to obtain final velocity
                    VectorMath.V2_Reflect(ref velocity, hitNormal);

                    // Update force bounciness and velocity damp
                    velocity.x *= bounciness;
                    velocity.y *= bounciness;
                    finalVelocity.x *= oneMinusDampen;
                    finalVelocity.y *= oneMinusDampen;
                    // Blends the damped slide velocity and the bounced velocity, using bounciness
                    // clamped to 0..1 as the weight.
                    VectorMath.V2_Lerp(ref velocity, finalVelocity, velocity, GARNOVO.Math.Math.Clamp01(bounciness));

                    // Integrate velocity so that the particle has a new positon
                    nextPos.x = velocity.x * deltaTime + hitPoint.x + hitNormal.x * particle.size;
                    nextPos.y = velocity.y * deltaTime + hitPoint.y + hitNormal.y * particle.size;

                    // Correction for partial rough collisions that push the particle up. It happens only on plane impacts
                    pos = particle.position;
                    // Fraction 0 means the linecast started already touching a collider. In that
                    // case the step may not raise the particle above its old y, and below y = 0
                    // its x is also held.
                    if (hit.fraction == 0.0f)
                    {
                        nextPos.y = Mathf.Min(pos.y, nextPos.y);
                        if (nextPos.y < 0.0f)
                        {
                            nextPos.x = pos.x;
                        }
                    }


                    // The stored position comes from the hit point plus the normal times size, not
                    // from the unobstructed step.
                    particle.position = nextPos;
                    particle.lastPositionUpdated = nextPos;
                    particle.velocity = velocity;
                }
                else
                {
                    scaledTime = (currentTime - particle.birthTime) * lifeSpanInv;
                    particle.size = particle.initialSize * sizeOverLifetime.Evaluate(scaledTime);
                    // Moves forceScale toward 1 by deltaTime × forceScale ×
                    // stickinessRestorationFactor. For example, 0.5, 0.1 and 0.02 s move it by
                    // 0.001. A forceScale of 0 gets a zero step and stays 0.
                    particle.forceScale = GARNOVO.Math.Math.MoveTowards(forceScale, 1.0f, deltaTime * forceScale * stickinessRestorationFactor);
                    particle.position = nextPos;
                    particle.lastPositionUpdated = nextPos;
                    particle.velocity = velocity;
                }

                // Bounds track particle centres only, not the quad extent.
                float newPosX = nextPos.x;
                if (boundsMinX > newPosX)
                {
                    boundsMinX = newPosX;
                }
                if (boundsMaxX < newPosX)
                {
                    boundsMaxX = newPosX;
                }

                newPosX = nextPos.y;
                if (boundsMinY > newPosX)
                {
                    boundsMinY = newPosX;
                }
                if (boundsMaxY < newPosX)
                {
                    boundsMaxY = newPosX;
                }
            }

            // Uses the transform's z. With no live particles the bounds stay infinite, but
            // DrawParticles then does not apply them.
            Vector3 boundsMax = new Vector3(boundsMaxX, boundsMaxY, transform.position.z);
            Vector3 boundsMin = new Vector3(boundsMinX, boundsMinY, transform.position.z);

            DrawParticles(initialParticleCount, boundsMin, boundsMax);

            // Restores the rule that the next free slot directly follows the live block.
            insertIndex = particlesCount;
        }

        /// <summary>
        /// Gives the same collision response as UpdateContinuously, but each particle linecasts
        /// only when its nextFrameToUpdate is due, then schedules its next check
        /// physicsUpdateInterval frames later. On other frames it only integrates. Example: an
        /// interval of 3 checks at frames f, f+3 and f+6.
        /// </summary>
        private void UpdateNoPhysics(float currentTime, float deltaTime, Vector2 gravityStep, float stickinessLinear, float oneMinusDampen)
        {
            int currentFrame = Time.frameCount;
            wateryFactored = watery * wateryFactor;
            int hitsCount = 0;
            int layerMask = collisionLayer.value;
            int initialParticleCount = particlesCount;
            Vector2 velocity = Constants.V2_ZERO;
            Vector2 pos = Constants.V2_ZERO;
            Vector2 nextPos = Constants.V2_ZERO;
            float normalizedLifetime;
            float lifeSpanInv;
            BloodyParticle particle;
            HitData hitdata;
            Vector2 finalVelocity;
            RaycastHit2D hit;
            Vector2 hitPoint;
            Vector2 hitNormal;
            float boundsMinX = float.PositiveInfinity;
            float boundsMaxX = float.NegativeInfinity;
            float boundsMinY = float.PositiveInfinity;
            float boundsMaxY = float.NegativeInfinity;

            for (int i = 0; i < maxParticles && insertIndex < particlesCount; i++)
            {
                particle = particles[i];

                float deathTime = particle.deathTime;
                if (deathTime <= currentTime)
                {
                    particlesCount--;
                    continue;
                }
                else
                {
                    if (insertIndex != i)
                    {
                        particles[i] = particles[insertIndex];
                        particles[insertIndex] = particle;
                    }
                    insertIndex++;

                    lifeSpanInv = particle.invLifeSpan;
                    // Here size is refreshed on every frame, not only on physics frames.
                    normalizedLifetime = (currentTime - particle.birthTime) * lifeSpanInv;
                    particle.size = particle.initialSize * sizeOverLifetime.Evaluate(normalizedLifetime);
                }
                
                float forceScale = particle.forceScale;
                float fsFloor = GARNOVO.Math.Math.FloorToIntNoCheckShort(forceScale);
                velocity.x = (particle.velocity.x + gravityStep.x) * fsFloor;
                velocity.y = (particle.velocity.y + gravityStep.y) * fsFloor;


                // Integrate velocity so that the particle has a new positon
                pos = particle.position;
                nextPos.x = pos.x + velocity.x * deltaTime;
                nextPos.y = pos.y + velocity.y * deltaTime;
                
                // New particles get the current frame count, so they check on their first update.
                if (particle.nextFrameToUpdate <= currentFrame)
                {
                    particle.nextFrameToUpdate = currentFrame + physicsUpdateInterval;

                    // The cast starts at the position from the last physics check, so it covers
                    // the whole path travelled since then. It filters by the raw layer mask rather
                    // than by contactFilter.
                    pos = particle.lastPositionUpdated;
                    // Raycast this particle between previous position and next position to test for collisions
                    hitsCount = Physics2D.LinecastNonAlloc(pos, nextPos, hits, layerMask);

                    // Handle outcome of raycast, whether it hit something or not
                    if (hitsCount > 0)
                    {
                        // Okay.. it did.
                        hit = hits[0];
                        hitPoint = hit.point;
                        hitNormal = hit.normal;

                        // Calculate impact force and its related slippage
                        forceScale *= Mathf.Max(0, (forceScale * (1.0f - (stickiness * (1 - GARNOVO.Math.Math.Clamp01(VectorMath.V2_Dot(hitNormal, Constants.V2_UP)))))));

                        float boost = VectorMath.V2_Dot(velocity, hitNormal);
                        finalVelocity.x = velocity.x - hitNormal.x * boost;
                        finalVelocity.y = velocity.y - hitNormal.y * boost;

                        int hash = HashPartitionVector2(hitPoint);
                        if (hitPartitions.TryGetValue(hash, out hitdata))
                        {
                            if (hit.fraction != 0.0f)
                            {
                                Vector2 directionVector = hitPoint; directionVector.x -= hitdata.hit.x; directionVector.y -= hitdata.hit.y; VectorMath.V2_Normalize(ref directionVector);
                                int impacts = hitdata.impacts;
                                float scaledDir = wateryFactored * impacts;
                                finalVelocity.x += directionVector.x * scaledDir;
                                finalVelocity.y += directionVector.y * scaledDir;
                            }
                            hitdata.impacts++;
                            hitPartitions[hash] = hitdata;
                        }
                        else
                        {
                            hitPartitions.Add(hash, new HitData(hitPoint, 1));
                        }

                        if (boost < -1.0f + stickinessLinear)
                        {
                            velocity.x *= forceScale;
                            velocity.y *= forceScale;
                            particle.forceScale = forceScale;
                        }

                        // Reflect old velocity with the collider normal to obtain final velocity
                        VectorMath.V2_Reflect(ref velocity, hitNormal);

                        // Update force bounciness and velocity damp
                        finalVelocity.x *= oneMinusDampen;
                        finalVelocity.y *= oneMinusDampen;
                        velocity.x *= bounciness;
                        velocity.y *= bounciness;
                        VectorMath.V2_Lerp(ref velocity, finalVelocity, velocity, GARNOVO.Math.Math.Clamp01(bounciness));

                        // Integrate velocity so that the particle has a new positon
                        nextPos.x = velocity.x * deltaTime + hitPoint.x + hitNormal.x * particle.size;
                        nextPos.y = velocity.y * deltaTime + hitPoint.y + hitNormal.y * particle.size;

                        // Correction for partial rough collisions that push the particle up. It happens only on plane impacts
                        pos = particle.position;
                        if (hit.fraction == 0.0f)
                        {
                            nextPos.y = Mathf.Min(pos.y, nextPos.y);
                            if (nextPos.y < 0.0f)
                            {
                                nextPos.x = pos.x;
                            }
                        }
                    }
                    else
                    {
                        particle.forceScale = GARNOVO.Math.Math.MoveTowards(forceScale, 1.0f, deltaTime * forceScale * stickinessRestorationFactor);
                    }


                    // Only physics frames move the cast start point.
                    particle.lastPositionUpdated = nextPos;
                }

                particle.position = nextPos;
                particle.velocity = velocity;

                float newPosX = nextPos.x;
                boundsMinX = Mathf.Min(boundsMinX, newPosX);
                boundsMaxX = Mathf.Max(boundsMaxX, newPosX);
                newPosX = nextPos.y;
                boundsMinY = Mathf.Min(boundsMinY, newPosX);
                boundsMaxY = Mathf.Max(boundsMaxY, newPosX);
            }

            Vector3 boundsMax = new Vector3(boundsMaxX, boundsMaxY, transform.position.z);
            Vector3 boundsMin = new Vector3(boundsMinX, boundsMinY, transform.position.z);

            DrawParticles(initialParticleCount, boundsMin, boundsMax);

            insertIndex = particlesCount;
        }

        /// <summary>
        /// Empties the hit grid after all Updates, so impact counts and
        /// ParticlesEstimatedAtPosition cover only the current frame.
        /// </summary>
        private void LateUpdate()
        {
            hitPartitions.Clear();
        }

        /// <summary>
        /// Writes the live quads through BloodyParticle's four-vertex overload, pushes the arrays
        /// to the mesh and applies the bounds when particles remain.
        /// </summary>
        private void DrawParticles(int initialParticlesCount, Vector3 boundsMin, Vector3 boundsMax, bool recalculateBounds = false)
        {
            // Zeroes the vertices of particles that died this frame, collapsing their quads.
            // Example: 10 particles before and 7 after clears vertices 28 to 39.
            System.Array.Clear(vertices, particlesCount * 4, (initialParticlesCount - particlesCount) * 4);

            // Optional path that recomputes bounds from the particles being drawn and ignores the
            // passed bounds; neither update path enables it.
            if (recalculateBounds)
            {
                float boundsMinX = float.PositiveInfinity;
                float boundsMaxX = float.NegativeInfinity;
                float boundsMinY = float.PositiveInfinity;
                float boundsMaxY = float.NegativeInfinity;
                float boundsMinZ = transform.position.z;
                float boundsMaxZ = transform.position.z;

                Vector2 particlePosition;
                for (int i = 0, index = 0; i < particlesCount; ++i)
                {
                    BloodyParticle particle = particles[i];

                    particle.UpdateMeshData(vertices, colors, index, index + 1, index + 2, index + 3);

                    particlePosition = particle.position;
                    float position = particlePosition.x;
                    if (boundsMinX > position)
                    {
                        boundsMinX = position;
                    }
                    if (boundsMaxX < position)
                    {
                        boundsMaxX = position;
                    }
                    position = particlePosition.y;
                    if (boundsMinY > position)
                    {
                        boundsMinY = position;
                    }
                    if (boundsMaxY < position)
                    {
                        boundsMaxY = position;
                    }

                    index += 4;
                }

                boundsMax = new Vector3(boundsMaxX, boundsMaxY, boundsMaxZ);
                boundsMin = new Vector3(boundsMinX, boundsMinY, boundsMinZ);
            }
            else
            {
                for (int i = 0, index = 0; i < particlesCount; ++i)
                {
                    BloodyParticle particle = particles[i];

                    particle.UpdateMeshData(vertices, colors, index, index + 1, index + 2, index + 3);

                    index += 4;
                }
            }

            // sharedMesh is the mesh created in BuildMesh, and its UVs and indices do not change,
            // so only vertices and colors are reassigned.
            meshFilter.sharedMesh.vertices = vertices;
            meshFilter.sharedMesh.colors = colors;

            // With no live particles the mesh keeps its previous bounds.
            if (mesh != null && particlesCount > 0)
            {
                bounds.SetMinMax(boundsMin, boundsMax);
                mesh.bounds = bounds;
            }
        }

        /// <summary>
        /// Emits a burst of up to amount red particles at this system's own position. Each gets a
        /// random insideUnitCircle direction scaled by 0.75–1.5 × impulse, a size of 0.75–1.5 ×
        /// size and a lifetime of 0.5–2 × lifeTime. The burst stops once the pool is full.
        /// </summary>
        public void CreateStreak(int amount, float impulse, float size, float lifeTime)
        {
            Vector2 droletPos = transform.position;
            for (int i = 0; i < amount; ++i)
            {
                if (insertIndex >= maxParticles)
                {
                    return;
                }
                CreateParticle(droletPos, Random.insideUnitCircle * Random.Range(0.75f, 1.5f) * impulse, Color.red, size * Random.Range(0.75f, 1.5f), Random.Range(0.5f, 2.0f) * lifeTime);
            }
        }

        /// <summary>
        /// Appends at insertIndex, reusing the dead object there when one exists, and silently
        /// drops the request when the pool is full. birthTime is the currentTime cached by the last
        /// Update or Awake, so all particles created between two Updates share it.
        /// </summary>
        public void CreateParticle(Vector2 position, Vector2 impulse, Color color, float size, float lifeTime)
        {
            if (insertIndex >= maxParticles)
            {
                return;
            }

            BloodyParticle newParticle = particles[insertIndex];
            if(newParticle == null)
            {
                newParticle = new BloodyParticle();
            }
            newParticle.position = position;
            newParticle.velocity = impulse;
            newParticle.color = color;
            float scaledSize = size;
            newParticle.size = scaledSize;
            newParticle.initialSize = scaledSize;
            newParticle.birthTime = currentTime;
            // A lifeTime of 0 or less gives invLifeSpan 1 and a deathTime no later than
            // currentTime, so the next Update removes the particle. Example: a lifeTime of 2 gives
            // invLifeSpan 0.5 and death 2 s later.
            if (lifeTime > 0.0f)
            {
                newParticle.invLifeSpan = 1.0f / lifeTime;
            }
            else
            {
                newParticle.invLifeSpan = 1.0f;
            }
            newParticle.deathTime = currentTime + lifeTime;
            newParticle.forceScale = 1.0f;
            // Makes the particle due for a physics check on its first update in UpdateNoPhysics.
            newParticle.nextFrameToUpdate = currentFrameCount;

            particles[insertIndex] = newParticle;
            ++insertIndex;
            particlesCount++;
        }

        /// <summary>
        /// Returns the number of impacts recorded this frame in the grid cell containing position,
        /// with z ignored, or 0 if none. Calls made after LateUpdate see an empty grid.
        /// </summary>
        public int ParticlesEstimatedAtPosition(Vector3 position)
        {
            int hash = HashPartitionVector2(position);
            HitData hitdata;
            if (hitPartitions.TryGetValue(hash, out hitdata))
            {
                return hitdata.impacts;
            }
            return 0;
        }


        /// <summary>
        /// The key is FloorToIntNoCheck(x × invPartitionSize) × 10000 + FloorToIntNoCheck(y ×
        /// invPartitionSize); with partitionSize 0.25 the multiplier is 4.
        /// </summary>
        protected int HashPartitionVector2(Vector2 vector)
        {
            return GARNOVO.Math.Math.FloorToIntNoCheck(vector.x * invPartitionSize) * 10000 + GARNOVO.Math.Math.FloorToIntNoCheck(vector.y * invPartitionSize);
        }

        /// <summary>
        /// Allocates per-slot buffers and a quad-topology mesh in which index i is vertex i. Its
        /// UVs V2_ZERO, V2_UP, V2_ONE and V2_RIGHT follow the up-right-down walk of
        /// BloodyParticle.UpdateMeshData. Sizes are fixed here from maxParticles. Under Unity's
        /// default 16-bit index format, more than 16383 particles would exceed 65535 vertices.
        /// </summary>
        protected void BuildMesh()
        {
            vertices = new Vector3[maxParticles * 4];
            colors = new Color[maxParticles * 4];
            uvs = new Vector2[maxParticles * 4];
            indices = new int[maxParticles * 4];

            for (int i = 0; i < maxParticles; ++i)
            {
                int index0 = i * 4;
                int index1 = index0 + 1;
                int index2 = index0 + 2;
                int index3 = index0 + 3;
                uvs[index0] = Constants.V2_ZERO;
                uvs[index1] = Constants.V2_UP;
                uvs[index2] = Constants.V2_ONE;
                uvs[index3] = Constants.V2_RIGHT;
                indices[index0] = index0;
                indices[index1] = index1;
                indices[index2] = index2;
                indices[index3] = index3;
            }

            // A MeshFilter is always added, while an existing MeshRenderer is reused.
            meshFilter = gameObject.AddComponent<MeshFilter>();
            mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.colors = colors;
            mesh.RecalculateNormals();
            mesh.SetIndices(indices, MeshTopology.Quads, 0);
            mesh.MarkDynamic();
            meshFilter.sharedMesh = mesh;

            bounds = mesh.bounds;

            MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }
            meshRenderer.sharedMaterial = bloodMaterial;
        }
    }

}
