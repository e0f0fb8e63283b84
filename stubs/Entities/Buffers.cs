// Stand-in for Unity.Entities (Entities 1.0): DynamicBuffer, ComponentLookup, BufferLookup, BlobAssetReference.
using System;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace Unity.Entities
{
    /// <summary>Handle on an entity's buffer; it aliases List-backed storage, so it stays valid across structural changes.</summary>
    public struct DynamicBuffer<T> where T : struct
    {
        internal readonly BufferData<T> Data;
        internal DynamicBuffer(BufferData<T> data) { Data = data; }

        public bool IsCreated => Data != null;
        public int Length => Data.Items.Count;
        public int Capacity => Data.Items.Capacity;
        public bool IsEmpty => Data.Items.Count == 0;

        public T this[int index]
        {
            get => Data.Items[index];
            set => Data.Items[index] = value;
        }

        public ref T ElementAt(int index)
        {
            if ((uint)index >= (uint)Data.Items.Count) throw new IndexOutOfRangeException($"Index {index} is out of range in DynamicBuffer of '{Data.Items.Count}' Length.");
            return ref CollectionsMarshal.AsSpan(Data.Items)[index];
        }

        public int Add(T elem) { Data.Items.Add(elem); return Data.Items.Count - 1; }
        public void Insert(int index, T elem) => Data.Items.Insert(index, elem);
        public void Clear() => Data.Items.Clear();
        public void RemoveAt(int index) => Data.Items.RemoveAt(index);
        public void RemoveRange(int index, int count) => Data.Items.RemoveRange(index, count);
        public void RemoveAtSwapBack(int index)
        {
            int last = Data.Items.Count - 1;
            Data.Items[index] = Data.Items[last];
            Data.Items.RemoveAt(last);
        }

        /// <summary>A copy of the elements (writes to it do not reach the buffer).</summary>
        public NativeArray<T> AsNativeArray() => ToNativeArray(Allocator.Temp);
        public NativeArray<T> ToNativeArray(Allocator allocator)
        {
            var a = new NativeArray<T>(Data.Items.Count, allocator);
            for (int i = 0; i < a.Length; i++) a[i] = Data.Items[i];
            return a;
        }
    }

    /// <summary>Random access to component T of any entity; reads and writes the live store.</summary>
    public struct ComponentLookup<T> where T : struct
    {
        World m_World;
        internal ComponentLookup(World world) { m_World = world; }

        ComponentStore<T> Store => m_World.Data.StoreOrNull<T>();

        public bool HasComponent(Entity entity) => m_World.Data.Has(TypeId<T>.Value, entity);
        public bool HasComponent(Entity entity, out bool entityExists)
        {
            entityExists = m_World.Data.Exists(entity);
            return HasComponent(entity);
        }

        public bool TryGetComponent(Entity entity, out T componentData)
        {
            if (HasComponent(entity)) { componentData = Store.Get(entity.Index); return true; }
            componentData = default;
            return false;
        }

        public T this[Entity entity]
        {
            get
            {
                if (!HasComponent(entity)) throw m_World.EntityManager.Missing(entity, typeof(T));
                return Store.Get(entity.Index);
            }
            set
            {
                if (!HasComponent(entity)) throw m_World.EntityManager.Missing(entity, typeof(T));
                Store.Ref(entity.Index) = value;
            }
        }

        public void Update(ref SystemState state) { }
        public void Update(SystemBase system) { }
    }

    /// <summary>Random access to buffer T of any entity.</summary>
    public struct BufferLookup<T> where T : struct
    {
        World m_World;
        internal BufferLookup(World world) { m_World = world; }

        public bool HasBuffer(Entity entity) => m_World.Data.Has(TypeId<T>.Value, entity);
        public bool HasComponent(Entity entity) => HasBuffer(entity);

        public bool TryGetBuffer(Entity entity, out DynamicBuffer<T> bufferData)
        {
            bufferData = HasBuffer(entity) ? this[entity] : default;
            return bufferData.IsCreated;
        }

        public DynamicBuffer<T> this[Entity entity] => m_World.EntityManager.GetBuffer<T>(entity);

        public void Update(ref SystemState state) { }
        public void Update(SystemBase system) { }
    }

    /// <summary>A reference to blob data in unmanaged memory (the physics colliders); copies share the blob.</summary>
    public unsafe struct BlobAssetReference<T> : IEquatable<BlobAssetReference<T>> where T : unmanaged
    {
        void* m_Ptr;

        /// <summary>For other stand-ins: wraps memory they allocated (never freed by this struct unless Dispose is called).</summary>
        internal static BlobAssetReference<T> StandInFromPointer(void* ptr) => new BlobAssetReference<T> { m_Ptr = ptr };

        public bool IsCreated => m_Ptr != null;
        public ref T Value => ref *(T*)m_Ptr;
        public void* GetUnsafePtr() => m_Ptr;
        public static BlobAssetReference<T> Null => default;

        public void Dispose()
        {
            if (m_Ptr != null) NativeMemory.Free(m_Ptr);
            m_Ptr = null;
        }

        public bool Equals(BlobAssetReference<T> other) => m_Ptr == other.m_Ptr;
        public override bool Equals(object obj) => obj is BlobAssetReference<T> b && Equals(b);
        public override int GetHashCode() => ((IntPtr)m_Ptr).GetHashCode();
        public static bool operator ==(BlobAssetReference<T> a, BlobAssetReference<T> b) => a.m_Ptr == b.m_Ptr;
        public static bool operator !=(BlobAssetReference<T> a, BlobAssetReference<T> b) => a.m_Ptr != b.m_Ptr;
    }
}
