// Stand-in for Unity's object model (UnityEngine): objects that can be destroyed (and then compare
// equal to null), game objects with components, and a real transform tree with local and world
// position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId = 1;
        private readonly int _id = nextId++;
        internal bool destroyed;

        private string _name = "";
        /// <summary>A component shares its game object's name, as in Unity.</summary>
        public string name
        {
            get => this is Component c && c.gameObject != null ? c.gameObject.name : _name;
            set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else _name = value; }
        }

        public int GetInstanceID() => _id;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            var aNull = a is null || a.destroyed;
            var bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object o) => o is Object other && this == other;

        public override int GetHashCode() => _id;

        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object o) => Destroy(o, 0);

        public static void Destroy(Object o, float delay)
        {
            if (o is null) return;
            if (delay > 0) { Host.Later(delay, () => DestroyImmediate(o)); return; }
            Host.EndOfFrame(() => DestroyImmediate(o));
        }

        public static void DestroyImmediate(Object o)
        {
            if (o is null || o.destroyed) return;
            switch (o)
            {
                case GameObject go:
                    foreach (var child in go.transform.Children.ToList())
                        DestroyImmediate(child.gameObject);
                    foreach (var c in go.components.ToList())
                        DestroyImmediate(c);
                    go.transform.SetParent(null);
                    Host.Objects.Remove(go);
                    break;
                case Component c:
                    if (c is MonoBehaviour mb && mb.started) Host.Call(mb, "OnDisable");
                    if (c is MonoBehaviour m) Host.Call(m, "OnDestroy");
                    c.gameObject?.components.Remove(c);
                    break;
            }
            o.destroyed = true;
        }

        /// <summary>
        /// This stub does nothing with the object, unlike Unity, where it keeps the object alive
        /// across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Host.Clone(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Host.Clone(original, parent);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var clone = (T)Host.Clone(original, null);
            var t = clone is GameObject g ? g.transform : (clone as Component)?.transform;
            t?.SetParent(parent, worldPositionStays);
            return clone;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = (T)Host.Clone(original, null);
            var t = clone is GameObject g ? g.transform : (clone as Component)?.transform;
            if (t != null) t.SetPositionAndRotation(position, rotation);
            return clone;
        }

        /// <summary>
        /// This stub searches every registered game object's components, including those on
        /// inactive objects and disabled behaviours, unlike Unity, whose default search skips
        /// inactive objects.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object =>
            Host.Objects.SelectMany(g => g.components).OfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Host.Objects.SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // A null name leaves the object with no transform in this stub, unlike Unity, which
            // always gives a new game object a Transform.
            transform = name == null ? null : Add<Transform>(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform));
            Host.Objects.Add(this);
            foreach (var type in components)
                AddComponent(type);
        }

        internal GameObject(string name, bool rect) : this(null)
        {
            this.name = name;
            transform = Add<Transform>(rect ? typeof(RectTransform) : typeof(Transform));
        }

        public Transform transform { get; private set; }

        /// <summary>A component that needs a RectTransform turns the object's transform into one, in place.</summary>
        private void UseRectTransform()
        {
            if (transform is RectTransform) return;
            var old = transform;
            var rect = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true);
            rect.gameObject = this;
            components[components.IndexOf(old)] = rect;
            transform = rect;
            var parent = old.parent;
            old.SetParent(null, false);
            rect.localPosition = old.localPosition; rect.localRotation = old.localRotation; rect.localScale = old.localScale;
            foreach (Transform child in old) child.SetParent(rect, false);
            if (parent) rect.SetParent(parent, false);
        }
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// This stub calls OnEnable or OnDisable on every MonoBehaviour below this object,
        /// including disabled ones and ones under inactive children, unlike Unity, which calls them
        /// only on enabled behaviours whose active state actually changes.
        /// </summary>
        public void SetActive(bool value)
        {
            if (_active == value) return;
            _active = value;
            foreach (var mb in GetComponentsInChildren<MonoBehaviour>(true))
                Host.Call(mb, value ? "OnEnable" : "OnDisable");
        }

        private T Add<T>(Type type) where T : Component
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            return (T)c;
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform)) UseRectTransform();
                return transform;
            }
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(required.Type) == null) AddComponent(required.Type);
            var c = Add<Component>(type);
            if (c is MonoBehaviour mb) Host.Awake(mb);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        /// <summary>
        /// This stub returns the first registered object with that name, active or not, and treats
        /// a path as a plain name, unlike Unity, which returns only active objects and accepts a
        /// path.
        /// </summary>
        public static GameObject Find(string name) => Host.Objects.FirstOrDefault(g => g.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                // This stub calls OnEnable or OnDisable even when the game object is inactive in
                // the hierarchy, unlike Unity, which calls them only on active objects.
                if (this is MonoBehaviour mb) Host.Call(mb, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    /// <summary>A behaviour: the host calls Awake, Start, Update, FixedUpdate, LateUpdate and OnDestroy by name.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void Invoke(string method, float delay) => Host.Later(delay, () => Host.Call(this, method));

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);

        public void StopAllCoroutines() => Host.StopCoroutines(this);
    }

    public class Coroutine { }

    public class WaitForSeconds
    {
        public readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            o.name = type.Name;
            return o;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => Children.Count;
        public Transform GetChild(int i) => Children[i];
        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
        public int GetSiblingIndex() => _parent == null ? 0 : _parent.Children.IndexOf(this);
        public void SetSiblingIndex(int i) { if (_parent == null) return; _parent.Children.Remove(this); _parent.Children.Insert(Math.Min(i, _parent.Children.Count), this); }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var pos = position; var rot = rotation; var scale = lossyScale;
            _parent?.Children.Remove(this);
            _parent = p;
            p?.Children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                _localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
        }

        private static float Div(float a, float b) => Math.Abs(b) < 1e-9f ? a : a / b;

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t._parent)
                if (t == p) return true;
            return false;
        }

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value.normalized; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => _localRotation = Quaternion.Euler(value); }

        public Matrix4x4 localToWorldMatrix =>
            _parent == null ? Matrix4x4.TRS(_localPosition, _localRotation, _localScale) : _parent.localToWorldMatrix * Matrix4x4.TRS(_localPosition, _localRotation, _localScale);

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = (_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value).normalized;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void SetLocalPositionAndRotation(Vector3 p, Quaternion r) { _localPosition = p; _localRotation = r; }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
        public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);

        public void Translate(Vector3 d) => position += rotation * d;
        public void Rotate(Vector3 euler) => _localRotation = _localRotation * Quaternion.Euler(euler);
        public void Rotate(Vector3 axis, float angle) => _localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
        public void LookAt(Vector3 target) => rotation = Quaternion.LookRotation(target - position);
        public void LookAt(Transform target) => LookAt(target.position);

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.Children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Transform FindChild(string name) => Find(name);

        internal IEnumerable<Transform> Descendants()
        {
            yield return this;
            foreach (var c in Children.ToList())
                foreach (var d in c.Descendants())
                    yield return d;
        }

        internal T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Descendants().Where(t => includeInactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components).OfType<T>().ToArray();

        internal T GetComponentInParent<T>()
        {
            for (var t = this; t != null; t = t._parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
        public void SetSizeWithCurrentAnchors(Axis axis, float size) => sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
        public enum Axis { Horizontal, Vertical }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) { this.order = order; }
        public int order { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { Type = type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    /// <summary>The log: kept and printed by the host.</summary>
    public static class Debug
    {
        public static void Log(object message) => Host.Say("log: " + message);
        public static void LogWarning(object message) => Host.Say("warning: " + message);
        public static void LogError(object message) => Host.Say("error: " + message);
        public static void LogException(Exception e) => Host.Say("exception: " + e);
        /// <summary>
        /// DrawLine and DrawRay draw nothing in this stub, unlike Unity, which draws the line in
        /// the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float duration = 0) { }
        public static void DrawRay(Vector3 a, Vector3 d, Color c, float duration = 0) { }
    }
}
