// Stand-in for Unity.Entities (Entities 1.0): World (entities, systems, time), its bootstrap, and SystemAPI.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Unity.Entities
{
    public class World : IDisposable
    {
        public static World DefaultGameObjectInjectionWorld { get; set; }
        [ThreadStatic] static World s_Updating;
        [ThreadStatic] internal static World s_Constructing;
        /// <summary>The world whose systems are updating, else the default world (SystemAPI from MonoBehaviours).</summary>
        internal static World Current => s_Updating ?? DefaultGameObjectInjectionWorld;

        public string Name { get; }
        public bool IsCreated { get; private set; } = true;
        internal readonly EntityData Data = new EntityData();
        public EntityManager EntityManager => new EntityManager(this);

        readonly List<ComponentSystemBase> m_Systems = new List<ComponentSystemBase>();
        readonly Dictionary<Type, ComponentSystemBase> m_ByType = new Dictionary<Type, ComponentSystemBase>();
        readonly Dictionary<string, QueryData> m_Queries = new Dictionary<string, QueryData>();
        readonly Stack<TimeData> m_TimeStack = new Stack<TimeData>();
        TimeData m_Time;
        double m_Elapsed;
        internal BakingSession Baking;

        internal World(string name) { Name = name; }

        public TimeData Time => m_Time;
        internal void PushTime(TimeData time) { m_TimeStack.Push(m_Time); m_Time = time; }
        internal void PopTime() => m_Time = m_TimeStack.Pop();

        public T GetExistingSystemManaged<T>() where T : ComponentSystemBase => (T)GetExistingSystemManaged(typeof(T));
        internal ComponentSystemBase GetExistingSystemManaged(Type type)
        {
            if (m_ByType.TryGetValue(type, out var s)) return s;
            foreach (var sys in m_Systems) if (type.IsInstanceOfType(sys)) return sys;
            return null;
        }
        internal IReadOnlyList<ComponentSystemBase> Systems => m_Systems;

        /// <summary>One player frame of ECS work: Initialization, Simulation, Presentation.</summary>
        public void Update()
        {
            if (!IsCreated) return;
            var prev = s_Updating;
            s_Updating = this;
            try
            {
                float dt = UnityEngine.Time.deltaTime;
                m_Elapsed += dt;
                m_Time = new TimeData(m_Elapsed, dt);
                foreach (var root in new ComponentSystemBase[] { GetExistingSystemManaged<InitializationSystemGroup>(), GetExistingSystemManaged<SimulationSystemGroup>(), GetExistingSystemManaged<PresentationSystemGroup>() })
                    if (root != null) RunSystem(root);
            }
            finally { s_Updating = prev; }
        }

        readonly Dictionary<string, int> m_ErrorCounts = new Dictionary<string, int>();

        /// <summary>Updates one system; an exception is logged (like Unity) and the frame goes on.</summary>
        internal void RunSystem(ComponentSystemBase system)
        {
            try { system.Update(); }
            catch (Exception ex) { LogException(system.SystemType.Name, ex); }
        }

        /// <summary>Reports through the engine (counted, printed with the stack); an identical exception from the same place is printed at most 3 times.</summary>
        internal void LogException(string where, Exception ex)
        {
            while (ex is TargetInvocationException tie && tie.InnerException != null) ex = tie.InnerException;
            string key = where + "|" + ex.GetType().Name + "|" + ex.Message;
            m_ErrorCounts.TryGetValue(key, out int n);
            m_ErrorCounts[key] = ++n;
            // Unity logs every exception a system throws. Here a fourth or later identical
            // exception is still counted but no longer printed.
            if (n <= 3) StandIn.Engine.Report(ex);
            if (n == 3) StandIn.Engine.Log($"(further identical exceptions in {where} are not printed)");
        }

        // ---- queries

        internal EntityQuery GetQuery(IEnumerable<int> all, IEnumerable<int> any, IEnumerable<int> none, EntityQueryOptions options)
        {
            string key = QueryData.Key(all, any, none, options);
            if (!m_Queries.TryGetValue(key, out var q)) m_Queries[key] = q = new QueryData(this, all, any, none, options);
            return new EntityQuery(q);
        }
        internal EntityQuery GetQuery(int typeId) => GetQuery(new[] { typeId }, null, null, EntityQueryOptions.Default);

        // ---- instantiate / destroy (groups)

        readonly Dictionary<Entity, Entity> m_Remap = new Dictionary<Entity, Entity>();
        readonly List<Entity> m_Group = new List<Entity>();
        Func<Entity, Entity> m_RemapFunc;

        internal Entity InstantiateGroup(Entity src)
        {
            if (!Data.Exists(src)) throw new ArgumentException(src == Entity.Null ? "Instantiate: the prefab is Entity.Null." : $"Instantiate: the entity {src} does not exist.");
            m_Group.Clear(); m_Remap.Clear();
            m_Group.Add(src);
            var legStore = Data.StoreOrNull(TypeId<LinkedEntityGroup>.Value) as BufferStore<LinkedEntityGroup>;
            if (legStore != null && legStore.Has(src.Index))
                foreach (var l in legStore.Get(src.Index).Items) if (l.Value != src && Data.Exists(l.Value) && !m_Group.Contains(l.Value)) m_Group.Add(l.Value);
            foreach (var e in m_Group) m_Remap[e] = Data.Create();
            int prefabId = TypeId<Prefab>.Value;
            foreach (var store in Data.StoreList)
            {
                if (store.TypeIdValue == prefabId) continue;
                bool any = false;
                foreach (var e in m_Group) if (store.Has(e.Index)) { store.Copy(e.Index, m_Remap[e].Index); any = true; }
                if (any && store.HoldsEntities)
                {
                    m_RemapFunc ??= x => m_Remap.TryGetValue(x, out var r) ? r : x;
                    foreach (var e in m_Group) { int d = m_Remap[e].Index; if (store.Has(d)) store.Remap(d, m_RemapFunc); }
                }
            }
            return m_Remap[src];
        }

        internal void DestroyGroup(Entity e)
        {
            if (!Data.Exists(e)) return;
            var legStore = Data.StoreOrNull(TypeId<LinkedEntityGroup>.Value) as BufferStore<LinkedEntityGroup>;
            if (legStore != null && legStore.Has(e.Index))
            {
                var members = legStore.Get(e.Index).Items.ToArray();
                Data.Destroy(e.Index);
                foreach (var m in members) if (Data.Exists(m.Value)) Data.Destroy(m.Value.Index);
            }
            else Data.Destroy(e.Index);
        }

        // ---- systems

        internal void AddSystem(ComponentSystemBase system)
        {
            m_Systems.Add(system);
            m_ByType.TryAdd(system.SystemType, system);
        }

        /// <summary>Creates the systems of the given types in two phases (construct all, then OnCreate), placed by UpdateInGroup.</summary>
        internal void CreateSystems(IEnumerable<Type> candidates)
        {
            var roots = new[] { typeof(InitializationSystemGroup), typeof(SimulationSystemGroup), typeof(PresentationSystemGroup) };
            var types = candidates.Distinct()
                .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && t != typeof(UnmanagedSystemHost) && t.GetCustomAttribute<DisableAutoCreationAttribute>() == null
                    && ((t.IsClass && typeof(ComponentSystemBase).IsAssignableFrom(t)) || (t.IsValueType && typeof(ISystem).IsAssignableFrom(t))))
                .OrderBy(t => Array.IndexOf(roots, t) is int i && i >= 0 ? i : typeof(ComponentSystemGroup).IsAssignableFrom(t) ? 3 : 4)
                .ThenBy(t => t.FullName, StringComparer.Ordinal).ToList();
            var created = new List<ComponentSystemBase>();
            foreach (var t in types)
            {
                s_Constructing = this;
                try { created.Add(t.IsValueType ? new UnmanagedSystemHost(t) : (ComponentSystemBase)Activator.CreateInstance(t, true)); }
                catch (Exception ex) { LogException(t.Name + " constructor", ex); }
                finally { s_Constructing = null; }
            }
            foreach (var s in created) AddSystem(s);
            foreach (var s in created)
            {
                if (Array.IndexOf(roots, s.SystemType) >= 0) continue;
                var groupType = s.SystemType.GetCustomAttribute<UpdateInGroupAttribute>()?.GroupType ?? typeof(SimulationSystemGroup);
                var group = GetExistingSystemManaged(groupType) as ComponentSystemGroup ?? GetExistingSystemManaged<SimulationSystemGroup>();
                group?.AddSystemToUpdateList(s);
            }
            var prev = s_Updating;
            s_Updating = this;
            try { foreach (var s in created) { try { s.CallOnCreate(); } catch (Exception ex) { LogException(s.SystemType.Name + ".OnCreate", ex); } } }
            finally { s_Updating = prev; }
        }

        /// <summary>Calls OnDestroy on every system and marks the world as gone.</summary>
        public void Dispose()
        {
            if (!IsCreated) return;
            for (int i = m_Systems.Count - 1; i >= 0; i--)
            {
                try { m_Systems[i].CallOnDestroy(); } catch (Exception ex) { LogException(m_Systems[i].SystemType.Name + ".OnDestroy", ex); }
            }
            // Only the systems are torn down here, and Data keeps its entities. Unity's
            // World.Dispose also frees the world's entity storage.
            IsCreated = false;
            if (DefaultGameObjectInjectionWorld == this) DefaultGameObjectInjectionWorld = null;
        }

        public override string ToString() => Name;

        /// <summary>Engine start: a fresh default world with every system of the game and the stand-ins; updated after MonoBehaviour Update each frame.</summary>
        [StandIn.ModuleInit(Order = 100)]
        static void Bootstrap()
        {
            DefaultGameObjectInjectionWorld?.Dispose();
            var world = new World("Default World");
            DefaultGameObjectInjectionWorld = world;
            var assemblies = new List<Assembly> { typeof(World).Assembly };
            foreach (var a in StandIn.Engine.Options.GameAssemblies) if (!assemblies.Contains(a)) assemblies.Add(a);
            world.CreateSystems(assemblies.SelectMany(LoadableTypes));
            // All three root groups run together after MonoBehaviour Update. In Unity's player
            // loop, InitializationSystemGroup runs in the Initialization phase, before
            // MonoBehaviour Update, and PresentationSystemGroup runs later in the frame.
            StandIn.Engine.AfterUpdate += world.Update;
        }

        internal static IEnumerable<Type> LoadableTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }

    /// <summary>Unmanaged view of a World (time and entities) as ISystem code sees it.</summary>
    public readonly struct WorldUnmanaged
    {
        readonly World m_World;
        internal WorldUnmanaged(World world) { m_World = world; }
        public TimeData Time => m_World.Time;
    }

    /// <summary>Static access for system and MonoBehaviour code, resolved against the updating world (else the default world).</summary>
    public static class SystemAPI
    {
        /// <summary>
        /// Here these calls work from any code, including MonoBehaviours, by falling back to the
        /// default world. In Unity, SystemAPI calls are source-generated and are only valid inside
        /// system code.
        /// </summary>
        static EntityQuery Q<T>() => World.Current.GetQuery(TypeId<T>.Value);

        public static T GetSingleton<T>() where T : struct => World.Current.EntityManager.GetComponentData<T>(Q<T>().GetSingletonEntity());
        public static Entity GetSingletonEntity<T>() => Q<T>().GetSingletonEntity();

        public static bool TryGetSingleton<T>(out T value) where T : struct
        {
            if (TryGetSingletonEntity<T>(out var e)) { value = World.Current.EntityManager.GetComponentData<T>(e); return true; }
            value = default;
            return false;
        }

        public static bool TryGetSingletonEntity<T>(out Entity value)
        {
            var q = Q<T>();
            if (q.CalculateEntityCount() == 1) { value = q.GetSingletonEntity(); return true; }
            value = Entity.Null;
            return false;
        }

        public static TimeData Time => World.Current.Time;
    }
}
