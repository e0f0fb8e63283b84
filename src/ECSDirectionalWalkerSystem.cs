/*
 * Each fixed step, before physics runs, gives every directional walker entity a straight-line
 * velocity along its stored direction. A random speed and facing are set once, on the entity's
 * first update. Ready ships that leave the arena after having been inside it are gathered in a
 * temporary list. Once the Burst-compiled loop ends, each gathered ship is sent one shared
 * self-kill damage through the ECS manager.
 */
using AOT;
using NaughtyAttributes;
using UnityEngine;
using DG.Tweening;
using Unity.Entities;
using Unity.Transforms;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Collections;
using Unity.Rendering;
using UnityEngine.SceneManagement;

[Unity.Burst.BurstCompile]
[UpdateInGroup(typeof(Unity.Physics.Systems.BeforePhysicsSystemGroup))]
[RequireMatchingQueriesForUpdate]
public partial class ECSDirectionalWalkerSystem : SystemBase
{
    private FixedStepSimulationSystemGroup FixedStepSimulation;
    /// <summary>
    /// One damage value, created with the system, is reused for every self-kill.
    /// </summary>
    private DamageInfo selfDamage = new DamageInfo(1, false, "directionalSelfKill");

    [UnityEngine.Scripting.Preserve]
    protected override void OnCreate()
    {
        base.OnCreate();
        // Cached once here so that each update can read the fixed step group's timestep.
        FixedStepSimulation = World.GetExistingSystemManaged<FixedStepSimulationSystemGroup>();
    }

    /// <summary>
    /// Treats the arena as centred on the origin and checks only x and z, so height is ignored;
    /// with a width of 20, an x of 10 is still inside and 10.01 is outside.
    /// </summary>
    public static bool IsOutsideArena(UnityEngine.Vector3 pos, float arenaWidth, float arenaHeight)
    {
        if(math.abs(pos.x) > arenaWidth / 2.0f || math.abs(pos.z) > arenaHeight / 2.0f)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    [UnityEngine.Scripting.Preserve]
    protected override void OnUpdate()
    {
        // Managed singletons are read here, before the Burst loop, which can only capture plain
        // values.
        float cursedSpeedMultiplier = SessionManager.Instance.CursedSpeed;
        float ArenaWidth = SingletonMonoBehaviour<GeometrySurvivor_Border>.Instance.Width;
        float ArenaHeight = SingletonMonoBehaviour<GeometrySurvivor_Border>.Instance.Height;
        UnityEngine.Vector3 playerPos = SingletonMonoBehaviour<PlayerShip>.Instance.transform.position;
        float delta = FixedStepSimulation.Timestep;

        float borderNudge = 0.6f; //used to give the scaled ships a bit of wiggle room before they go to ECS-suicide

        Unity.Mathematics.Random random = Helpers.CreateRandomECS();

        // A temporary allocation that lasts only this update; it is disposed at the end.
        NativeList<Entity> shipsToSelfKill = new NativeList<Entity>(10, Allocator.Temp);

        //------------MOVE ALL FOLLOWERS-------------

        Entities
            .ForEach((Entity entity, ref ECSDirectionalWalker_ComponentData walker, ref PhysicsVelocity velocity, ref LocalTransform localT, in ECSEnemyShip_ComponentData enemyShip) =>
            {
                // The arena is widened by borderNudge on each axis, so a ship counts as outside
                // once it is more than 0.3 units past the real edge; with a width of 20 that means
                // beyond |x| 10.3.
                bool outsideArena = IsOutsideArena(localT.Position, ArenaWidth + borderNudge, ArenaHeight + borderNudge);

                // Runs once per entity: speed is drawn between the min and max, and the ship is
                // turned to face its direction.
                if (!walker.Initialized)
                {
                    walker.Initialized = true;
                    walker.MovementSpeed = random.NextFloat(walker.MinMovementSpeed, walker.MaxMovementSpeed);
                    localT.Rotation = quaternion.LookRotation(walker.Direction, new float3(0f, 1f, 0f));
                }

                // Ships in any other state are neither moved nor killed here, and their velocity
                // is left as it was.
                if (enemyShip.State == ECSEnemyShip_ComponentData.ShipStateId.Ready)
                {
                    bool shouldSelfKill = false;

                    if (outsideArena)
                    {
                        // A ship that starts outside the arena is spared until it has entered
                        // once, so it can fly in from the border.
                        if(walker._hasEnterArenaOnce)
                        {
                            //ship has already torn out of the arena, kill it
                            shouldSelfKill = true;
                        }
                    }
                    else
                    {
                        walker._hasEnterArenaOnce = true;
                    }

                    if(shouldSelfKill)
                    {
                        shipsToSelfKill.Add(entity);
                    }

                    // Recomputed every step; a direction of (1,0,0), speed 4 and multiplier 1.5
                    // give (6,0,0).
                    velocity.Linear = walker.Direction * walker.MovementSpeed * cursedSpeedMultiplier; // Move forward
                }
            })
            .WithBurst()
            .Run();


        // Damage is dealt outside the Burst loop because it calls a managed manager instance.
        for (int i = 0; i < shipsToSelfKill.Length; i++)
        {
            //handle ships that need to self kill
            ECSManager.Instance.ECSManagerSystemRef.DealDamageToShip(shipsToSelfKill[i], selfDamage);
        }

        shipsToSelfKill.Dispose();
    }




}
