// Stand-in for Unity.Entities (Entities 1.0): EntityManager (structural changes apply at once).
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    /// <summary>A value handle on a World's entities. Lenient where the game relies on it: RemoveComponent on a dead
    /// entity or a missing component returns false, and GetComponentObject on a dead entity returns null.</summary>
    public struct EntityManager : IEquatable<EntityManager>
    {
        readonly World m_World;
        internal EntityManager(World world) { m_World = world; }
        public World World => m_World;
        internal EntityData D => m_World.Data;

        public bool Exists(Entity entity) => D.Exists(entity);

        public Entity CreateEntity(params ComponentType[] types)
        {
            var e = D.Create();
            if (types != null) foreach (var t in types) D.Store(t.TypeIndex).AddDefault(e.Index);
            return e;
        }

        // ---- components

        public bool HasComponent<T>(Entity entity) => D.Has(TypeId<T>.Value, entity);
        public bool HasBuffer<T>(Entity entity) where T : struct => D.Has(TypeId<T>.Value, entity);

        public T GetComponentData<T>(Entity entity) where T : struct
        {
            var s = D.StoreOrNull<T>();
            if (s == null || !D.Exists(entity) || !s.Has(entity.Index)) throw Missing(entity, typeof(T));
            return s.Get(entity.Index);
        }

        /// <summary>Throws if the entity lacks T (reveals missing baking).</summary>
        public void SetComponentData<T>(Entity entity, T componentData) where T : struct
        {
            var s = D.StoreOrNull<T>();
            if (s == null || !D.Exists(entity) || !s.Has(entity.Index)) throw Missing(entity, typeof(T));
            s.Ref(entity.Index) = componentData;
        }

        /// <summary>Adds T, or overwrites it when present.</summary>
        public bool AddComponentData<T>(Entity entity, T componentData) where T : struct
        {
            CheckExists(entity);
            var s = D.Store<T>();
            bool added = !s.Has(entity.Index);
            s.Set(entity.Index, componentData);
            return added;
        }

        public bool AddComponent<T>(Entity entity)
        {
            CheckExists(entity);
            var s = D.Store(TypeId<T>.Value);
            bool added = !s.Has(entity.Index);
            s.AddDefault(entity.Index);
            return added;
        }

        /// <summary>Shared components are stored like ordinary ones (PhysicsWorldIndex).</summary>
        public void AddSharedComponent<T>(Entity entity, T componentData) where T : struct => AddComponentData(entity, componentData);

        public bool RemoveComponent<T>(Entity entity)
        {
            if (!D.Exists(entity)) return false;
            var s = D.StoreOrNull(TypeId<T>.Value);
            if (s == null || !s.Has(entity.Index)) return false;
            s.Remove(entity.Index);
            return true;
        }

        // ---- buffers

        public DynamicBuffer<T> GetBuffer<T>(Entity entity, bool isReadOnly = false) where T : struct
        {
            var s = D.StoreOrNull(TypeId<T>.Value) as BufferStore<T>;
            if (s == null || !D.Exists(entity) || !s.Has(entity.Index)) throw Missing(entity, typeof(T));
            return new DynamicBuffer<T>(s.Get(entity.Index));
        }

        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : struct
        {
            CheckExists(entity);
            var s = D.BufferStore<T>();
            var data = new BufferData<T>();
            s.Set(entity.Index, data);
            return new DynamicBuffer<T>(data);
        }

        // ---- managed component objects

        public void AddComponentObject(Entity entity, object componentData)
        {
            CheckExists(entity);
            if (componentData == null) throw new ArgumentNullException(nameof(componentData));
            D.Store(TypeRegistry.Id(componentData.GetType())).SetBoxed(entity.Index, componentData);
        }

        /// <summary>Null for a dead entity or a missing object (the game null-checks the result).</summary>
        public T GetComponentObject<T>(Entity entity) where T : class
        {
            if (!D.Exists(entity)) return null;
            var s = D.StoreOrNull(TypeId<T>.Value);
            if (s != null && s.Has(entity.Index)) return (T)s.GetBoxed(entity.Index);
            foreach (var st in D.StoreList)
                if (!st.ComponentType.IsValueType && typeof(T).IsAssignableFrom(st.ComponentType) && st.Has(entity.Index)) return (T)st.GetBoxed(entity.Index);
            return null;
        }

        // ---- instantiate / destroy

        /// <summary>Clones the entity (its whole LinkedEntityGroup), drops Prefab and remaps Entity fields that point into the group.</summary>
        public Entity Instantiate(Entity srcEntity) => m_World.InstantiateGroup(srcEntity);

        public void Instantiate(Entity srcEntity, NativeArray<Entity> outputEntities)
        {
            for (int i = 0; i < outputEntities.Length; i++) outputEntities[i] = m_World.InstantiateGroup(srcEntity);
        }

        /// <summary>Destroys the entity and the members of its LinkedEntityGroup; dead entities are ignored.</summary>
        public void DestroyEntity(Entity entity) => m_World.DestroyGroup(entity);

        public void DestroyEntity(NativeArray<Entity> entities)
        {
            for (int i = 0; i < entities.Length; i++) m_World.DestroyGroup(entities[i]);
        }

        public void DestroyEntity(EntityQuery query)
        {
            var list = new List<Entity>();
            query.m_Data.CollectInto(list);
            foreach (var e in list) m_World.DestroyGroup(e);
        }

        // ---- queries

        public EntityQuery CreateEntityQuery(params ComponentType[] requiredComponents)
        {
            return m_World.GetQuery(Ids(requiredComponents), null, null, EntityQueryOptions.Default);
        }

        /// <summary>Cached per description, so calling it every frame is cheap.</summary>
        public EntityQuery CreateEntityQuery(params EntityQueryDesc[] queriesDesc)
        {
            var d = queriesDesc[0];
            return m_World.GetQuery(Ids(d.All), Ids(d.Any), Ids(d.None), d.Options);
        }
        static IEnumerable<int> Ids(ComponentType[] types) { if (types != null) foreach (var t in types) yield return t.TypeIndex; }

        // ---- helpers

        void CheckExists(Entity entity)
        {
            if (!D.Exists(entity)) throw new ArgumentException(entity == Entity.Null ? "The entity is Entity.Null." : $"The entity {entity} does not exist.");
        }

        internal Exception Missing(Entity entity, Type t)
        {
            if (!D.Exists(entity)) return new ArgumentException(entity == Entity.Null ? $"Entity.Null has no {t.Name}." : $"The entity {entity} does not exist (reading {t.Name}).");
            return new ArgumentException($"A component with type:{t.Name} has not been added to the entity {entity}.");
        }

        /// <summary>For other stand-ins: a ref to T of a live entity that has it (no checks).</summary>
        internal ref T GetRef<T>(Entity entity) => ref D.StoreOrNull<T>().Ref(entity.Index);
        /// <summary>For other stand-ins: appends the entities matching the query (snapshot).</summary>
        internal void Collect(EntityQuery query, List<Entity> into) => query.m_Data.CollectInto(into);

        public bool Equals(EntityManager other) => m_World == other.m_World;
        public override bool Equals(object obj) => obj is EntityManager m && Equals(m);
        public override int GetHashCode() => m_World?.GetHashCode() ?? 0;
    }
}
