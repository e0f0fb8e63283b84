/*
 * Steers each enemy ship entity toward the player ship once per update, before physics runs. On
 * its first visit a ship draws a random top speed between its min and max speeds. While the ship
 * is Ready, its speed ramps up each fixed timestep, and its physics linear velocity is blended
 * toward a player-facing vector scaled by the session's speed multiplier.
 */
using Unity.Entities;
using Unity.Burst;
using Unity.Transforms;
using Unity.Mathematics;
using Unity.Physics.Systems;
using Unity.Physics;
using Unity.Collections;

[BurstCompile]
[UpdateInGroup(typeof(BeforePhysicsSystemGroup))] // For work too be scheduled before physics system
[RequireMatchingQueriesForUpdate]
public partial class ECSAcceleratorSystem : SystemBase
{
    private FixedStepSimulationSystemGroup FixedStepSimulation; // The parent system group for simulations

    #region Physics Detection

    protected override void OnCreate()
    {
        base.OnCreate();
        // Kept so OnUpdate can read the fixed timestep, which both the speed ramp and the velocity
        // blend use instead of the frame time.
        FixedStepSimulation = World.GetExistingSystemManaged<FixedStepSimulationSystemGroup>();
    }

    protected override void OnUpdate()
    {
        float3 playerPosition = SingletonMonoBehaviour<PlayerShip>.Instance.transform.position;
        float fixedDeltaTime = FixedStepSimulation.Timestep;
        float cursedSpeedMultiplier = SingletonMonoBehaviour<SessionManager>.Instance.CursedSpeed;
        Random random = Helpers.CreateRandomECS();

        Entities
            .ForEach((
                ref ECSAccelerator_ComponentData shipMovement,
                ref PhysicsVelocity velocity,
                in ECSEnemyShip_ComponentData enemyShip,
                in LocalTransform localTransform,
            Entity entity
                ) => {
                    // One-time setup per entity: MovementSpeed starts at zero so the ship ramps up
                    // from rest toward its drawn MaxSpeed.
                    if (!shipMovement.Initialized)
                    {
                        shipMovement.Initialized = true;
                        shipMovement.MaxSpeed = random.NextFloat(shipMovement.MinMovementSpeed, shipMovement.MaxMovementSpeed);
                        shipMovement.MovementSpeed = 0;
                    }

                    if (enemyShip.State == ECSEnemyShip_ComponentData.ShipStateId.Ready)
                    {
                        // Speed grows by Acceleration times the timestep only while below the cap,
                        // so it can pass MaxSpeed by up to one step.
                        if (shipMovement.MovementSpeed < shipMovement.MaxSpeed && shipMovement.CanAccelerate) { shipMovement.MovementSpeed += shipMovement.Acceleration * fixedDeltaTime; }
                        // Ships that cannot accelerate get a floor of NonAccelerationMovementSpeed
                        // instead of the ramp.
                        if (!shipMovement.CanAccelerate && shipMovement.MovementSpeed < shipMovement.NonAccelerationMovementSpeed) { shipMovement.MovementSpeed = shipMovement.NonAccelerationMovementSpeed; }

                        float3 shipToPlayerVelocity = (playerPosition) - localTransform.Position;
                        shipToPlayerVelocity = math.normalize(shipToPlayerVelocity);
                        // The blend factor is the timestep times 8; with a 0.02 timestep, velocity
                        // moves 16% of the way toward the target each update.
                        velocity.Linear = math.lerp(velocity.Linear, (shipToPlayerVelocity * shipMovement.MovementSpeed) * cursedSpeedMultiplier, fixedDeltaTime * 8);
                    }

                }).Run();
    }

   

    #endregion
}
