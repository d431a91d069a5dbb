/*
 * Keeps a fixed-size ring of blood splats that slide down a limited distance under gravity, and
 * draws them through dynamic quad meshes holding up to 5000 splats each. CreateSplat fills the
 * ring and shortens each splat's fall with a downward raycast against the obstacle layers. It also
 * counts splats per grid cell in hitPartitions; LateUpdate empties those counts every frame, so
 * ParticlesEstimatedAtPosition reports only recent splats. Awake must run before any other use,
 * because it builds the dictionary, the pre-filled ring and the meshes, in that order. Update
 * advances live splats, then copies their vertex and colour data into the meshes.
 */
namespace BloodyPhysicsParticles {

    using UnityEngine;

    using System.Collections.Generic;

    /// <summary>
    /// Inspector-editable float range; reading random draws a fresh value between min and max
    /// through UnityEngine.Random.Range on every access.
    /// </summary>
    [System.Serializable]
    public class NumericPair {
        public float min,max;

        public NumericPair(float min_, float max_) {
            min = min_;
            max = max_;
        }

        public float random { get { return UnityEngine.Random.Range(min, max); } }
    }

    [System.Serializable]
    public class ColorPair {
        public static readonly Color COLOR_WHITE = Color.white;

        public Color a, b;

        public ColorPair(Color a_, Color b_) {
            a = a_;
            b = b_;
        }

        /// <summary>
        /// Picks one random t in [0,1] and blends every channel from a to b with it, alpha
        /// included. For a = black, b = red and t = 0.25 the result is (0.25, 0, 0, 1). All four
        /// channels of the white copy are overwritten, so its starting value never shows.
        /// </summary>
        public Color random {
            get {
                float k = Random.value;
                float _1_k = 1f - k;
                Color _white = COLOR_WHITE;
                _white.r = a.r * _1_k + b.r * k;
                _white.g = a.g * _1_k + b.g * k;
                _white.b = a.b * _1_k + b.b * k;
                _white.a = a.a * _1_k + b.a * k;
                return _white;
            }
        }
    }

    public class BloodySplatterSystem : MonoBehaviour, IBloodySplatterSystem {
        /// <summary>
        /// Single active system; Awake assigns it through the instance setter, and duplicates
        /// remove themselves.
        /// </summary>
        protected static IBloodySplatterSystem mInstance;

        [SerializeField()]
        [Tooltip("Maximum splats allowed at a time")]
        protected int maxSplats = 10000;
        [SerializeField()]
        [Tooltip("Global scale factor applied to splats created")]
        protected float sizeFactor = 1f;
        [Tooltip("Gravity scale")]
        public float gravityScale = 1f;

        public int textureRows = 1;
        public int textureColumns = 1;

        [Tooltip("Blood falling distance")]
        public NumericPair fallingDistance;
        [Tooltip("Layers that stop the stains from spilling below")]
        public LayerMask obstaclesLayerMask;

        /// <summary>
        /// Next ring slot CreateSplat writes; it wraps to 0 at maxSplats, so once the ring is full
        /// the oldest splat is overwritten. activeSplatsCount returns this value, which after a
        /// wrap is a slot position rather than the number of live splats.
        /// </summary>
        private int insertIndex = 0;

        public float partitionSize = 0.25f;
        /// <summary>
        /// Reciprocal of partitionSize, set in Awake, which replaces this initializer. A
        /// partitionSize of 0 gives 1, making the grid cells one unit wide.
        /// </summary>
        private float invPartitionSize = 0.25f;
        /// <summary>
        /// Count of splats created in each grid cell, keyed by HashPartitionVector2 and cleared in
        /// LateUpdate.
        /// </summary>
        protected Dictionary<int, BloodyParticleSystem.HitData> hitPartitions;

        protected float currentTime;
        protected ContactFilter2D contactFilter;
        /// <summary>
        /// Single-slot buffer for the raycast in CreateSplat, so at most one hit is read per splat.
        /// </summary>
        protected RaycastHit2D[] hits = new RaycastHit2D[1];

        public static IBloodySplatterSystem instance {
            get {
                // Searches the scene first; if no system exists, it instantiates the
                // BloodySplatterSystem prefab from Resources. The value returned is non-null only
                // if that new object's Awake has already assigned itself to mInstance.
                if (mInstance == null) {
                    mInstance = GameObject.FindObjectOfType<BloodySplatterSystem>();
                    if (mInstance == null) {
                        Object.Instantiate(Resources.Load("BloodySplatterSystem"));
                    }
                }
                return mInstance;
            }
            // Registers a new system with BloodySplatterSystemManager, or unregisters the current
            // one when set to null, before replacing mInstance.
            protected set {
                if (value != null)
                    BloodySplatterSystemManager.RegisterSystem(value);
                else
                    BloodySplatterSystemManager.UnregisterSystem(mInstance);
                mInstance = value;
            }
        }

        /// <summary>
        /// Splats per mesh. BuildMeshes splits maxSplats into meshes of this size, e.g. 12000
        /// splats give meshes of 5000, 5000 and 2000.
        /// </summary>
        protected const int particlesPerMesh = 5000;
        public Material bloodMaterial;
        /// <summary>
        /// Per-mesh vertex and colour buffers with 8 entries per splat; Update rewrites them and
        /// pushes them to the meshes each frame.
        /// </summary>
        protected Vector3[][] vertices;
        protected Color[][] colors;
        protected Vector2[][] uvs;
        protected int[][] indices;

        protected Bounds[] bounds = new Bounds[0];
        protected Mesh[] meshes = new Mesh[0];
        /// <summary>
        /// Per-mesh corners that Update fills from splat positions and applies as mesh bounds.
        /// </summary>
        Vector3[] maxes = new Vector3[0];
        Vector3[] mins = new Vector3[0];
        protected MeshFilter[] meshFilters = new MeshFilter[0];

        [HideInInspector]
        public BloodySplat[] splats { get; protected set; }

        public int splatsCount { get; protected set; }

        public int activeSplatsCount { get { return insertIndex; } }

        private void Awake() {
            if (mInstance == null) {
                instance = this;
            } else if (mInstance != this) {
                Destroy(this);
                return;
            }

            currentTime = Time.time;

            // Made before the ring is pre-filled, as CreateSplat counts each splat in its cell.
            hitPartitions = new Dictionary<int, BloodyParticleSystem.HitData>();

            if ( partitionSize == 0f ) {
                invPartitionSize = 1;
            } else {
                invPartitionSize = 1f / partitionSize;
            }

            // The pre-fill must come before the splatsCount reset below, because CreateSplat
            // increments splatsCount. After the reset the ring holds reusable splat objects but
            // counts none of them as live.
            InitializeParticles();

            splatsCount = 0;

            // BuildMeshes reads maxSplats, bloodMaterial and the texture grid settings as they
            // stand at this point.
            BuildMeshes();
        }

        private void InitializeParticles() {
            splats = new BloodySplat[maxSplats];
            // Creates one fifth of the ring ahead of time at the origin, in black, with size 0;
            // e.g. maxSplats 10000 gives 2000 objects. The contact filter is configured only after
            // this loop, so these pre-fill raycasts use a default-constructed filter.
            for ( int i = 0, e = maxSplats / 5; i < e; i++)
                CreateSplat(GARNOVO.Math.Constants.V3_ZERO, Color.black, 0f); // so "vertices" count matches
            contactFilter = new ContactFilter2D();
            contactFilter.useLayerMask = true;
            contactFilter.SetLayerMask(obstaclesLayerMask);
            // Rewinds the ring so the first real splats reuse and overwrite the pre-made objects.
            insertIndex = 0;
        }

        private void OnDestroy() {
            // Only the registered instance clears the singleton; a destroyed duplicate leaves it
            // alone.
            if (mInstance == this) {
                instance = null;
            }
        }

        private void Update() {
            currentTime = Time.time;
            float deltaTime = Time.deltaTime;

            int _meshesLength = meshes.Length;

            float gravity = Physics2D.gravity.y;
            Vector2 velocity = GARNOVO.Math.Constants.V2_ZERO;

            BloodySplat splat;

            float minX = Mathf.Infinity;
            float maxX = Mathf.NegativeInfinity;
            float minY = Mathf.Infinity;
            float maxY = Mathf.NegativeInfinity;

            // This frame's change in falling velocity, e.g. gravity -9.81, scale 1 and deltaTime
            // 0.02 give -0.1962.
            float effectiveGravity = gravityScale * gravity * deltaTime;

            int minMaxIndex = 0;
            // Walks live splats in ring order. Every particlesPerMesh splats it stores the running
            // min/max for the mesh just finished, matching how the mesh loop below groups splats.
            for(int i = 0, subMeshMesh = 0; i < splatsCount; i++, subMeshMesh++ ) {
                if ( subMeshMesh >= particlesPerMesh ) {
                    maxes[minMaxIndex] = new Vector3(maxX, maxY, transform.position.z);
                    mins[minMaxIndex] = new Vector3(minX, minY, transform.position.z);
                    minMaxIndex++;
                    subMeshMesh = 0;
                }

                splat = splats[i];

                // A splat keeps falling only while the absolute distance travelled is below its
                // maxDistance. With negative gravity both fallingVelocity and distanceFalling go
                // negative, hence the Abs.
                if ( GARNOVO.Math.Math.Abs(splat.distanceFalling) < splat.maxDistance ) {
                    splat.fallingVelocity += effectiveGravity;
                    splat.distanceFalling += splat.fallingVelocity * deltaTime;
                }

                // Bounds are taken from splat.position.
                velocity = splat.position;
                float x = velocity.x;
                minX = Mathf.Min(minX, x);
                maxX = Mathf.Max(maxX, x);
                float y = velocity.y;
                minY = Mathf.Min(minY, y);
                maxY = Mathf.Max(maxY, y);
            }
            // Stores the bounds for the last mesh, which may be only partly filled.
            maxes[minMaxIndex] = new Vector3(maxX, maxY, transform.position.z);
            mins[minMaxIndex] = new Vector3(minX, minY, transform.position.z);

            // Each splat owns 8 vertices, so an eighth of a mesh's vertex count is that mesh's
            // splat capacity.
            float queueToMesh = (1f / 8);

            int updatedSplats = 0;
            for(int hiMesh = 0; hiMesh < _meshesLength; hiMesh++ ) {
                Vector3[] vert = vertices[hiMesh];
                Color[] col = colors[hiMesh];
                int cycleLength = Mathf.FloorToInt(vert.Length * queueToMesh);
                // Example: with maxSplats 12000 and splatsCount 6000, the first mesh takes 5000
                // splats, the second 1000 and the third 0. Vertex slots past cycleLength keep
                // whatever they last held.
                if ( updatedSplats + cycleLength > splatsCount ) cycleLength = splatsCount - updatedSplats;

                int subMeshMesh = 0;
                int currentIndex = 0;
                for(; subMeshMesh < cycleLength; ) {
                    // Writes this splat's 8 vertices and colours starting at currentIndex.
                    splats[updatedSplats].UpdateMeshData(vert,col,currentIndex);
                    updatedSplats++;
                    subMeshMesh++;
                    currentIndex += 8;
                }

                MeshFilter filter = meshFilters[hiMesh];
                // The buffers are assigned back even when cycleLength is 0.
                filter.sharedMesh.vertices = vert;
                filter.sharedMesh.colors = col;
                Mesh mesh = meshes[hiMesh];
                // The min/max gathered above replaces the bounds Unity derives from the vertices.
                // bounds[hiMesh] is copied into a local struct here, so the array entry itself is
                // not changed.
                if ( mesh != null && cycleLength > 0 ) {
                    Bounds bounds_ = bounds[hiMesh];
                    bounds_.SetMinMax(mins[hiMesh], maxes[hiMesh]);
                    mesh.bounds = bounds_;
                }
            }
        }

        private void LateUpdate() {
            // Clearing after each frame's updates limits the cell counts to splats created since
            // the previous LateUpdate.
            hitPartitions.Clear();
        }

        public void CreateSplat(Vector2 position, Color color, float size) {
            // Wraps before writing, so the index is in range whenever maxSplats is positive.
            if ( insertIndex >= maxSplats) insertIndex = 0;

            BloodySplat particle = splats[insertIndex];
            // Reuses the object already in the slot; only an empty slot allocates a new one.
            if ( particle == null ) particle = new BloodySplat();

            particle.position = position;
            particle.color = color;
            particle.maxDistance = fallingDistance.random;

            // maxDistance starts as a random pick from fallingDistance. When fallingDistance.max
            // is positive, a downward ray of that length against obstaclesLayerMask shortens it to
            // the hit distance, e.g. a pick of 1.5 with an obstacle 0.4 below gives 0.4.
            if ( fallingDistance.max > 0 ) {
                int hitsCount = Physics2D.Raycast(position, 
                                                -GARNOVO.Math.Constants.V2_UP, contactFilter, hits, particle.maxDistance);
                if ( hitsCount > 0 ) {
                    particle.maxDistance = hits[0].distance;
                }
            }

            // sizeFactor scales every splat uniformly.
            particle.size = size * sizeFactor;

            splats[insertIndex] = particle;

            // Counts this splat in its grid cell. HitData is a struct, so the incremented copy
            // must be written back into the dictionary.
            int hash = HashPartitionVector2(position);
            BloodyParticleSystem.HitData hitdata;
            if ( hitPartitions.TryGetValue(hash, out hitdata) ) {
                hitdata.impacts++;
                hitPartitions[hash] = hitdata;
            } else {
                hitPartitions.Add(hash, new BloodyParticleSystem.HitData(position, 1));
            }

            insertIndex++;
            // splatsCount stops at maxSplats, so after the first wrap every slot is treated as
            // live.
            if ( splatsCount < maxSplats ) splatsCount++;
        }

        /// <summary>
        /// Returns how many splats were created in the cell containing position since the last
        /// LateUpdate. The z value is dropped by the Vector2 conversion, and a cell with no hits
        /// gives 0.
        /// </summary>
        public int ParticlesEstimatedAtPosition(Vector3 position) {
            int v2Hash = HashPartitionVector2(position);
            if ( hitPartitions.ContainsKey(v2Hash) ) {
                return hitPartitions[v2Hash].impacts;
            }
            return 0;
        }

        /// <summary>
        /// Maps a point to the key cellX * 10000 + cellY; e.g. with partitionSize 0.25, (1.1, -0.3)
        /// falls in cells (4, -2) and gets key 39998. Distinct cells get distinct keys only while
        /// the cell y indices span fewer than 10000 values.
        /// </summary>
        protected int HashPartitionVector2(Vector2 vector) {
            int considerationX = Mathf.FloorToInt(vector.x * invPartitionSize);
            int considerationY = Mathf.FloorToInt(vector.y * invPartitionSize);

            return considerationX * 10000 + considerationY;
        }

        protected void BuildMeshes() {
            // Needs one mesh per particlesPerMesh splats, rounded up; e.g. maxSplats 10000 gives
            // two full meshes.
            int requiredMeshes = Mathf.CeilToInt(maxSplats / (float)particlesPerMesh);

            meshes = new Mesh[requiredMeshes];
            bounds = new Bounds[requiredMeshes];
            meshFilters = new MeshFilter[requiredMeshes];
            maxes = new Vector3[requiredMeshes];
            mins = new Vector3[requiredMeshes];

            vertices = new Vector3[requiredMeshes][];
            colors = new Color[requiredMeshes][];
            uvs = new Vector2[requiredMeshes][];
            indices = new int[requiredMeshes][];

            for(int i = 0, e = requiredMeshes; i < e; i++ ) {
                int particlesCount = particlesPerMesh;
                // Only the last mesh can be short, and it holds the remainder.
                if ( i == e-1 && maxSplats % particlesPerMesh != 0 ) {
                    particlesCount = maxSplats % particlesPerMesh;
                }

                int indicesLength = particlesCount * 8;

                vertices[i] = new Vector3[indicesLength];
                colors[i] = new Color[indicesLength];
                uvs[i] = new Vector2[indicesLength];
                indices[i] = new int[indicesLength];

                BuildMesh(particlesCount, out meshFilters[i], out meshes[i], out bounds[i], out vertices[i], out colors[i], out uvs[i], out indices[i]);
            }
        }

        /// <summary>
        /// Builds one child mesh object for particlesCount splats with 8 vertices each. Because the
        /// topology is quads, each splat contributes two quads, and their indices are simply
        /// 0..n-1.
        /// </summary>
        protected void BuildMesh(int particlesCount,out MeshFilter meshFilter,out Mesh mesh,out Bounds bounds_,
                out Vector3[] vertices_,out Color[] colors_,out Vector2[] uvs_,out int[] indices_) {
            vertices_ = new Vector3[particlesCount * 8]; // for a Quad-based system (8 vertices per particle)
            colors_ = new Color[particlesCount * 8];
            uvs_ = new Vector2[particlesCount * 8];
            indices_ = new int[particlesCount * 8];

            // Clamped in place, so the serialized fields themselves end up at least 1.
            textureColumns = Mathf.Max(1, textureColumns);
            textureRows = Mathf.Max(1, textureRows);
            
            // Size of one atlas cell in UV space; e.g. 2 columns and 1 row give (0.5, 1).
            Vector2 uvIterator = new Vector2( 1f / textureColumns, 1f / textureRows );
            Vector2 transformedOffset = GARNOVO.Math.Constants.V2_ZERO;

            for ( int i = 0; i < particlesCount; i++) {
                int index0 = i * 8, index1 = index0 + 1, index2 = index0 + 2, index3 = index0 + 3, index4 = index0 + 4, index5 = index0 + 5, index6 = index0 + 6, index7 = index0 + 7;

                // Each slot gets one random atlas cell, chosen here at build time. The int
                // overload of Random.Range excludes its max, so column indices run from 0 to
                // textureColumns-1; column 1 of 2 gives an x offset of 0.5.
                transformedOffset.x = uvIterator.x * Random.Range(0, textureColumns);
                transformedOffset.y = uvIterator.y * Random.Range(0, textureRows);

                // Each of the 8 base UVs is scaled down to the cell size and shifted to the chosen
                // cell.
                uvs_[index0] = Vector2.Scale(BloodySplat.UVForIndex(0),uvIterator) + transformedOffset;
                uvs_[index1] = Vector2.Scale(BloodySplat.UVForIndex(1),uvIterator) + transformedOffset;
                uvs_[index2] = Vector2.Scale(BloodySplat.UVForIndex(2),uvIterator) + transformedOffset;
                uvs_[index3] = Vector2.Scale(BloodySplat.UVForIndex(3),uvIterator) + transformedOffset;
                uvs_[index4] = Vector2.Scale(BloodySplat.UVForIndex(4),uvIterator) + transformedOffset;
                uvs_[index5] = Vector2.Scale(BloodySplat.UVForIndex(5),uvIterator) + transformedOffset;
                uvs_[index6] = Vector2.Scale(BloodySplat.UVForIndex(6),uvIterator) + transformedOffset;
                uvs_[index7] = Vector2.Scale(BloodySplat.UVForIndex(7),uvIterator) + transformedOffset;

                indices_[index0] = index0;
                indices_[index1] = index1;
                indices_[index2] = index2;
                indices_[index3] = index3;

                indices_[index4] = index4;
                indices_[index5] = index5;
                indices_[index6] = index6;
                indices_[index7] = index7;
            }

            GameObject meshObject = new GameObject();
            // The mesh object is parented at local origin, so its vertices are placed relative to
            // this system's transform.
            meshObject.transform.parent = transform;
            meshObject.transform.localPosition = Vector3.zero;
            meshFilter = meshObject.AddComponent<MeshFilter>();
            mesh = new Mesh();
            mesh.vertices = vertices_;
            mesh.uv = uvs_;
            mesh.colors = colors_;
            mesh.RecalculateNormals();
            mesh.SetIndices(indices_, MeshTopology.Quads, 0);
            // Marks the mesh for the per-frame vertex and colour rewrites done in Update.
            mesh.MarkDynamic();
            meshFilter.sharedMesh = mesh;
            bounds_ = mesh.bounds;

            MeshRenderer meshRenderer_ = meshObject.AddComponent<MeshRenderer>();
            meshRenderer_.sharedMaterial = bloodMaterial;
        }
    }
}
