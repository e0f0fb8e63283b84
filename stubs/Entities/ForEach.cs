// Stand-in for Unity.Entities (Entities 1.0): Entities.ForEach without source generators (lambda parameters read by reflection).
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Unity.Jobs;

namespace Unity.Entities
{
    /// <summary>
    /// The builder behind SystemBase.Entities. ForEach takes the lambda by its natural delegate type; Run, Schedule and
    /// ScheduleParallel all run it at once on the caller's thread over a snapshot of the matching entities.
    /// Parameters: Entity (by value or in), ref/in components, DynamicBuffer (by value or in), in any order.
    /// </summary>
    public sealed class ForEachLambdaJobDescription
    {
        readonly SystemBase m_System;
        readonly List<int> m_All = new List<int>(), m_Any = new List<int>(), m_None = new List<int>();
        Delegate m_Lambda;
        readonly Dictionary<MethodInfo, ForEachPlan> m_Plans = new Dictionary<MethodInfo, ForEachPlan>();

        internal ForEachLambdaJobDescription(SystemBase system) { m_System = system; }

        internal ForEachLambdaJobDescription Reset()
        {
            m_All.Clear(); m_Any.Clear(); m_None.Clear();
            m_Lambda = null;
            return this;
        }

        ForEachLambdaJobDescription Add(List<int> list, params int[] ids) { list.AddRange(ids); return this; }
        public ForEachLambdaJobDescription WithAll<T1>() => Add(m_All, TypeId<T1>.Value);
        public ForEachLambdaJobDescription WithAll<T1, T2>() => Add(m_All, TypeId<T1>.Value, TypeId<T2>.Value);
        public ForEachLambdaJobDescription WithAll<T1, T2, T3>() => Add(m_All, TypeId<T1>.Value, TypeId<T2>.Value, TypeId<T3>.Value);
        public ForEachLambdaJobDescription WithAll<T1, T2, T3, T4>() => Add(m_All, TypeId<T1>.Value, TypeId<T2>.Value, TypeId<T3>.Value, TypeId<T4>.Value);
        public ForEachLambdaJobDescription WithAny<T1>() => Add(m_Any, TypeId<T1>.Value);
        public ForEachLambdaJobDescription WithAny<T1, T2>() => Add(m_Any, TypeId<T1>.Value, TypeId<T2>.Value);
        public ForEachLambdaJobDescription WithNone<T1>() => Add(m_None, TypeId<T1>.Value);
        public ForEachLambdaJobDescription WithNone<T1, T2>() => Add(m_None, TypeId<T1>.Value, TypeId<T2>.Value);
        /// <summary>
        /// These four make no change here and WithReadOnly ignores its variable. In Unity they set
        /// Burst compilation, the job name and allowed structural changes. Here structural changes
        /// are always allowed because the loop runs over a snapshot.
        /// </summary>
        public ForEachLambdaJobDescription WithBurst() => this;
        public ForEachLambdaJobDescription WithoutBurst() => this;
        public ForEachLambdaJobDescription WithName(string name) => this;
        public ForEachLambdaJobDescription WithStructuralChanges() => this;
        public ForEachLambdaJobDescription WithReadOnly<T>(T capturedVariable) => this;
        public ForEachLambdaJobDescription ForEach(Delegate lambda) { m_Lambda = lambda; return this; }

        public void Run() => Execute();
        public void Schedule() => Execute();
        /// <summary>
        /// dependsOn is ignored, and the returned handle is default because the work is already
        /// done. In Unity, this returns the handle of the scheduled job.
        /// </summary>
        public JobHandle Schedule(JobHandle dependsOn) { Execute(); return default; }
        public void ScheduleParallel() => Execute();
        public JobHandle ScheduleParallel(JobHandle dependsOn) { Execute(); return default; }

        void Execute()
        {
            var lambda = m_Lambda ?? throw new InvalidOperationException("Entities.ForEach: no lambda given.");
            var world = m_System.World;
            if (!m_Plans.TryGetValue(lambda.Method, out var plan) || !plan.Same(m_All, m_Any, m_None))
            {
                m_Plans[lambda.Method] = plan = new ForEachPlan(world, lambda.GetType(), m_All, m_Any, m_None);
                m_System.m_State.Data.LambdaQueries[lambda.Method] = plan.Query;
            }
            Reset();
            plan.Execute(world, lambda);
        }
    }

    internal delegate void ForEachInvoker(Delegate lambda, ComponentStore[] stores, Entity entity, EntityData data);

    /// <summary>Query plus compiled invoker for one lambda.</summary>
    internal sealed class ForEachPlan
    {
        static readonly ConcurrentDictionary<Type, ForEachInvoker> s_Invokers = new ConcurrentDictionary<Type, ForEachInvoker>();
        readonly int[] m_All, m_Any, m_None, m_ParamTypes;
        readonly ForEachInvoker m_Invoker;
        internal readonly QueryData Query;
        readonly ComponentStore[] m_Stores;

        internal ForEachPlan(World world, Type delegateType, List<int> all, List<int> any, List<int> none)
        {
            m_All = all.ToArray(); m_Any = any.ToArray(); m_None = none.ToArray();
            m_ParamTypes = delegateType.GetMethod("Invoke").GetParameters().Select(p => ForEachReflection.ComponentTypeOf(p.ParameterType)).ToArray();
            // A managed component parameter maps to -1 and throws here. Unity accepts managed
            // component parameters when the lambda runs without Burst.
            if (m_ParamTypes.Any(id => id < 0)) throw new NotSupportedException($"Entities.ForEach: unsupported lambda parameter in {delegateType}.");
            Query = world.GetQuery(m_All.Concat(m_ParamTypes.Where(id => id > 0)), m_Any, m_None, EntityQueryOptions.Default).m_Data;
            m_Invoker = s_Invokers.GetOrAdd(delegateType, Compile);
            m_Stores = new ComponentStore[m_ParamTypes.Length];
        }

        internal bool Same(List<int> all, List<int> any, List<int> none)
            => all.SequenceEqual(m_All) && any.SequenceEqual(m_Any) && none.SequenceEqual(m_None);

        internal void Execute(World world, Delegate lambda)
        {
            var data = world.Data;
            var stores = m_Stores;
            for (int i = 0; i < stores.Length; i++) if (m_ParamTypes[i] > 0) stores[i] = data.StoreOrNull(m_ParamTypes[i]);
            Entity[] snapshot = null;
            int n = Query.Collect(ref snapshot);
            try
            {
                for (int i = 0; i < n; i++)
                {
                    var e = snapshot[i];
                    if (Query.Matches(e)) m_Invoker(lambda, stores, e, data);   // skips entities changed by earlier callbacks
                }
            }
            finally { if (snapshot != null) ArrayPool<Entity>.Shared.Return(snapshot); }
        }

        /// <summary>Copies each component into a local, calls the lambda with refs to the locals, writes ref ones back if the entity lives.</summary>
        static ForEachInvoker Compile(Type delegateType)
        {
            var invoke = delegateType.GetMethod("Invoke");
            var pLambda = Expression.Parameter(typeof(Delegate), "lambda");
            var pStores = Expression.Parameter(typeof(ComponentStore[]), "stores");
            var pEntity = Expression.Parameter(typeof(Entity), "entity");
            var pData = Expression.Parameter(typeof(EntityData), "data");
            var index = Expression.Field(pEntity, nameof(Entity.Index));
            var vars = new List<ParameterExpression>();
            var body = new List<Expression>();
            var writeBack = new List<Expression>();
            var args = new List<Expression>();
            const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var ps = invoke.GetParameters();
            for (int i = 0; i < ps.Length; i++)
            {
                var t = ps[i].ParameterType;
                var et = t.IsByRef ? t.GetElementType() : t;
                var v = Expression.Variable(et, ps[i].Name);
                vars.Add(v);
                args.Add(v);
                if (et == typeof(Entity)) { body.Add(Expression.Assign(v, pEntity)); continue; }
                bool isBuffer = et.IsGenericType && et.GetGenericTypeDefinition() == typeof(DynamicBuffer<>);
                var valueType = isBuffer ? typeof(BufferData<>).MakeGenericType(et.GetGenericArguments()[0]) : et;
                var storeType = typeof(ComponentStore<>).MakeGenericType(valueType);
                var store = Expression.Convert(Expression.ArrayIndex(pStores, Expression.Constant(i)), storeType);
                Expression get = Expression.Call(store, storeType.GetMethod("Get", Any), index);
                if (isBuffer) get = Expression.New(et.GetConstructor(Any, new[] { valueType }), get);
                body.Add(Expression.Assign(v, get));
                // Unlike Unity, where a ref parameter points straight into chunk memory, the
                // lambda edits a local copy. That copy is written back afterwards, so a write to
                // the same component through a ComponentLookup during the call is overwritten.
                if (t.IsByRef && !ps[i].IsIn && !isBuffer) writeBack.Add(Expression.Call(store, storeType.GetMethod("SetIfPresent", Any), index, v));
            }
            body.Add(Expression.Call(Expression.Convert(pLambda, delegateType), invoke, args));
            if (writeBack.Count > 0) body.Add(Expression.IfThen(Expression.Call(pData, typeof(EntityData).GetMethod("Exists", Any), pEntity), Expression.Block(writeBack)));
            return Expression.Lambda<ForEachInvoker>(Expression.Block(vars, body), pLambda, pStores, pEntity, pData).Compile();
        }
    }

    /// <summary>Finds the ForEach lambdas compiled into a system type, for RequireMatchingQueriesForUpdate before the first run.</summary>
    internal static class ForEachReflection
    {
        /// <summary>0 for Entity, the component type id for a component or DynamicBuffer parameter, -1 if unsupported.</summary>
        internal static int ComponentTypeOf(Type parameterType)
        {
            var t = parameterType.IsByRef ? parameterType.GetElementType() : parameterType;
            if (t == typeof(Entity)) return 0;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(DynamicBuffer<>)) return TypeRegistry.Id(t.GetGenericArguments()[0]);
            if (t.IsValueType && typeof(IComponentData).IsAssignableFrom(t)) return TypeRegistry.Id(t);
            return -1;
        }

        internal static void AddLambdaQueries(ComponentSystemBase system)
        {
            var data = system.m_State.Data;
            if (!data.RequireMatching) return;
            for (var t = system.SystemType; t != null && t.Assembly != typeof(World).Assembly; t = t.BaseType) Scan(system, t, data);
        }

        static void Scan(ComponentSystemBase system, Type type, SystemStateData data)
        {
            const BindingFlags All = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var m in type.GetMethods(All))
            {
                if (!m.Name.StartsWith("<") || !m.Name.Contains(">b__")) continue;
                var ids = m.GetParameters().Select(p => ComponentTypeOf(p.ParameterType)).ToArray();
                if (ids.Length == 0 || ids.Any(id => id < 0) || !ids.Any(id => id > 0)) continue;
                data.LambdaQueries[m] = system.World.GetQuery(ids.Where(id => id > 0), null, null, EntityQueryOptions.Default).m_Data;
            }
            foreach (var nested in type.GetNestedTypes(BindingFlags.NonPublic))
                if (nested.Name.StartsWith("<>c")) Scan(system, nested, data);
        }
    }
}
