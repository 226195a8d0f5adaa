// Stand-in for Unity engine: GameObject, Component, Behaviour, MonoBehaviour (life cycle) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal Transform _transform;
        internal readonly List<Component> _components = new();
        internal bool _activeSelf = true;
        internal bool _keep;
        /// <summary>
        /// This stub keeps layer as a plain field that takes any int; Unity's layer property only
        /// accepts 0 to 31 and logs an error for other values.
        /// </summary>
        public int layer;

        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (var t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            _name = name;
            _transform = (Transform)Create(rect ? typeof(RectTransform) : typeof(Transform));
        }

        public Transform transform { get { Live(); return _transform; } }
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (_transform._parent is null || _transform._parent._go.activeInHierarchy);

        public void SetActive(bool value)
        {
            Live();
            if (_activeSelf == value) return;
            _activeSelf = value;
            Refresh(this);
        }

        // Brings every MonoBehaviour below root in line with its activation (Awake, OnEnable, OnDisable).
        internal static void Refresh(GameObject root)
        {
            if (root._dead) return;
            foreach (var c in root._components.ToArray()) if (c is MonoBehaviour mb) mb.Sync();
            foreach (var child in root._transform._children.ToArray()) Refresh(child._go);
        }

        internal void Collect(List<GameObject> into)
        {
            into.Add(this);
            foreach (var child in _transform._children) child._go.Collect(into);
        }

        // A component with no life cycle run yet.
        [ThreadStatic] internal static GameObject _constructing;
        internal Component Create(Type t)
        {
            var prev = _constructing;
            _constructing = this;
            try { return (Component)Activator.CreateInstance(t, true); }
            catch (TargetInvocationException e) when (e.InnerException != null) { throw e.InnerException; }
            finally { _constructing = prev; }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Live();
            if (type == typeof(RectTransform)) { EnsureRectTransform(); return _transform; }
            if (type == typeof(Transform) || type.IsAbstract) return null;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in rc.Types)
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = Create(type);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Sync();
            return c;
        }

        // Unity swaps the Transform for a RectTransform when a UI component needs one.
        private void EnsureRectTransform()
        {
            if (_transform is RectTransform) return;
            var old = _transform;
            var rt = (RectTransform)Create(typeof(RectTransform));
            _components.Remove(rt);
            _components[0] = rt;
            rt._localPosition = old._localPosition;
            rt._localRotation = old._localRotation;
            rt._localScale = old._localScale;
            rt._parent = old._parent;
            if (old._parent is not null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            foreach (var child in old._children) { child._parent = rt; rt._children.Add(child); }
            rt.localPosition = old._localPosition;
            _transform = rt;
            old.MarkDead();
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        /// <summary>
        /// This stub always collects the components on the object it is called on, even when that
        /// object is inactive, and it skips children by activeSelf alone; Unity's default search
        /// returns components only from GameObjects that are active in the hierarchy.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            void Walk(GameObject g)
            {
                r.AddRange(g._components.OfType<T>());
                foreach (var child in g._transform._children)
                    if (includeInactive || child._go._activeSelf) Walk(child._go);
            }
            Walk(this);
            return r.ToArray();
        }

        // Active objects only; "a/b/c" matches a c under b under a, and a leading "/" anchors a at the root.
        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            bool rooted = parts.Length > 1 && parts[0].Length == 0;
            parts = parts.Where(p => p.Length > 0).ToArray();
            if (parts.Length == 0) return null;
            foreach (var g in All<GameObject>())
            {
                if (g._name != parts[^1] || !g.activeInHierarchy) continue;
                var t = g._transform;
                int i = parts.Length - 1;
                while (i > 0 && t._parent is not null && t._parent._go._name == parts[i - 1]) { t = t._parent; i--; }
                if (i == 0 && (!rooted || t._parent is null)) return g;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal readonly GameObject _go;

        public Component()
        {
            _go = GameObject._constructing ?? throw new InvalidOperationException($"{GetType().Name}: components are created only through AddComponent.");
            GameObject._constructing = null;
            _go._components.Add(this);
        }

        public GameObject gameObject { get { Live(); return _go; } }
        public Transform transform { get { Live(); return _go._transform; } }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Unlike Unity's Behaviour, which has a public enabled property, this stub keeps the flag
        /// internal, so outside code cannot disable a component and isActiveAndEnabled follows
        /// activation alone.
        /// </summary>
        internal bool _enabled = true;
        public bool isActiveAndEnabled => _enabled && _go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> _behaviours = new();
        internal bool _awoken, _running, _started;
        internal readonly List<Coroutine> _routines = new();

        internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy }
        private static readonly Dictionary<Type, MethodInfo[]> _messages = new();

        public MonoBehaviour() => _behaviours.Add(this);

        private static MethodInfo[] Messages(Type type)
        {
            lock (_messages)
            {
                if (_messages.TryGetValue(type, out var found)) return found;
                var names = Enum.GetNames(typeof(Msg));
                var r = new MethodInfo[names.Length];
                for (int i = 0; i < names.Length; i++)
                    for (var t = type; r[i] == null && t != typeof(MonoBehaviour); t = t.BaseType)
                        r[i] = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                return _messages[type] = r;
            }
        }

        internal bool Has(Msg m) => Messages(GetType())[(int)m] != null;

        internal object Call(Msg m)
        {
            var mi = Messages(GetType())[(int)m];
            if (mi == null) return null;
            try { return mi.Invoke(this, null); }
            catch (TargetInvocationException e) { StandIns.Engine.Report(e.InnerException ?? e, this); return null; }
        }

        internal void Sync()
        {
            if (_dead) return;
            if (_go.activeInHierarchy && !_awoken)
            {
                _awoken = true;
                Call(Msg.Awake);
                if (_dead) return;
            }
            bool active = _go.activeInHierarchy, run = active && _enabled;
            if (run != _running)
            {
                _running = run;
                Call(run ? Msg.OnEnable : Msg.OnDisable);
            }
            if (!active) StopAllCoroutines();
        }

        // Before destruction: OnDisable (first pass), then OnDestroy for objects that were ever awake (second pass).
        internal void Shutdown(bool destroy)
        {
            if (!destroy)
            {
                if (_running) { _running = false; Call(Msg.OnDisable); }
                StopAllCoroutines();
            }
            else if (_awoken)
            {
                _awoken = false;
                Call(Msg.OnDestroy);
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Live();
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!_go.activeInHierarchy)
            {
                StandIns.Engine.Report(new InvalidOperationException($"Coroutine couldn't be started because the the game object '{_go._name}' is inactive!"), this);
                return null;
            }
            var c = new Coroutine(this, routine);
            _routines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine._done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in _routines) c._done = true;
            _routines.Clear();
        }
    }

    public class YieldInstruction { }

    // Resumes after Update: on the next frame for `yield return null`, or once a yielded Coroutine has finished.
    public sealed class Coroutine : YieldInstruction
    {
        private readonly IEnumerator _routine;
        internal bool _done;
        private int _frame;
        private Coroutine _waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { Owner = owner; _routine = routine; }

        internal MonoBehaviour Owner { get; }
        internal bool Ready => !_done && Time.frameCount >= _frame && (_waitFor == null || _waitFor._done);

        internal void Step()
        {
            _waitFor = null;
            bool more;
            try { more = _routine.MoveNext(); }
            catch (Exception e) { StandIns.Engine.Report(e, Owner); _done = true; return; }
            if (_done) return;
            if (!more) _done = true;
            else if (_routine.Current is Coroutine c) _waitFor = c;
            else _frame = Time.frameCount + 1;
        }
    }
}
