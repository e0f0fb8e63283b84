/*
 * Runs each ship's spawn state machine every frame. A new ship is tinted with SpawnColor and then
 * scaled through a pulsing grow animation over StandStillOnSpawnDuration seconds. After that it
 * gets its own colours, becomes targetable and joins the physics world. The loop runs on the main
 * thread and records colour and shared-component changes in a temporary command buffer. That
 * buffer is played back and disposed only after iteration, so structural changes never happen
 * mid-loop.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Physics;
using UnityEngine.UIElements;
using static UnityEngine.EventSystems.EventTrigger;
using UnityEngine.SocialPlatforms.Impl;
using Unity.Physics.Systems;
using Unity.Burst;
using Unity.Rendering;

[BurstCompile]
public partial class ECSEnemyShipSystem : ECSInterpolationSystemBase
{

    FixedStepSimulationSystemGroup FixedStepSimulation;


    protected override void OnCreate()
    {
        base.OnCreate();

        FixedStepSimulation = World.GetExistingSystemManaged<FixedStepSimulationSystemGroup>();
    }

    protected override void OnUpdate()
    {
        var frameCmd = new EntityCommandBuffer(Unity.Collections.Allocator.Temp);
     
                                

        float deltaTime = CheckedStateRef.WorldUnmanaged.Time.DeltaTime;
        float elapsedTime = (float)CheckedStateRef.WorldUnmanaged.Time.ElapsedTime;
        Entities.WithAll<ECSEnemyShipMeshBuffer>().ForEach((Entity entity, ref ECSEnemyShip_ComponentData ship,  ref PhysicsVelocity velocity, ref LocalTransform localTransform, ref LocalToWorld localWorld, in DynamicBuffer<ECSEnemyShipMeshBuffer> meshBuffer) =>
        {
            switch (ship.State)
            {
                case ECSEnemyShip_ComponentData.ShipStateId.Spawning:
                    SetColorOnBuffers(meshBuffer,ECSEnemyShip_ComponentData.SpawnColor,ECSEnemyShip_ComponentData.SpawnColor, ref frameCmd);
                    ship.State = ECSEnemyShip_ComponentData.ShipStateId.SpawnAnimation;
                    ship.TimeSpawned = elapsedTime;
                    break;

                case ECSEnemyShip_ComponentData.ShipStateId.SpawnAnimation:


                    float step = (elapsedTime - ship.TimeSpawned) / ship.StandStillOnSpawnDuration;  
                    step = math.clamp(step, 0f, 1f);
                 

                    // The eased step comes from the base class's SineEaseIn helper, given the
                    // start time, the duration and the current time; it drives both the pulse and
                    // the Ready check.
                    step =  ECSInterpolationSystemBase.GetValue(0.0f, 1.0f, InterpolationTypeId.SineEaseIn, ship.TimeSpawned, ship.StandStillOnSpawnDuration, elapsedTime);

                    float scaleStart = 1.5f;
                    float scaleEnd = 1.0f;
                    float scaleStep = 1.0f;

                    // Progress is split into nine equal slices, and step is remapped to 0..1
                    // within its slice. For example, step 0.5 falls in slice 4 (0.444 to 0.556),
                    // giving scaleStep 0.5 and scale lerp(1.5, 1.0, 0.5) = 1.25.
                    int shake = 9;
                    float shakeStep = (1f / shake);
                    float start = 0;
                    for (int i = 0; i < shake; i++)
                    {

                        if (step >= start && step < start + shakeStep)
                        {
                            scaleStep = step - start;
                            scaleStep /= shakeStep;
                            scaleStart = 1.0f;
                            scaleEnd = 1.5f;

                            // Even slices shrink from 1.5 to 1.0 and odd slices grow back, so the
                            // ship pulses.
                            if (i == 0 ||
                                i == 2 ||
                                i == 4 ||
                                i == 6 ||
                                i == 8)
                            {
                                scaleStart = 1.5f;
                                scaleEnd = 1.0f;
                            }

                            // The first slice instead grows the ship from nothing to 1.5.
                            if (i == 0)
                            {
                                scaleStart = 0.0f;
                                scaleEnd = 1.5f;
                            }

                            break;
                        }

                        start += shakeStep;

                    }

                    // When step reaches 1, no slice matches, so the defaults 1.5, 1.0 and
                    // scaleStep 1 give the final scale of 1.0.
                    var scale = math.lerp(scaleStart, scaleEnd, scaleStep);


                    localTransform.Scale = scale;
                       localWorld.Value = localTransform.ToMatrix();


                    if (step >= 1f)
                    {
                        ship.State = ECSEnemyShip_ComponentData.ShipStateId.Ready;
                        SetColorOnBuffers(meshBuffer,ship.PrimaryShipColor,ship.EmmissiveShipColor, ref frameCmd);

                        ship.CanBeTargeted = true;

                    
                        // The default PhysicsWorldIndex (index 0) places the ship in the main
                        // physics world; adding it is a structural change, so it goes through the
                        // command buffer.
                        frameCmd.AddSharedComponent(entity, new PhysicsWorldIndex());
                    }

                    break;

                // This path sets no colours or scale and adds no PhysicsWorldIndex; it only counts
                // AutomaticTimer down by frame time.
                case ECSEnemyShip_ComponentData.ShipStateId.AutomaticReadyAfterTime:

                    ship.AutomaticTimer -= deltaTime;

                    if(ship.AutomaticTimer <= 0f)
                    {
                        ship.CanBeTargeted = true;
                        ship.State = ECSEnemyShip_ComponentData.ShipStateId.Ready;
                    }
                    break;
                case ECSEnemyShip_ComponentData.ShipStateId.Ready:
                    break;
                default:
                    break;
            }


        }).Run();


        frameCmd.Playback(World.EntityManager);
        frameCmd.Dispose();
    }

    /// <summary>
    /// Records base and emission colour writes for every mesh entity, using the linear-space values
    /// of both colours. Each mesh entity needs both URP components by playback time.
    /// </summary>
    public static void SetColorOnBuffers(in DynamicBuffer<ECSEnemyShipMeshBuffer> meshBuffer, Color primary, Color emissive, ref EntityCommandBuffer frameCmd)
    {
        var primaryVec = new float4(primary.linear.r, primary.linear.g, primary.linear.b , primary.linear.a);
        var emissiveVec = new float4(emissive.linear.r, emissive.linear.g, emissive.linear.b, emissive.linear.a );
        for (int i = 0; i < meshBuffer.Length; i++)
        {
            frameCmd.SetComponent(meshBuffer[i].MeshRef, new URPMaterialPropertyBaseColor
            {
                Value = primaryVec
            });
            frameCmd.SetComponent(meshBuffer[i].MeshRef, new URPMaterialPropertyEmissionColor
            {
                Value = emissiveVec
            });
        }
    }


    /// <summary>
    /// Writes at once through the EntityManager instead of recording commands.
    /// </summary>
    public static void SetColorOnBuffersWithEntityManager(in DynamicBuffer<ECSEnemyShipMeshBuffer> meshBuffer, Color primary, Color emissive, EntityManager entityManager)
    {
        var primaryVec = new float4(primary.linear.r, primary.linear.g, primary.linear.b, primary.linear.a);
        var emissiveVec = new float4(emissive.linear.r, emissive.linear.g, emissive.linear.b, emissive.linear.a);
        for (int i = 0; i < meshBuffer.Length; i++)
        {
            entityManager.SetComponentData(meshBuffer[i].MeshRef, new URPMaterialPropertyBaseColor
            {
                Value = primaryVec
            });
            entityManager.SetComponentData(meshBuffer[i].MeshRef, new URPMaterialPropertyEmissionColor
            {
                Value = emissiveVec
            });
        }
    }
}
