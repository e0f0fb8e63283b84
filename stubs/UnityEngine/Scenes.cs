// Stand-in for UnityEngine.SceneManagement (Unity engine core): scenes built by the host's registered builders.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        bool _done;
        public bool isDone => _done;
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// Only stored: Process handles pending operations in request order, whereas Unity uses
        /// priority to order queued asynchronous operations.
        /// </summary>
        public int priority { get; set; }
        event Action<AsyncOperation> _completed;
        public event Action<AsyncOperation> completed
        {
            add { if (_done) value?.Invoke(this); else _completed += value; }
            remove => _completed -= value;
        }
        internal override bool KeepWaiting => !_done;
        internal void Complete()
        {
            progress = 1f; _done = true;
            var c = _completed; _completed = null;
            if (c != null) try { c(this); } catch (Exception e) { StandIn.Engine.Report(e); }
        }
    }

    /// <summary>One loaded (or loading) scene.</summary>
    internal sealed class SceneData
    {
        internal string name;
        internal int handle, buildIndex;
        internal bool loaded, building, unloaded;
    }

    internal static class SceneRt
    {
        internal static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        internal static readonly List<string> BuildOrder = new List<string>();
        internal static readonly List<SceneData> Loaded = new List<SceneData>();
        internal static SceneData Active, Building;
        static int nextHandle;
        sealed class Op { public AsyncOperation ao; public string name; public SceneData target; public bool load, sync; public SceneManagement.LoadSceneMode mode; }
        static readonly List<Op> Pending = new List<Op>();

        internal static void Reset() { Loaded.Clear(); Active = Building = null; nextHandle = 0; Pending.Clear(); }

        /// <summary>The scene a new object joins: the one being built, else the active one.</summary>
        internal static SceneData ForNew() => Building ?? Active;

        static string Known(string name)
        {
            if (name == null) return null;
            if (Builders.ContainsKey(name)) return name;
            foreach (var k in Builders.Keys) if (string.Equals(k, name, StringComparison.OrdinalIgnoreCase)) return k;
            return null;
        }

        internal static SceneData Find(string name)
        {
            foreach (var s in Loaded) if (string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }

        /// <summary>Builds a registered scene now: builder, then Awake/OnEnable in creation order, then the events.</summary>
        internal static SceneData Build(string name, SceneManagement.LoadSceneMode mode)
        {
            var key = Known(name);
            if (key == null) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered."); return null; }
            if (mode == SceneManagement.LoadSceneMode.Single) foreach (var s0 in Loaded.ToArray()) Unload(s0);
            var s = new SceneData { name = key, handle = ++nextHandle, buildIndex = BuildOrder.IndexOf(key), building = true };
            Loaded.Add(s);
            var outer = Building;
            Building = s;
            try { Builders[key](); }
            catch (Exception e) { StandIn.Engine.Report(e); }
            finally { Building = outer; s.building = false; }
            s.loaded = true;
            var old = Active;
            if (mode == SceneManagement.LoadSceneMode.Single || Active == null) Active = s;
            Rt.WakeScene(s);
            if (Active != old) SceneManagement.SceneManager.RaiseActiveChanged(old, Active);
            SceneManagement.SceneManager.RaiseLoaded(s, mode);
            return s;
        }

        internal static void Unload(SceneData s)
        {
            if (s.unloaded) return;
            var roots = new List<GameObject>();
            foreach (var o in Rt.Tracked) if (o is GameObject g && g._scene == s && g._t._parent == null && !g._destroyed) roots.Add(g);
            foreach (var g in roots) Rt.DestroyNow(g);
            Loaded.Remove(s);
            s.loaded = false; s.unloaded = true;
            if (Active == s)
            {
                Active = Loaded.Count > 0 ? Loaded[0] : null;
                SceneManagement.SceneManager.RaiseActiveChanged(s, Active);
            }
            SceneManagement.SceneManager.RaiseUnloaded(s);
        }

        internal static AsyncOperation Request(string name, bool load, bool sync, SceneManagement.LoadSceneMode mode)
        {
            SceneData target = null;
            if (load && Known(name) == null) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered."); return null; }
            if (!load && (target = Find(name)) == null) { Debug.LogError("Scene to unload is invalid: " + name); return null; }
            var op = new Op { ao = new AsyncOperation(), name = name, target = target, load = load, sync = sync, mode = mode };
            Pending.Add(op);
            return op.ao;
        }

        /// <summary>End of frame: sync loads and unloads complete; async loads reach 0.9, then activate
        /// once allowSceneActivation is set.</summary>
        internal static void Process()
        {
            int n = Pending.Count;
            for (int i = 0; i < n && i < Pending.Count; i++)
            {
                var op = Pending[i];
                if (!op.load) Unload(op.target);
                else if (!op.sync && op.ao.progress < 0.9f) { op.ao.progress = 0.9f; continue; }
                else if (!op.sync && !op.ao.allowSceneActivation) continue;
                else Build(op.name, op.mode);
                Pending.RemoveAt(i--); n--;
                op.ao.Complete();
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly SceneData _d;
        internal Scene(SceneData d) { _d = d; }
        public int handle => _d?.handle ?? 0;
        public string name => _d?.name;
        /// <summary>
        /// Gives the bare registered name, unlike Unity, which returns the scene's asset path in
        /// the project.
        /// </summary>
        public string path => _d?.name;
        public int buildIndex => _d?.buildIndex ?? -1;
        public bool isLoaded => _d != null && _d.loaded;
        public bool IsValid() => _d != null && !_d.unloaded;
        /// <summary>
        /// A null or unloaded scene gives an empty array in this stub, where Unity throws an
        /// ArgumentException because the scene is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            var r = new List<GameObject>();
            foreach (var o in Rt.Tracked) if (o is GameObject g && _d != null && g._scene == _d && g._t._parent == null && !g._destroyed) r.Add(g);
            return r.ToArray();
        }
        public bool Equals(Scene o) => handle == o.handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static void ResetEvents() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }
        internal static void RaiseLoaded(SceneData s, LoadSceneMode m) => Raise(sceneLoaded, d => d(new Scene(s), m));
        internal static void RaiseUnloaded(SceneData s) => Raise(sceneUnloaded, d => d(new Scene(s)));
        internal static void RaiseActiveChanged(SceneData a, SceneData b) => Raise(activeSceneChanged, d => d(new Scene(a), new Scene(b)));
        static void Raise<D>(D ev, Action<D> call) where D : Delegate
        {
            if (ev == null) return;
            foreach (var d in ev.GetInvocationList())
                try { call((D)d); } catch (Exception e) { StandIn.Engine.Report(e); }
        }

        public static int sceneCount => SceneRt.Loaded.Count;
        /// <summary>
        /// Counts the same list as sceneCount, so a scene still being built is included; Unity
        /// counts only fully loaded scenes here.
        /// </summary>
        public static int loadedSceneCount => SceneRt.Loaded.Count;
        public static Scene GetActiveScene() => new Scene(SceneRt.Active);
        public static Scene GetSceneAt(int index) => new Scene(SceneRt.Loaded[index]);
        public static Scene GetSceneByName(string name) => new Scene(SceneRt.Find(name));
        public static bool SetActiveScene(Scene scene)
        {
            var d = SceneRt.Loaded.Find(s => s.handle == scene.handle);
            if (d == null) return false;
            if (d == SceneRt.Active) return true;
            var old = SceneRt.Active;
            SceneRt.Active = d;
            RaiseActiveChanged(old, d);
            return true;
        }

        /// <summary>Applied at the end of the frame, so the scene is there from the next frame on.</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => SceneRt.Request(sceneName, true, true, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => SceneRt.Request(sceneName, true, false, mode);
        /// <summary>
        /// No check for the last loaded scene: Unity refuses to unload it, while here it is queued
        /// and, once processed, leaves no active scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName) => SceneRt.Request(sceneName, false, false, LoadSceneMode.Additive);
    }
}
