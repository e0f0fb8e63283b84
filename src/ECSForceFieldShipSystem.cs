/*
 * Scales the linear velocity of each entity carrying ECSForceFieldShipComponentData by a
 * multiplier eased over time. The multiplier ramps in with a quadratic ease-in while entering and
 * out with a quadratic ease-out while exiting. Once an exit has lasted its TimeLength, the
 * component is removed through a command buffer played back after the loop.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Physics;
using Unity.Collections;
using Unity.Burst;

[BurstCompile]
[UpdateAfter(typeof(ECSAcceleratorSystem))]
[UpdateAfter(typeof(ECSDasherSystem))]
[UpdateAfter(typeof(ECSDirectionalWalkerSystem))]
[UpdateAfter(typeof(ECSFolowerSystem))]
[UpdateAfter(typeof(ECSGridWalkerSystem))]
[UpdateAfter(typeof(ECSRoamerSystem))]
[UpdateAfter(typeof(ECSRotatorSystem))]
[UpdateInGroup(typeof(Unity.Physics.Systems.BeforePhysicsSystemGroup))]
[RequireMatchingQueriesForUpdate]
public partial class ECSForceFieldShipSystem : SystemBase
{
    private FixedStepSimulationSystemGroup FixedStepSimulation;

    protected override void OnCreate()
    {
        base.OnCreate();

        this.FixedStepSimulation = World.GetExistingSystemManaged<FixedStepSimulationSystemGroup>();
    }

    protected override void OnUpdate()
    {
        var fixedTimestep = this.FixedStepSimulation.Timestep;
        var elapsedTime = UnityEngine.Time.time;

        // Components cannot be removed while ForEach iterates, so removals are queued here. Temp
        // allocation suffices because the buffer is played back and disposed within this update.
        var frameCmd = new EntityCommandBuffer(Unity.Collections.Allocator.Temp);
        var activeFields = 0;

        Entities.ForEach((Entity entity, ref PhysicsVelocity velocity, in ECSForceFieldShipComponentData forceField) =>
        {
            // Stays 0 for any state other than Enter or Exit, which zeroes the linear velocity
            // below.
            var forceMultiplier = 0.0f;
            activeFields++;

            switch (forceField.Id)
            {
                case ECSForceFieldShipComponentData.ForceFieldStateId.Enter:
                    {
                        forceMultiplier = Interpolations.GetValue(forceField.StartForceMultiplier, forceField.EndForceMultiplier,
                            InterpolationTypeId.QuadraticEaseIn, forceField.TimeChangedState, forceField.TimeLength, elapsedTime);
                    }
                    break;
                case ECSForceFieldShipComponentData.ForceFieldStateId.Exit:
                    {
                        forceMultiplier = Interpolations.GetValue(forceField.StartForceMultiplier, forceField.EndForceMultiplier,
                            InterpolationTypeId.QuadraticEaseOut, forceField.TimeChangedState, forceField.TimeLength, elapsedTime);

                        // Measured against UnityEngine.Time.time. For example, with
                        // TimeChangedState 2.0 and TimeLength 0.5, the component is removed from
                        // time 2.5 on.
                        if (elapsedTime - forceField.TimeChangedState >= forceField.TimeLength)
                        {
                            frameCmd.RemoveComponent<ECSForceFieldShipComponentData>(entity);
                        }
                    }
                    break;
            }

            // The current velocity is scaled on every update, so the effect compounds: a steady
            // 0.9 leaves 0.729 of the speed after three updates.
            velocity.Linear *= forceMultiplier;

        }).Run();

        frameCmd.Playback(this.EntityManager);
        frameCmd.Dispose();
    }
}
