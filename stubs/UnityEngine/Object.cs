// Stand-in for Unity engine: Object (registry, destruction, Instantiate, Find*), ScriptableObject, Resources and their enums.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type[] Types;
        public RequireComponent(params Type[] types) => Types = types;
    }

    public class Object
    {
        // Every live object, in creation order; destroyed ones are dropped. Locked: the plug-in reads it off the main thread.
        private static readonly List<Object> _all = new();
        private static readonly object _lock = new();
        private static int _nextId, _deadCount;
        private static readonly List<Object> _pending = new();

        internal string _name = "";
        internal bool _dead;
        private int _id;

        public Object() => Register();

        private void Register()
        {
            lock (_lock) { _id = ++_nextId; _all.Add(this); }
        }

        public string name
        {
            get { Live(); return this is Component c ? c._go._name : _name; }
            set { Live(); if (this is Component c) c._go._name = value; else _name = value; }
        }

        internal void Live()
        {
            if (_dead) throw new MissingReferenceException($"The object of type '{GetType().Name}' has been destroyed but you are still trying to access it.");
        }

        public static implicit operator bool(Object o) => o is not null && !o._dead;

        public static bool operator ==(Object a, Object b)
        {
            if (a is null) return b is null || b._dead;
            if (b is null) return a._dead;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object ob ? this == ob : o is null && _dead;
        public override int GetHashCode() => _id;
        public override string ToString() => $"{(this is Component c ? c._go?._name : _name)} ({GetType().FullName})";

        // Live objects of a type, in creation order (a snapshot, safe to modify the world while iterating).
        internal static List<T> All<T>() where T : class
        {
            lock (_lock)
            {
                var r = new List<T>();
                foreach (var o in _all) if (!o._dead && o is T t) r.Add(t);
                return r;
            }
        }

        internal void MarkDead()
        {
            if (_dead) return;
            _dead = true;
            lock (_lock)
            {
                if (++_deadCount > 1024 && _deadCount > _all.Count / 2) { _all.RemoveAll(o => o._dead); _deadCount = 0; }
            }
        }

        // ---- destruction ----

        public static void Destroy(Object obj)
        {
            if (!obj) return;
            lock (_pending) if (!_pending.Contains(obj)) _pending.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj) Kill(obj);
        }

        // Keeps a root object through scene loads; the game stand-in's scene entry destroys every other root.
        public static void DontDestroyOnLoad(Object target)
        {
            // A Component target is ignored here, while Unity applies the call to that component's
            // GameObject. No check is made that the GameObject is a root, which Unity requires.
            if (target is GameObject g) g._keep = true;
        }

        internal static void DestroyPending()
        {
            while (true)
            {
                Object[] batch;
                lock (_pending) { batch = _pending.ToArray(); _pending.Clear(); }
                if (batch.Length == 0) return;
                foreach (var o in batch) if (o) Kill(o);
            }
        }

        internal static void Kill(Object o)
        {
            switch (o)
            {
                case GameObject g:
                    var gos = new List<GameObject>();
                    g.Collect(gos);
                    foreach (var go in gos)
                        foreach (var mb in go._components.OfType<MonoBehaviour>().ToArray()) mb.Shutdown(false);
                    foreach (var go in gos)
                        foreach (var mb in go._components.OfType<MonoBehaviour>().ToArray()) mb.Shutdown(true);
                    g._transform.Detach();
                    foreach (var go in gos)
                    {
                        foreach (var c in go._components) c.MarkDead();
                        go.MarkDead();
                    }
                    break;
                case Transform:
                    break; // Unity refuses to destroy a Transform on its own.
                case Component c:
                    if (c is MonoBehaviour m) { m.Shutdown(false); m.Shutdown(true); }
                    c._go._components.Remove(c);
                    c.MarkDead();
                    break;
                default:
                    o.MarkDead();
                    break;
            }
        }

        // Destroys everything (OnDisable/OnDestroy run) and empties the registry.
        internal static void ResetAll()
        {
            foreach (var g in All<GameObject>()) if (g && g._transform._parent == null) StandIns.Engine.Guard(() => Kill(g), g);
            try { DestroyPending(); } catch (Exception e) { StandIns.Engine.Report(e, null); }
            lock (_lock)
            {
                foreach (var o in _all) o._dead = true;
                _all.Clear();
                _deadCount = 0;
            }
            lock (_pending) _pending.Clear();
        }

        // ---- finding ----

        private static bool InScene(Object o, FindObjectsInactive inactive) =>
            inactive == FindObjectsInactive.Include || o switch
            {
                GameObject g => g.activeInHierarchy,
                Component c => c._go.activeInHierarchy,
                _ => true
            };

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        /// <summary>
        /// The sortMode argument is ignored, so results always come in creation order. Unity sorts
        /// them by instance ID when InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            All<T>().Where(o => InScene(o, findObjectsInactive)).ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object =>
            All<T>().FirstOrDefault(o => InScene(o, findObjectsInactive));
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindFirstObjectByType<T>(findObjectsInactive);

        // ---- Instantiate: a deep copy of a GameObject's hierarchy, references inside it remapped to the copies ----

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, false, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, false, (position, rotation));

        private static T Clone<T>(T original, Transform parent, bool stays, (Vector3 pos, Quaternion rot)? at) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?._go;
            if (srcGo == null)
            {
                // A non-GameObject original is copied with MemberwiseClone, so its reference-typed
                // fields such as lists are shared with the original. Unity's Instantiate copies
                // the serialized data into new values.
                var copy = (Object)original.MemberwiseClone();
                copy.Register();
                copy._name = original._name + "(Clone)";
                return (T)copy;
            }

            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component src, Component dst)>();
            var root = CloneTree(srcGo, map, pairs);
            root._name = srcGo._name + "(Clone)";
            foreach (var (s, d) in pairs) CopyFields(s, d, map);

            Transform st = srcGo._transform, rt = root._transform;
            rt._localScale = st._localScale;
            if (at is { } p)
            {
                rt.Attach(parent);
                rt.position = p.pos;
                rt.rotation = p.rot;
            }
            else if (parent == null || stays)
            {
                Vector3 wp = st.position; Quaternion wr = st.rotation; Vector3 ws = st.lossyScale;
                rt.Attach(parent);
                rt.position = wp;
                rt.rotation = wr;
                if (parent != null) rt._localScale = Transform.Divide(ws, parent.lossyScale);
            }
            else rt.Attach(parent);

            GameObject.Refresh(root);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src._name, src._transform is RectTransform);
            go._activeSelf = src._activeSelf;
            go.layer = src.layer;
            map[src] = go;
            map[src._transform] = go._transform;
            go._transform.CopyLocal(src._transform);
            foreach (var c in src._components)
            {
                if (c is Transform) continue;
                var d = go.Create(c.GetType());
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var child in src._transform._children)
            {
                var cg = CloneTree(child._go, map, pairs);
                cg._transform._parent = go._transform;
                go._transform._children.Add(cg._transform);
            }
            return go;
        }

        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst)._enabled = sb._enabled;
            foreach (var f in CopiedFields(src.GetType())) f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        // Fields below the engine's base classes, except [NonSerialized] ones.
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new();
        /// <summary>
        /// Unity's Instantiate copies only serialized fields (public ones, or those marked
        /// SerializeField, of serializable types). This stub copies every instance field not marked
        /// NonSerialized, private ones and those of any type included. Remap hands back any value
        /// that is not an Object, a one-dimensional array or a List&lt;&gt; unchanged, so a
        /// reference-typed one is shared with the original.
        /// </summary>
        private static FieldInfo[] CopiedFields(Type type)
        {
            if (_fields.TryGetValue(type, out var found)) return found;
            var r = new List<FieldInfo>();
            for (var t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                r.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsNotSerialized));
            return _fields[type] = r.ToArray();
        }

        private static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var n) ? n : o;
                case Array a:
                    var ac = (Array)a.Clone();
                    if (ac.Rank == 1) for (int i = 0; i < ac.Length; i++) ac.SetValue(Remap(ac.GetValue(i), map), i);
                    return ac;
                case IList l when l.GetType().IsGenericType && l.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var lc = (IList)Activator.CreateInstance(l.GetType());
                    foreach (var e in l) lc.Add(Remap(e, map));
                    return lc;
                default: return v;
            }
        }
    }

    public class ScriptableObject : Object { }

    public static class Resources
    {
        // Every loaded object of the type, inactive ones included.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.All<T>().ToArray();
    }
}
