// Stand-in for Unity's rendering data (UnityEngine, UnityEngine.Rendering): meshes, textures
// (LoadImage decodes PNG), materials with their properties, shaders by name, sprites and the
// renderers, kept as data the code reads back. Particles, trails, lines and cameras are recorded,
// not drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Keeps Unity's rendering objects as plain data that code can read back: materials hold their
    /// properties in a dictionary, textures hold a pixel array that a small PNG decoder fills,
    /// meshes keep vertex arrays and one index list per submesh, and renderers hold material
    /// arrays. Nothing is drawn. Particle Play and Emit are counted and reported through Host.Say,
    /// and animators only store their parameters.
    /// </summary>
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CullMode { Off, Front, Back }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
}

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum SpriteMeshType { FullRect, Tight }
    public enum HideFlags { None = 0, HideAndDontSave = 61, DontSave = 52 }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>The shaders the game ships; an unknown name gives null, as in Unity.</summary>
        public static readonly HashSet<string> Known = new HashSet<string> { "Standard", "Sprites/Default", "Unlit/Texture", "Unlit/Color", "UI/Default", "Hopoo Games/Deferred/Standard", "Legacy Shaders/Particles/Additive", "Particles/Standard Unlit" };

        public static Shader Find(string name)
        {
            if (!Known.Contains(name)) return null;
            if (!shaders.TryGetValue(name, out var shader))
                shaders[name] = shader = new Shader { name = name };
            return shader;
        }

        /// <summary>
        /// Returns the name's string hash code, which .NET varies between runs and which two names
        /// can share; Unity gives each name its own id for the session.
        /// </summary>
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        public readonly HashSet<string> Keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public HideFlags hideFlags { get; set; }
        public string[] shaderKeywords { get => Keywords.ToArray(); set { Keywords.Clear(); foreach (var k in value) Keywords.Add(k); } }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        /// <summary>
        /// mainTextureScale and mainTextureOffset are plain values here, not tied to _MainTex_ST;
        /// in Unity they read and write the main texture's scale and offset.
        /// </summary>
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; }

        public void SetColor(string name, Color value) => _properties[name] = value;
        public void SetFloat(string name, float value) => _properties[name] = value;
        public void SetInt(string name, int value) => _properties[name] = (float)value;
        public void SetTexture(string name, Texture value) => _properties[name] = value;
        public void SetVector(string name, Vector4 value) => _properties[name] = value;
        public void SetTextureScale(string name, Vector2 value) => _properties[name + "_ST"] = value;
        public Color GetColor(string name) => _properties.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public float GetFloat(string name) => _properties.TryGetValue(name, out var v) && v is float f ? f : 0;
        public int GetInt(string name) => (int)GetFloat(name);
        public Texture GetTexture(string name) => _properties.TryGetValue(name, out var v) ? v as Texture : null;
        public Vector4 GetVector(string name) => _properties.TryGetValue(name, out var v) && v is Vector4 x ? x : Vector4.zero;
        /// <summary>
        /// Answers from values already set plus _Color and _MainTex, not from the shader's property
        /// list as in Unity.
        /// </summary>
        public bool HasProperty(string name) => _properties.ContainsKey(name) || name == "_Color" || name == "_MainTex";
        public void EnableKeyword(string keyword) => Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => Keywords.Contains(keyword);
        public void SetOverrideTag(string tag, string value) => _properties["tag:" + tag] = value;

        public void CopyPropertiesFromMaterial(Material m)
        {
            foreach (var p in m._properties) _properties[p.Key] = p.Value;
            foreach (var k in m.Keywords) Keywords.Add(k);
            renderQueue = m.renderQueue;
        }

        public IReadOnlyDictionary<string, object> Properties => _properties;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        /// <summary>
        /// wrapModeU and wrapModeV share the one wrapMode here, so setting either changes both;
        /// Unity keeps the axes separate.
        /// </summary>
        public TextureWrapMode wrapModeU { get => wrapMode; set => wrapMode = value; }
        public TextureWrapMode wrapModeV { get => wrapMode; set => wrapMode = value; }
        public int anisoLevel { get; set; } = 1;
        public HideFlags hideFlags { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear = false)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            _pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }
        public int Applied { get; private set; }

        /// <summary>
        /// Each read builds a new 4x4 texture, unlike Unity, which hands back one built-in texture.
        /// </summary>
        public static Texture2D whiteTexture => Solid(Color.white);
        public static Texture2D blackTexture => Solid(Color.black);

        private static Texture2D Solid(Color c)
        {
            var t = new Texture2D(4, 4);
            t.SetPixels(Enumerable.Repeat(c, 16).ToArray());
            return t;
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped here; Unity clamps or repeats them according
        /// to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        /// <summary>
        /// Wraps u and v into 0..1 and returns the nearest pixel with no blending, unlike Unity's
        /// bilinear filtering.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => GetPixel((int)(Mathf.Repeat(u, 1) * width), (int)(Mathf.Repeat(v, 1) * height));
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = c; }
        public Color[] GetPixels() => (Color[])_pixels.Clone();
        public Color32[] GetPixels32() => _pixels.Select(c => (Color32)c).ToArray();
        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();
        public void SetPixels32(Color32[] colors) => _pixels = colors.Select(c => (Color)c).ToArray();
        /// <summary>
        /// Only counts calls in Applied; nothing is uploaded anywhere.
        /// </summary>
        public void Apply() => Applied++;
        public void Apply(bool updateMipmaps) => Apply();
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) => Apply();

        public bool Reinitialize(int w, int h) { width = w; height = h; _pixels = new Color[w * h]; return true; }

        /// <summary>Decodes a non-interlaced 8-bit PNG (grey, RGB, RGBA, grey+alpha); rows bottom up, as Unity keeps them.</summary>
        internal bool Decode(byte[] data)
        {
            try
            {
                using var s = new MemoryStream(data);
                var sig = new byte[8];
                s.Read(sig, 0, 8);
                if (sig[1] != 'P' || sig[2] != 'N' || sig[3] != 'G') return false;
                int w = 0, h = 0, type = 0;
                var idat = new MemoryStream();
                var br = new BinaryReader(s);
                while (s.Position < s.Length)
                {
                    var len = BE(br.ReadBytes(4)); var kind = System.Text.Encoding.ASCII.GetString(br.ReadBytes(4));
                    var chunk = br.ReadBytes(len); br.ReadBytes(4);
                    if (kind == "IHDR") { w = BE(chunk); h = BE(chunk.Skip(4).ToArray()); if (chunk[8] != 8 || chunk[12] != 0) return false; type = chunk[9]; }
                    else if (kind == "IDAT") idat.Write(chunk, 0, chunk.Length);
                    else if (kind == "IEND") break;
                }
                var bpp = type switch { 0 => 1, 2 => 3, 4 => 2, 6 => 4, _ => 0 };
                if (bpp == 0) return false;
                idat.Position = 0;
                using var z = new ZLibStream(idat, CompressionMode.Decompress);
                var raw = new MemoryStream(); z.CopyTo(raw);
                var bytes = raw.ToArray();
                var stride = w * bpp;
                var prev = new byte[stride]; var pixels = new Color[w * h];
                for (var y = 0; y < h; y++)
                {
                    var filter = bytes[y * (stride + 1)];
                    var row = new byte[stride];
                    Array.Copy(bytes, y * (stride + 1) + 1, row, 0, stride);
                    for (var i = 0; i < stride; i++)
                    {
                        int a = i >= bpp ? row[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                        row[i] = (byte)(row[i] + filter switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0 });
                    }
                    for (var x = 0; x < w; x++)
                    {
                        var p = x * bpp;
                        var color = type switch
                        {
                            0 => new Color32(row[p], row[p], row[p], 255),
                            4 => new Color32(row[p], row[p], row[p], row[p + 1]),
                            2 => new Color32(row[p], row[p + 1], row[p + 2], 255),
                            _ => new Color32(row[p], row[p + 1], row[p + 2], row[p + 3]),
                        };
                        pixels[(h - 1 - y) * w + x] = color;
                    }
                    prev = row;
                }
                width = w; height = h; _pixels = pixels;
                return true;
            }
            catch (Exception) { return false; }
        }

        private static int BE(byte[] b) => b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3];

        private static int Paeth(int a, int b, int c)
        {
            var p = a + b - c; int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D texture, byte[] data) => texture.Decode(data);
        public static bool LoadImage(this Texture2D texture, byte[] data, bool markNonReadable) => texture.Decode(data);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) =>
            Create(texture, rect, pivot, pixelsPerUnit);

        /// <summary>
        /// extrude, meshType and border are dropped here; Unity keeps the border on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            Create(texture, rect, pivot, pixelsPerUnit);
    }

    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private List<int[]> _submeshes = new List<int[]> { new int[0] };
        /// <summary>A copy made by Instantiate gets its own index lists.</summary>
        internal void Detach() => _submeshes = new List<int[]>(_submeshes);

        public Rendering.IndexFormat indexFormat { get; set; }
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get => colors.Select(c => (Color32)c).ToArray(); set => colors = value.Select(c => (Color)c).ToArray(); }
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public int vertexCount => _vertices.Length;
        public Bounds bounds { get; set; }
        public HideFlags hideFlags { get; set; }

        public int subMeshCount
        {
            get => _submeshes.Count;
            set { while (_submeshes.Count < value) _submeshes.Add(new int[0]); while (_submeshes.Count > value) _submeshes.RemoveAt(_submeshes.Count - 1); }
        }

        public int[] triangles { get => _submeshes.SelectMany(t => t).ToArray(); set { subMeshCount = 1; _submeshes[0] = (int[])value.Clone(); } }

        public int[] GetTriangles(int submesh) => (int[])_submeshes[submesh].Clone();
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        public void SetTriangles(int[] triangles, int submesh) => _submeshes[submesh] = (int[])triangles.Clone();
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) => SetTriangles(triangles, submesh);
        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> n) => normals = n.ToArray();
        public void SetUVs(int channel, List<Vector2> u) { if (channel == 0) uv = u.ToArray(); else uv2 = u.ToArray(); }
        public void SetColors(List<Color> c) => colors = c.ToArray();
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }

        /// <summary>
        /// Leaves tangents, uv2 and bindposes in place here, whereas Unity's Clear removes all
        /// vertex data.
        /// </summary>
        public void Clear()
        {
            _vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0];
            boneWeights = new BoneWeight[0]; _submeshes.Clear(); _submeshes.Add(new int[0]);
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            foreach (var tris in _submeshes)
                for (var i = 0; i + 2 < tris.Length; i += 3)
                {
                    var f = Vector3.Cross(_vertices[tris[i + 1]] - _vertices[tris[i]], _vertices[tris[i + 2]] - _vertices[tris[i]]);
                    n[tris[i]] += f; n[tris[i + 1]] += f; n[tris[i + 2]] += f;
                }
            normals = n.Select(v => v.normalized).ToArray();
        }

        /// <summary>
        /// Gives all-zero tangents here; Unity computes them from positions, normals and UVs.
        /// </summary>
        public void RecalculateTangents() => tangents = new Vector4[_vertices.Length];
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => _materials.FirstOrDefault(); set => _materials = new[] { value }; }
        /// <summary>
        /// material and materials return the shared materials here; Unity makes a copy for this
        /// renderer on first read.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        /// <summary>
        /// Means enabled and active here; in Unity it means some camera sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        /// <summary>
        /// Always a unit cube at the transform's position here, not the world bounds of what is
        /// drawn.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Returns the shared mesh itself here; Unity's mesh getter gives this filter its own copy.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public SkinQuality quality { get; set; }
        public Bounds localBounds { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        private static Material spriteDefault;
        /// <summary>A new sprite renderer carries Unity's default sprite material.</summary>
        public SpriteRenderer() { sharedMaterial = spriteDefault ??= new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" }; }
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public enum LineAlignment { View, TransformZ }
    public enum SkinQuality { Auto, Bone1, Bone2, Bone4 }
    public enum LineTextureMode { Stretch, Tile }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];
        public int positionCount { get => _positions.Length; set => Array.Resize(ref _positions, value); }
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
        public float widthMultiplier { get; set; } = 1;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public AnimationCurve widthCurve { get; set; }
        public Gradient colorGradient { get; set; }
        public void SetPosition(int i, Vector3 p) => _positions[i] = p;
        public Vector3 GetPosition(int i) => _positions[i];
        public void SetPositions(Vector3[] p) => _positions = (Vector3[])p.Clone();
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5;
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; }
        public float widthMultiplier { get; set; } = 1;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float minVertexDistance { get; set; } = 0.1f;
        public bool emitting { get; set; } = true;
        public bool autodestruct { get; set; }
        public int numCapVertices { get; set; }
        public AnimationCurve widthCurve { get; set; }
        public Gradient colorGradient { get; set; }
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
        public void Clear() { }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0, (v1 - v0) / (t1 - t0), (v1 - v0) / (t1 - t0)), new Keyframe(t1, v1, (v1 - v0) / (t1 - t0), (v1 - v0) / (t1 - t0)));
        public static AnimationCurve Constant(float t0, float t1, float v) => new AnimationCurve(new Keyframe(t0, v), new Keyframe(t1, v));
        public int length => keys.Length;
        public void AddKey(float time, float value) => keys = keys.Append(new Keyframe(time, value)).OrderBy(k => k.time).ToArray();
        /// <summary>
        /// Eases between neighbouring keys with Mathf.SmoothStep and ignores key tangents, so a
        /// curve built by Linear still eases; Unity interpolates along the tangents.
        /// </summary>
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            for (var i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                {
                    var a = keys[i - 1]; var b = keys[i];
                    var u = (t - a.time) / (b.time - a.time);
                    return Mathf.SmoothStep(a.value, b.value, u);
                }
            return keys[keys.Length - 1].value;
        }
    }

    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas) { colorKeys = colors; alphaKeys = alphas; }
    }

    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Edge = 12, Donut = 17, Rectangle = 18 }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    /// <summary>A particle emitter: its settings are kept and Play, Stop and Emit recorded; nothing is simulated.</summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMin, constantMax, curveMultiplier; public AnimationCurve curve; public ParticleSystemCurveMode mode;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; curveMultiplier = 1; curve = null; mode = ParticleSystemCurveMode.Constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curveMultiplier = 1; curve = null; mode = ParticleSystemCurveMode.TwoConstants; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constantMin = constantMax = 0; curveMultiplier = multiplier; this.curve = curve; mode = ParticleSystemCurveMode.Curve; }
            public float constant { get => constantMax; set => constantMin = constantMax = value; }
            public static implicit operator MinMaxCurve(float v) => new MinMaxCurve(v);
        }

        public struct MinMaxGradient
        {
            public Color colorMin, colorMax; public Gradient gradient;
            public MinMaxGradient(Color c) { colorMin = colorMax = c; gradient = null; }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; gradient = null; }
            public MinMaxGradient(Gradient g) { colorMin = colorMax = Color.white; gradient = g; }
            public Color color { get => colorMax; set => colorMin = colorMax = value; }
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
            public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient(g);
        }

        public struct Burst
        {
            public float time; public MinMaxCurve count;
            public Burst(float time, short count) { this.time = time; this.count = count; }
            public Burst(float time, float count) { this.time = time; this.count = count; }
        }

        public class MainModule
        {
            public float duration = 5; public bool loop = true, playOnAwake = true, prewarm;
            public MinMaxCurve startLifetime = 5, startSpeed = 5, startSize = 1, startRotation, startDelay, gravityModifier;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode;
            public float simulationSpeed = 1;
            public float startSizeMultiplier { get => startSize.constantMax; set => startSize = value; }
            public float startLifetimeMultiplier { get => startLifetime.constantMax; set => startLifetime = value; }
            public float startSpeedMultiplier { get => startSpeed.constantMax; set => startSpeed = value; }
        }

        public class EmissionModule
        {
            public bool enabled = true; public MinMaxCurve rateOverTime = 10, rateOverDistance;
            internal readonly List<Burst> bursts = new List<Burst>();
            public float rateOverTimeMultiplier { get => rateOverTime.constantMax; set => rateOverTime = value; }
            public void SetBursts(Burst[] b) { bursts.Clear(); bursts.AddRange(b); }
            public void SetBurst(int i, Burst b) { while (bursts.Count <= i) bursts.Add(b); bursts[i] = b; }
            public int burstCount { get => bursts.Count; set { } }
        }

        public class ShapeModule
        {
            public bool enabled = true; public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1, angle = 25, radiusThickness = 1, arc = 360, donutRadius = 0.2f;
            public Vector3 rotation, position, scale = Vector3.one;
        }

        public class ColorOverLifetimeModule { public bool enabled; public MinMaxGradient color; }
        public class SizeOverLifetimeModule { public bool enabled; public MinMaxCurve size; }
        public class RotationOverLifetimeModule { public bool enabled; public MinMaxCurve z, x, y; }
        public class LimitVelocityOverLifetimeModule { public bool enabled; public MinMaxCurve limit; public float dampen; }
        public class VelocityOverLifetimeModule { public bool enabled; public MinMaxCurve x, y, z; public ParticleSystemSimulationSpace space; }
        public class NoiseModule { public bool enabled; public MinMaxCurve strength; public float frequency; }

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();
        public RotationOverLifetimeModule rotationOverLifetime { get; } = new RotationOverLifetimeModule();
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime { get; } = new LimitVelocityOverLifetimeModule();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new VelocityOverLifetimeModule();
        public NoiseModule noise { get; } = new NoiseModule();

        public bool isPlaying { get; private set; }
        public bool isStopped => !isPlaying;
        public bool isEmitting => isPlaying && emission.enabled;
        public int Emitted { get; private set; }
        /// <summary>
        /// Counts everything passed to Emit since the last clear, not the live particles Unity
        /// counts.
        /// </summary>
        public int particleCount => Emitted;

        public void Play() => Play(true);
        public void Play(bool withChildren) { isPlaying = true; Host.Say("particles: play " + gameObject.name); }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior behavior) { isPlaying = false; if (behavior == ParticleSystemStopBehavior.StopEmittingAndClear) Emitted = 0; }
        public void Clear() => Emitted = 0;
        public void Emit(int count) { Emitted += count; Host.Say("particles: emit " + count + " " + gameObject.name); }
        public void Simulate(float t) { }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2;
        public float cameraVelocityScale { get; set; }
        public float sortingFudge { get; set; }
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public Mesh mesh { get; set; }
        public Material trailMaterial { get; set; }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// A settable property here; Unity finds the enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get; set; }
        public float fieldOfView { get; set; } = 60;
        /// <summary>
        /// Both conversions return the point unchanged here, with no projection.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 p) => p;
        public Vector3 WorldToViewportPoint(Vector3 p) => p;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1;
        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var v) ? v : 0;
        public void SetBool(string name, bool value) => _floats[name] = value ? 1 : 0;
        public bool GetBool(string name) => GetFloat(name) != 0;
        /// <summary>
        /// The trigger stays at 1 until it is set again; Unity resets a trigger once a transition
        /// uses it.
        /// </summary>
        public void SetTrigger(string name) => _floats[name] = 1;
        public void Play(string state, int layer = -1, float time = 0) { }
        /// <summary>
        /// Always 0 here; Unity gives -1 for a layer name it doesn't know.
        /// </summary>
        public int GetLayerIndex(string name) => 0;
        public void SetLayerWeight(int layer, float weight) { }
        public void Update(float dt) { }
    }

    public class RuntimeAnimatorController : Object { }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1;
        public float range { get; set; } = 10;
    }
}
