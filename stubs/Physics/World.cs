// Stand-in for Unity.Physics (Unity Physics package): PhysicsWorld/CollisionWorld queries, simulation events and event jobs.
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;

namespace Unity.Physics
{
    /// <summary>Queries over the bodies currently in the physics world; each query reads live entity data.</summary>
    public struct CollisionWorld
    {
        internal int EngineId;

        public int NumBodies => PhysicsEngine.Get(EngineId)?.Count ?? 0;

        /// <summary>Sphere swept along direction for maxDistance; distance 0 is an overlap test. Hits are appended.</summary>
        public bool SphereCastAll(float3 origin, float radius, float3 direction, float maxDistance, ref NativeList<ColliderCastHit> outHits, CollisionFilter filter)
            => PhysicsEngine.Get(EngineId)?.SphereCast(origin, radius, direction, maxDistance, ref outHits, filter) ?? false;

        public bool BoxCastAll(float3 center, quaternion orientation, float3 halfExtents, float3 direction, float maxDistance, ref NativeList<ColliderCastHit> outHits, CollisionFilter filter)
            => PhysicsEngine.Get(EngineId)?.BoxCast(center, orientation, halfExtents, direction, maxDistance, ref outHits, filter) ?? false;
    }

    public struct PhysicsWorld
    {
        internal int EngineId;

        public CollisionWorld CollisionWorld => new CollisionWorld { EngineId = EngineId };
        public int NumBodies => CollisionWorld.NumBodies;

        public bool SphereCastAll(float3 origin, float radius, float3 direction, float maxDistance, ref NativeList<ColliderCastHit> outHits, CollisionFilter filter)
            => CollisionWorld.SphereCastAll(origin, radius, direction, maxDistance, ref outHits, filter);
        public bool BoxCastAll(float3 center, quaternion orientation, float3 halfExtents, float3 direction, float maxDistance, ref NativeList<ColliderCastHit> outHits, CollisionFilter filter)
            => CollisionWorld.BoxCastAll(center, orientation, halfExtents, direction, maxDistance, ref outHits, filter);
    }

    /// <summary>Singleton component giving access to the physics world (SystemAPI.GetSingleton).</summary>
    public struct PhysicsWorldSingleton : IComponentData
    {
        internal int EngineId;

        public PhysicsWorld PhysicsWorld => new PhysicsWorld { EngineId = EngineId };
        public CollisionWorld CollisionWorld => new CollisionWorld { EngineId = EngineId };
        public int NumBodies => CollisionWorld.NumBodies;

        public bool SphereCastAll(float3 origin, float radius, float3 direction, float maxDistance, ref NativeList<ColliderCastHit> outHits, CollisionFilter filter)
            => CollisionWorld.SphereCastAll(origin, radius, direction, maxDistance, ref outHits, filter);
        public bool BoxCastAll(float3 center, quaternion orientation, float3 halfExtents, float3 direction, float maxDistance, ref NativeList<ColliderCastHit> outHits, CollisionFilter filter)
            => CollisionWorld.BoxCastAll(center, orientation, halfExtents, direction, maxDistance, ref outHits, filter);
    }

    /// <summary>Singleton component holding the events of the last simulation step.</summary>
    public struct SimulationSingleton : IComponentData
    {
        internal int EngineId;
    }

    public struct ColliderCastHit
    {
        public Entity Entity;
        public int RigidBodyIndex;
        public float Fraction;        // 0 for overlaps
        public float3 Position;       // centre of the hit collider
        public float3 SurfaceNormal;
    }

    public struct RaycastHit
    {
        public Entity Entity;
        public int RigidBodyIndex;
        public float Fraction;
        public float3 Position;
        public float3 SurfaceNormal;
    }

    public struct CollisionEvent
    {
        public Entity EntityA, EntityB;
        public int BodyIndexA, BodyIndexB;
        public float3 Normal;         // from A to B
    }

    public struct TriggerEvent
    {
        public Entity EntityA, EntityB;
        public int BodyIndexA, BodyIndexB;
    }

    public interface ICollisionEventsJob { void Execute(CollisionEvent collisionEvent); }
    public interface ITriggerEventsJob { void Execute(TriggerEvent triggerEvent); }

    public static class ICollisionEventJobExtensions
    {
        /// <summary>Runs Execute at once over the last step's collision events.</summary>
        public static JobHandle Schedule<T>(this T jobData, SimulationSingleton simulation, JobHandle inputDeps) where T : struct, ICollisionEventsJob
        {
            var e = PhysicsEngine.Get(simulation.EngineId);
            if (e != null)
                for (int i = 0; i < e.CollisionEventCount; i++) jobData.Execute(e.CollisionEvents[i]);
            return inputDeps;
        }
    }

    public static class ITriggerEventJobExtensions
    {
        /// <summary>Runs Execute at once over the last step's trigger events.</summary>
        public static JobHandle Schedule<T>(this T jobData, SimulationSingleton simulation, JobHandle inputDeps) where T : struct, ITriggerEventsJob
        {
            var e = PhysicsEngine.Get(simulation.EngineId);
            if (e != null)
                for (int i = 0; i < e.TriggerEventCount; i++) jobData.Execute(e.TriggerEvents[i]);
            return inputDeps;
        }
    }

    /// <summary>Imported with `using static`; deliberately declares nothing that could hide Unity.Mathematics.math names.</summary>
    public static class Math { }
}

namespace Unity.Physics.Aspects
{
    internal static class NamespaceAnchor { }
}
