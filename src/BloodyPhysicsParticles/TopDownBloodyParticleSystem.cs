/*
 * Simulates a ring of top-down blood drops that move under 2D gravity from an initial impulse
 * until they reach a per-drop landing height, then bounce off it with damping. Each drop is drawn
 * as one quad in dynamic meshes of up to 5000 drops. CreateParticle and CreateStreak fill the
 * ring. Update integrates every live drop, handles landings and tracks per-mesh bounds, then hands
 * off to DrawParticles, which writes vertex and colour data into the meshes. Landings in the same
 * grid cell are counted in hitPartitions, which LateUpdate clears, and each later landing there is
 * pushed away from the first. Awake must run first to build the ring and meshes.
 */
namespace BloodyPhysicsParticles {

    using GARNOVO.Math;

    using UnityEngine;

    using System.Collections.Generic;

    public class TopDownBloodyParticleSystem : MonoBehaviour, IBloodyParticleSystem {
        /// <summary>
        /// Position of the first landing in a grid cell and how many landings the cell has had
        /// since the last clear.
        /// </summary>
        public struct HitData {
            public Vector2 hit;
            public int impacts;
            public HitData(Vector2 hit_, int impacts_) {
                hit = hit_;
                impacts = impacts_;
            }
        }

        protected static IBloodyParticleSystem mInstance;

        public static IBloodyParticleSystem instance {
            // Only searches the scene, and returns null when no system exists.
            get {
                if (mInstance == null) {
                    mInstance = GameObject.FindObjectOfType<TopDownBloodyParticleSystem>();
                }
                return mInstance;
            }
            // Registers a new system with BloodyParticleSystemManager, or unregisters the current
            // one when set to null, before replacing mInstance.
            protected set {
                if (value != null)
                    BloodyParticleSystemManager.RegisterSystem(value);
                else
                    BloodyParticleSystemManager.UnregisterSystem(mInstance);
                mInstance = value;
            }
        }

        public int maxParticles = 1000;

        [Tooltip("Height below (y coordinate) the initial point at which the ground is supposed to be placed")]
        public float targetGroundHeight = 1f;
        [Tooltip("Ratio of randonmnes applied to the targetGroundHeight. 0 to place all at the same height whenthe same conditions are met, 1 to totally randomize it")]
        [Range(0,1)]
        public float groundHeightVariation = 0.1f;
        [Tooltip("Factor which increases the targetGroundHeight for each lifeTime point. Useful to fake drops from higher places")]
        public float heightIncrementWithLifeTime = 0.5f;
        /// <summary>
        /// bounciness scales the reflected force and, clamped to [0,1], weights the blend after a
        /// landing. dampen reduces the sliding part by a factor of 1 - dampen.
        /// </summary>
        public float bounciness = 0.5f;
        public float dampen = 0.1f;
        [Tooltip("How probable is that it sticks to a collider upon a collision up")]
        [Range(0,1)]
        public float stickiness = 0.5f;
        [Tooltip("How fast do particles unstick")]
        [Range(0,1)]
        public float stickinessRestorationFactor = 0.1f;
        [Tooltip("Gravity scale")]
        public float gravityScale = 1f;
        [HideInInspector]
        public float watery = 0.001f;

        public float wateryFactor = 1f;
        /// <summary>
        /// Recomputed each Update as watery * wateryFactor. It sets how hard a landing is pushed
        /// away from earlier landings in the same cell.
        /// </summary>
        protected float wateryFactored = 0.001f;

        [Tooltip("How does the size change over lifetime")]
        public AnimationCurve sizeOverLifetime;

        public float partitionSize = 0.25f;
        /// <summary>
        /// Reciprocal of partitionSize, set in Awake; a partitionSize of 0 gives 1.
        /// </summary>
        private float invPartitionSize = 0.25f;
        protected Dictionary<int, HitData> hitPartitions;

        protected float currentTime;

        /// <summary>
        /// Next ring slot CreateParticle writes. It wraps to 0 at maxParticles, and after a wrap
        /// activeParticlesCount reports this slot position.
        /// </summary>
        private int insertIndex = 0;

        protected const int particlesPerMesh = 5000;
        public Material bloodMaterial;
        protected Vector3[][] vertices;
        protected Color[][] colors;
        protected Vector2[][] uvs;
        protected int[][] indices;

        protected Bounds[] bounds = new Bounds[0];
        protected Mesh[] meshes = new Mesh[0];
        Vector3[] maxes = new Vector3[0];
        Vector3[] mins = new Vector3[0];
        protected MeshFilter[] meshFilters = new MeshFilter[0];

        [HideInInspector]
        public TopDownBloodyParticle[] particles { get; protected set; }

        public int particlesCount { get; protected set; }

        public int activeParticlesCount { get { return insertIndex; } }

        private void Awake() {
            if ( mInstance == null ) {
                instance = this;
            } else if ( mInstance != this ) {
                Destroy(this);
                return;
            }
            // This can run before hitPartitions exists, because CreateParticle never touches it.
            InitializeParticles();

            currentTime = Time.time;

            particlesCount = 0;

            hitPartitions = new Dictionary<int, HitData>();

            if ( partitionSize == 0 ) {
                invPartitionSize = 1;
            } else {
                invPartitionSize = 1f / partitionSize;
            }

            BuildMeshes();
        }

        private void InitializeParticles() {
            particles = new TopDownBloodyParticle[maxParticles];
            // Pre-creates one fifth of the ring, e.g. 200 drops for maxParticles 1000. These are
            // made while currentTime is still its default 0 and with lifeTime 0, which sets
            // invLifeSpan to 1.
            for ( int i = 0, e = maxParticles / 5; i < e; i++)
                CreateParticle(Constants.V3_ZERO, Constants.V3_ZERO, Color.black, 0, 0); // so "vertices" count matches
            insertIndex = 0;
        }

        private void OnDestroy() {
            // Only the registered instance clears the singleton.
            if ( this == mInstance ) {
                instance = null;
            }
        }

        private void Update() {
            currentTime = Time.time;
            float deltaTime = Time.deltaTime;
            // One frame's velocity change from gravity.
            Vector2 lifetimedGravity = (Physics2D.gravity * deltaTime) * gravityScale;

            // Maps stickiness to a 0..1 threshold through its arccosine: 0 gives 0, 1 gives 1, and
            // 0.5 gives acos 1.047 rad, which is about 0.333.
            float minEulerStickiness = Mathf.InverseLerp(Mathf.PI * 0.5f, 0, Mathf.Acos(stickiness));
            float remainingBounciness = 1 - dampen;

            int _meshesLength = meshes.Length;
            wateryFactored = watery * wateryFactor;

            Vector2 forceByGravity = Constants.V2_ZERO;
            Vector2 particlePosition = Constants.V2_ZERO;
            Vector2 colliderTouch = Constants.V2_ZERO;

            float percent, forceScale;
            TopDownBloodyParticle particle;
            HitData hitAt;
            Vector2 rectifiedForce,normalAtHit, biasedToBottom;

            float minX = Mathf.Infinity;
            float maxX = Mathf.NegativeInfinity;
            float minY = Mathf.Infinity;
            float maxY = Mathf.NegativeInfinity;

            int minMaxIndex = 0;
            // Groups drops per mesh for bounds the same way DrawParticles groups them for
            // vertices.
            for ( int i = 0, subMeshMesh = 0; i < particlesCount; i++, subMeshMesh++ ) {
                if ( subMeshMesh >= particlesPerMesh ) {
                    maxes[minMaxIndex] = new Vector3(maxX, maxY, transform.position.z);
                    mins[minMaxIndex] = new Vector3(minX, minY, transform.position.z);
                    minMaxIndex++;
                    subMeshMesh = 0;
                }

                particle = particles[i];

                // Fraction of life elapsed; e.g. a drop born at 2 s with a 4 s lifetime is at 0.25
                // at 3 s. It is not clamped before the curve is sampled.
                percent = ( currentTime - particle.birthTime ) * particle.invLifeSpan;
                particle.size = particle.initialSize * sizeOverLifetime.Evaluate(percent);

                particlePosition = particle.position;

                // Read from the inherited deathTime field.
                float landingHeight = particle.landingHeight;

                // A drop at or below its landing height is not moved and only counts toward the
                // bounds.
                if ( landingHeight >= particlePosition.y ) {
                    float x = particlePosition.x;
                    minX = Mathf.Min(minX, x);
                    maxX = Mathf.Max(maxX, x);
                    float y = particlePosition.y;
                    minY = Mathf.Min(minY, y);
                    maxY = Mathf.Max(maxY, y);
                    continue; // got to ground
                }

                forceScale = particle.forceScale;

                // Velocity plus gravity is multiplied by the value Math.FloorToIntNoCheckShort
                // returns for forceScale, which starts at 1.
                float flooredForceScalef = Math.FloorToIntNoCheckShort(forceScale);

                forceByGravity.x = (particle.velocity.x + lifetimedGravity.x) * flooredForceScalef;
                forceByGravity.y = (particle.velocity.y + lifetimedGravity.y) * flooredForceScalef;

                // Predicted position after this frame.
                colliderTouch.x = particlePosition.x + forceByGravity.x * deltaTime;
                colliderTouch.y = particlePosition.y + forceByGravity.y * deltaTime;

                // The ground is the horizontal line at landingHeight, so the landing normal is
                // always straight up.
                if ( colliderTouch.y <= landingHeight ) {
                    colliderTouch.y = landingHeight;

                    particlePosition = colliderTouch;

                    normalAtHit = Constants.V2_UP;

                    // Stickiness shrinks forceScale quadratically: from 1 with stickiness 0.5 it
                    // becomes 0.5, then 0.5 * 0.25 = 0.125. The new value is stored on the drop
                    // only in the branch below.
                    forceScale *= Mathf.Max(0, forceScale * (1 - stickiness));

                    // With an up normal, dot is the vertical force and rectifiedForce is the
                    // horizontal part (x, 0).
                    float dot = VectorMath.V2_Dot(forceByGravity, normalAtHit);
                    rectifiedForce.x = forceByGravity.x - normalAtHit.x * dot;
                    rectifiedForce.y = forceByGravity.y - normalAtHit.y * dot;

                    int hitAtHash = HashPartitionVector2(particlePosition);
                    // A later landing in a cell already hit is pushed along the direction from the
                    // first hit to itself, by wateryFactored times the landings counted so far;
                    // e.g. the third drop with wateryFactored 0.001 gets 0.002.
                    if ( hitPartitions.ContainsKey(hitAtHash) ) {
                        hitAt = hitPartitions[hitAtHash];
                        biasedToBottom = particlePosition;
                        biasedToBottom.x -= hitAt.hit.x;
                        biasedToBottom.y -= hitAt.hit.y;
                        VectorMath.V2_Normalize(ref biasedToBottom);

                        int impacts = hitAt.impacts;
                        float asRelativeImpact = wateryFactored * impacts;

                        rectifiedForce.x += biasedToBottom.x * asRelativeImpact;
                        rectifiedForce.y += biasedToBottom.y * asRelativeImpact;
                        hitAt.impacts++;
                        // HitData is a struct, so the incremented copy is written back.
                        hitPartitions[hitAtHash] = hitAt;
                    } else {
                        hitPartitions.Add(hitAtHash, new HitData(particlePosition, 1));
                    }

                    // The sticking scale applies only when the vertical force is below -1 +
                    // minEulerStickiness, e.g. below about -0.667 with stickiness 0.5; with
                    // stickiness 1, any downward force qualifies. The raw force is compared, not a
                    // normalized direction.
                    if ( dot < -1f + minEulerStickiness ) {
                        forceByGravity.x *= forceScale;
                        forceByGravity.y *= forceScale;
                        particle.forceScale = forceScale;
                    }
                    
                    // The reflected force is scaled by bounciness and the sliding part by 1 -
                    // dampen, and V2_Lerp then combines them with bounciness clamped to [0,1] as
                    // the weight.
                    VectorMath.V2_Reflect(ref forceByGravity, normalAtHit);
                    forceByGravity.x *= bounciness;
                    forceByGravity.y *= bounciness;

                    rectifiedForce.x *= remainingBounciness;
                    rectifiedForce.y *= remainingBounciness;

                    float clampedBounciness = Math.Clamp01(bounciness);
                    VectorMath.V2_Lerp(ref forceByGravity, rectifiedForce, forceByGravity, clampedBounciness);

                    // The new position starts at the landing point, moves by the resulting force
                    // for one frame and is lifted by the drop's size along the normal.
                    colliderTouch.x = forceByGravity.x * deltaTime + particlePosition.x + normalAtHit.x * particle.size;
                    colliderTouch.y = forceByGravity.y * deltaTime + particlePosition.y + normalAtHit.y * particle.size;
                    particlePosition = colliderTouch;
                } else {
                    // In the air, forceScale recovers toward 1 at a rate proportional to itself;
                    // e.g. 0.125 with factor 0.1 and deltaTime 0.02 rises by 0.00025. A forceScale
                    // of 0 gets a step of 0 and stays 0.
                    particle.forceScale = Mathf.MoveTowards(forceScale, 1, deltaTime * stickinessRestorationFactor * forceScale);
                    particlePosition = colliderTouch;
                }

                particle.position = particlePosition;
                // The stored velocity includes the forceScale multiplier and any bounce.
                particle.velocity = forceByGravity;

                float p = particlePosition.x;
                minX = Mathf.Min(minX, p);
                maxX = Mathf.Max(maxX, p);
                float _p = particlePosition.y;
                minY = Mathf.Min(minY, _p);
                maxY = Mathf.Max(maxY, _p);
            }
            maxes[minMaxIndex] = new Vector3(maxX, maxY, transform.position.z);
            mins[minMaxIndex] = new Vector3(minX, minY, transform.position.z);

            // Uses the per-mesh bounds gathered above, since recalculateBounds stays false here.
            DrawParticles(_meshesLength, mins, maxes);
        }

        /// <summary>
        /// Copies each live drop's 4 vertices and colours into its mesh in ring order, then sets
        /// each mesh's bounds. With recalculateBounds set, it computes the bounds from positions
        /// while writing instead of using those from Update.
        /// </summary>
        private void DrawParticles(int divisions, Vector3[] boundsMin, Vector3[] boundsMax, bool recalculateBounds = false) {
            float minx = Mathf.Infinity;
            float maxx = Mathf.NegativeInfinity;
            float miny = Mathf.Infinity;
            float maxy = Mathf.NegativeInfinity;
            float max_z = transform.position.z;
            float min_z = transform.position.z;

            Vector2 vec;

            int particlesIndex = 0;
            for ( int hiMesh = 0; hiMesh < divisions; hiMesh++ ) {
                Vector3[] vert = vertices[hiMesh];
                Color[] col = colors[hiMesh];
                // Each drop has 4 vertices, so a quarter of the vertex count is the mesh capacity;
                // the last mesh is clipped to the remaining live drops.
                int cycleLength = Math.FloorToIntNoCheck(vert.Length / 4f);
                if ( particlesIndex + cycleLength > particlesCount ) cycleLength = particlesCount - particlesIndex;
                if ( recalculateBounds ) {
                    int subMeshMesh = 0;
                    int currentIndex = 0;
                    for ( ; subMeshMesh < cycleLength; ) {
                        TopDownBloodyParticle particle = particles[particlesIndex];
                        particle.UpdateMeshData(vert, col, currentIndex, currentIndex + 1, currentIndex + 2, currentIndex + 3);
                        vec = particle.position;
                        float _x = vec.x;
                        if ( minx > _x ) minx = _x;
                        if ( maxx < _x ) maxx = _x;
                        _x = vec.y;
                        if ( miny > _x ) miny = _x;
                        if ( maxy < _x ) maxy = _x;
                        particlesIndex++;
                        subMeshMesh++;
                        currentIndex += 4;
                    }
                    maxes[hiMesh] = new Vector3(maxx, maxy, max_z);
                    mins[hiMesh] = new Vector3(minx, miny, min_z);
                } else {
                    int subMeshMesh = 0;
                    int currentIndex = 0;
                    for ( ; subMeshMesh < cycleLength; ) {
                        particles[particlesIndex++].UpdateMeshData(vert, col, currentIndex, currentIndex + 1,
                                                                    currentIndex + 2, currentIndex + 3);
                        subMeshMesh++;
                        currentIndex += 4;
                    }
                }

                MeshFilter filter = meshFilters[hiMesh];
                // The buffers are assigned back even when no drop was written to them.
                filter.sharedMesh.vertices = vert;
                filter.sharedMesh.colors = col;
                Mesh mesh = meshes[hiMesh];
                // Replaces the bounds Unity derives from the vertices; the local copy leaves
                // bounds[hiMesh] unchanged.
                if ( mesh != null && cycleLength > 0 ) {
                    Bounds bounds_ = bounds[hiMesh];
                    bounds_.SetMinMax(mins[hiMesh], maxes[hiMesh]);
                    mesh.bounds = bounds_;
                }
            }
        }

        private void LateUpdate() {
            // Limits the landing counts to landings since the previous LateUpdate.
            hitPartitions.Clear();
        }

        /// <summary>
        /// Spawns amount red drops at this object's position. Each gets a random point inside the
        /// unit circle times 0.75 to 1.5 times impulse as velocity, 0.75 to 1.5 times size, and 0.5
        /// to 2 times lifeTime.
        /// </summary>
        public void CreateStreak(int amount, float impulse, float size, float lifeTime) {
            Vector2 position = transform.position;
            for ( int i = 0; i < amount; i++ ) {
                CreateParticle(position, UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(0.75f,1.5f) * impulse, 
                               Color.red,
                               size*UnityEngine.Random.Range(0.75f,1.5f), UnityEngine.Random.Range(0.5f,2f) * lifeTime);
            }
        }

        public void CreateParticle(Vector2 position, Vector2 impulse, Color color, float size, float lifeTime) {
            // Wraps before writing, so the oldest drop is overwritten once the ring is full.
            if ( insertIndex >= maxParticles ) insertIndex = 0;

            TopDownBloodyParticle particle = particles[insertIndex];
            if ( particle == null ) particle = new TopDownBloodyParticle();

            particle.position = position;
            particle.velocity = impulse;
            particle.color = color;
            float size_ = size;
            particle.size = size_;
            particle.initialSize = size_;
            particle.birthTime = currentTime;
            particle.deathTime = currentTime + lifeTime;
            // A non-positive lifeTime gives an inverse span of 1 instead of dividing by zero.
            particle.invLifeSpan = lifeTime > 0.0f ? 1.0f / lifeTime : 1.0f;
            // This writes deathTime, so from here deathTime holds the landing height rather than
            // the value set above. The drop lands below its start by (targetGroundHeight +
            // lifeTime * heightIncrementWithLifeTime) times a random factor in 1 ±
            // groundHeightVariation/2; e.g. y 0, target 1, lifeTime 2, increment 0.5 and variation
            // 0.1 land between -2.1 and -1.9.
            particle.landingHeight = position.y - ((1 + (0.5f - Random.value) * groundHeightVariation) * (targetGroundHeight + lifeTime * heightIncrementWithLifeTime));

            // Full force and no stickiness for a new drop.
            particle.forceScale = 1;

            particles[insertIndex] = particle;

            insertIndex++;
            // Stops at maxParticles, so after the first wrap every slot counts as live.
            if ( particlesCount < maxParticles ) particlesCount++;
        }

        /// <summary>
        /// Returns the landings recorded in the cell containing position since the last LateUpdate,
        /// or 0 if there were none.
        /// </summary>
        public int ParticlesEstimatedAtPosition(Vector3 position) {
            int v2Hash = HashPartitionVector2(position);
            if ( hitPartitions.ContainsKey(v2Hash) ) {
                return hitPartitions[v2Hash].impacts;
            }
            return 0;
        }

        /// <summary>
        /// Uses the same cellX * 10000 + cellY key as the splatter system, computed with
        /// Math.FloorToIntNoCheck.
        /// </summary>
        protected int HashPartitionVector2(Vector2 vector) {
            int considerationX = Math.FloorToIntNoCheck(vector.x * invPartitionSize);
            int considerationY = Math.FloorToIntNoCheck(vector.y * invPartitionSize);

            return considerationX * 10000 + considerationY;
        }

        protected void BuildMeshes() {
            // Needs one mesh per particlesPerMesh drops, rounded up, with the last mesh holding
            // any remainder.
            int requiredMeshes = Mathf.CeilToInt(maxParticles / (float)particlesPerMesh);

            meshes = new Mesh[requiredMeshes];
            bounds = new Bounds[requiredMeshes];
            meshFilters = new MeshFilter[requiredMeshes];
            maxes = new Vector3[requiredMeshes];
            mins = new Vector3[requiredMeshes];

            vertices = new Vector3[requiredMeshes][];
            colors = new Color[requiredMeshes][];
            uvs = new Vector2[requiredMeshes][];
            indices = new int[requiredMeshes][];

            for ( int i = 0, e = requiredMeshes; i < e; i++ ) {
                int particlesCount = particlesPerMesh;
                if ( i == e - 1 && maxParticles % particlesPerMesh != 0 ) {
                    particlesCount = maxParticles % particlesPerMesh;
                }

                int indicesLength = particlesCount * 4;

                vertices[i] = new Vector3[indicesLength];
                colors[i] = new Color[indicesLength];
                uvs[i] = new Vector2[indicesLength];
                indices[i] = new int[indicesLength];

                BuildMesh(particlesCount, out meshFilters[i], out meshes[i], out bounds[i], out vertices[i], out colors[i], out uvs[i], out indices[i]);
            }
        }

        /// <summary>
        /// Builds one child mesh of single quads, one per drop. Every quad covers the whole texture
        /// with UVs (0,0), (0,1), (1,1), (1,0) in index order.
        /// </summary>
        protected void BuildMesh(int particlesCount, out MeshFilter meshFilter, out Mesh mesh, out Bounds bounds_,
                out Vector3[] vertices_, out Color[] colors_, out Vector2[] uvs_, out int[] indices_) {
            vertices_ = new Vector3[particlesCount * 4]; // for a Quad-based system (4 vertices per particle)
            colors_ = new Color[particlesCount * 4];
            uvs_ = new Vector2[particlesCount * 4];
            indices_ = new int[particlesCount * 4];

            for ( int i = 0; i < particlesCount; i++ ) {
                int index0 = i * 4, index1 = index0 + 1, index2 = index0 + 2, index3 = index0 + 3;

                uvs_[index0] = Constants.V2_ZERO;
                uvs_[index1] = Constants.V2_UP;
                uvs_[index2] = Constants.V2_ONE;
                uvs_[index3] = Constants.V2_RIGHT;

                indices_[index0] = index0;
                indices_[index1] = index1;
                indices_[index2] = index2;
                indices_[index3] = index3;
            }

            GameObject meshObject = new GameObject();
            meshObject.transform.parent = transform;
            meshObject.transform.localPosition = Constants.V3_ZERO;
            meshFilter = meshObject.AddComponent<MeshFilter>();
            mesh = new Mesh();
            mesh.vertices = vertices_;
            mesh.uv = uvs_;
            mesh.colors = colors_;
            mesh.RecalculateNormals();
            mesh.SetIndices(indices_, MeshTopology.Quads, 0);
            mesh.MarkDynamic();
            meshFilter.sharedMesh = mesh;
            bounds_ = mesh.bounds;

            MeshRenderer meshRenderer_ = meshObject.AddComponent<MeshRenderer>();
            meshRenderer_.sharedMaterial = bloodMaterial;
        }
    }
}
