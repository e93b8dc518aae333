// Stand-in for Unity's physics, input, UI, networking, scenes, Addressables and TextMeshPro:
// queries against the colliders in the scene (spheres and boxes, and the ground and walls the
// game places), keys the host presses, UI graphics that build their meshes, a network writer and
// reader over a byte stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        /// <summary>
        /// GetMask always returns 0 in this stub, unlike Unity, which returns the named layers'
        /// bits; a query given this mask matches no collider.
        /// </summary>
        public static int GetMask(params string[] names) => 0;
        /// <summary>
        /// This stub always returns layer 0, unlike Unity, which returns the named layer's index,
        /// or -1 for an undefined name.
        /// </summary>
        public static int NameToLayer(string name) => 0;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>
        /// The bounds are always a cube of side twice Radius around the position, unlike Unity,
        /// which uses the collider's real shape.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one * 2 * Radius);
        internal virtual float Radius => 0.5f;
        /// <summary>Distance along the ray to this collider, or -1.</summary>
        internal virtual float Hit(Vector3 origin, Vector3 dir, float radius, out Vector3 normal)
        {
            var c = transform.position; var r = Radius + radius;
            var oc = origin - c; var b = Vector3.Dot(oc, dir); var cc = oc.sqrMagnitude - r * r;
            var disc = b * b - cc; normal = Vector3.up;
            if (disc < 0) return -1;
            var t = -b - Mathf.Sqrt(disc);
            // A ray that starts inside the sphere hits it at distance 0 in this stub, unlike
            // Unity, where a ray does not detect a collider that contains its origin.
            if (t < 0) t = cc <= 0 ? 0 : -1;
            if (t >= 0) normal = (origin + dir * t - c).normalized;
            return t;
        }
        internal virtual bool Overlaps(Vector3 p, float radius) => (p - transform.position).magnitude <= Radius + radius;
        /// <summary>
        /// Every collider counts as a sphere of Radius here, unlike Unity, which gives the closest
        /// point on the collider's real shape.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 p) => transform.position + (p - transform.position).normalized * Mathf.Min(Radius, (p - transform.position).magnitude);
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        /// <summary>
        /// This stub ignores center when testing hits, unlike Unity, which offsets the sphere by
        /// it.
        /// </summary>
        internal override float Radius => radius * Mathf.Max(transform.lossyScale.x, Mathf.Max(transform.lossyScale.y, transform.lossyScale.z));
    }

    public class CapsuleCollider : SphereCollider
    {
        /// <summary>
        /// Height and direction are ignored, so this capsule acts as a sphere, unlike Unity.
        /// </summary>
        public float height { get; set; } = 2;
        public int direction { get; set; } = 1;
    }

    /// <summary>An axis-aligned box: floors and walls.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        internal override float Radius => size.magnitude / 2;
        internal override float Hit(Vector3 origin, Vector3 dir, float radius, out Vector3 normal)
        {
            var half = Vector3.Scale(size, transform.lossyScale) / 2 + Vector3.one * radius;
            var c = transform.position + center;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; normal = Vector3.up; var axis = 1; float sign = 1;
            for (var i = 0; i < 3; i++)
            {
                if (Mathf.Abs(dir[i]) < 1e-8f) { if (Mathf.Abs(origin[i] - c[i]) > half[i]) return -1; continue; }
                var t1 = (c[i] - half[i] - origin[i]) / dir[i]; var t2 = (c[i] + half[i] - origin[i]) / dir[i];
                var s = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return -1;
            }
            if (tmax < 0) return -1;
            var n = Vector3.zero; n[axis] = sign; normal = n;
            // An origin inside the box gives a hit at distance 0, unlike Unity, where a ray does
            // not detect a collider that contains its origin.
            return Mathf.Max(tmin, 0);
        }
        internal override bool Overlaps(Vector3 p, float radius)
        {
            var half = Vector3.Scale(size, transform.lossyScale) / 2 + Vector3.one * radius; var c = transform.position + center;
            return Mathf.Abs(p.x - c.x) <= half.x && Mathf.Abs(p.y - c.y) <= half.y && Mathf.Abs(p.z - c.z) <= half.z;
        }
    }

    /// <summary>
    /// The mesh is ignored, so this collider acts as a sphere of radius 0.5, unlike Unity.
    /// </summary>
    public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } public bool convex { get; set; } }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1;
        public float drag { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        /// <summary>
        /// Nothing simulates this body in this stub, and the force changes velocity at once, unlike
        /// Unity, which applies a Force over the physics step and moves the body.
        /// </summary>
        public void AddForce(Vector3 f) => velocity += f / mass;
        /// <summary>
        /// Acceleration is divided by mass here, unlike Unity, where Acceleration ignores mass.
        /// </summary>
        public void AddForce(Vector3 f, ForceMode mode) => velocity += mode == ForceMode.VelocityChange ? f : f / mass;
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public static class Physics
    {
        /// <summary>
        /// Unity's default gravity is -9.81 on y; this stub uses -30.
        /// </summary>
        public static Vector3 gravity = new Vector3(0, -30, 0);

        /// <summary>
        /// UseGlobal skips triggers here, as Ignore does, unlike Unity, whose default global
        /// setting lets queries hit triggers.
        /// </summary>
        private static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction q) =>
            Host.Objects.Where(g => g.activeInHierarchy && (mask & (1 << g.layer)) != 0)
                .SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled && (!c.isTrigger || q == QueryTriggerInteraction.Collide));

        private static IEnumerable<RaycastHit> Cast(Vector3 origin, Vector3 dir, float radius, float max, int mask, QueryTriggerInteraction q)
        {
            dir = dir.normalized;
            foreach (var c in Colliders(mask, q))
            {
                var t = c.Hit(origin, dir, radius, out var n);
                if (t >= 0 && t <= max)
                    yield return new RaycastHit { point = origin + dir * t, normal = n, distance = t, collider = c };
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 dir, out RaycastHit hit, float max = float.PositiveInfinity, int mask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, dir, 0, max, mask, q).OrderBy(h => h.distance).ToList();
            hit = hits.FirstOrDefault();
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hit, float max = float.PositiveInfinity, int mask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hit, max, mask, q);

        public static bool Raycast(Vector3 origin, Vector3 dir, float max = float.PositiveInfinity, int mask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, dir, out _, max, mask, q);

        public static RaycastHit[] RaycastAll(Ray ray, float max = float.PositiveInfinity, int mask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(ray.origin, ray.direction, 0, max, mask, q).ToArray();

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 dir, float max = float.PositiveInfinity, int mask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, dir, 0, max, mask, q).ToArray();

        public static bool Linecast(Vector3 a, Vector3 b, out RaycastHit hit, int mask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(a, b - a, out hit, (b - a).magnitude, mask, q);

        public static bool Linecast(Vector3 a, Vector3 b, int mask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Linecast(a, b, out _, mask, q);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 dir, out RaycastHit hit, float max = float.PositiveInfinity, int mask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, dir, radius, max, mask, q).OrderBy(h => h.distance).ToList();
            hit = hits.FirstOrDefault();
            return hits.Count > 0;
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 dir, RaycastHit[] results, float max = float.PositiveInfinity, int mask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var n = 0;
            foreach (var h in Cast(origin, dir, radius, max, mask, q).Take(results.Length)) results[n++] = h;
            return n;
        }

        public static int OverlapSphereNonAlloc(Vector3 p, float radius, Collider[] results, int mask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var n = 0;
            foreach (var c in Colliders(mask, q).Where(c => c.Overlaps(p, radius)).Take(results.Length)) results[n++] = c;
            return n;
        }

        public static Collider[] OverlapSphere(Vector3 p, float radius, int mask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Colliders(mask, q).Where(c => c.Overlaps(p, radius)).ToArray();

        public static Collider[] OverlapCapsule(Vector3 a, Vector3 b, float radius, int mask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Colliders(mask, q).Where(c =>
            {
                var ab = b - a; var t = ab.sqrMagnitude < 1e-8f ? 0 : Mathf.Clamp01(Vector3.Dot(c.transform.position - a, ab) / ab.sqrMagnitude);
                return c.Overlaps(a + ab * t, radius);
            }).ToArray();
    }

    public enum KeyCode { None = 0, A = 97, B = 98, D = 100, Alpha6 = 54, Alpha7 = 55, Keypad6 = 262, Keypad7 = 263, Space = 32, LeftShift = 304 }

    /// <summary>The keyboard: keys the host holds, and those pressed this frame.</summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode k) => Held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => Pressed.Contains(k);
        /// <summary>
        /// Always false in this stub, unlike Unity, which is true on the frame a key is released.
        /// </summary>
        public static bool GetKeyUp(KeyCode k) => false;
        public static Vector3 mousePosition => Vector3.zero;
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static string version => "1.0";
        public static int targetFrameRate = 60;
    }
}

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position; public Color32 color; public Vector4 uv0; public Vector3 normal; public Vector4 tangent;
    }

    /// <summary>The mesh a graphic builds: vertices and triangles, kept.</summary>
    public class VertexHelper
    {
        public readonly List<UIVertex> Vertices = new List<UIVertex>();
        public readonly List<int> Indices = new List<int>();
        public int currentVertCount => Vertices.Count;
        public int currentIndexCount => Indices.Count;
        public void Clear() { Vertices.Clear(); Indices.Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => Vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
        public void AddVert(UIVertex v) => Vertices.Add(v);
        public void AddTriangle(int a, int b, int c) { Indices.Add(a); Indices.Add(b); Indices.Add(c); }
    }

    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
        protected virtual void OnPopulateMesh(VertexHelper vh) { }
        /// <summary>Builds the mesh, as the canvas does before drawing.</summary>
        public VertexHelper Rebuild() { var vh = new VertexHelper(); OnPopulateMesh(vh); return vh; }
        /// <summary>
        /// Both methods do nothing in this stub, unlike Unity, which marks the graphic for rebuild;
        /// here a mesh is only built when Rebuild is called.
        /// </summary>
        public void SetAllDirty() { }
        public void SetVerticesDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { public bool maskable { get; set; } = true; }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float fillAmount { get; set; } = 1;
        public FillMethod fillMethod { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor { get; set; } = Color.black;
        public Vector2 effectDistance { get; set; } = Vector2.one;
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>The game runs as host: server and local client at once.</summary>
        public static bool active = true;
    }

    public static class NetworkClient
    {
        public static bool active = true;
    }

    public struct NetworkInstanceId
    {
        private readonly uint _value;
        public NetworkInstanceId(uint value) { _value = value; }
        public uint Value => _value;
        public static NetworkInstanceId Invalid => new NetworkInstanceId(uint.MaxValue);
        public bool IsEmpty() => _value == 0;
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a._value == b._value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a._value != b._value;
        public override bool Equals(object o) => o is NetworkInstanceId n && n == this;
        public override int GetHashCode() => (int)_value;
        public override string ToString() => _value.ToString();
    }

    public class NetworkIdentity : MonoBehaviour
    {
        private static uint next = 1;
        public NetworkInstanceId netId { get; internal set; } = new NetworkInstanceId(next++);
        public bool isServer => NetworkServer.active;
        /// <summary>
        /// Always true in this stub, unlike a real network session, where authority depends on the
        /// owner.
        /// </summary>
        public bool hasAuthority => true;
        public bool localPlayerAuthority { get; set; }
        public bool serverOnly { get; set; }
        private void Awake() => netId = new NetworkInstanceId(next++);
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => NetworkServer.active;
        public bool isClient => true;
        public bool hasAuthority => true;
        public NetworkInstanceId netId => GetComponent<NetworkIdentity>()?.netId ?? NetworkInstanceId.Invalid;
    }

    public class NetworkWriter
    {
        private readonly MemoryStream _stream = new MemoryStream();
        private readonly BinaryWriter _w;
        public NetworkWriter() { _w = new BinaryWriter(_stream); }
        public byte[] ToArray() { _w.Flush(); return _stream.ToArray(); }
        public short Position => (short)_stream.Position;
        public void Write(int v) => _w.Write(v);
        public void Write(uint v) => _w.Write(v);
        public void Write(float v) => _w.Write(v);
        public void Write(bool v) => _w.Write(v);
        public void Write(byte v) => _w.Write(v);
        public void Write(string v) => _w.Write(v ?? "");
        public void Write(Vector3 v) { _w.Write(v.x); _w.Write(v.y); _w.Write(v.z); }
        public void Write(Quaternion q) { _w.Write(q.x); _w.Write(q.y); _w.Write(q.z); _w.Write(q.w); }
        public void Write(NetworkInstanceId id) => _w.Write(id.Value);
        public void Write(GameObject go) => Write(go ? go.GetComponent<NetworkIdentity>()?.netId ?? NetworkInstanceId.Invalid : NetworkInstanceId.Invalid);
    }

    public class NetworkReader
    {
        private readonly BinaryReader _r;
        public NetworkReader(byte[] data) { _r = new BinaryReader(new MemoryStream(data)); }
        public NetworkReader(NetworkWriter w) : this(w.ToArray()) { }
        public int ReadInt32() => _r.ReadInt32();
        public uint ReadUInt32() => _r.ReadUInt32();
        public float ReadSingle() => _r.ReadSingle();
        public bool ReadBoolean() => _r.ReadBoolean();
        public byte ReadByte() => _r.ReadByte();
        public string ReadString() => _r.ReadString();
        public Vector3 ReadVector3() => new Vector3(_r.ReadSingle(), _r.ReadSingle(), _r.ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(_r.ReadSingle(), _r.ReadSingle(), _r.ReadSingle(), _r.ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(_r.ReadUInt32());
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        public static Scene GetActiveScene() => new Scene { name = "host" };
        public static void Load(string name) { sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single); activeSceneChanged?.Invoke(new Scene(), new Scene { name = name }); }
    }

    public enum LoadSceneMode { Single, Additive }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public class AssetReference
    {
        public AssetReference(string key) { RuntimeKey = key; }
        public object RuntimeKey { get; }
        public bool RuntimeKeyIsValid() => RuntimeKey is string s && s.Length > 0;
    }

    public class AssetReferenceT<T> : AssetReference where T : Object
    {
        public AssetReferenceT(string key) : base(key) { }
    }

    /// <summary>The game's addressable assets, by key; a load hands back the registered object.</summary>
    public static class Addressables
    {
        public static readonly Dictionary<object, Object> Assets = new Dictionary<object, Object>();

        /// <summary>
        /// The handle is complete at once; a missing key or wrong type gives a default Result
        /// rather than a failed operation, unlike Addressables.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) =>
            new AsyncOperationHandle<T>(Assets.TryGetValue(key, out var o) && o is T t ? t : default);
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        private readonly T _result;
        public AsyncOperationHandle(T result) { _result = result; }
        public T Result => _result;
        public T WaitForCompletion() => _result;
    }
}

namespace TMPro
{
    using UnityEngine;

    public enum TextAlignmentOptions { Center = 514, MidlineLeft = 4097, Left = 513, Right = 516 }

    [RequireComponent(typeof(RectTransform))]
    public class TextMeshPro : MonoBehaviour
    {
        private string _text = "";
        /// <summary>A text in the world (not on a HUD skill icon) is recorded when it changes.</summary>
        public string text
        {
            get => _text;
            set
            {
                if (value != _text && !string.IsNullOrEmpty(value) && !GetComponentInParent<RoR2.UI.SkillIcon>())
                    Host.Say("text: " + transform.root.name + " \"" + value + "\" at " + transform.position);
                _text = value;
            }
        }
        public float fontSize { get; set; } = 36;
        public TextAlignmentOptions alignment { get; set; }
        public Color color { get; set; } = Color.white;
        public bool enableWordWrapping { get; set; }
        public bool richText { get; set; } = true;
        public float outlineWidth { get; set; }
        public Color32 outlineColor { get; set; }
        public MeshRenderer renderer => GetComponent<MeshRenderer>();
        public RectTransform rectTransform => transform as RectTransform;
    }
}
