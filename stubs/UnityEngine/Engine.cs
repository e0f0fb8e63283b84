// Stand-in for the Unity player loop (Unity engine core): the StandIn driver API that hosts and other stand-ins use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public sealed class EngineOptions
    {
        public string DataPath = "./save";                              // Application.persistentDataPath
        public int Seed = 12345;                                        // UnityEngine.Random seed
        public List<Assembly> GameAssemblies = new List<Assembly>();    // scanned for ECS systems etc.
        public List<Resolution> Resolutions = new List<Resolution>();   // Screen.resolutions (ascending)
        public Action<string> Log = Console.WriteLine;                  // Debug.Log* lines
    }

    /// <summary>Static methods in Stubs that Engine.Start calls after its reset, by ascending Order.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ModuleInitAttribute : Attribute { public int Order; }

    public static class Engine
    {
        static EngineOptions _options = new EngineOptions();
        static MethodInfo[] _inits;

        public static EngineOptions Options => _options;
        public static bool QuitRequested { get; internal set; }
        public static int FrameCount => Time._frames;
        /// <summary>Exceptions thrown by game code and caught by the engine (each is logged).</summary>
        public static int ExceptionCount { get; private set; }

        public static event Action FrameBegin;      // after Time advanced
        public static event Action FixedStep;       // after each fixed step's FixedUpdate messages
        public static event Action AfterUpdate;     // after Update and coroutines (ECS world update)
        public static event Action AfterLateUpdate; // after LateUpdate (DOTween)

        /// <summary>Resets all engine state (objects, scenes, time, input, coroutines, hooks), then calls every [ModuleInit].
        /// Scene builders registered with SceneRegistry are kept.</summary>
        public static void Start(EngineOptions options)
        {
            _options = options ?? new EngineOptions();
            QuitRequested = false; ExceptionCount = 0;
            FrameBegin = FixedStep = AfterUpdate = AfterLateUpdate = null;
            Rt.Reset(); Co.Reset(); Time.Reset(); SceneRt.Reset(); SceneManager.ResetEvents();
            InputState.Reset(); Platform.Reset();
            _inits ??= typeof(Engine).Assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.IsDefined(typeof(ModuleInitAttribute), false))
                .OrderBy(m => m.GetCustomAttribute<ModuleInitAttribute>().Order)
                .ThenBy(m => m.DeclaringType.FullName, StringComparer.Ordinal).ThenBy(m => m.Name, StringComparer.Ordinal)
                .ToArray();
            foreach (var m in _inits)
            {
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }

        /// <summary>One frame of 1/60 s: time, input, FrameBegin, fixed steps, Start, Update, coroutines,
        /// AfterUpdate, LateUpdate, AfterLateUpdate, end-of-frame coroutines, destroys, scene loads.</summary>
        public static void Frame()
        {
            Time.Advance();
            InputState.NextFrame();
            Raise(FrameBegin);
            Rt.StartPass();
            while (Time.NextFixedStep())
            {
                Rt.Run(Rt.FixedUpdates, Msgs.FixedUpdate);
                Raise(FixedStep);
                Co.FixedPhase();
                Time._inFixed = false;
            }
            Rt.StartPass();
            Rt.Run(Rt.Updates, Msgs.Update);
            Co.MainPhase();
            Raise(AfterUpdate);
            Rt.Run(Rt.LateUpdates, Msgs.LateUpdate);
            Raise(AfterLateUpdate);
            Co.EndOfFramePhase();
            Rt.EndOfFrameDestroys();
            SceneRt.Process();
            Rt.Compact(); Co.Compact();
        }

        /// <summary>Runs round(seconds * 60) frames, stopping early once Application.Quit was called.</summary>
        public static void Run(float seconds)
        {
            int n = (int)Math.Round(seconds * 60.0);
            for (int i = 0; i < n && !QuitRequested; i++) Frame();
        }

        /// <summary>Calls method(arg) (or method()) on every enabled MonoBehaviour of go that declares it
        /// anywhere in its base chain, private too. Used by the physics stand-ins for OnTrigger*/OnCollision*.</summary>
        public static void SendMessage(GameObject go, string method, object arg)
        {
            if (Object.Dead(go)) return;
            foreach (var c in go._comps.ToArray())
            {
                if (!(c is MonoBehaviour b) || !b._live) continue;
                var m = FindCached(b.GetType(), method, arg?.GetType());
                if (m == null) continue;
                try { m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg }); }
                catch (Exception e) { Report(e); }
            }
        }
        static readonly Dictionary<(Type, string, Type), MethodInfo> _sendCache = new Dictionary<(Type, string, Type), MethodInfo>();
        static MethodInfo FindCached(Type t, string name, Type arg)
        {
            var k = (t, name, arg);
            if (!_sendCache.TryGetValue(k, out var m)) _sendCache[k] = m = Msgs.FindByName(t, name, arg);
            return m;
        }

        /// <summary>Live (not destroyed) objects of type T in creation order: GameObjects, components and
        /// ScriptableObjects; objects that are inactive in the hierarchy or part of a prefab asset are left out.</summary>
        public static IEnumerable<T> Live<T>() where T : Object => Scan<T>(false);
        /// <summary>Like Live, but also inactive objects and prefab assets.</summary>
        public static IEnumerable<T> LiveAll<T>() where T : Object => Scan<T>(true);
        static IEnumerable<T> Scan<T>(bool all) where T : Object
        {
            var l = Rt.Tracked;
            int n = l.Count;
            for (int i = 0; i < n && i < l.Count; i++)
            {
                if (!(l[i] is T t) || t._destroyed) continue;
                var g = t as GameObject ?? (t as Component)?._go;
                if (all || g == null || (g._activeInHierarchy && !g._asset)) yield return t;
            }
        }

        public static void Log(string line) => _options.Log?.Invoke(line);

        internal static void Report(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            ExceptionCount++;
            Log(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        static void Raise(Action a)
        {
            if (a == null) return;
            foreach (Action d in a.GetInvocationList())
                try { d(); } catch (Exception e) { Report(e); }
        }
    }

    public static class SceneRegistry
    {
        /// <summary>Registers (or replaces) the builder of a scene; every GameObject created while it runs joins that scene.</summary>
        public static void Register(string name, Action build)
        {
            if (!SceneRt.BuildOrder.Contains(name)) SceneRt.BuildOrder.Add(name);
            SceneRt.Builders[name] = build;
        }
        /// <summary>Builds and activates the boot scene at once.</summary>
        public static void LoadFirst(string name) => SceneRt.Build(name, LoadSceneMode.Single);
    }

    public static class Assets
    {
        /// <summary>A prefab asset: outside every scene, never gets lifecycle messages. Add children by
        /// parenting them to it before adding their components (or build it inside a scene builder).</summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name) { _asset = true, _scene = null, _running = false };
            return go;
        }
    }
}
