/*
 * Moves enemy-ship entities on a circle whose radius oscillates, while the circle's center drifts
 * toward the player each update. OnCreate caches the fixed-step group so OnUpdate can use its
 * timestep, since this system runs inside the physics fixed step. OnUpdate reads the managed
 * session and player singletons once, then runs the per-entity lambda on the main thread. The
 * lambda writes the rotator's state, the facing, and the linear velocity that physics then
 * integrates. MoveTowards is the helper that steps the center.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;
using Random = Unity.Mathematics.Random;

[BurstCompile]
[UpdateInGroup(typeof(BeforePhysicsSystemGroup))]
[RequireMatchingQueriesForUpdate]
public partial class ECSRotatorSystem : SystemBase
{
    private FixedStepSimulationSystemGroup FixedStepSimulation;
    
    protected override void OnCreate()
    {
        base.OnCreate();
        FixedStepSimulation = World.GetExistingSystemManaged<FixedStepSimulationSystemGroup>();
    }

    protected override void OnUpdate()
    {
        var commandBuffer = new EntityCommandBuffer(Allocator.Temp, PlaybackPolicy.SinglePlayback);
        float cursedSpeedMultiplier = SingletonMonoBehaviour<SessionManager>.Instance.CursedSpeed;
        float3 playerPosition = (float3)SingletonMonoBehaviour<PlayerShip>.Instance.transform.position;
        // The fixed timestep is used instead of the frame delta, so TimePassed advances once per
        // physics step.
        float deltaTime = FixedStepSimulation.Timestep;
        float3 up = new float3(0,1,0);
        var random = Helpers.CreateRandomECS();

        Entities.
            WithAll<ECSEnemyShip_ComponentData>().
            ForEach((ref ECSRotator_ComponentData rotator, ref PhysicsVelocity velocity, ref LocalTransform localTransform, in ECSEnemyShip_ComponentData enemyShip, Entity entity) =>
            {
                // The first pass picks a random speed in [MinMovementSpeed, MaxMovementSpeed),
                // takes the spawn position as the circle center and snaps the entity onto its
                // start point on the circle. Example: MovementSpeed 4 and Radius 2 give
                // RotationSpeed 2.
                if (rotator.Initialized == false)
                {                    
                    rotator.Initialized = true;
                    rotator.MovementSpeed = random.NextFloat(rotator.MinMovementSpeed, rotator.MaxMovementSpeed);
                    rotator.Center = localTransform.Position;
                    rotator.RotationSpeed = rotator.MovementSpeed / rotator.Radius;
                    
                    // The radius swings sinusoidally by FluctuationAmplitude around Radius.
                    // Example: amplitude 0.5 and Radius 2 keep it within [1.5, 2.5].
                    rotator.CurrentRadius = rotator.FluctuationAmplitude * math.sin(rotator.FluctuationFrequency * rotator.TimePassed) + rotator.Radius;
                    float3 circleOffset = new float3(rotator.CurrentRadius * math.cos(math.radians(rotator.TimePassed * rotator.RotationSpeed)),0,
                        rotator.CurrentRadius * math.sin(math.radians(rotator.TimePassed * rotator.RotationSpeed)));
                    rotator.TargetPos = circleOffset;
                    rotator.TargetPos = math.mul(quaternion.AxisAngle(up, math.radians(rotator.TimePassed * rotator.RotationSpeed)),rotator.TargetPos);
                    rotator.TargetPos += rotator.Center;
                    
                    localTransform.Position = rotator.TargetPos;
                }
                
                // Only ships in the Ready state advance time and move. Other ships keep whatever
                // velocity they already had.
                if(enemyShip.State == ECSEnemyShip_ComponentData.ShipStateId.Ready)
                {
                    rotator.TimePassed += deltaTime;
                    rotator.CurrentRadius = rotator.FluctuationAmplitude * math.sin(rotator.FluctuationFrequency * rotator.TimePassed) + rotator.Radius;
                    
                    // The angle here is TimePassed * RotationSpeed * CursedSpeed, used directly in
                    // radians. The quaternion below rotates this offset about the up axis by the
                    // same product passed through math.radians.
                    float3 circleOffset = new float3(rotator.CurrentRadius * math.cos(rotator.TimePassed * rotator.RotationSpeed * cursedSpeedMultiplier),0,
                        rotator.CurrentRadius * math.sin(rotator.TimePassed * rotator.RotationSpeed * cursedSpeedMultiplier));
                    rotator.TargetPos = circleOffset;
                    rotator.TargetPos = math.mul(quaternion.AxisAngle(up, math.radians(rotator.TimePassed * rotator.RotationSpeed * cursedSpeedMultiplier)),rotator.TargetPos);
                    // The step is a distance per update, not scaled by deltaTime, so the center
                    // closes on the player at SpeedTowardsPlayer * MovementSpeed * CursedSpeed per
                    // step.
                    rotator.Center = MoveTowards(rotator.Center, playerPosition, rotator.SpeedTowardsPlayer * rotator.MovementSpeed * cursedSpeedMultiplier);
                    rotator.TargetPos += rotator.Center;
                    var movementVector = rotator.TargetPos - localTransform.Position;
                    // When the entity is already on its target, the rotation and velocity are left
                    // unchanged, because normalize and LookRotation need a nonzero vector.
                    if (movementVector.Equals(float3.zero) == false)
                    {
                        localTransform.Rotation = quaternion.LookRotation(movementVector, up);
                        // Speed falls off inside one unit of the target. Example: MovementSpeed 4,
                        // CursedSpeed 1 and a 0.25-long vector give a speed of 1; any length of 1
                        // or more gives the full 4.
                        velocity.Linear = math.normalize(movementVector) * math.clamp(math.length(movementVector),0, 1) * rotator.MovementSpeed * cursedSpeedMultiplier;
                    }
                }
            }).Run();
        
        commandBuffer.Playback(EntityManager);
        commandBuffer.Dispose();
    }

    public static float3 MoveTowards(float3 current,float3 target, float maxDistanceDelta)
    {
        float deltaX = target.x - current.x;
        float deltaY = target.y - current.y;
        float deltaZ = target.z - current.z;
        float sqrDistance = deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ;
        // The squared distance is compared to avoid a square root. A zero distance also returns
        // here, which keeps the division below from dividing by zero.
        if (sqrDistance == 0f || sqrDistance <= maxDistanceDelta * maxDistanceDelta)
        {
            return target;
        }
        float distance = math.sqrt(sqrDistance);
        // Example: from (0,0,0) toward (3,0,4) with a step of 2, the distance is 5 and the result
        // is (1.2,0,1.6).
        return new float3(current.x + deltaX / distance * maxDistanceDelta, current.y + deltaY / distance * maxDistanceDelta, current.z + deltaZ / distance * maxDistanceDelta);
    }
}
