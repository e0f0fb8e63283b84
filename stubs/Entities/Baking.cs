// Stand-in for Unity.Entities baking (Baker<T>) and the StandIn baking driver that turns authoring GameObjects into entities.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace Unity.Entities
{
    /// <summary>Base of all bakers: maps authoring GameObjects to entities and adds components to them.</summary>
    public abstract class IBaker
    {
        internal BakingSession m_Session;
        internal GameObject m_GameObject;

        internal abstract void InvokeBake(Component authoring);

        /// <summary>The entity of the GameObject being baked (every baked GameObject gets transforms, whatever the flags).</summary>
        public Entity GetEntity(TransformUsageFlags flags) => m_Session.EntityOf(m_GameObject);
        /// <summary>A GameObject of the baked hierarchy, or a prefab asset (baked once, as prefab entities); null gives Entity.Null.</summary>
        public Entity GetEntity(GameObject authoring, TransformUsageFlags flags) => m_Session.EntityOf(authoring);
        public Entity GetEntity(Component authoring, TransformUsageFlags flags) => authoring == null ? Entity.Null : m_Session.EntityOf(authoring.gameObject);

        public void AddComponent<T>(Entity entity, in T component) where T : struct => m_Session.EntityManager.AddComponentData(entity, component);
        public void AddComponent<T>(Entity entity) where T : struct => m_Session.EntityManager.AddComponent<T>(entity);
        public void SetComponent<T>(Entity entity, in T component) where T : struct => m_Session.EntityManager.SetComponentData(entity, component);
        public void AddSharedComponent<T>(Entity entity, T component) where T : struct => m_Session.EntityManager.AddSharedComponent(entity, component);
        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : struct => m_Session.EntityManager.AddBuffer<T>(entity);
        public void AppendToBuffer<T>(Entity entity, T element) where T : struct
        {
            var em = m_Session.EntityManager;
            (em.HasBuffer<T>(entity) ? em.GetBuffer<T>(entity) : em.AddBuffer<T>(entity)).Add(element);
        }

        /// <summary>For built-in bakers (physics): the GameObject being baked.</summary>
        internal GameObject BakingGameObject => m_GameObject;
        /// <summary>For built-in bakers (physics): after baking, the entity loses its Parent and its LocalTransform becomes its pose in the baked hierarchy's root space.</summary>
        internal void SetAsPhysicsBody(Entity entity) => m_Session.Bodies.Add(entity);
    }

    public abstract class Baker<TAuthoringType> : IBaker where TAuthoringType : Component
    {
        public abstract void Bake(TAuthoringType authoring);
        internal override void InvokeBake(Component authoring) => Bake((TAuthoringType)authoring);
    }

    /// <summary>The baking state of one World: GameObject -> entity map (prefab assets are baked once) and the bakers.</summary>
    internal sealed class BakingSession
    {
        internal readonly World World;
        internal EntityManager EntityManager => World.EntityManager;
        readonly Dictionary<GameObject, Entity> m_Entities = new Dictionary<GameObject, Entity>();
        readonly Dictionary<Type, IBaker[]> m_Bakers = new Dictionary<Type, IBaker[]>();
        Dictionary<Type, List<Type>> m_BakerTypes;
        internal readonly HashSet<Entity> Bodies = new HashSet<Entity>();

        internal BakingSession(World world) { World = world; }

        internal Entity EntityOf(GameObject go)
        {
            if (go == null) return Entity.Null;
            if (m_Entities.TryGetValue(go, out var e) && EntityManager.Exists(e)) return e;
            var root = go.transform;
            while (root.parent != null) root = root.parent;
            Bake(new List<GameObject> { root.gameObject }, prefab: true);
            if (m_Entities.TryGetValue(go, out e)) return e;
            UnityEngine.Debug.LogError($"Baking: no entity for {go.name}");
            return Entity.Null;
        }

        /// <summary>Bakes hierarchies: entities and transforms first (so cross references resolve), then every baker, then bodies and LocalToWorld.</summary>
        internal void Bake(List<GameObject> tops, bool prefab)
        {
            var em = EntityManager;
            var batch = new List<(GameObject go, Entity e)>();
            foreach (var top in tops)
            {
                var gos = new List<GameObject>();
                Collect(top.transform, gos);
                foreach (var go in gos) { var e = em.CreateEntity(); m_Entities[go] = e; batch.Add((go, e)); }
                foreach (var go in gos)
                {
                    var e = m_Entities[go];
                    var t = go.transform;
                    var s = t.localScale;
                    bool uniform = Math.Abs(s.x - s.y) < 1e-5f && Math.Abs(s.x - s.z) < 1e-5f;
                    em.AddComponentData(e, new LocalTransform { Position = t.localPosition, Rotation = t.localRotation, Scale = uniform ? s.x : 1f });
                    if (!uniform) em.AddComponentData(e, new PostTransformMatrix { Value = float4x4.Scale(s.x, s.y, s.z) });
                    em.AddComponentData(e, new LocalToWorld { Value = float4x4.identity });
                    if (go != top) em.AddComponentData(e, new Parent { Value = m_Entities[t.parent.gameObject] });
                    if (prefab) em.AddComponent<Prefab>(e);
                    if (IsDisabled(go, top, prefab)) em.AddComponent<Disabled>(e);
                }
                if (prefab)
                {
                    var leg = em.AddBuffer<LinkedEntityGroup>(m_Entities[top]);
                    foreach (var go in gos) leg.Add(new LinkedEntityGroup { Value = m_Entities[go] });
                }
            }
            foreach (var (go, e) in batch)
                foreach (var c in go.GetComponents<Component>())
                {
                    if (c == null) continue;
                    foreach (var baker in BakersFor(c.GetType()))
                    {
                        baker.m_Session = this;
                        baker.m_GameObject = go;
                        try { baker.InvokeBake(c); }
                        catch (Exception ex) { World.LogException($"{baker.GetType().Name} baking {go.name}", ex); }
                    }
                }
            foreach (var (go, e) in batch)
                if (Bodies.Remove(e) && em.HasComponent<Parent>(e))
                {
                    em.RemoveComponent<Parent>(e);
                    em.SetComponentData(e, PoseInRoot(go.transform));
                }
            TransformMath.UpdateSome(World.Data, batch.Select(b => b.e));
        }

        static void Collect(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), into);
        }

        static bool IsDisabled(GameObject go, GameObject top, bool prefab)
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                if (t.gameObject == top) return !prefab && !top.activeSelf;
                if (!t.gameObject.activeSelf) return true;
            }
            return false;
        }

        /// <summary>The pose of t composed up to (and including) its hierarchy root, with uniform scale taken from x.</summary>
        static LocalTransform PoseInRoot(Transform t)
        {
            Vector3 pos = t.localPosition;
            Quaternion rot = t.localRotation;
            float scale = t.localScale.x;
            for (var p = t.parent; p != null; p = p.parent)
            {
                pos = p.localRotation * (pos * p.localScale.x) + p.localPosition;
                rot = p.localRotation * rot;
                scale *= p.localScale.x;
            }
            return new LocalTransform { Position = pos, Rotation = rot, Scale = scale };
        }

        IBaker[] BakersFor(Type authoringType)
        {
            if (m_Bakers.TryGetValue(authoringType, out var bakers)) return bakers;
            m_BakerTypes ??= FindBakerTypes();
            bakers = m_BakerTypes.TryGetValue(authoringType, out var types) ? types.Select(t => (IBaker)Activator.CreateInstance(t, true)).ToArray() : Array.Empty<IBaker>();
            return m_Bakers[authoringType] = bakers;
        }

        /// <summary>Concrete Baker&lt;T&gt; types of the stand-ins (built-in bakers, first) and of the game assemblies.</summary>
        static Dictionary<Type, List<Type>> FindBakerTypes()
        {
            var map = new Dictionary<Type, List<Type>>();
            var assemblies = new List<Assembly> { typeof(IBaker).Assembly };
            foreach (var a in StandIn.Engine.Options.GameAssemblies) if (!assemblies.Contains(a)) assemblies.Add(a);
            foreach (var a in assemblies)
                foreach (var t in World.LoadableTypes(a).Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters).OrderBy(t => t.FullName, StringComparer.Ordinal))
                    for (var b = t.BaseType; b != null; b = b.BaseType)
                        if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(Baker<>))
                        {
                            var authoring = b.GetGenericArguments()[0];
                            if (!map.TryGetValue(authoring, out var list)) map[authoring] = list = new List<Type>();
                            list.Add(t);
                            break;
                        }
            return map;
        }
    }
}

namespace StandIn
{
    /// <summary>The baking driver (what Unity's sub-scene import does).</summary>
    public static class Baking
    {
        /// <summary>
        /// Bakes authoring content into World.DefaultGameObjectInjectionWorld. If root carries a Unity.Scenes.SubScene, each
        /// child of root is baked as a top-level object (no Prefab tag) and the children are destroyed afterwards; otherwise
        /// root itself is baked (and left alone). Referenced prefab assets are baked once per world as Prefab entities with a
        /// LinkedEntityGroup. Authoring MonoBehaviours get no lifecycle calls: build root inactive, or as a prefab asset.
        /// </summary>
        public static void BakeSubScene(GameObject root)
        {
            var world = Unity.Entities.World.DefaultGameObjectInjectionWorld ?? throw new InvalidOperationException("BakeSubScene: no default world (Engine.Start first).");
            var session = world.Baking ??= new Unity.Entities.BakingSession(world);
            bool isSubScene = root.GetComponent<Unity.Scenes.SubScene>() != null;
            var tops = new List<GameObject>();
            if (isSubScene) for (int i = 0; i < root.transform.childCount; i++) tops.Add(root.transform.GetChild(i).gameObject);
            else tops.Add(root);
            session.Bake(tops, prefab: false);
            if (isSubScene) foreach (var go in tops) UnityEngine.Object.Destroy(go);
        }
    }
}
