// Stand-in for Unity.Entities (Entities 1.0): the entity store behind EntityManager (sparse sets per component type).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Unity.Entities
{
    /// <summary>Process-wide component type ids (stable for the run; a world's stores are indexed by them).</summary>
    internal static class TypeRegistry
    {
        static readonly Dictionary<Type, int> s_Ids = new Dictionary<Type, int>();
        static readonly List<Type> s_Types = new List<Type> { null };
        internal static int Id(Type t)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(t, out int id)) { id = s_Types.Count; s_Types.Add(t); s_Ids[t] = id; }
                return id;
            }
        }
        internal static Type TypeOf(int id) { lock (s_Ids) return s_Types[id]; }
        internal static bool IsBuffer(Type t) => typeof(IBufferElementData).IsAssignableFrom(t);
    }

    internal static class TypeId<T> { internal static readonly int Value = TypeRegistry.Id(typeof(T)); }

    /// <summary>Per-entity list storage of a dynamic buffer; DynamicBuffer handles alias it.</summary>
    internal sealed class BufferData<T>
    {
        internal readonly List<T> Items;
        internal BufferData() { Items = new List<T>(); }
        internal BufferData(List<T> items) { Items = items; }
    }

    /// <summary>Sparse set: slotOf[entityIndex] is 1 + the dense slot (0 = absent).</summary>
    internal abstract class ComponentStore
    {
        internal readonly int TypeIdValue;
        internal readonly Type ComponentType;
        internal int[] SlotOf = new int[64];
        internal int[] Owners = new int[16];
        internal int Count;
        protected ComponentStore(Type t) { ComponentType = t; TypeIdValue = TypeRegistry.Id(t); }

        internal bool Has(int e) => (uint)e < (uint)SlotOf.Length && SlotOf[e] != 0;
        internal abstract void Remove(int e);
        internal abstract void AddDefault(int e);
        internal abstract void Copy(int src, int dst);
        internal abstract object GetBoxed(int e);
        internal abstract void SetBoxed(int e, object value);
        /// <summary>True if values (or buffer elements) hold Entity fields that Instantiate must remap.</summary>
        internal abstract bool HoldsEntities { get; }
        internal abstract void Remap(int e, Func<Entity, Entity> map);

        protected int NewSlot(int e)
        {
            if (e >= SlotOf.Length) Array.Resize(ref SlotOf, Math.Max(e + 1, SlotOf.Length * 2));
            if (Count == Owners.Length) { Array.Resize(ref Owners, Count * 2); GrowDense(Count * 2); }
            Owners[Count] = e;
            SlotOf[e] = ++Count;
            return Count - 1;
        }
        protected abstract void GrowDense(int size);
    }

    internal class ComponentStore<T> : ComponentStore
    {
        internal T[] Dense = new T[16];
        internal ComponentStore() : base(typeof(T)) { }
        protected ComponentStore(Type key) : base(key) { }
        protected override void GrowDense(int size) => Array.Resize(ref Dense, size);

        internal T Get(int e) => Dense[SlotOf[e] - 1];
        internal ref T Ref(int e) => ref Dense[SlotOf[e] - 1];
        internal void Set(int e, T value)
        {
            int slot = Has(e) ? SlotOf[e] - 1 : NewSlot(e);   // NewSlot may replace Dense
            Dense[slot] = value;
        }
        internal void SetIfPresent(int e, T value) { if (Has(e)) Dense[SlotOf[e] - 1] = value; }
        internal override void AddDefault(int e) { if (!Has(e)) { int slot = NewSlot(e); Dense[slot] = NewDefault(); } }
        protected virtual T NewDefault() => default;
        internal override void Remove(int e)
        {
            if (!Has(e)) return;
            int slot = SlotOf[e] - 1, last = Count - 1;
            if (slot != last) { Dense[slot] = Dense[last]; Owners[slot] = Owners[last]; SlotOf[Owners[slot]] = slot + 1; }
            Dense[last] = default;
            SlotOf[e] = 0;
            Count--;
        }
        internal override void Copy(int src, int dst) => Set(dst, CloneValue(Get(src)));
        protected virtual T CloneValue(T v) => v;
        internal override object GetBoxed(int e) => Get(e);
        internal override void SetBoxed(int e, object value) => Set(e, (T)value);
        internal override bool HoldsEntities => EntityRemapper<T>.Remap != null;
        internal override void Remap(int e, Func<Entity, Entity> map) => EntityRemapper<T>.Remap?.Invoke(ref Ref(e), map);
    }

    /// <summary>Store of a buffer element type T: one List-backed BufferData per entity.</summary>
    internal sealed class BufferStore<T> : ComponentStore<BufferData<T>> where T : struct
    {
        internal BufferStore() : base(typeof(T)) { }
        protected override BufferData<T> NewDefault() => new BufferData<T>();
        protected override BufferData<T> CloneValue(BufferData<T> v) => new BufferData<T>(new List<T>(v.Items));
        internal override object GetBoxed(int e) => new DynamicBuffer<T>(Get(e));
        internal override void SetBoxed(int e, object value) => Set(e, ((DynamicBuffer<T>)value).Data);
        internal override bool HoldsEntities => EntityRemapper<T>.Remap != null;
        internal override void Remap(int e, Func<Entity, Entity> map)
        {
            var remap = EntityRemapper<T>.Remap;
            if (remap == null) return;
            var span = CollectionsMarshal.AsSpan(Get(e).Items);
            for (int i = 0; i < span.Length; i++) remap(ref span[i], map);
        }
    }

    internal delegate void RefRemap<T>(ref T value, Func<Entity, Entity> map);

    /// <summary>Rewrites every Entity field of a T (nested structs and ValueTuples included) through a map; null if T holds none.</summary>
    internal static class EntityRemapper<T>
    {
        internal static readonly RefRemap<T> Remap = Build();

        static RefRemap<T> Build()
        {
            if (!typeof(T).IsValueType || typeof(T) == typeof(Entity)) return null;
            var v = Expression.Parameter(typeof(T).MakeByRefType(), "v");
            var map = Expression.Parameter(typeof(Func<Entity, Entity>), "map");
            var body = new List<Expression>();
            Collect(v, typeof(T), map, body, 0);
            if (body.Count == 0) return null;
            return Expression.Lambda<RefRemap<T>>(Expression.Block(body), v, map).Compile();
        }

        static void Collect(Expression target, Type type, ParameterExpression map, List<Expression> body, int depth)
        {
            if (depth > 6) return;
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var ft = f.FieldType;
                if (f.IsInitOnly || ft.IsPointer || !ft.IsValueType || ft.IsPrimitive || ft.IsEnum) continue;
                var access = Expression.Field(target, f);
                if (ft == typeof(Entity)) body.Add(Expression.Assign(access, Expression.Invoke(map, access)));
                else Collect(access, ft, map, body, depth + 1);
            }
        }
    }

    /// <summary>All entity and component data of one World.</summary>
    internal sealed class EntityData
    {
        internal int[] Versions = new int[256];
        internal bool[] Alive = new bool[256];
        internal int Next = 1;                       // index 0 is never used, so Entity.Null never exists
        readonly Stack<int> m_Free = new Stack<int>();
        internal int AliveCount;
        internal ComponentStore[] Stores = new ComponentStore[64];
        internal readonly List<ComponentStore> StoreList = new List<ComponentStore>();

        internal bool Exists(Entity e) => e.Index > 0 && e.Index < Next && Alive[e.Index] && Versions[e.Index] == e.Version;

        internal Entity Create()
        {
            int i;
            if (m_Free.Count > 0) i = m_Free.Pop();
            else
            {
                i = Next++;
                if (i >= Versions.Length) { Array.Resize(ref Versions, i * 2); Array.Resize(ref Alive, i * 2); }
                Versions[i] = 0;
            }
            Versions[i]++;
            Alive[i] = true;
            AliveCount++;
            return new Entity(i, Versions[i]);
        }

        internal void Destroy(int i)
        {
            for (int s = 0; s < StoreList.Count; s++) StoreList[s].Remove(i);
            Alive[i] = false;
            Versions[i]++;
            AliveCount--;
            m_Free.Push(i);
        }

        internal ComponentStore StoreOrNull(int id) => id < Stores.Length ? Stores[id] : null;

        internal ComponentStore Store(int id)
        {
            var s = StoreOrNull(id);
            if (s != null) return s;
            var t = TypeRegistry.TypeOf(id);
            var storeType = TypeRegistry.IsBuffer(t) ? typeof(BufferStore<>).MakeGenericType(t) : typeof(ComponentStore<>).MakeGenericType(t);
            s = (ComponentStore)Activator.CreateInstance(storeType, true);
            if (id >= Stores.Length) Array.Resize(ref Stores, Math.Max(id + 1, Stores.Length * 2));
            Stores[id] = s;
            StoreList.Add(s);
            return s;
        }

        internal ComponentStore<T> Store<T>() => (ComponentStore<T>)Store(TypeId<T>.Value);
        internal ComponentStore<T> StoreOrNull<T>() => (ComponentStore<T>)StoreOrNull(TypeId<T>.Value);
        internal BufferStore<T> BufferStore<T>() where T : struct => (BufferStore<T>)Store(TypeId<T>.Value);
        internal bool Has(int typeId, Entity e) => Exists(e) && (StoreOrNull(typeId)?.Has(e.Index) ?? false);
    }
}
