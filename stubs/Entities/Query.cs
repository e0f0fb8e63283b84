// Stand-in for Unity.Entities (Entities 1.0): EntityQuery, EntityQueryDesc, EntityQueryBuilder, ComponentType.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Text;
using Unity.Collections;

namespace Unity.Entities
{
    [Flags]
    public enum EntityQueryOptions { Default = 0, IncludePrefab = 1, IncludeDisabledEntities = 2, FilterWriteGroup = 4, IgnoreComponentEnabledState = 8 }

    public struct ComponentType : IEquatable<ComponentType>
    {
        public enum AccessMode { ReadWrite, ReadOnly }
        public int TypeIndex;
        public AccessMode AccessModeType;
        public ComponentType(Type type, AccessMode accessMode = AccessMode.ReadWrite) { TypeIndex = TypeRegistry.Id(type); AccessModeType = accessMode; }
        public static implicit operator ComponentType(Type type) => new ComponentType(type);
        public static ComponentType ReadOnly<T>() => new ComponentType(typeof(T), AccessMode.ReadOnly);
        public static ComponentType ReadWrite<T>() => new ComponentType(typeof(T));
        public Type GetManagedType() => TypeRegistry.TypeOf(TypeIndex);
        public bool Equals(ComponentType other) => TypeIndex == other.TypeIndex && AccessModeType == other.AccessModeType;
        public override bool Equals(object obj) => obj is ComponentType c && Equals(c);
        public override int GetHashCode() => TypeIndex;
        public override string ToString() => GetManagedType()?.Name ?? "None";
    }

    public class EntityQueryDesc
    {
        public ComponentType[] All = Array.Empty<ComponentType>();
        public ComponentType[] Any = Array.Empty<ComponentType>();
        public ComponentType[] None = Array.Empty<ComponentType>();
        public EntityQueryOptions Options = EntityQueryOptions.Default;
    }

    /// <summary>Matching rules of one query (type ids of All/Any/None; Prefab and Disabled skipped by default).</summary>
    internal sealed class QueryData
    {
        internal readonly World World;
        internal readonly int[] All, Any, None;
        readonly bool m_SkipPrefab, m_SkipDisabled;
        static readonly int s_Prefab = TypeId<Prefab>.Value, s_Disabled = TypeId<Disabled>.Value;

        internal QueryData(World world, IEnumerable<int> all, IEnumerable<int> any, IEnumerable<int> none, EntityQueryOptions options)
        {
            World = world;
            All = Distinct(all); Any = Distinct(any); None = Distinct(none);
            // Only IncludePrefab and IncludeDisabledEntities are read from the options, so
            // FilterWriteGroup changes nothing in this stub, unlike Unity, where it drops entities
            // that carry components in a write group of the query's written types.
            m_SkipPrefab = (options & EntityQueryOptions.IncludePrefab) == 0 && Array.IndexOf(All, s_Prefab) < 0 && Array.IndexOf(Any, s_Prefab) < 0;
            m_SkipDisabled = (options & EntityQueryOptions.IncludeDisabledEntities) == 0 && Array.IndexOf(All, s_Disabled) < 0 && Array.IndexOf(Any, s_Disabled) < 0;
        }
        static int[] Distinct(IEnumerable<int> ids) { var l = new List<int>(); if (ids != null) foreach (var i in ids) if (i != 0 && !l.Contains(i)) l.Add(i); l.Sort(); return l.ToArray(); }

        internal static string Key(IEnumerable<int> all, IEnumerable<int> any, IEnumerable<int> none, EntityQueryOptions options)
        {
            var sb = new StringBuilder();
            foreach (var p in new[] { all, any, none }) { if (p != null) { var l = new List<int>(p); l.Sort(); foreach (var i in l) sb.Append(i).Append(','); } sb.Append('|'); }
            return sb.Append((int)options).ToString();
        }

        // Stores are never removed from a world, so once found they are cached; missing ones are looked up again.
        ComponentStore[] m_AllS, m_AnyS, m_NoneS;
        ComponentStore m_PrefabS, m_DisabledS;
        bool m_Complete;

        void Resolve()
        {
            var d = World.Data;
            bool complete = true;
            void Fill(ref ComponentStore[] arr, int[] ids)
            {
                arr ??= new ComponentStore[ids.Length];
                for (int i = 0; i < ids.Length; i++) if (arr[i] == null && (arr[i] = d.StoreOrNull(ids[i])) == null) complete = false;
            }
            Fill(ref m_AllS, All); Fill(ref m_AnyS, Any); Fill(ref m_NoneS, None);
            if (m_SkipPrefab && (m_PrefabS ??= d.StoreOrNull(s_Prefab)) == null) complete = false;
            if (m_SkipDisabled && (m_DisabledS ??= d.StoreOrNull(s_Disabled)) == null) complete = false;
            m_Complete = complete;
        }

        internal bool Matches(int e)
        {
            if (!m_Complete) Resolve();
            var all = m_AllS;
            for (int i = 0; i < all.Length; i++) { var s = all[i]; if (s == null || !s.Has(e)) return false; }
            var none = m_NoneS;
            for (int i = 0; i < none.Length; i++) { var s = none[i]; if (s != null && s.Has(e)) return false; }
            if (m_AnyS.Length > 0)
            {
                bool any = false;
                for (int i = 0; i < m_AnyS.Length && !any; i++) any = m_AnyS[i] != null && m_AnyS[i].Has(e);
                if (!any) return false;
            }
            if (m_SkipPrefab && m_PrefabS != null && m_PrefabS.Has(e)) return false;
            if (m_SkipDisabled && m_DisabledS != null && m_DisabledS.Has(e)) return false;
            return true;
        }

        internal bool Matches(Entity e) => World.Data.Exists(e) && Matches(e.Index);

        /// <summary>Snapshot of the matching entities into a pooled array (return it with ArrayPool.Shared).</summary>
        internal int Collect(ref Entity[] buf)
        {
            var d = World.Data;
            int n = 0;
            if (All.Length > 0)
            {
                ComponentStore drive = null;
                foreach (var id in All) { var s = d.StoreOrNull(id); if (s == null) return 0; if (drive == null || s.Count < drive.Count) drive = s; }
                for (int i = 0; i < drive.Count; i++) Add(ref buf, ref n, drive.Owners[i]);
            }
            else if (Any.Length > 0)
            {
                for (int k = 0; k < Any.Length; k++)
                {
                    var s = d.StoreOrNull(Any[k]);
                    if (s == null) continue;
                    for (int i = 0; i < s.Count; i++)
                    {
                        int e = s.Owners[i]; bool seen = false;
                        for (int j = 0; j < k && !seen; j++) seen = d.StoreOrNull(Any[j])?.Has(e) ?? false;
                        if (!seen) Add(ref buf, ref n, e);
                    }
                }
            }
            else for (int e = 1; e < d.Next; e++) if (d.Alive[e]) Add(ref buf, ref n, e);
            return n;
        }

        void Add(ref Entity[] buf, ref int n, int e)
        {
            if (!Matches(e)) return;
            if (buf == null || n == buf.Length)
            {
                var nb = ArrayPool<Entity>.Shared.Rent(Math.Max(64, n * 2));
                if (buf != null) { Array.Copy(buf, nb, n); ArrayPool<Entity>.Shared.Return(buf); }
                buf = nb;
            }
            buf[n++] = new Entity(e, World.Data.Versions[e]);
        }

        internal void CollectInto(List<Entity> into)
        {
            Entity[] buf = null;
            int n = Collect(ref buf);
            for (int i = 0; i < n; i++) into.Add(buf[i]);
            if (buf != null) ArrayPool<Entity>.Shared.Return(buf);
        }

        internal int Count()
        {
            Entity[] buf = null;
            int n = Collect(ref buf);
            if (buf != null) ArrayPool<Entity>.Shared.Return(buf);
            return n;
        }

        internal bool IsEmpty()
        {
            var d = World.Data;
            ComponentStore drive = null;
            foreach (var id in All) { var s = d.StoreOrNull(id); if (s == null || s.Count == 0) return true; if (drive == null || s.Count < drive.Count) drive = s; }
            if (drive != null)
            {
                for (int i = 0; i < drive.Count; i++) if (Matches(drive.Owners[i])) return false;
                return true;
            }
            return Count() == 0;
        }
    }

    /// <summary>A set of entities described by component types; evaluated live on each call.</summary>
    public struct EntityQuery : IEquatable<EntityQuery>
    {
        internal QueryData m_Data;
        internal EntityQuery(QueryData data) { m_Data = data; }

        public bool IsEmpty => m_Data.IsEmpty();
        /// <summary>
        /// This stub has no query filters, so this gives the same result as IsEmpty, whereas
        /// Unity's version skips the query's filters.
        /// </summary>
        public bool IsEmptyIgnoreFilter => m_Data.IsEmpty();
        public int CalculateEntityCount() => m_Data.Count();

        public NativeArray<Entity> ToEntityArray(Allocator allocator)
        {
            Entity[] buf = null;
            int n = m_Data.Collect(ref buf);
            var result = new NativeArray<Entity>(n, allocator);
            for (int i = 0; i < n; i++) result[i] = buf[i];
            if (buf != null) ArrayPool<Entity>.Shared.Return(buf);
            return result;
        }

        /// <summary>Values of T of the matching entities, in the same order as ToEntityArray.</summary>
        public NativeArray<T> ToComponentDataArray<T>(Allocator allocator) where T : struct
        {
            Entity[] buf = null;
            int n = m_Data.Collect(ref buf);
            var result = new NativeArray<T>(n, allocator);
            var store = m_Data.World.Data.StoreOrNull<T>();
            for (int i = 0; i < n; i++)
            {
                // The check runs per entity, so the call succeeds whenever every matching entity
                // carries T, even if the query does not list T, and an empty result never throws;
                // Unity checks the query's own component types instead.
                if (store == null || !store.Has(buf[i].Index)) { ArrayPool<Entity>.Shared.Return(buf); throw new InvalidOperationException($"The query does not include component {typeof(T).Name}."); }
                result[i] = store.Get(buf[i].Index);
            }
            if (buf != null) ArrayPool<Entity>.Shared.Return(buf);
            return result;
        }

        internal Entity GetSingletonEntity()
        {
            Entity[] buf = null;
            int n = m_Data.Collect(ref buf);
            var e = n == 1 ? buf[0] : Entity.Null;
            if (buf != null) ArrayPool<Entity>.Shared.Return(buf);
            if (n != 1) throw new InvalidOperationException($"GetSingletonEntity() requires exactly one entity to match the query, but there are {n}.");
            return e;
        }

        public bool Equals(EntityQuery other) => m_Data == other.m_Data;
        public override bool Equals(object obj) => obj is EntityQuery q && Equals(q);
        public override int GetHashCode() => m_Data?.GetHashCode() ?? 0;
    }

    /// <summary>Builds a query: new EntityQueryBuilder(Allocator.Temp).WithAll&lt;A&gt;().Build(ref state).</summary>
    public struct EntityQueryBuilder
    {
        List<int> m_All, m_Any, m_None;
        EntityQueryOptions m_Options;

        /// <summary>
        /// The allocator is ignored here because the builder keeps managed lists.
        /// </summary>
        public EntityQueryBuilder(Allocator allocator) { m_All = new List<int>(); m_Any = new List<int>(); m_None = new List<int>(); m_Options = default; }

        EntityQueryBuilder Add(List<int> l, int id) { l.Add(id); return this; }
        public EntityQueryBuilder WithAll<T1>() => Add(m_All, TypeId<T1>.Value);
        public EntityQueryBuilder WithAll<T1, T2>() => WithAll<T1>().WithAll<T2>();
        public EntityQueryBuilder WithAny<T1>() => Add(m_Any, TypeId<T1>.Value);
        public EntityQueryBuilder WithNone<T1>() => Add(m_None, TypeId<T1>.Value);
        public EntityQueryBuilder WithOptions(EntityQueryOptions options) { m_Options = options; return this; }

        public EntityQuery Build(ref SystemState state)
        {
            var q = state.World.GetQuery(m_All, m_Any, m_None, m_Options);
            state.Data.AddQuery(q.m_Data);
            return q;
        }
        public EntityQuery Build(EntityManager entityManager) => entityManager.World.GetQuery(m_All, m_Any, m_None, m_Options);
    }
}
