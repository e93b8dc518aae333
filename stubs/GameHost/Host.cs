// The stand-in Unity player: the scene's objects, the frame loop that calls the behaviours'
// messages in execution order, delayed work, coroutines, and Instantiate's deep copy that points
// references inside the copied tree at their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        public static readonly List<GameObject> Objects = new List<GameObject>();
        public static readonly List<string> Log = new List<string>();
        private static readonly List<Action> endOfFrame = new List<Action>();
        private static readonly List<(float At, Action Action)> later = new List<(float, Action)>();
        private static readonly List<(MonoBehaviour Owner, IEnumerator Routine, float Wait)> routines = new List<(MonoBehaviour, IEnumerator, float)>();
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Where the host prints what happens (null: kept only in Log).</summary>
        public static Action<string> Output;

        public static void Say(string line)
        {
            Log.Add(line);
            Output?.Invoke(line);
        }

        internal static void EndOfFrame(Action action) => endOfFrame.Add(action);

        internal static void Later(float seconds, Action action) => later.Add((Time.time + seconds, action));

        /// <summary>
        /// Unlike Unity, which runs a coroutine up to its first yield inside StartCoroutine,
        /// nothing of the routine runs here until the next Frame, and the Coroutine returned is not
        /// linked to the routine.
        /// </summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            routines.Add((owner, routine, 0));
            return new Coroutine();
        }

        internal static void StopCoroutines(MonoBehaviour owner) => routines.RemoveAll(r => r.Owner == owner);

        /// <summary>Calls a message (Awake, Update, ...) the behaviour declares, if it does.</summary>
        public static void Call(MonoBehaviour mb, string message)
        {
            for (var t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(message, Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try
                {
                    m.Invoke(mb, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                return;
            }
        }

        /// <summary>Awake, then OnEnable for a behaviour that is enabled in an active tree.</summary>
        internal static void Awake(MonoBehaviour mb)
        {
            Call(mb, "Awake");
            if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
        }

        private static int Order(MonoBehaviour mb) => mb.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;

        private static List<MonoBehaviour> Live() =>
            Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>()
                .Where(mb => mb.enabled && !mb.destroyed).OrderBy(Order).ToList();

        /// <summary>One frame: Start for new behaviours, then FixedUpdate, Update and LateUpdate, then what was due.</summary>
        public static void Frame(float deltaTime = 1f / 60)
        {
            // FixedUpdate runs exactly once per Frame, with fixedDeltaTime set to the frame's
            // deltaTime, where Unity steps it on its own fixed interval, zero or more times a
            // frame.
            Time.deltaTime = Time.fixedDeltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            foreach (var mb in Live().Where(m => !m.started))
            {
                mb.started = true;
                Call(mb, "Start");
            }
            BeforeFixedUpdate?.Invoke();
            foreach (var mb in Live()) Call(mb, "FixedUpdate");
            foreach (var mb in Live()) Call(mb, "Update");
            foreach (var mb in Live()) Call(mb, "LateUpdate");
            // Coroutines resume here after LateUpdate, where Unity resumes yield null and
            // WaitForSeconds after Update and before LateUpdate; any yielded value other than
            // WaitForSeconds waits just one frame.
            foreach (var (owner, routine, wait) in routines.ToList())
            {
                routines.Remove((owner, routine, wait));
                if (!owner || wait > Time.time) { if (owner) routines.Add((owner, routine, wait)); continue; }
                if (routine.MoveNext())
                    routines.Add((owner, routine, routine.Current is WaitForSeconds w ? Time.time + w.Seconds : 0));
            }
            foreach (var item in later.Where(l => l.At <= Time.time).ToList())
            {
                later.Remove(item);
                item.Action();
            }
            foreach (var action in endOfFrame.ToList())
            {
                endOfFrame.Remove(action);
                action();
            }
            // A key pressed counts as pressed for one frame only.
            UnityEngine.Input.Pressed.Clear();
        }

        /// <summary>The game's own step before the behaviours' FixedUpdate (state machines, motors).</summary>
        public static event Action BeforeFixedUpdate;

        internal static Object Clone(Object original, Transform parent)
        {
            switch (original)
            {
                case GameObject go:
                    var map = new Dictionary<Object, Object>();
                    var copy = CopyTree(go.transform, map);
                    foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                        CopyFields(pair.Key, pair.Value, map);
                    copy.SetParent(parent, false);
                    // Awake runs on every behaviour in the copy, including those under inactive
                    // objects, where Unity waits to call Awake until the object becomes active.
                    foreach (var mb in copy.GetComponentsInChildren<MonoBehaviour>(true))
                        Awake(mb);
                    return copy.gameObject;
                case Component c:
                    return ((GameObject)Clone(c.gameObject, parent)).GetComponent(c.GetType());
                default:
                    // Other objects are shallow copies, so fields holding arrays or class objects
                    // stay shared with the original (beyond what Detach does for a Mesh), where
                    // Unity's Instantiate gives the copy its own serialized data.
                    var shallow = (Object)typeof(object).GetMethod("MemberwiseClone", Instance).Invoke(original, null);
                    typeof(Object).GetField("_id", Instance).SetValue(shallow, (int)typeof(Object).GetField("_id", Instance).GetValue(new Object()));
                    shallow.name = original.name + "(Clone)";
                    (shallow as Mesh)?.Detach();
                    return shallow;
            }
        }

        private static Transform CopyTree(Transform t, Dictionary<Object, Object> map)
        {
            var go = new GameObject(t.name + (t.parent == null ? "(Clone)" : ""), t is RectTransform);
            go.layer = t.gameObject.layer;
            go.tag = t.gameObject.tag;
            if (!t.gameObject.activeSelf) go.SetActiveQuietly(false);
            map[t.gameObject] = go;
            map[t] = go.transform;
            go.transform.localPosition = t.localPosition;
            go.transform.localRotation = t.localRotation;
            go.transform.localScale = t.localScale;
            foreach (var c in t.gameObject.components.Where(c => !(c is Transform)))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = go;
                nc.name = go.name;
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in t.Children)
                CopyTree(child, map).SetParent(go.transform, false);
            return go.transform;
        }

        /// <summary>
        /// Every instance field is copied, private and non-serialized ones included, where Unity's
        /// Instantiate copies only serialized fields; objects of plain classes stay shared with the
        /// original, where Unity's serializer would copy them by value.
        /// </summary>
        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != null && type != typeof(Component) && type != typeof(Object); type = type.BaseType)
                foreach (var f in type.GetFields(Instance | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && f.DeclaringType == typeof(Object)) continue;
                    var value = f.GetValue(from);
                    // Like Unity's serializer: dictionaries and sets are not copied (the copy keeps
                    // its own, fresh one), arrays and lists are copied, not shared.
                    if (value is IDictionary || value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(HashSet<>)) continue;
                    f.SetValue(to, Remap(value, map));
                }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o when map.TryGetValue(o, out var mapped):
                    return mapped;
                case Array array when array.GetType().GetElementType() is Type e && typeof(Object).IsAssignableFrom(e):
                    var copy = Array.CreateInstance(e, array.Length);
                    for (var i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                    return copy;
                case IList list when list.GetType().IsGenericType && typeof(Object).IsAssignableFrom(list.GetType().GetGenericArguments()[0]):
                    var l = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) l.Add(Remap(item, map));
                    return l;
                case Array array:
                    return array.Clone();
                case IList list when list.GetType().IsGenericType:
                    var items = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) items.Add(item);
                    return items;
                default:
                    return value;
            }
        }

        /// <summary>Forgets the scene: every object, queued work and the clock.</summary>
        public static void Reset()
        {
            foreach (var go in Objects.ToList()) Object.DestroyImmediate(go);
            Objects.Clear();
            endOfFrame.Clear();
            later.Clear();
            routines.Clear();
            Time.time = 0;
            Time.frameCount = 0;
        }
    }

    public static class GameObjectExtensions
    {
        internal static void SetActiveQuietly(this GameObject go, bool value) =>
            typeof(GameObject).GetField("_active", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(go, value);
    }
}
