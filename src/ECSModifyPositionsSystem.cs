/*
 * Runs before physics and after ECSBlackholeShipSystem, and flattens every entity that has a
 * PhysicsVelocity and a LocalTransform onto the y = 0 plane. It zeroes both vertical position and
 * vertical velocity each update, on the main thread via Run, so physics never steps any vertical
 * motion.
 */
using Unity.Entities;
using Unity.Transforms;
using Unity.Burst;
using Unity.Collections;
using Unity.Physics;
using Unity.Physics.Systems;

[BurstCompile]
[UpdateInGroup(typeof(BeforePhysicsSystemGroup))]
[UpdateAfter(typeof(ECSBlackholeShipSystem))]
[RequireMatchingQueriesForUpdate]
public partial class ECSModifyPositionsSystem : SystemBase
{
    ECSFragmentManagerSystem ECSFragmentManagerSystemRef;

    protected override void OnCreate()
    {
        base.OnCreate();
        ECSFragmentManagerSystemRef = World.GetExistingSystemManaged<ECSFragmentManagerSystem>();
    }

    protected override void OnUpdate()
    {
        Entities.WithAll<PhysicsVelocity, LocalTransform>().ForEach((ref PhysicsVelocity velocity, ref LocalTransform localTransform, Entity entity) =>
        {
            localTransform.Position.y = 0;
            velocity.Linear.y = 0;
        }).Run();
    }
}
