// Stand-in for the engine's core API (UnityEngine): objects, game objects, components, transforms,
// behaviours with their Awake/Start/Update/OnDestroy messages, coroutines, Instantiate/Destroy,
// and the host hook EngineHost. Headless: nothing is drawn; the host drives the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's object model headlessly: game objects carry a transform and
    /// components, behaviours get their lifecycle messages, and EngineHost.RunFrame drives each
    /// frame through Start, Update, coroutines, LateUpdate, end-of-frame coroutines and then the
    /// destroys that have fallen due. Objects join the static Scene lists when they are built in
    /// the scene, or when EnterScene brings in a clone or a placeholder. Messages reach behaviours
    /// through Scene.Call, which looks up each method once per type and name and caches the
    /// compiled call. Objects marked as placeholders grow any child or component that is asked of
    /// them, which Unity never does.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class Object
    {
        static int s_nextId;
        internal string m_name = "";
        internal bool m_destroyed;
        // Handed to Destroy with no delay: it gets no more messages before it goes at the frame's end.
        internal bool m_dying;
        int m_id = ++s_nextId;

        public string name {
            get { return this is Component c ? (c.m_go != null ? c.m_go.m_name : null) : m_name; }
            set { if (this is Component c && c.m_go != null) c.m_go.m_name = value; else m_name = value; }
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !Alive(this); }
        public override int GetHashCode() { return m_id; }

        internal static bool Alive(Object o) { return (object)o != null && !o.m_destroyed; }
        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b) { bool la = Alive(a), lb = Alive(b); return la && lb ? ReferenceEquals(a, b) : la == lb; }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return Alive(o); }

        public static Object Instantiate(Object original) { return Scene.Clone(original, null, false); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (Alive(obj)) { obj.m_dying |= t <= 0; Scene.pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); } }
        public static void DestroyObject(Object obj) { Destroy(obj, 0f); }

        internal Object ShallowCopy() { var o = (Object)MemberwiseClone(); o.m_destroyed = o.m_dying = false; o.m_id = ++s_nextId; return o; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type t) { var o = (ScriptableObject)Activator.CreateInstance(t, true); o.m_name = ""; return o; }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_comps = new List<Component>();
        internal Transform m_tr;
        internal bool m_active = true, m_inScene, m_placeholder;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object", true, false) { }
        public GameObject(string name) : this(name, true, false) { }
        public GameObject(string name, params Type[] components) : this(name, true, Array.IndexOf(components, typeof(RectTransform)) >= 0) {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool inScene, bool rect) {
            m_name = name;
            m_tr = rect ? new RectTransform() : new Transform();
            m_tr.m_go = this;
            m_comps.Add(m_tr);
            m_inScene = inScene;
            if (inScene) Scene.roots.Add(this);
        }

        public Transform transform { get { return m_tr; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_active; } }
        public bool activeInHierarchy { get { return m_active && (m_tr.m_parent == null || m_tr.m_parent.m_go.activeInHierarchy); } }

        public void SetActive(bool value) {
            if (value == m_active) return;
            bool was = activeInHierarchy;
            m_active = value;
            if (was != activeInHierarchy) Scene.ActiveChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        // The game's own behaviours that its code adds itself: a placeholder never stands in for
        // one of these, so a test for one finds none, as on the real asset.
        static readonly HashSet<Type> s_madeByCode = new HashSet<Type>();

        public Component AddComponent(Type t) {
            if (t.Assembly != typeof(GameObject).Assembly) s_madeByCode.Add(t);
            return Add(t);
        }

        Component Add(Type t) {
            if (t == typeof(Transform)) return m_tr;
            if (t == typeof(RectTransform)) { if (!(m_tr is RectTransform)) Scene.MakeRect(this); return m_tr; }
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && Find(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(t, true);
            c.m_go = this;
            m_comps.Add(c);
            c.OnAdded();
            if (m_inScene && c is MonoBehaviour mb) {
                Scene.behaviours.Add(mb);
                if (activeInHierarchy) Scene.Awaken(mb);
            }
            return c;
        }

        internal Component Find(Type t) {
            foreach (var c in m_comps) if (!c.m_destroyed && t.IsInstanceOfType(c)) return c;
            return null;
        }

        // Inside a placeholder hierarchy a missing component is added, so lookups meet what they expect.
        internal Component FindOrStub(Type t) {
            var c = Find(t);
            if (c == null && m_placeholder && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !s_madeByCode.Contains(t)) c = Add(t);
            return c;
        }

        /// <summary>
        /// Unity returns null for a missing component; here, on a placeholder object, a concrete
        /// component type that the game's code never adds itself is created and returned instead.
        /// </summary>
        public T GetComponent<T>() { return (T)(object)FindOrStub(typeof(T)); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) {
            var c = Scene.FindInChildren(this, typeof(T), includeInactive);
            if (c == null && m_placeholder) c = FindOrStub(typeof(T));
            return (T)(object)c;
        }

        public T[] GetComponents<T>() {
            var l = new List<T>();
            foreach (var c in m_comps) if (!c.m_destroyed && c is T x) l.Add(x);
            return l.ToArray();
        }

        public static GameObject Find(string name) {
            bool rooted = name.StartsWith("/");
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            GameObject found = null;
            Scene.First(go => {
                if (go.m_name != parts[0] || (rooted && go.m_tr.m_parent != null)) return false;
                if (parts.Length == 1) { found = go; return true; }
                var t = go.m_tr.Find(parts[1]);
                if (t != null && t.m_go.activeInHierarchy) found = t.m_go;
                return found != null;
            });
            return found;
        }

        public static GameObject FindGameObjectWithTag(string tag) {
            // A tag that is not defined simply matches nothing and gives null in this stub, unlike
            // Unity, which throws a UnityException for a tag that is not defined.
            return Scene.First(go => go.tag == tag);
        }

        // Every primitive gets the quad's mesh: quads are the only ones the game makes.
        public static GameObject CreatePrimitive(PrimitiveType type) {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().mesh = Mesh.MakeQuad();
            go.AddComponent<MeshRenderer>();
            // Every primitive gets a MeshCollider here, whereas Unity gives a cube a BoxCollider,
            // a sphere a SphereCollider, and a capsule or cylinder a CapsuleCollider.
            go.AddComponent<MeshCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject m_go;

        public GameObject gameObject { get { return m_go; } }
        public Transform transform { get { return m_go == null ? null : m_go.m_tr; } }

        internal virtual void OnAdded() { }

        public T GetComponent<T>() { return m_go.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_go.GetComponentInChildren<T>(false); }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_enabled = true;

        public bool enabled {
            get { return m_enabled; }
            set {
                if (value == m_enabled) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && mb.m_awoken && m_go != null && m_go.activeInHierarchy)
                    Scene.Call(mb, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return m_enabled && m_go != null && m_go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Scene.StartCoroutine(this, routine); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float until;
        internal int steppedFrame = -1;
        internal bool done;
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_pos, m_scale = Vector3.one;
        internal Quaternion m_rot = Quaternion.identity;

        public Vector3 localPosition { get { return m_pos; } set { m_pos = value; } }
        public Vector3 localScale { get { return m_scale; } set { m_scale = value; } }
        public Quaternion localRotation { get { return m_rot; } set { m_rot = value; } }
        public Quaternion rotation { get { return m_parent == null ? m_rot : m_parent.rotation * m_rot; } }
        internal Vector3 lossyScale { get { return m_parent == null ? m_scale : Vector3.Scale(m_parent.lossyScale, m_scale); } }

        public Vector3 position {
            get { return m_parent == null ? m_pos : m_parent.TransformPoint(m_pos); }
            set { m_pos = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        internal Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

        internal Vector3 InverseTransformPoint(Vector3 p) {
            Vector3 s = lossyScale, v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public int childCount { get { return m_children.Count; } }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays) {
            if (p == m_parent) return;
            Vector3 world = position;
            bool wasActive = m_go.activeInHierarchy;
            Scene.Link(this, p);
            if (worldPositionStays) position = world;
            if (p != null && p.m_go.m_inScene && !m_go.m_inScene) Scene.EnterScene(m_go);
            else if (m_go.m_inScene && wasActive != m_go.activeInHierarchy) Scene.ActiveChanged(m_go, !wasActive);
        }

        public Transform GetChild(int index) {
            // A placeholder grows the children that the game's lookups ask for.
            while (m_go.m_placeholder && index >= m_children.Count && index >= 0) Scene.MakeChild(this, "Child" + m_children.Count);
            if (index < 0 || index >= m_children.Count) throw new UnityException("Transform child out of bounds");
            return m_children[index];
        }

        public Transform Find(string path) {
            Transform cur = this;
            foreach (var part in path.Split('/')) {
                Transform next = null;
                foreach (var c in cur.m_children) if (c.m_go.m_name == part) { next = c; break; }
                // Unity returns null when a named child is missing; under a placeholder, each
                // missing step of the path is made as a new placeholder child instead, so a lookup
                // that starts on a placeholder never gives null.
                if (next == null && cur.m_go.m_placeholder) next = Scene.MakeChild(cur, part);
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        public Transform FindChild(string path) { return Find(path); }

        public void SetSiblingIndex(int index) {
            // Unity also reorders root objects among the scene's roots; here a root transform
            // keeps its place and the call does nothing.
            if (m_parent == null) return;
            var l = m_parent.m_children;
            l.Remove(this);
            l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public IEnumerator GetEnumerator() {
            for (int i = 0; i < m_children.Count; i++) yield return m_children[i];
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    /// <summary>
    /// The scene: roots, live behaviours, coroutines and pending destroys, run frame by frame by
    /// EngineHost.
    /// </summary>
    internal static class Scene
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<Type, Dictionary<string, Func<MonoBehaviour, object>>> s_methods = new Dictionary<Type, Dictionary<string, Func<MonoBehaviour, object>>>();

        // The first object, depth first from the roots in order, that matches; inactive subtrees
        // are skipped unless asked for.
        internal static GameObject First(Predicate<GameObject> match) {
            for (int i = 0; i < roots.Count; i++) { var g = First(roots[i], match, true); if (g != null) return g; }
            return null;
        }

        static GameObject First(GameObject go, Predicate<GameObject> match, bool activeOnly) {
            if (!Object.Alive(go) || (activeOnly && !go.m_active)) return null;
            if (match(go)) return go;
            var ch = go.m_tr.m_children;
            for (int i = 0; i < ch.Count; i++) { var g = First(ch[i].m_go, match, activeOnly); if (g != null) return g; }
            return null;
        }

        static void Collect(GameObject go, List<GameObject> all) {
            all.Add(go);
            foreach (var c in go.m_tr.m_children) Collect(c.m_go, all);
        }

        internal static Component FindInChildren(GameObject go, Type t, bool includeInactive) {
            if (!includeInactive && !go.activeInHierarchy) return null;
            Component found = null;
            First(go, g => (found = g.Find(t)) != null, !includeInactive);
            return found;
        }

        // Raw re-link in the hierarchy, without lifecycle messages.
        internal static void Link(Transform t, Transform p) {
            if (t.m_parent != null) t.m_parent.m_children.Remove(t); else roots.Remove(t.m_go);
            t.m_parent = p;
            if (p != null) p.m_children.Add(t); else if (t.m_go.m_inScene) roots.Add(t.m_go);
        }

        internal static Transform MakeChild(Transform parent, string name) {
            var go = new GameObject(name, false, true) { m_placeholder = true };
            Link(go.m_tr, parent);
            go.m_inScene = parent.m_go.m_inScene;
            return go.m_tr;
        }

        internal static void MakeRect(GameObject go) {
            Transform old = go.m_tr;
            var rt = new RectTransform { m_go = go, m_parent = old.m_parent, m_pos = old.m_pos, m_scale = old.m_scale, m_rot = old.m_rot };
            rt.m_children.AddRange(old.m_children);
            foreach (var c in rt.m_children) c.m_parent = rt;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
            go.m_comps[go.m_comps.IndexOf(old)] = rt;
            go.m_tr = rt;
            old.m_destroyed = true;
        }

        // The message as a compiled call, or null when the behaviour's class declares none.
        static Func<MonoBehaviour, object> Method(Type type, string name) {
            if (!s_methods.TryGetValue(type, out var d)) s_methods[type] = d = new Dictionary<string, Func<MonoBehaviour, object>>();
            if (d.TryGetValue(name, out var f)) return f;
            MethodInfo m = null;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m != null) {
                var p = Expression.Parameter(typeof(MonoBehaviour));
                Expression call = Expression.Call(Expression.Convert(p, m.DeclaringType), m);
                call = m.ReturnType == typeof(void) ? Expression.Block(call, Expression.Constant(null)) : Expression.Convert(call, typeof(object));
                f = Expression.Lambda<Func<MonoBehaviour, object>>(call, p).Compile();
            }
            return d[name] = f;
        }

        // Calls an engine message (Awake, Start, Update, ...) if the behaviour declares it; an
        // exception is logged and the frame goes on, as in the engine.
        internal static void Call(MonoBehaviour mb, string name) {
            var f = Method(mb.GetType(), name);
            if (f == null) return;
            try {
                if (f(mb) is IEnumerator e) StartCoroutine(mb, e);
            } catch (Exception ex) {
                Debug.LogException(ex);
            }
        }

        internal static void Awaken(MonoBehaviour mb) {
            if (mb.m_awoken) return;
            mb.m_awoken = true;
            Call(mb, "Awake");
            if (mb.m_enabled && !mb.m_destroyed && mb.m_go.activeInHierarchy) Call(mb, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool nowActive) {
            if (!go.m_inScene) return;
            foreach (var c in go.m_comps.ToArray()) {
                if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
                if (nowActive) { if (!mb.m_awoken) Awaken(mb); else if (mb.m_enabled) Call(mb, "OnEnable"); }
                else if (mb.m_awoken && mb.m_enabled) Call(mb, "OnDisable");
            }
            foreach (var t in go.m_tr.m_children.ToArray()) if (t.m_go.m_active) ActiveChanged(t.m_go, nowActive);
        }

        // Brings an object made outside the scene (a clone, a placeholder) into it.
        internal static void EnterScene(GameObject go) {
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all) {
                g.m_inScene = true;
                foreach (var c in g.m_comps) if (c is MonoBehaviour mb) behaviours.Add(mb);
            }
            if (go.m_tr.m_parent == null && !roots.Contains(go)) roots.Add(go);
            foreach (var g in all)
                if (g.activeInHierarchy) foreach (var c in g.m_comps.ToArray()) if (c is MonoBehaviour mb && !mb.m_destroyed) Awaken(mb);
        }

        internal static Object Clone(Object original, Transform parent, bool worldStays) {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.m_go;
            if (src == null) {
                var o = original.ShallowCopy();
                o.m_name = original.m_name + "(Clone)";
                return o;
            }
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(src, map);
            copy.m_name = src.m_name + "(Clone)";
            foreach (var p in map) if (p.Key is Component sc && !(sc is Transform)) CopyFields(sc, p.Value, typeof(Component), map, 0);
            if (parent != null) {
                Vector3 world = copy.m_tr.m_pos;
                Link(copy.m_tr, parent);
                if (worldStays) copy.m_tr.position = world;
            }
            if (parent == null || parent.m_go.m_inScene) EnterScene(copy);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map) {
            var dst = new GameObject(src.m_name, false, src.m_tr is RectTransform) {
                m_active = src.m_active, tag = src.tag, layer = src.layer, m_placeholder = src.m_placeholder
            };
            Transform st = src.m_tr, dt = dst.m_tr;
            dt.m_pos = st.m_pos; dt.m_scale = st.m_scale; dt.m_rot = st.m_rot;
            if (st is RectTransform sr) ((RectTransform)dt).CopyFrom(sr);
            map[src] = dst; map[st] = dt;
            foreach (var c in src.m_comps) {
                if (c is Transform || c.m_destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_go = dst;
                dst.m_comps.Add(n);
                map[c] = n;
            }
            foreach (var ch in st.m_children) Link(CloneTree(ch.m_go, map).m_tr, dt);
            return dst;
        }

        // Copies the serialized fields (public or [SerializeField]) as the engine does: references
        // into the cloned hierarchy point at the clones; lists, arrays and [Serializable] objects
        // are copied (ten levels deep at most); events start with no listeners.
        static void CopyFields(object from, object to, Type stop, Dictionary<Object, Object> map, int depth) {
            for (Type t = from.GetType(); t != stop && t != null; t = t.BaseType) {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (Serializable(f.FieldType)) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
                }
            }
        }

        static bool Serializable(Type t) {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth) {
            if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
            if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType());
            if (v is Array a) {
                var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return na;
            }
            if (v is IList l && v.GetType().IsGenericType) {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l) nl.Add(CopyValue(x, map, depth));
                return nl;
            }
            if (v != null && Serializable(v.GetType()) && v.GetType().IsClass && depth < 10 && v.GetType().GetConstructor(Type.EmptyTypes) != null) {
                var n = Activator.CreateInstance(v.GetType());
                CopyFields(v, n, typeof(object), map, depth + 1);
                return n;
            }
            return v;
        }

        internal static void DestroyNow(Object obj) {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go) {
                foreach (var t in go.m_tr.m_children.ToArray()) DestroyNow(t.m_go);
                bool active = go.activeInHierarchy;
                foreach (var c in go.m_comps.ToArray()) Finish(c, active);
                Link(go.m_tr, null);
                roots.Remove(go);
                go.m_destroyed = true;
            } else if (obj is Component c) {
                if (c is Transform) { DestroyNow(c.m_go); return; }
                Finish(c, c.m_go != null && c.m_go.activeInHierarchy);
                if (c.m_go != null) c.m_go.m_comps.Remove(c);
            } else {
                obj.m_destroyed = true;
            }
        }

        static void Finish(Component c, bool active) {
            if (c is MonoBehaviour mb && mb.m_awoken) {
                if (active && mb.m_enabled) Call(mb, "OnDisable");
                Call(mb, "OnDestroy");
            }
            c.m_destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.m_go != null && !owner.m_go.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        // Runs a coroutine until its next wait; nested enumerators run in place.
        static void Step(Coroutine co) {
            co.wait = null;
            co.steppedFrame = Time.frameCount;
            while (!co.done) {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); } catch (Exception ex) { Debug.LogException(ex); co.done = true; return; }
                if (!moved) { co.stack.Pop(); if (co.stack.Count == 0) co.done = true; continue; }
                object cur = top.Current;
                if (cur is IEnumerator e) { co.stack.Push(e); continue; }
                if (cur is Coroutine c && c.done) continue;
                co.wait = cur;
                if (cur is WaitForSeconds w) co.until = Time.time + w.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame) {
            if (co.done) return false;
            if (endOfFrame) return co.wait is WaitForEndOfFrame;
            if (co.wait is WaitForEndOfFrame || co.steppedFrame == Time.frameCount) return false;
            if (co.wait is WaitForSeconds) return Time.time >= co.until;
            if (co.wait is Coroutine c) return c.done;
            return true;
        }

        internal static void StepCoroutines(bool endOfFrame) {
            int n = coroutines.Count;
            for (int i = 0; i < n; i++) {
                var co = coroutines[i];
                var o = co.owner;
                if (!Object.Alive(o) || (o.m_go != null && !o.m_go.activeInHierarchy)) co.done = true;
                else if (Ready(co, endOfFrame)) Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // A behaviour on an object handed to Destroy, or under one: it gets no more Start, Update or
        // LateUpdate before it goes at the frame's end.
        static bool Dying(MonoBehaviour mb) {
            if (mb.m_dying) return true;
            for (var t = mb.m_go == null ? null : mb.m_go.m_tr; t != null; t = t.m_parent) if (t.m_go.m_dying) return true;
            return false;
        }

        internal static void RunFrame(float dt) {
            Time.Advance(dt);
            Input.Latch();
            int n = behaviours.Count;
            for (int i = 0; i < n; i++) {
                var mb = behaviours[i];
                if (!mb.m_destroyed && mb.m_awoken && !mb.m_started && mb.isActiveAndEnabled && !Dying(mb)) { mb.m_started = true; Call(mb, "Start"); }
            }
            n = behaviours.Count;
            for (int i = 0; i < n; i++) {
                var mb = behaviours[i];
                if (!mb.m_destroyed && mb.m_started && mb.isActiveAndEnabled && !Dying(mb)) Call(mb, "Update");
            }
            StepCoroutines(false);
            n = behaviours.Count;
            for (int i = 0; i < n; i++) {
                var mb = behaviours[i];
                if (!mb.m_destroyed && mb.m_started && mb.isActiveAndEnabled && !Dying(mb)) Call(mb, "LateUpdate");
            }
            StepCoroutines(true);
            var due = pendingDestroy.FindAll(p => p.Value <= Time.time);
            pendingDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due) DestroyNow(p.Key);
            behaviours.RemoveAll(b => b.m_destroyed);
            Input.EndFrame();
        }
    }

    /// <summary>
    /// The host's hook into the stand-in (not an engine API): the host program runs the frames,
    /// feeds the input and reads the scene.
    /// </summary>
    public static class EngineHost
    {
        public static void RunFrame(float deltaTime) { Scene.RunFrame(deltaTime); }
        public static void SetKey(KeyCode key, bool down) { Input.Set(key, down); }
        public static void SetMousePosition(float x, float y) { Input.mousePosition = new Vector3(x, y, 0); }
        public static void SetMouseButton(int button, bool down) { Input.Set(KeyCode.Mouse0 + button, down); }
        public static bool quitRequested { get { return Application.s_quit; } }
        public static List<GameObject> GetRootObjects() { return Scene.roots.FindAll(Object.Alive); }
    }
}
