// Stand-in for UnityEngine (Unity engine core): lifecycle messages, object registry, destroy queue.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The lifecycle messages a MonoBehaviour (or ScriptableObject) type declares, found through
    /// the whole base-class chain (private base methods too); the most derived declaration wins and
    /// virtual ones are called virtually.</summary>
    internal sealed class Msgs
    {
        /// <summary>
        /// Msgs finds each lifecycle method once per type and caches an open delegate for it. Rt
        /// tracks every object and keeps the Update, LateUpdate, FixedUpdate and pending-Start
        /// lists. Wake and Sleep move a behaviour in and out of its live state, and Reconcile runs
        /// them when activity changes. Destroys are queued and carried out at end of frame, and
        /// Compact then drops destroyed entries from the lists.
        /// </summary>
        internal const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, LateUpdate = 4, FixedUpdate = 5, OnDisable = 6, OnDestroy = 7;
        static readonly string[] Names = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "FixedUpdate", "OnDisable", "OnDestroy" };
        static readonly Dictionary<Type, Msgs> Cache = new Dictionary<Type, Msgs>();
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal readonly Action<object>[] M = new Action<object>[8];
        internal Func<object, IEnumerator> StartRoutine; // IEnumerator Start()

        internal static Msgs Of(Type t)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue(t, out var m)) return m;
                m = new Msgs();
                for (int i = 0; i < Names.Length; i++)
                {
                    var mi = Find(t, Names[i], Type.EmptyTypes);
                    if (mi == null) continue;
                    if (i == Start && typeof(IEnumerator).IsAssignableFrom(mi.ReturnType))
                        m.StartRoutine = o => (IEnumerator)mi.Invoke(o, null);
                    else m.M[i] = Open(mi);
                }
                return Cache[t] = m;
            }
        }

        static bool IsEngineBase(Type c) => c == null || c == typeof(MonoBehaviour) || c == typeof(Behaviour) ||
            c == typeof(Component) || c == typeof(Object) || c == typeof(ScriptableObject) || c == typeof(object);

        internal static MethodInfo Find(Type t, string name, Type[] args)
        {
            for (var c = t; !IsEngineBase(c); c = c.BaseType)
            {
                var mi = c.GetMethod(name, All, null, args, null);
                if (mi != null && !mi.IsGenericMethodDefinition) return mi;
            }
            return null;
        }

        /// <summary>Any instance method by name through the base chain (SendMessage, Invoke).</summary>
        internal static MethodInfo FindByName(Type t, string name, Type argType)
        {
            MethodInfo none = null;
            for (var c = t; !IsEngineBase(c); c = c.BaseType)
                foreach (var mi in c.GetMethods(All))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    var ps = mi.GetParameters();
                    if (ps.Length == 0) none ??= mi;
                    else if (ps.Length == 1 && (argType == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsAssignableFrom(argType)))
                        return mi;
                }
            return none;
        }

        static Action<object> Open(MethodInfo mi)
        {
            if (mi.ReturnType != typeof(void)) return o => mi.Invoke(o, null);
            return (Action<object>)typeof(Msgs).GetMethod(nameof(OpenT), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(mi.DeclaringType).Invoke(null, new object[] { mi });
        }
        static Action<object> OpenT<D>(MethodInfo mi) where D : class
        {
            var a = (Action<D>)mi.CreateDelegate(typeof(Action<D>));
            return o => a((D)o);
        }
    }

    /// <summary>Engine-wide object state: registry, lifecycle transitions, the per-frame message lists, destroys.</summary>
    internal static class Rt
    {
        internal static int NextId;
        internal static readonly List<Object> Tracked = new List<Object>();  // GameObjects, Components, ScriptableObjects
        internal static readonly List<MonoBehaviour> Updates = new List<MonoBehaviour>(), LateUpdates = new List<MonoBehaviour>(),
            FixedUpdates = new List<MonoBehaviour>(), PendingStart = new List<MonoBehaviour>();
        static readonly List<(Object obj, double due)> Delayed = new List<(Object, double)>();
        static readonly List<Object> DestroyQueue = new List<Object>();
        static bool anyDestroyed;

        internal static void Reset()
        {
            foreach (var o in Tracked)   // an earlier start's scene objects are gone (Unity null), as in a new player; assets stay
                if ((o as GameObject ?? (o as Component)?._go) is GameObject g && !g._asset) o._destroyed = true;
            NextId = 0; Tracked.Clear(); Updates.Clear(); LateUpdates.Clear(); FixedUpdates.Clear(); PendingStart.Clear();
            Delayed.Clear(); DestroyQueue.Clear(); anyDestroyed = false;
        }

        internal static void Call(Action<object> a, object target)
        {
            if (a == null) return;
            try { a(target); }
            catch (Exception e) { StandIn.Engine.Report(e); }
        }

        /// <summary>Do the object's behaviours get messages? Active, not a prefab asset, not in a scene still being built.</summary>
        internal static bool Runs(GameObject go) => go._activeInHierarchy && !go._asset && !(go._scene != null && go._scene.building);

        internal static void Register(MonoBehaviour b)
        {
            var m = b._msgs.M;
            if (m[Msgs.Update] != null) Updates.Add(b);
            if (m[Msgs.LateUpdate] != null) LateUpdates.Add(b);
            if (m[Msgs.FixedUpdate] != null) FixedUpdates.Add(b);
        }

        /// <summary>Awake once, then OnEnable if enabled; only while the object runs.</summary>
        internal static void Wake(MonoBehaviour b)
        {
            if (b._destroyed || b._go == null || !b._go._running) return;
            if (!b._awoken)
            {
                b._awoken = true;
                Call(b._msgs.M[Msgs.Awake], b);
                if (b._destroyed || !b._go._running) return;
            }
            if (b._enabled && !b._live)
            {
                b._live = true;
                if (!b._started) PendingStart.Add(b);
                Call(b._msgs.M[Msgs.OnEnable], b);
            }
        }

        internal static void Sleep(MonoBehaviour b)
        {
            if (!b._live) return;
            b._live = false;
            Call(b._msgs.M[Msgs.OnDisable], b);
        }

        internal static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            var ch = go._t._children;
            for (int i = 0; i < ch.Count; i++) Collect(ch[i]._go, into);
        }

        internal static void SetSceneAndAsset(GameObject root, SceneData scene, bool asset)
        {
            var l = new List<GameObject>(); Collect(root, l);
            foreach (var g in l) { g._scene = scene; g._asset = asset; }
        }

        /// <summary>Recomputes activeInHierarchy under <paramref name="root"/> and sends Awake/OnEnable or
        /// OnDisable (stopping coroutines) to every object whose running state changed.</summary>
        internal static void Reconcile(GameObject root)
        {
            var l = new List<GameObject>(); Collect(root, l);
            foreach (var g in l)
            {
                var p = g._t._parent;
                g._activeInHierarchy = g._activeSelf && (p == null || p._go._activeInHierarchy);
            }
            foreach (var g in l)
            {
                bool run = Runs(g);
                if (run == g._running || g._destroyed) continue;
                g._running = run;
                var cs = g._comps;
                for (int i = 0; i < cs.Count; i++)
                {
                    if (!(cs[i] is MonoBehaviour b)) continue;
                    if (run) Wake(b);
                    else { Sleep(b); Co.StopAll(b); }
                    if (g._running != run) break; // a message changed it again; that call handled the rest
                }
            }
        }

        /// <summary>The Awake/OnEnable pass after a scene's builder returned, in creation order.</summary>
        internal static void WakeScene(SceneData s)
        {
            for (int i = 0; i < Tracked.Count; i++)
                if (Tracked[i] is GameObject g && g._scene == s && !g._destroyed) g._running = Runs(g);
            for (int i = 0; i < Tracked.Count; i++)
                if (Tracked[i] is MonoBehaviour b && b._go != null && b._go._scene == s) Wake(b);
        }

        internal static void AwakeAsset(ScriptableObject so)
        {
            var m = Msgs.Of(so.GetType()).M;
            Call(m[Msgs.Awake], so);
            Call(m[Msgs.OnEnable], so);
        }

        // ---- per-frame message phases ----

        internal static void StartPass()
        {
            var l = PendingStart;
            for (int i = 0; i < l.Count; i++) // grows when a Start creates objects: those start too
            {
                var b = l[i];
                if (b._started || !b._live || b._destroyed) continue;
                b._started = true;
                if (b._msgs.StartRoutine != null)
                {
                    IEnumerator e = null;
                    try { e = b._msgs.StartRoutine(b); }
                    catch (Exception ex) { StandIn.Engine.Report(ex); }
                    if (e != null) b.StartCoroutine(e);
                }
                else Call(b._msgs.M[Msgs.Start], b);
            }
            l.Clear();
        }

        internal static void Run(List<MonoBehaviour> l, int msg)
        {
            int n = l.Count;
            for (int i = 0; i < n; i++)
            {
                var b = l[i];
                if (b._live && b._started) Call(b._msgs.M[msg], b);
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object o, float t)
        {
            if (t > 0f) { Delayed.Add((o, Time._time + t)); return; }
            if (o._destroyQueued) return;
            o._destroyQueued = true;
            DestroyQueue.Add(o);
        }

        internal static void EndOfFrameDestroys()
        {
            for (int i = 0; i < Delayed.Count; i++)
                if (Delayed[i].due <= Time._time + 1e-9) { QueueDestroy(Delayed[i].obj, 0f); Delayed.RemoveAt(i--); }
            for (int i = 0; i < DestroyQueue.Count; i++) DestroyNow(DestroyQueue[i]); // OnDestroy may queue more
            DestroyQueue.Clear();
        }

        internal static void DestroyNow(Object o)
        {
            if (Object.Dead(o)) return;
            var go = o as GameObject ?? (o as Component)?._go;
            if (go != null && go._asset) { Debug.LogError("Destroying assets is not permitted: " + o.name); return; }
            switch (o)
            {
                case GameObject g: DestroyObject(g); break;
                case Transform _: Debug.LogError("Can't destroy Transform component of '" + o.name + "'."); break;
                case Component c:
                    if (c is MonoBehaviour b) { Sleep(b); Co.StopAll(b); if (b._awoken) Call(b._msgs.M[Msgs.OnDestroy], b); }
                    c._go?._comps.Remove(c);
                    c._destroyed = true; anyDestroyed = true;
                    break;
                case ScriptableObject so:
                    var m = Msgs.Of(so.GetType()).M;
                    Call(m[Msgs.OnDisable], so); Call(m[Msgs.OnDestroy], so);
                    so._destroyed = true; anyDestroyed = true;
                    break;
                default: o._destroyed = true; break;
            }
        }

        static void DestroyObject(GameObject root)
        {
            var l = new List<GameObject>(); Collect(root, l);
            foreach (var g in l)
            {
                g._running = false;
                foreach (var c in g._comps.ToArray()) if (c is MonoBehaviour b) { Sleep(b); Co.StopAll(b); }
            }
            foreach (var g in l)
                foreach (var c in g._comps.ToArray())
                    if (c is MonoBehaviour b && b._awoken && !b._destroyed) Call(b._msgs.M[Msgs.OnDestroy], b);
            root._t._parent?._children.Remove(root._t);
            root._t._parent = null;
            foreach (var g in l)
            {
                g._destroyed = true;
                foreach (var c in g._comps) c._destroyed = true;
            }
            anyDestroyed = true;
        }

        /// <summary>Drops destroyed entries from the registry lists (end of frame).</summary>
        internal static void Compact()
        {
            if (!anyDestroyed) return;
            anyDestroyed = false;
            Tracked.RemoveAll(o => o._destroyed);
            Updates.RemoveAll(o => o._destroyed);
            LateUpdates.RemoveAll(o => o._destroyed);
            FixedUpdates.RemoveAll(o => o._destroyed);
        }
    }
}
