// Stand-in for the Unity engine (renderers, meshes, materials, shaders, textures, sprites): plain data holders; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
    }

    public enum TextureFormat
    {
        ARGB32 = 5,
    }

    public enum MeshTopology
    {
        Quads = 2,
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>The same name always gives the same id within a run.</summary>
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                id = ids.Count + 1;
                ids[name] = id;
            }
            return id;
        }

        /// <summary>Every shader exists: the same instance is returned for a name.</summary>
        public static Shader Find(string name)
        {
            // Unity's Find gives null for a name it has no shader for; here any name makes a new
            // instance, cached for later calls.
            if (!shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader { name = name };
                shaders[name] = shader;
            }
            return shader;
        }
    }

    /// <summary>Keeps the values set on it by property id.</summary>
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
        public Color GetColor(int nameID) => values.TryGetValue(nameID, out object value) ? (Color)value : new Color(0f, 0f, 0f, 0f);

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            foreach (KeyValuePair<int, object> pair in other.values)
            {
                values[pair.Key] = pair.Value;
            }
        }
    }

    public class Material : Object
    {
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        private static readonly int MainColor = Shader.PropertyToID("_Color");

        public Shader shader { get; set; }
        public string[] shaderKeywords { get; set; } = new string[0];

        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        private readonly Dictionary<int, Vector2> scales = new Dictionary<int, Vector2>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            shaderKeywords = (string[])source.shaderKeywords.Clone();
            block.CopyFrom(source.block);
            foreach (KeyValuePair<int, Vector2> pair in source.scales)
            {
                scales[pair.Key] = pair.Value;
            }
        }

        /// <summary>The "_Color" property, white until set.</summary>
        public Color color
        {
            get { return block.values.TryGetValue(MainColor, out object value) ? (Color)value : new Color(1f, 1f, 1f, 1f); }
            set { SetColor(MainColor, value); }
        }

        public Vector2 mainTextureScale
        {
            get { return scales.TryGetValue(MainTex, out Vector2 scale) ? scale : new Vector2(1f, 1f); }
            set { scales[MainTex] = value; }
        }

        public void SetFloat(string name, float value) => block.SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => block.SetFloat(nameID, value);
        public void SetColor(string name, Color value) => block.SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => block.SetColor(nameID, value);
        public Color GetColor(int nameID) => block.values.TryGetValue(nameID, out object value) ? (Color)value : new Color(0f, 0f, 0f, 0f);
        public void SetVector(int nameID, Vector4 value) => block.SetVector(nameID, value);
        public void SetTexture(string name, Texture value) => block.values[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => block.values[nameID] = value;
        public void SetTextureScale(int nameID, Vector2 value) => scales[nameID] = value;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    /// <summary>Keeps its pixels (clear black at first).</summary>
    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Resize(width, height);
        }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            return true;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }


        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>A render texture asset (its size read from its file).</summary>
        public RenderTexture()
        {
        }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Makes a new texture on each call, and ReleaseTemporary does nothing; Unity hands out
        /// pooled textures and ReleaseTemporary returns them to the pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Neither overload copies anything here; Unity draws source into dest, through the
        /// material when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        /// <summary>Local bounds in units, around the pivot.</summary>
        public Bounds bounds { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
            Vector3 center = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f);
            return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, bounds = new Bounds(center, size) };
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }

        private readonly MaterialPropertyBlock properties = new MaterialPropertyBlock();
        [System.NonSerialized] private bool ownsMaterial;

        /// <summary>The renderer's own copy of its material, made on first use, as in Unity.</summary>
        public Material material
        {
            get
            {
                if (!ownsMaterial && sharedMaterial != null)
                {
                    sharedMaterial = new Material(sharedMaterial);
                    ownsMaterial = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                ownsMaterial = false;
            }
        }

        /// <summary>World bounds: the local bounds moved and scaled by the transform (no rotation).</summary>
        public Bounds bounds
        {
            get
            {
                // Unity's world bounds enclose the rotated box as well; here a rotated renderer
                // keeps its unrotated extents.
                Bounds local = localBounds;
                Vector3 scale = transform.lossyScale;
                Vector3 size = Vector3.Scale(local.size, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
                return new Bounds(transform.TransformPoint(local.center), size);
            }
        }

        protected virtual Bounds localBounds => new Bounds(Vector3.zero, Vector3.zero);

        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(properties);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => this.properties.CopyFrom(properties);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        protected override Bounds localBounds => sprite != null ? sprite.bounds : base.localBounds;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }

        /// <summary>As Unity does, recomputes the bounds from the vertices.</summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = vertices[0];
            Vector3 max = vertices[0];
            foreach (Vector3 v in vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Does nothing, and this mesh keeps no normals; Unity computes vertex normals from the
        /// triangles.
        /// </summary>
        public void RecalculateNormals()
        {
        }

        public void MarkDynamic()
        {
        }
    }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        private Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value); }
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < this.positions.Length; i++)
            {
                this.positions[i] = positions[i];
            }
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }
}
