/*
 * Each update before the physics step, and after the force-field system, adds each matching
 * entity's blackhole force to its linear velocity on the main thread.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Physics;
using Unity.Physics.Systems;

[BurstCompile]
[UpdateAfter(typeof(ECSForceFieldShipSystem))]
[UpdateInGroup(typeof(BeforePhysicsSystemGroup))]
[RequireMatchingQueriesForUpdate]
public partial class ECSBlackholeShipSystem : SystemBase
{
    protected override void OnUpdate()
    {
        Entities.ForEach((ref PhysicsVelocity velocity, in ECSBlackholeShipComponentData blackhole, Entity entity) =>
        {
            // The force is added to velocity as is, with no scaling by time step or mass.
            velocity.Linear += blackhole.Force;
        }).Run();
    }
}
