// Stand-in for UnityEngine (Unity engine core): GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// GameObject keeps its components in a list whose first entry is the Transform. AddComponent
    /// first adds any RequireComponent types, then attaches the new component and wakes a
    /// MonoBehaviour at once if the object is running. The GetComponent lookups scan that list and
    /// walk the Transform tree.
    /// </summary>
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _comps = new List<Component>(4);
        internal Transform _t;
        internal bool _activeSelf = true, _activeInHierarchy = true; // the latter: every activeSelf up the chain
        internal bool _asset;    // part of a prefab asset: never gets lifecycle messages
        internal bool _running;  // cached Rt.Runs(this): its behaviours get messages
        internal SceneData _scene;
        internal string _tag = "Untagged";
        int _layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Transform()) { }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, Transform t)
        {
            _name = name ?? "";
            _scene = SceneRt.ForNew();
            _t = t; t._go = this; _comps.Add(t);
            _running = Rt.Runs(this);
        }

        public Transform transform => _t;
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeInHierarchy;
        public Scene scene => new Scene(_scene);
        /// <summary>
        /// Any int is stored here, whereas Unity accepts only layers 0 to 31 and logs an error for
        /// other values.
        /// </summary>
        public int layer { get => _layer; set => _layer = value; }
        /// <summary>
        /// Any string is stored here and null becomes "Untagged", whereas Unity rejects a tag that
        /// is not defined in its tag list with an error.
        /// </summary>
        public string tag { get => _tag; set => _tag = value ?? "Untagged"; }
        public bool CompareTag(string tag) => _tag == tag;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Rt.Reconcile(this);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Cylinder, Plane and Quad all get a MeshCollider here, whereas Unity gives its
            // cylinder primitive a CapsuleCollider; each part is added only if a type of that name
            // exists in this assembly.
            string col = type switch
            {
                PrimitiveType.Sphere => "SphereCollider", PrimitiveType.Cube => "BoxCollider",
                PrimitiveType.Capsule => "CapsuleCollider", _ => "MeshCollider"
            };
            foreach (var n in new[] { "MeshFilter", "MeshRenderer", col })
            {
                var t = typeof(GameObject).Assembly.GetType("UnityEngine." + n);
                if (t != null) go.AddComponent(t);
            }
            return go;
        }

        // Components
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return _t;
            if (componentType == typeof(RectTransform)) return EnsureRectTransform();
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && !rt.IsAbstract && GetComponent(rt) == null) AddComponent(rt);
            var c = (Component)Cloner.New(componentType);
            Cloner.FillNulls(c, 0);
            c.Attach(this);
            if (_running && c is MonoBehaviour b) Rt.Wake(b);
            return c;
        }

        /// <summary>Turns the plain Transform into a RectTransform (as adding a UI component does).</summary>
        internal RectTransform EnsureRectTransform()
        {
            if (_t is RectTransform r) return r;
            r = new RectTransform { _go = this, _lp = _t._lp, _lr = _t._lr, _ls = _t._ls, _parent = _t._parent };
            if (r._parent != null) r._parent._children[r._parent._children.IndexOf(_t)] = r;
            foreach (var c in _t._children) { c._parent = r; r._children.Add(c); }
            _t._children.Clear(); _t._parent = null; _t._destroyed = true;
            _comps[0] = r; _t = r;
            return r;
        }

        public T GetComponent<T>()
        {
            var l = _comps;
            for (int i = 0; i < l.Count; i++) if (l[i] is T t) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            var l = _comps;
            for (int i = 0; i < l.Count; i++) if (type.IsInstanceOfType(l[i])) return l[i];
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>()
        {
            var r = new List<T>();
            foreach (var c in _comps) if (c is T t) r.Add(t);
            return r.ToArray();
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !_activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var ch in _t._children)
            {
                var r = ch._go.GetComponentInChildren<T>(includeInactive);
                if (r != null) return r;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var r = new List<T>();
            GetComponentsInChildren(includeInactive, r);
            return r.ToArray();
        }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            if (!includeInactive && !_activeInHierarchy) return;
            foreach (var c in _comps) if (c is T t) result.Add(t);
            foreach (var ch in _t._children) ch._go.GetComponentsInChildren(includeInactive, result);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        /// <summary>
        /// includeInactive is ignored, so inactive parents are searched too; in Unity, with false,
        /// components on inactive objects are skipped.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = _t; t != null; t = t._parent)
            {
                var r = t._go.GetComponent<T>();
                if (r != null) return r;
            }
            return default;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _go;

        public Transform transform => _go?._t;
        public GameObject gameObject => _go;
        public string tag { get => _go.tag; set => _go.tag = value; }
        public bool CompareTag(string tag) => _go.CompareTag(tag);
        internal override string GetName() => _go != null ? _go._name : _name;
        internal override void SetName(string v) { if (_go != null) _go._name = v ?? ""; else _name = v ?? ""; }

        internal void Attach(GameObject go)
        {
            _go = go;
            go._comps.Add(this);
            if (this is MonoBehaviour b) Rt.Register(b);
        }

        public T GetComponent<T>() => _go.GetComponent<T>();
        public Component GetComponent(Type type) => _go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => _go.TryGetComponent(out component);
        public T[] GetComponents<T>() => _go.GetComponents<T>();
        public T GetComponentInChildren<T>() => _go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => _go.GetComponentsInChildren(includeInactive, result);
        public T GetComponentInParent<T>() => _go.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => _go.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool _enabled = true; // copied by Instantiate explicitly

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour b && _go != null)
                {
                    if (value) Rt.Wake(b); else Rt.Sleep(b);
                }
            }
        }
        public bool isActiveAndEnabled => _enabled && _go != null && _go._activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly Msgs _msgs;
        [NonSerialized] internal bool _awoken, _live, _started; // _live: between OnEnable and OnDisable
        [NonSerialized] internal List<Coroutine> _routines;

        public MonoBehaviour() { _msgs = Msgs.Of(GetType()); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (_go == null || !_go._activeInHierarchy || _go._asset || _destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Co.Start(this, routine);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Co.Stop(routine); }
        public void StopCoroutine(IEnumerator routine)
        {
            if (_routines == null || routine == null) return;
            foreach (var c in _routines.ToArray()) if (c.stack.Count > 0 && c.stack[0] == routine) Co.Stop(c);
        }
        public void StopAllCoroutines() => Co.StopAll(this);

        public void Invoke(string methodName, float time) => Co.Invoke(this, methodName, time);
        public void CancelInvoke() => Co.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Co.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => Co.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
