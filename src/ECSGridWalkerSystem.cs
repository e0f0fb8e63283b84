/*
 * Steers enemy entities along axis-aligned legs in the XZ plane toward the player's ship. Each
 * update reads the session speed multiplier, the fixed physics timestep and the player position,
 * then runs over every grid walker on the main thread. On first sight a walker gets a random speed
 * and a starting leg. While its ship is Ready it alternates between arming a leg and driving
 * velocity until the leg's distance is covered. Partway through each leg it picks a perpendicular
 * direction whose endpoint lands nearest the player, and the model is eased toward facing that
 * direction.
 */
using Unity.Entities;
using Unity.Mathematics;
using System;
using UnityEngine;
using Random = Unity.Mathematics.Random;
using Unity.Jobs;
using Unity.Burst;
using Unity.Collections;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Physics.Authoring;
using Unity.Transforms;
using static Unity.Physics.Math;
using static Unity.Mathematics.math;

[BurstCompile]
[UpdateInGroup(typeof(BeforePhysicsSystemGroup))]
[RequireMatchingQueriesForUpdate]
public partial class ECSGridWalkerSystem : SystemBase {
    /// <summary>
    /// Taken from the world in OnCreate so that OnUpdate can read its timestep for the rotation
    /// easing.
    /// </summary>
    FixedStepSimulationSystemGroup FixedStepSimulation;
    protected override void OnCreate()
    {
        base.OnCreate();
        FixedStepSimulation = World.GetExistingSystemManaged<FixedStepSimulationSystemGroup>();
    }
    protected override void OnUpdate() {
        var ecb = new EntityCommandBuffer(Allocator.TempJob);
        float cursedSpeedMultiplier = SessionManager.Instance.CursedSpeed;
        // The fixed timestep is used even though this system runs before physics, so the rotation
        // rate follows the physics step.
        float deltaTime = FixedStepSimulation.Timestep;
        float3 playerPosition = PlayerShip.Instance.transform.position;
        Unity.Mathematics.Random random = Helpers.CreateRandomECS();

        Entities
        .ForEach((ref ECSGridWalker_ComponentData gridWalker, ref PhysicsVelocity velocity, ref LocalTransform localTransform, in ECSEnemyShip_ComponentData enemyShip, in Entity entity) => {
            if(!gridWalker.Initialized)
            {
                // The starting leg is chosen only once, on the first update that sees the entity.
                gridWalker.Initialized = true;
                gridWalker.MovementSpeed = random.NextFloat(gridWalker.MinMovementSpeed, gridWalker.MaxMovementSpeed);
                // Starting from left, DecideNewDirection only considers up and down. Starting from
                // up below, it only considers left and right. The endpoint closer to the player
                // wins. For example, with the entity at the origin, the player at (10,0,0) and a
                // distance of 5, up or down gives about 11.18 while right gives 5, so right is
                // chosen.
                gridWalker.CurrentDirection = (ECSGridWalker_ComponentData.Direction.left, localTransform.Position + GetDirectionVector(ECSGridWalker_ComponentData.Direction.left) * gridWalker.DistanceToTravelBeforeChangingDirection);

                //From Left and Right, find the direction which will be nearer to the player
                (ECSGridWalker_ComponentData.Direction,float3) a = DecideNewDirection(playerPosition, localTransform.Position, gridWalker.CurrentDirection.direction, gridWalker.DistanceToTravelBeforeChangingDirection);
                float lengthToTravelToMoveInStraightLeftOrRight = length(a.Item2 - playerPosition);

                //From Up Position, do it again
                gridWalker.CurrentDirection = (ECSGridWalker_ComponentData.Direction.up, localTransform.Position + GetDirectionVector(ECSGridWalker_ComponentData.Direction.up) * gridWalker.DistanceToTravelBeforeChangingDirection);
                (ECSGridWalker_ComponentData.Direction, float3) b = DecideNewDirection(playerPosition, localTransform.Position, gridWalker.CurrentDirection.direction, gridWalker.DistanceToTravelBeforeChangingDirection);
                float lengthToTravelToMoveInStraightUp = length(b.Item2 - playerPosition);

                // The comparison is strict, so a tie keeps the left/right candidate.
                if (lengthToTravelToMoveInStraightUp < lengthToTravelToMoveInStraightLeftOrRight)
                    gridWalker.CurrentDirection = (b.Item1, b.Item2);
                else
                    gridWalker.CurrentDirection = (a.Item1, a.Item2);
            }

            if (enemyShip.State == ECSEnemyShip_ComponentData.ShipStateId.Ready)
            {
                // Arming a leg takes one update and writes no velocity. The next update starts
                // moving.
                if (!gridWalker.IsTravellingForDistance)
                {
                    //Start traveling
                    gridWalker.IsTravellingForDistance = true;
                    // This allows exactly one direction change per leg.
                    gridWalker.CanUpdateTarget = true;
                    gridWalker.DistanceTravelled = 0;
                    gridWalker.PreviousPos = localTransform.Position;
                }
                else
                {
                    //Keep traveling in the current direction until the distance is met
                    float3 dir;
                    dir = GetDirectionVector(gridWalker.CurrentDirection.direction);

                    if (gridWalker.DistanceTravelled < gridWalker.DistanceToTravelBeforeChangingDirection)
                    {
                        // Speed is scaled by the session's multiplier on every update, so a change
                        // to it takes effect mid-leg.
                        velocity.Linear = dir* gridWalker.MovementSpeed * cursedSpeedMultiplier;

                        // PreviousPos is set when the leg is armed, so each leg counts only its own
                        // movement.
                        gridWalker.DistanceTravelled += math.distance(gridWalker.PreviousPos, localTransform.Position);
                        gridWalker.PreviousPos = localTransform.Position;
                    }
                    else
                    {
                        //Stop
                        gridWalker.IsTravellingForDistance = false;
                    }
                }

                //Turn when passed a certain distance
                if (gridWalker.DistanceTravelled > gridWalker.DistanceTravelledToStartRotation && gridWalker.CanUpdateTarget)
                {
                    gridWalker.CanUpdateTarget = false;
                    gridWalker.CurrentDirection = DecideNewDirection(playerPosition, localTransform.Position, gridWalker.CurrentDirection.direction, gridWalker.DistanceToTravelBeforeChangingDirection);
                }
                //rotate the model to look at the direction we are traveling
                var targetRot = quaternion.LookRotation(GetDirectionVector(gridWalker.CurrentDirection.direction), new float3(0, 1, 0));
                // The interpolation factor is deltaTime times RotationalSpeed. For example, a 0.02
                // timestep with a speed of 5 moves the rotation 10% toward the target each update.
                localTransform.Rotation = math.nlerp(localTransform.Rotation, targetRot, deltaTime * gridWalker.RotationalSpeed);
            }

        }).Run();

        ecb.Playback(World.EntityManager);
        ecb.Dispose();
    }

    /// <summary>
    /// Returns the candidate direction and its predicted endpoint after distanceToTravel units. If
    /// no direction passes the angle test, it returns left with a zero position.
    /// </summary>
    public static (ECSGridWalker_ComponentData.Direction, float3) DecideNewDirection(float3 playerPos, float3 currentPos, ECSGridWalker_ComponentData.Direction currentDir, float  distanceToTravel)
    {
        float distanceToPlayer = float.MaxValue;
        (ECSGridWalker_ComponentData.Direction, float3) closestDirection = (ECSGridWalker_ComponentData.Direction.left, float3.zero);

        // The loop casts 0 to 3 onto Direction, so it relies on the enum's four values being
        // numbered that way.
        for (int i = 0; i < 4; i++)
        {
            ECSGridWalker_ComponentData.Direction direction = (ECSGridWalker_ComponentData.Direction)i;

            //get the angle between the directions
            float angle = GetAngle(GetDirectionVector(currentDir), GetDirectionVector(direction));

            //we can't move in the same direction or opposite direction
            bool validDirection = angle != 0f && angle != 180f;
            if(validDirection)
            {
                //predict the position that we would arrive at in this scenario
                float3 position = GetDirectionVector(direction) * distanceToTravel + currentPos;

                //find the distance between the predicted position and the player position
                float distToPlayer = math.distance(position, playerPos);

                // A strict comparison keeps the earliest direction in loop order when distances
                // tie.
                if (distToPlayer < distanceToPlayer)
                {
                    //found the new closest position to the player, accept this direction
                    distanceToPlayer = distToPlayer;
                    closestDirection.Item1 = direction;
                    closestDirection.Item2 = position;
                }
            }
        }

        return closestDirection;
    }

    public static float GetAngle(float3 a, float3 b)
    {
        return math.degrees(GetRad(a, b));
    }
    public static float GetRad(float3 a, float3 b)
    {
        // The clamp keeps rounding error from pushing the cosine outside acos's domain.
        return math.acos(math.clamp(math.dot(a, b) / (math.length(a)*math.length(b)), -1,1));
    }

    public static float3 GetDirectionVector(ECSGridWalker_ComponentData.Direction dir)
    {
        // Directions map to unit vectors in the XZ plane, with up meaning +Z.
        switch (dir)
        {
            case ECSGridWalker_ComponentData.Direction.left:
                return new float3(-1, 0, 0);
            case ECSGridWalker_ComponentData.Direction.right:
                return new float3(1, 0, 0);
            case ECSGridWalker_ComponentData.Direction.up:
                return new float3(0, 0, 1);
            case ECSGridWalker_ComponentData.Direction.down:
                return new float3(0, 0, -1);

            default:
                Debug.LogError("Failed");
                // An unknown value logs an error and yields a zero vector.
                return Vector3.zero;
        }
    }
}
