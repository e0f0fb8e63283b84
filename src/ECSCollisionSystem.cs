/*
 * Turns the physics simulation's collision and trigger events into per-entity lists of touched
 * entities, running each fixed step after the physics group. OnCreate caches component and buffer
 * lookups in ComponentDataHandles and makes the system run only while some entity has both the
 * collision and trigger data components. OnUpdate refreshes those lookups and schedules a
 * collision-event job and then a trigger-event job, chained through state.Dependency. For each
 * side of an event that carries the matching data component, a job appends the other entity to
 * that side's collector buffer if it is not already there, and raises a Version counter when it
 * appends.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Physics;
using Unity.Physics.Systems;

[UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
[UpdateAfter(typeof(PhysicsSystemGroup))]
[RequireMatchingQueriesForUpdate]
[BurstCompile]
public partial struct ECSCollisionSystem : ISystem
{
    /// <summary>
    /// Built once in OnCreate, these lookups must be refreshed through Update before each
    /// scheduling.
    /// </summary>
    internal ComponentDataHandles m_ComponentDataHandles;

    EntityQuery query;

    [BurstCompile]
    public void OnCreate(ref SystemState state)
    {
        // Both components must be on the same entity to satisfy this query, though the jobs look
        // up each type separately.
        query = new EntityQueryBuilder(Allocator.Temp).WithAll<ECSCollisionComponentData>().WithAll<ECSTriggerComponentData>().Build(ref state);
        state.RequireForUpdate(query);

        m_ComponentDataHandles = new ComponentDataHandles(ref state);
    }

    [BurstCompile]
    public void OnDestroy(ref SystemState state)
    {
    }

    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        // Cached lookups go stale after structural changes, so they are refreshed on every update
        // before the jobs use them.
        m_ComponentDataHandles.Update(ref state);

        // Execute runs once per collision event of the current step, and chaining on
        // state.Dependency makes the job wait for earlier work.
        state.Dependency = new CollisionEventImpulseJob
        {
            PhysicsWorldRef = SystemAPI.GetSingleton<PhysicsWorldSingleton>().PhysicsWorld,
            CollisionEventImpulseData = m_ComponentDataHandles.CollisionEventImpulseData,
            CollisionCollectorBuffer = m_ComponentDataHandles.CollisionCollectorBuffer,
        }.Schedule(SystemAPI.GetSingleton<SimulationSingleton>(), state.Dependency);

        // Scheduled on the collision job's handle, so the two jobs run one after the other.
        state.Dependency = new TriggerEventImpulseJob
        {
            PhysicsWorldRef = SystemAPI.GetSingleton<PhysicsWorldSingleton>().PhysicsWorld,
            TriggerEventImpulseData = m_ComponentDataHandles.TriggerEventImpulseData,
            TriggerCollectorBuffer = m_ComponentDataHandles.TriggerCollectorBuffer
        }.Schedule(SystemAPI.GetSingleton<SimulationSingleton>(), state.Dependency);
    }

    /// <summary>
    /// Bundles the four lookups so they are created and refreshed together, and the jobs receive
    /// copies of these fields.
    /// </summary>
    internal struct ComponentDataHandles
    {
        public ComponentLookup<ECSCollisionComponentData> CollisionEventImpulseData;
        public BufferLookup<ECSCollisionCollectorBuffer> CollisionCollectorBuffer;
        public ComponentLookup<ECSTriggerComponentData> TriggerEventImpulseData;
        public BufferLookup<ECSTriggerCollectorBuffer> TriggerCollectorBuffer;

        public ComponentDataHandles(ref SystemState systemState)
        {
            CollisionEventImpulseData = systemState.GetComponentLookup<ECSCollisionComponentData>();
            TriggerEventImpulseData = systemState.GetComponentLookup<ECSTriggerComponentData>();
            CollisionCollectorBuffer = systemState.GetBufferLookup<ECSCollisionCollectorBuffer>();
            TriggerCollectorBuffer = systemState.GetBufferLookup<ECSTriggerCollectorBuffer>();
        }

        public void Update(ref SystemState systemState)
        {
            CollisionEventImpulseData.Update(ref systemState);
            TriggerEventImpulseData.Update(ref systemState);
            CollisionCollectorBuffer.Update(ref systemState);
            TriggerCollectorBuffer.Update(ref systemState);
        }
    }

    [BurstCompile]
    struct CollisionEventImpulseJob : ICollisionEventsJob
    {
        [ReadOnly] public PhysicsWorld PhysicsWorldRef;
        public ComponentLookup<ECSCollisionComponentData> CollisionEventImpulseData;
        public BufferLookup<ECSCollisionCollectorBuffer> CollisionCollectorBuffer;

        /// <summary>
        /// Both directions are checked, so if both entities carry the data component, each one
        /// records the other.
        /// </summary>
        public void Execute(CollisionEvent collisionEvent)
        {
            Entity entityA = collisionEvent.EntityA;
            Entity entityB = collisionEvent.EntityB;


            if (CollisionEventImpulseData.HasComponent(entityA))
            {
                AddCollisionToBuffer(entityA, entityB);
            }

            if (CollisionEventImpulseData.HasComponent(entityB))
            {
                AddCollisionToBuffer(entityB, entityA);
            }
        }

        /// <summary>
        /// Example: if A touches B in two events, the first adds B to A's buffer and raises Version
        /// from 0 to 1, and the second finds B and changes nothing. A later contact with C adds C
        /// and sets Version to 2. The indexer needs the owner to carry the collector buffer as
        /// well.
        /// </summary>
        private void AddCollisionToBuffer(Entity bufferOwner, Entity collideWith)
        {
            DynamicBuffer<ECSCollisionCollectorBuffer> collisionCollector = CollisionCollectorBuffer[bufferOwner];
            bool alreadyCollected = false;
            // This linear scan covers every entry currently stored, so an entity reported by many
            // events is stored once.
            for (var j = 0; j < collisionCollector.Length; j++)
            {
                if (collisionCollector[j].EntityRef == collideWith)
                {
                    alreadyCollected = true;
                    break;
                }
            }
            if (!alreadyCollected)
            {
                ECSCollisionComponentData updateCollisionData = CollisionEventImpulseData[bufferOwner];
                // Version changes only when an entry is appended, so a changed Version means the
                // buffer grew.
                updateCollisionData.Version++;
                CollisionEventImpulseData[bufferOwner] = updateCollisionData;

                collisionCollector.Add(new ECSCollisionCollectorBuffer { EntityRef = collideWith });
            }
        }
    }

    [BurstCompile]
    struct TriggerEventImpulseJob : ITriggerEventsJob
    {
        [ReadOnly] public PhysicsWorld PhysicsWorldRef;
        public ComponentLookup<ECSTriggerComponentData> TriggerEventImpulseData;
        public BufferLookup<ECSTriggerCollectorBuffer> TriggerCollectorBuffer;

        /// <summary>
        /// Handles trigger events on both sides, like the collision job, using its own component
        /// and buffer types.
        /// </summary>
        public void Execute(TriggerEvent triggerEvent)
        {
            Entity entityA = triggerEvent.EntityA;
            Entity entityB = triggerEvent.EntityB;


            if (TriggerEventImpulseData.HasComponent(entityA))
            {
                AddCollisionToBuffer(entityA, entityB);
            }

            if (TriggerEventImpulseData.HasComponent(entityB))
            {
                AddCollisionToBuffer(entityB, entityA);
            }
        }

        /// <summary>
        /// Uses the same logic as the collision version: it appends only entities not yet stored
        /// and raises Version on each append.
        /// </summary>
        private void AddCollisionToBuffer(Entity bufferOwner, Entity collideWith)
        {
            DynamicBuffer<ECSTriggerCollectorBuffer> triggerCollector = TriggerCollectorBuffer[bufferOwner];
            bool alreadyCollected = false;
            for (var j = 0; j < triggerCollector.Length; j++)
            {
                if (triggerCollector[j].EntityRef == collideWith)
                {
                    alreadyCollected = true;
                    break;
                }
            }
            if (!alreadyCollected)
            {
                ECSTriggerComponentData updateTriggerData = TriggerEventImpulseData[bufferOwner];
                updateTriggerData.Version++;
                TriggerEventImpulseData[bufferOwner] = updateTriggerData;

                triggerCollector.Add(new ECSTriggerCollectorBuffer { EntityRef = collideWith });
            }
        }
    }
}
