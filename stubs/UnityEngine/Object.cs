// Stand-in for the game engine's object model: Object, GameObject, Component, Transform,
// MonoBehaviour and their life cycle, and the frame loop (Engine) that drives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

    public class Object
    {
        public string name = "";
        internal bool destroyed, keep;

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => !a ? !b : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Engine.Clone(original, null, position, rotation);
        public static void Destroy(Object o) { if (o) Engine.pending.Add(o); }
        public static void DestroyImmediate(Object o) => Engine.Kill(o);
        public static void DontDestroyOnLoad(Object o) => (o as GameObject ?? ((Component)o).gameObject).transform.root.gameObject.keep = true;
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform;
        public int layer;
        internal bool active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            bool rect = types.Any(t => t == typeof(RectTransform) || t == typeof(Canvas) || t.Namespace == "UnityEngine.UI");
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.objects.Add(this);
            foreach (Type t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            if (activeInHierarchy) Engine.Wake(c);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => (T)(object)components.FirstOrDefault(c => c is T && !c.destroyed);
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>
        /// includeInactive is ignored, and components on inactive children are always included,
        /// unlike Unity, which skips inactive GameObjects unless includeInactive is true.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        public T GetComponentInParent<T>()
        {
            T c = GetComponent<T>();
            return c != null || transform.parent == null ? c : transform.parent.gameObject.GetComponentInParent<T>();
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Engine.Propagate(this, !was);
        }

        /// <summary>
        /// No MeshFilter or mesh is added in this stub, unlike Unity, which gives each primitive a
        /// MeshFilter with its mesh as well as a MeshRenderer and a collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Quad: go.AddComponent<MeshCollider>(); break;
                // Plane and Cylinder get a BoxCollider here, whereas Unity gives a Plane a
                // MeshCollider and a Cylinder a CapsuleCollider.
                default: go.AddComponent<BoxCollider>(); break;
            }
            go.AddComponent<MeshRenderer>();
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool awake, started;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// The coroutine starts even when the GameObject is inactive, unlike Unity, which logs an
        /// error and does not start it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            Engine.coroutines.Add(co);
            Engine.Step(co);
            return co;
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root => parentT == null ? this : parentT.root;

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, l = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            bool was = gameObject.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
            if (was != gameObject.activeInHierarchy) Engine.Propagate(gameObject, !was);
        }

        public void Rotate(float x, float y, float z) => localRotation = localRotation * Quaternion.Euler(x, y, z);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, anchoredPosition, sizeDelta, offsetMin, offsetMax, pivot = new Vector2(0.5f, 0.5f);
    }

    public class AsyncOperation
    {
        /// <summary>
        /// isDone is a plain field that is true from the start, whereas Unity's operation reports
        /// its own progress.
        /// </summary>
        public bool isDone = true;
    }

    public static class Time
    {
        /// <summary>
        /// Time moves by the fixed deltaTime on each Frame(), and unscaledTime always equals time,
        /// unlike Unity, which measures real frame time and applies timeScale.
        /// </summary>
        public static float time, deltaTime = 0.02f, fixedDeltaTime = 0.02f, unscaledTime;
        public static int frameCount;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift, LeftShift, RightControl, LeftControl, Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        // Stand-in: the host presses keys for one frame or holds them over frames.
        public static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetKey(KeyCode key) => pressed.Contains(key) || held.Contains(key);
    }

    // Stand-in only: the engine's main loop, one Frame() a call.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pending = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static IEnumerable<GameObject> Objects => objects.Where(o => o).ToList();
        public static IEnumerable<T> FindAll<T>() => Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

        public static void Frame()
        {
            Time.time += Time.deltaTime;
            Time.unscaledTime = Time.time;
            Time.frameCount++;
            // FixedUpdate runs exactly once per frame here, whereas Unity runs it zero or more
            // times, depending on how much time has passed.
            Each("FixedUpdate");
            Physics.Step(Time.fixedDeltaTime);
            Each("Update");
            foreach (Coroutine co in coroutines.ToList())
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) coroutines.Remove(co);
                else if (!(co.wait is AsyncOperation op) || op.isDone) Step(co);
            Each("LateUpdate");
            foreach (Object o in pending.ToList()) Kill(o);
            pending.Clear();
            Input.pressed.Clear();
        }

        // Unloads the scene: every object not kept with DontDestroyOnLoad.
        public static void Unload()
        {
            foreach (GameObject go in Objects.Where(o => o.transform.parent == null && !o.keep)) Kill(go);
        }

        private static void Each(string message)
        {
            var live = FindAll<MonoBehaviour>().Where(b => b.enabled && b.awake).ToList();
            foreach (MonoBehaviour b in live)
                if (!b.started && b) { b.started = true; Call(b, "Start"); }
            foreach (MonoBehaviour b in live)
                if (b && b.enabled && b.gameObject.activeInHierarchy) Call(b, message);
        }

        internal static void Call(Component c, string message)
        {
            var key = (c.GetType(), message);
            if (!methods.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = key.Item1; m == null && t != typeof(Component); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            try { m?.Invoke(c, null); }
            catch (TargetInvocationException e) { System.Console.WriteLine(e.InnerException); }
        }

        internal static void Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { System.Console.WriteLine(e); co.stack.Clear(); break; }
                if (!more) { co.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = top.Current;
                return;
            }
            coroutines.Remove(co);
        }

        internal static void Wake(Component c)
        {
            if (!c.awake) { c.awake = true; Call(c, "Awake"); }
            if (c is Behaviour b && b.enabled && c) Call(c, "OnEnable");
        }

        internal static void Propagate(GameObject go, bool on)
        {
            foreach (Component c in go.components.ToList())
                if (on) Wake(c);
                else if (c.awake && c is Behaviour b && b.enabled) Call(c, "OnDisable");
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.active) Propagate(child.gameObject, on);
        }

        internal static void Kill(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) Kill(child.gameObject);
                bool live = go.activeInHierarchy;
                foreach (Component c in go.components.ToList()) End(c, live);
                go.transform.parentT?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (o is Component c)
            {
                End(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        private static void End(Component c, bool live)
        {
            if (live && c.awake && c is Behaviour b && b.enabled) Call(c, "OnDisable");
            if (c.awake) Call(c, "OnDestroy");
            c.destroyed = true;
        }

        // Instantiate: a deep copy of the GameObject tree; references inside the tree point at the copies.
        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject src = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(src, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, c.GetType(), typeof(Component), map);
            copy.name = src.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            if (position.HasValue) { copy.transform.position = position.Value; copy.transform.rotation = rotation.Value; }
            if (copy.activeInHierarchy) Propagate(copy, true);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, active = src.active };
            map[src] = go;
            if (src.transform is RectTransform)
            {
                go.components.Clear();
                go.transform = new RectTransform { gameObject = go };
                go.components.Add(go.transform);
                CopyFields(src.transform, go.transform, typeof(RectTransform), typeof(Transform), map);
            }
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            map[src.transform] = go.transform;
            foreach (Component c in src.components.Where(c => !(c is Transform)))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = go;
                n.name = c.name;
                if (c is Behaviour b) ((Behaviour)n).enabled = b.enabled;
                go.components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CopyTree(child.gameObject, map);
                cc.transform.parentT = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        private static void CopyFields(object src, object dst, Type type, Type stop, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    {
                        object v = f.GetValue(src);
                        if (Copyable(v)) f.SetValue(dst, CopyValue(v, map));
                    }
        }

        private static bool Serializable(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && t.IsClass && t.Assembly != typeof(object).Assembly;

        private static bool Copyable(object v) =>
            v == null || v is Object || v is string || v.GetType().IsValueType || v is Array || v is IList || Serializable(v.GetType());

        private static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (map.TryGetValue(v, out object mapped)) return mapped;
            if (v is Object) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (v is IList list)
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in list) nl.Add(CopyValue(e, map));
                return nl;
            }
            object n = Activator.CreateInstance(v.GetType(), true);
            // The copy is recorded in map, so two fields that share one plain serializable
            // instance also share one copy, whereas Unity's serializer gives each field its own
            // copy.
            map[v] = n;
            CopyFields(v, n, v.GetType(), null, map);
            return n;
        }
    }
}
