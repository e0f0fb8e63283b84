// Stand-in for Unity.Entities (Entities 1.0): systems (SystemBase, ISystem, SystemState) and the system groups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Jobs;

namespace Unity.Entities
{
    /// <summary>Per-system bookkeeping: queries for RequireMatchingQueriesForUpdate / RequireForUpdate, dependency.</summary>
    internal sealed class SystemStateData
    {
        internal readonly List<QueryData> Queries = new List<QueryData>();
        internal readonly List<QueryData> Required = new List<QueryData>();
        /// <summary>ForEach queries by lambda method: guessed from parameter types at creation, exact after the first run.</summary>
        internal readonly Dictionary<MethodInfo, QueryData> LambdaQueries = new Dictionary<MethodInfo, QueryData>();
        internal JobHandle Dependency;
        internal bool RequireMatching;

        internal void AddQuery(QueryData q) { if (!Queries.Contains(q)) Queries.Add(q); }

        internal bool ShouldRun()
        {
            if (Required.Count > 0)
            {
                foreach (var q in Required) if (q.IsEmpty()) return false;
                return true;
            }
            if (!RequireMatching || (Queries.Count == 0 && LambdaQueries.Count == 0)) return true;
            foreach (var q in Queries) if (!q.IsEmpty()) return true;
            foreach (var q in LambdaQueries.Values) if (!q.IsEmpty()) return true;
            return false;
        }
    }

    /// <summary>The state handed to ISystem callbacks; SystemBase exposes its own through CheckedStateRef.</summary>
    public struct SystemState
    {
        internal World m_World;
        internal SystemStateData Data;
        internal ComponentSystemBase m_Owner;

        public World World => m_World;
        public WorldUnmanaged WorldUnmanaged => new WorldUnmanaged(m_World);
        public EntityManager EntityManager => m_World.EntityManager;
        public JobHandle Dependency { get => Data.Dependency; set => Data.Dependency = value; }

        public void RequireForUpdate(EntityQuery query) { if (!Data.Required.Contains(query.m_Data)) Data.Required.Add(query.m_Data); }
        /// <summary>
        /// isReadOnly is ignored, so writes through a lookup requested as read-only still go
        /// through, where Unity's safety checks would throw.
        /// </summary>
        public ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : struct => new ComponentLookup<T>(m_World);
        public BufferLookup<T> GetBufferLookup<T>(bool isReadOnly = false) where T : struct => new BufferLookup<T>(m_World);
    }

    public abstract class ComponentSystemBase
    {
        internal World m_World;
        internal SystemState m_State;
        bool m_Running, m_Created;

        protected ComponentSystemBase()
        {
            m_World = World.s_Constructing;
            m_State = new SystemState { m_World = m_World, Data = new SystemStateData(), m_Owner = this };
            m_State.Data.RequireMatching = SystemType.GetCustomAttribute<RequireMatchingQueriesForUpdateAttribute>() != null;
        }

        /// <summary>The type that carries the attributes (the ISystem struct for hosted unmanaged systems).</summary>
        internal virtual Type SystemType => GetType();

        public World World => m_World;
        public EntityManager EntityManager => m_World.EntityManager;
        public bool Enabled { get; set; } = true;
        public ref SystemState CheckedStateRef => ref m_State;

        protected virtual void OnCreate() { }
        protected virtual void OnStartRunning() { }
        protected virtual void OnStopRunning() { }
        protected virtual void OnDestroy() { }
        internal abstract void OnUpdateInternal();

        internal virtual void CallOnCreate()
        {
            ForEachReflection.AddLambdaQueries(this);
            OnCreate();
            m_Created = true;
        }
        internal virtual void CallOnDestroy()
        {
            if (!m_Created) return;
            if (m_Running) { m_Running = false; OnStopRunning(); }
            OnDestroy();
        }

        /// <summary>Runs OnUpdate if the system is enabled and its queries allow it.</summary>
        public void Update()
        {
            if (!Enabled || !m_State.Data.ShouldRun())
            {
                if (m_Running) { m_Running = false; OnStopRunning(); }
                return;
            }
            if (!m_Running) { m_Running = true; OnStartRunning(); }
            OnUpdateInternal();
        }

        public override string ToString() => SystemType.Name;
    }

    public abstract class SystemBase : ComponentSystemBase
    {
        ForEachLambdaJobDescription m_Entities;

        /// <summary>Entities.ForEach builder; every terminator runs the lambda at once on this thread.</summary>
        protected internal ForEachLambdaJobDescription Entities => (m_Entities ??= new ForEachLambdaJobDescription(this)).Reset();
        /// <summary>The world's time (inside the fixed-step group: fixed elapsed time and Timestep).</summary>
        public TimeData Time => World.Time;
        protected JobHandle Dependency { get => m_State.Data.Dependency; set => m_State.Data.Dependency = value; }

        protected virtual void OnUpdate() { }
        internal override void OnUpdateInternal() => OnUpdate();

        /// <summary>
        /// As in SystemState, isReadOnly is ignored here, so a read-only lookup still allows
        /// writes.
        /// </summary>
        public ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : struct => new ComponentLookup<T>(World);
        public BufferLookup<T> GetBufferLookup<T>(bool isReadOnly = false) where T : struct => new BufferLookup<T>(World);
    }

    /// <summary>An unmanaged system; the struct is boxed once so its field writes persist.</summary>
    public interface ISystem
    {
        void OnCreate(ref SystemState state) { }
        void OnUpdate(ref SystemState state) { }
        void OnDestroy(ref SystemState state) { }
    }

    internal sealed class UnmanagedSystemHost : ComponentSystemBase
    {
        readonly Type m_Type;
        internal readonly ISystem Boxed;
        internal UnmanagedSystemHost(Type type) : base() { m_Type = type; Boxed = (ISystem)Activator.CreateInstance(type); m_State.Data.RequireMatching = type.GetCustomAttribute<RequireMatchingQueriesForUpdateAttribute>() != null; }
        internal override Type SystemType => m_Type ?? typeof(UnmanagedSystemHost);
        protected override void OnCreate() => Boxed.OnCreate(ref m_State);
        protected override void OnDestroy() => Boxed.OnDestroy(ref m_State);
        internal override void OnUpdateInternal() => Boxed.OnUpdate(ref m_State);
    }

    /// <summary>Updates its member systems in an order sorted by UpdateBefore/UpdateAfter and OrderFirst/OrderLast.</summary>
    public abstract class ComponentSystemGroup : SystemBase
    {
        readonly List<ComponentSystemBase> m_Members = new List<ComponentSystemBase>();
        bool m_Sorted;

        public void AddSystemToUpdateList(ComponentSystemBase system)
        {
            if (m_Members.Contains(system)) return;
            m_Members.Add(system);
            m_Sorted = false;
        }
        internal IReadOnlyList<ComponentSystemBase> Members { get { SortSystems(); return m_Members; } }

        protected override void OnUpdate() => UpdateAllSystems();

        internal void UpdateAllSystems()
        {
            SortSystems();
            for (int i = 0; i < m_Members.Count; i++) World.RunSystem(m_Members[i]);
        }

        public void SortSystems()
        {
            if (m_Sorted) return;
            m_Sorted = true;
            var buckets = new[] { new List<ComponentSystemBase>(), new List<ComponentSystemBase>(), new List<ComponentSystemBase>() };
            foreach (var s in m_Members.OrderBy(s => s.SystemType.FullName, StringComparer.Ordinal))
            {
                var a = s.SystemType.GetCustomAttribute<UpdateInGroupAttribute>();
                buckets[a != null && a.OrderFirst ? 0 : a != null && a.OrderLast ? 2 : 1].Add(s);
            }
            m_Members.Clear();
            foreach (var b in buckets) m_Members.AddRange(TopoSort(b));
        }

        /// <summary>Kahn's algorithm, picking the earliest (by name) ready system; constraints naming systems outside the bucket are ignored.</summary>
        List<ComponentSystemBase> TopoSort(List<ComponentSystemBase> list)
        {
            int n = list.Count;
            var after = new List<int>[n];   // after[i]: systems that must run after i
            var indeg = new int[n];
            for (int i = 0; i < n; i++) after[i] = new List<int>();
            int IndexOf(Type t) => list.FindIndex(s => s.SystemType == t);
            void Edge(int first, int then) { if (first >= 0 && then >= 0 && first != then && !after[first].Contains(then)) { after[first].Add(then); indeg[then]++; } }
            for (int i = 0; i < n; i++)
            {
                foreach (var a in list[i].SystemType.GetCustomAttributes<UpdateBeforeAttribute>()) Edge(i, IndexOf(a.SystemType));
                foreach (var a in list[i].SystemType.GetCustomAttributes<UpdateAfterAttribute>()) Edge(IndexOf(a.SystemType), i);
            }
            var result = new List<ComponentSystemBase>();
            var done = new bool[n];
            while (result.Count < n)
            {
                int pick = -1;
                for (int i = 0; i < n && pick < 0; i++) if (!done[i] && indeg[i] == 0) pick = i;
                if (pick < 0)
                {
                    // A cycle is only logged, and the first system not yet placed is taken anyway,
                    // so the update goes on in a partly constrained order; Unity throws on
                    // circular ordering constraints instead.
                    pick = Array.IndexOf(done, false);
                    UnityEngine.Debug.LogError($"{GetType().Name}: circular UpdateBefore/UpdateAfter constraints around {list[pick].SystemType.Name}");
                }
                done[pick] = true;
                result.Add(list[pick]);
                foreach (var j in after[pick]) indeg[j]--;
            }
            return result;
        }
    }

    public class InitializationSystemGroup : ComponentSystemGroup { }
    public class SimulationSystemGroup : ComponentSystemGroup { }
    public class PresentationSystemGroup : ComponentSystemGroup { }

    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [UpdateBefore(typeof(EndSimulationEntityCommandBufferSystem))]
    public class LateSimulationSystemGroup : ComponentSystemGroup { }

    /// <summary>Runs its members in steps of Timestep until it has caught up with the world's elapsed time.</summary>
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    public class FixedStepSimulationSystemGroup : ComponentSystemGroup
    {
        const int MaxStepsPerUpdate = 10;
        float m_Timestep = 1f / 60f;
        double m_LastStepTime;

        public float Timestep
        {
            get => m_Timestep;
            // A zero or negative value throws here; Unity clamps the fixed timestep into a range
            // instead.
            set => m_Timestep = value > 0f ? value : throw new ArgumentOutOfRangeException(nameof(value), "Timestep must be > 0");
        }

        protected override void OnUpdate()
        {
            double now = World.Time.ElapsedTime;
            int steps = 0;
            while (now - m_LastStepTime >= m_Timestep)
            {
                // After ten steps in one update, the rest of the backlog is dropped by moving the
                // last step time to now: for example, 0.5 s behind at 1/60 s runs 10 steps and
                // skips the other 20; Unity has no such step count and bounds catch-up by the
                // world's maximum delta time.
                if (++steps > MaxStepsPerUpdate) { m_LastStepTime = now; break; }
                m_LastStepTime += m_Timestep;
                World.PushTime(new TimeData(m_LastStepTime, m_Timestep));
                try { UpdateAllSystems(); }
                finally { World.PopTime(); }
            }
        }
    }

    /// <summary>Plays back, when it updates, the command buffers made by CreateCommandBuffer since its last update.</summary>
    public abstract class EntityCommandBufferSystem : SystemBase
    {
        readonly List<EntityCommandBuffer> m_Pending = new List<EntityCommandBuffer>();

        public EntityCommandBuffer CreateCommandBuffer()
        {
            var ecb = new EntityCommandBuffer(Unity.Collections.Allocator.TempJob);
            m_Pending.Add(ecb);
            return ecb;
        }
        /// <summary>
        /// The handle is ignored here, unlike Unity, which completes producer jobs before playing
        /// back their buffers.
        /// </summary>
        public void AddJobHandleForProducer(JobHandle producerJob) { }

        protected override void OnUpdate()
        {
            while (m_Pending.Count > 0)
            {
                var batch = m_Pending.ToArray();
                m_Pending.Clear();
                foreach (var ecb in batch)
                {
                    try { ecb.Playback(EntityManager); }
                    catch (Exception ex) { World.LogException(GetType().Name + " playback", ex); }
                }
            }
        }
    }

    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    public class EndSimulationEntityCommandBufferSystem : EntityCommandBufferSystem { }
}
