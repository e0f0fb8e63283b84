/*
 * Steers follower enemies toward the player ship before physics runs. On its first pass each
 * follower picks a random speed between its minimum and maximum. After that, only ships in the
 * Ready state blend their linear velocity toward the player. The target is that speed times the
 * session's cursed speed multiplier, and the blend rate comes from the fixed physics timestep.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using RaycastHit = Unity.Physics.RaycastHit;

[BurstCompile]
[UpdateInGroup(typeof(BeforePhysicsSystemGroup))]
[RequireMatchingQueriesForUpdate]
public partial class ECSFolowerSystem : SystemBase
{
    private FixedStepSimulationSystemGroup FixedStepSimulation;
    [Preserve]
    protected override void OnCreate()
    {
        base.OnCreate();

        // Cached so that OnUpdate can read the fixed physics step rather than the frame delta.
        FixedStepSimulation = World.GetExistingSystemManaged<FixedStepSimulationSystemGroup>();
    }

    [Preserve]
    protected override void OnUpdate()
    {
        var ecb = new EntityCommandBuffer(Allocator.Temp);

        var cursedSpeedMultiplier = SingletonMonoBehaviour<SessionManager>.Instance.CursedSpeed;
        float3 playerPosition = PlayerShip.Instance.transform.position;
        var timeDelta = FixedStepSimulation.Timestep;
        var random = Helpers.CreateRandomECS();

       

        Entities
            .ForEach((ref ECSFollower_ComponentData follower, 
                ref PhysicsVelocity velocity, 
                in ECSEnemyShip_ComponentData enemyShip,
                in LocalTransform localTransform,
                Entity entity) =>
            {


                // The flag is written back through the ref parameter, so the random speed is drawn
                // once per entity.
                if (!follower.Initialized)
                {
                    follower.Initialized = true;
                    follower.MovementSpeed = random.NextFloat(follower.MinMovementSpeed,
                        follower.MaxMovementSpeed);
                }

                if (enemyShip.State == ECSEnemyShip_ComponentData.ShipStateId.Ready)
                {
                    var lookDirection = playerPosition - localTransform.Position;
                    lookDirection = math.normalize(lookDirection);

                    // The lerp factor is timestep × 15. With a 0.02 s step it is 0.3, so each step
                    // closes 30% of the gap to the target velocity.
                    velocity.Linear =
                        math.lerp(velocity.Linear,  lookDirection * follower.MovementSpeed * cursedSpeedMultiplier, timeDelta * 15f);

                  
                }
                



            }).Run();

        ecb.Playback(this.EntityManager);
        ecb.Dispose();

    }
}
