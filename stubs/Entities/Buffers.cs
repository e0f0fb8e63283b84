// Stand-in for Unity.Entities (Entities 1.0): DynamicBuffer, ComponentLookup, BufferLookup, BlobAssetReference.
using System;

namespace Unity.Entities
{
    /// <summary>Handle on an entity's buffer; it aliases List-backed storage, so it stays valid across structural changes.</summary>
    public struct DynamicBuffer<T> where T : struct
    {
        internal readonly BufferData<T> Data;
        internal DynamicBuffer(BufferData<T> data) { Data = data; }

        public int Length => Data.Items.Count;

        public T this[int index]
        {
            get => Data.Items[index];
            set => Data.Items[index] = value;
        }

        public int Add(T elem) { Data.Items.Add(elem); return Data.Items.Count - 1; }
        public void Clear() => Data.Items.Clear();
        public void RemoveAt(int index) => Data.Items.RemoveAt(index);
        public Unity.Collections.NativeArray<T> ToNativeArray(Unity.Collections.Allocator allocator) => new Unity.Collections.NativeArray<T>(Data.Items.ToArray(), allocator);
    }

    /// <summary>Random access to component T of any entity; reads and writes the live store.</summary>
    public struct ComponentLookup<T> where T : struct
    {
        World m_World;
        internal ComponentLookup(World world) { m_World = world; }

        ComponentStore<T> Store => m_World.Data.StoreOrNull<T>();

        public bool HasComponent(Entity entity) => m_World.Data.Has(TypeId<T>.Value, entity);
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

        public bool HasComponent(Entity entity) => m_World.Data.Has(TypeId<T>.Value, entity);

        public DynamicBuffer<T> this[Entity entity] => m_World.EntityManager.GetBuffer<T>(entity);

        public void Update(ref SystemState state) { }
        public void Update(SystemBase system) { }
    }

    /// <summary>A reference to blob data in unmanaged memory (the physics colliders); copies share the blob.</summary>
    public unsafe struct BlobAssetReference<T> where T : unmanaged
    {
        void* m_Ptr;

        /// <summary>For other stand-ins: wraps memory they allocated with NativeMemory (freed by Dispose).</summary>
        internal static BlobAssetReference<T> StandInFromPointer(void* ptr) => new BlobAssetReference<T> { m_Ptr = ptr };

        public bool IsCreated => m_Ptr != null;
        public ref T Value => ref *(T*)m_Ptr;
        public void* GetUnsafePtr() => m_Ptr;
        public void Dispose() { System.Runtime.InteropServices.NativeMemory.Free(m_Ptr); m_Ptr = null; }
    }
}
