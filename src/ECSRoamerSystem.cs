/*
 * Steers the roaming enemy ships by writing a linear velocity onto entities that have roamer,
 * velocity, enemy-ship and transform data. A state machine kept in the roamer component switches
 * between three states. In Roaming, the heading is turned by a random angle that is re-rolled on
 * an interval. In BoarderManeuver, the heading blends toward its reflection off the nearest
 * border. In ReturningToArena, the ship heads for a random point after leaving the world
 * rectangle. The two static helpers test positions against that origin-centred rectangle shrunk by
 * a margin, and pick the inward normal of the nearest edge.
 */
using AOT;
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Extensions;
using Unity.Physics.Systems;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Scripting;

[BurstCompile]
[RequireMatchingQueriesForUpdate]
[UpdateInGroup(typeof(BeforePhysicsSystemGroup))]
public partial class ECSRoamerSystem : SystemBase
{
    private FixedStepSimulationSystemGroup FixedStepSimulation;

    [Preserve]
    protected override void OnCreate()
    {
        base.OnCreate();
        // Looked up once and read for its Timestep in OnUpdate, so the group must already exist in
        // this World when the system is created.
        FixedStepSimulation = World.GetExistingSystemManaged<FixedStepSimulationSystemGroup>();
    }

    [Preserve]
    protected override void OnUpdate()
    {
        var ecb = new EntityCommandBuffer(Allocator.Temp, PlaybackPolicy.SinglePlayback);

        // These values are read on the main thread and captured by the Burst lambda; worldSize is
        // a float2 whose y component is used for the z axis.
        var cursedSpeedMultiplier = SessionManager.Instance.CursedSpeed;
        var deltaTime = FixedStepSimulation.Timestep;
        var playerPos = PlayerShip.Instance.transform.position;
        var worldSize = GridSurvivors_BackgroundGrid.Instance.WorldSize;
        var random = Helpers.CreateRandomECS();

        Entities
            .WithAll<ECSEnemyShip_ComponentData, LocalTransform>()
            .WithBurst()
            .ForEach((ref ECSRoamer_ComponentData roamer, ref PhysicsVelocity velocity, in ECSEnemyShip_ComponentData enemyShip, in LocalTransform localTransform, Entity entity) =>
            {
                // initialize
                if (roamer.Initialized == false)
                {
                    roamer.Initialized = true;
                    // Speed is rolled once per entity and kept in the component, so afterwards
                    // only the cursed multiplier changes it.
                    roamer.MovementSpeed = random.NextFloat(roamer.MinMovementSpeed, roamer.MaxMovementSpeed);
                    roamer.CurrentState = ECSRoamer_ComponentData.State.Roaming;

                    // get random position
                    float3 targetRandom;
                    // Points are drawn in the world rectangle until one lies more than 5 units
                    // away, so the direction below is never normalized from a near-zero vector.
                    do
                    {
                        var randomX = random.NextFloat(-worldSize.x * 0.5f, worldSize.x * 0.5f);
                        var randomZ = random.NextFloat(-worldSize.y * 0.5f, worldSize.y * 0.5f);
                        targetRandom = new float3(randomX, 0f, randomZ);
                    }
                    while (math.distance(localTransform.Position, targetRandom) <= 5f);

                    // set the starting point
                    roamer.CurrentDirection = targetRandom - localTransform.Position;
                    roamer.CurrentDirection = math.normalize(roamer.CurrentDirection);
                    roamer.CurrentRoamingAngle = random.NextFloat(-roamer.RandomRotationAngle, roamer.RandomRotationAngle);
                }
              
                // Ships in any other state are skipped entirely, so their velocity keeps whatever
                // value it last had.
                if(enemyShip.State == ECSEnemyShip_ComponentData.ShipStateId.Ready) {
               
                    // roaming random behaviour
                    if (roamer.CurrentState == ECSRoamer_ComponentData.State.Roaming)
                    {
                        roamer.TimePassed_ChangeRoamingAngle += deltaTime;
                        // Once the accumulated time exceeds the interval, a new angle in degrees
                        // is drawn; for example, an interval of 2 at a 0.02 timestep re-rolls
                        // after about 101 updates.
                        if (roamer.TimePassed_ChangeRoamingAngle > roamer.RandomRotationInterval)
                        {
                            roamer.CurrentRoamingAngle = random.NextFloat(-roamer.RandomRotationAngle, roamer.RandomRotationAngle);
                            roamer.TimePassed_ChangeRoamingAngle = 0f;
                        }

                        // rotate current direction
                        roamer.CurrentDirection = math.rotate(quaternion.AxisAngle(new float3(0f, 1f, 0f), math.radians(roamer.CurrentRoamingAngle)), roamer.CurrentDirection);
                    }


                    // manaeuver on collision with world boarders
                    if (IsTooCloseToBoarders(localTransform.Position, 5f, worldSize) && roamer.CurrentState == ECSRoamer_ComponentData.State.Roaming)
                    {
                        // Reached only while roaming inside the 5-unit band along any border.
                        var collisionNormal = GetNormalOfClosestBoarder(localTransform.Position, worldSize);
                        // A roamer that last maneuvered off this same border stays Roaming, so
                        // lingering in the band does not restart the maneuver every update.
                        if (roamer.PreviousManeuverNormal.Equals(collisionNormal))
                        {
                            roamer.CurrentState = ECSRoamer_ComponentData.State.Roaming;
                        }
                        else
                        {
                            roamer.PreviousManeuverNormal = collisionNormal;
                            roamer.StartingDirection = roamer.CurrentDirection;
                            // Reflecting flips the component along the normal, e.g. (0.8, 0, 0.6)
                            // off (-1, 0, 0) gives (-0.8, 0, 0.6).
                            roamer.ReflectedDirection = math.normalize(math.reflect(roamer.CurrentDirection, collisionNormal));
                            roamer.CurrentState = ECSRoamer_ComponentData.State.BoarderManeuver;
                        }
                    }

                    if (roamer.CurrentState == ECSRoamer_ComponentData.State.BoarderManeuver)
                    {
                        // The weight is taken before time is added, so the first update uses 0.
                        // The lerp result is not renormalized, so its length dips below one
                        // midway, reaching zero at 0.5 for opposite directions, which scales the
                        // velocity.
                        var roamingWeight = roamer.TimePassed_BoarderManeuver / roamer.BoarderManeuverDuration;
                        roamer.CurrentDirection = math.lerp(roamer.StartingDirection, roamer.ReflectedDirection, roamingWeight);
                        roamer.TimePassed_BoarderManeuver += deltaTime;
                        if (roamer.TimePassed_BoarderManeuver > roamer.BoarderManeuverDuration)
                        {
                            roamer.TimePassed_BoarderManeuver = 0f;
                            roamer.CurrentState = ECSRoamer_ComponentData.State.Roaming;
                        }
                    }


                    // emergency boarder maneuver, scoot back to center if crossed border
                    if (IsTooCloseToBoarders(localTransform.Position, 0f, worldSize) && roamer.CurrentState != ECSRoamer_ComponentData.State.ReturningToArena)
                    {
                        // get a new random behaviour so the enemy can actually escape
                        float3 targetRandom;
                        // Targets must lie more than 0.6 × worldSize.y from the origin. The loop
                        // ends only if the rectangle has such points; a square world does, since
                        // its corners sit about 0.71 × the side away.
                        do
                        {
                            var randomX = random.NextFloat(-worldSize.x * 0.5f, worldSize.x * 0.5f);
                            var randomZ = random.NextFloat(-worldSize.y * 0.5f, worldSize.y * 0.5f);
                            targetRandom = new float3(randomX, 0f, randomZ);
                        }
                        while (math.distance(float3.zero, targetRandom) <= worldSize.y * 0.6f);

                        // The heading points from the current position toward the target and stays
                        // fixed until the return ends.
                        roamer.CurrentDirection = math.normalize(targetRandom - localTransform.Position);
                        roamer.CurrentState = ECSRoamer_ComponentData.State.ReturningToArena;
                    }

                    // With worldSize.x = 100, returning ends once |x| is back within 50 but above
                    // 40, or the same holds on z.
                    if (roamer.CurrentState == ECSRoamer_ComponentData.State.ReturningToArena &&
                        IsTooCloseToBoarders(localTransform.Position, 10f, worldSize) && 
                        !IsTooCloseToBoarders(localTransform.Position, 0f, worldSize))
                    {
                        roamer.CurrentState = ECSRoamer_ComponentData.State.Roaming;
                    }

                    // apply roaming direction to velocity
                    velocity.Linear = roamer.CurrentDirection * roamer.MovementSpeed * cursedSpeedMultiplier;
                }
            })
            .Run();

        ecb.Playback(EntityManager);
        ecb.Dispose();
    }

    public static bool IsTooCloseToBoarders(float3 pos, float acceptableDistanceFromBoarder, float2 worldSize)
    {
        // With worldSize (100, 60) and margin 5, the extents are 45 and 25; the comparison is
        // strict, so a position at exactly x = 45 is not too close.
        var xExtent = worldSize.x * 0.5f - acceptableDistanceFromBoarder;
        var zExtent = worldSize.y * 0.5f - acceptableDistanceFromBoarder;

        if (math.abs(pos.x) > xExtent || math.abs(pos.z) > zExtent)
        {
            return true;
        }

        return false;
    }

    public static float3 GetNormalOfClosestBoarder(float3 pos, float2 worldSize)
    {
        // Dividing by each world dimension compares how near each edge is relative to its size, so
        // non-square worlds pick the right edge; e.g. (45, 0, 20) in 100×60 gives (0.45, 0.33) and
        // returns (-1, 0, 0).
        var normalizedPosition = new float3(pos.x / worldSize.x, 0f, pos.z / worldSize.y);

        if (normalizedPosition.x > 0f)
        {
            if (normalizedPosition.x > math.abs(normalizedPosition.z))
            {
                return new float3(-1f, 0f, 0f);
            }
            else
            {
                if (normalizedPosition.z > 0f)
                {
                    return new float3(0f, 0f, -1f);
                }
                else
                {
                    return new float3(0f, 0f, 1f);
                }
            }
        }
        
        // Here x is zero or negative. Ties between |x| and |z| fall to the z branch, and a z of
        // exactly zero yields (0, 0, 1).
        if (math.abs(normalizedPosition.x) > math.abs(normalizedPosition.z))
        {
            return new float3(1f, 0f, 0f);
        }
        else
        {
            if (normalizedPosition.z > 0f)
            {
                return new float3(0f, 0f, -1f);
            }
            else
            {
                return new float3(0f, 0f, 1f);
            }
        }
    }
}
