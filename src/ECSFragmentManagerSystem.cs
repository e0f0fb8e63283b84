/*
 * Queues debris spawn requests from gameplay code and turns a limited number of them into physics
 * debris each frame. The Spawn overloads append entries to DeferSpawns unless the alive count from
 * the last update has reached the quality pool cap. OnUpdate first completes the previous batch
 * job and counts live debris. It then instantiates up to MaxFrameFragments root prefabs on the
 * main thread, copies each entry into parallel native arrays and schedules SpawnFracturesJob. The
 * job places each child fragment of a root in world space, colors it, gives it an explosion
 * velocity, seeds its fade timers and physics smoothing state, and sets the root's auto-destroy
 * time.
 */
using System.Collections.Generic;
using DG.Tweening;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Extensions;
using Unity.Physics.GraphicsIntegration;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

[Unity.Entities.UpdateInGroup(typeof(TransformSystemGroup))]
[Unity.Entities.UpdateAfter(typeof(SmoothRigidBodiesGraphicalMotion))]
[Unity.Entities.UpdateAfter(typeof(LocalToWorldSystem))]
[Unity.Burst.BurstCompile]
public partial class ECSFragmentManagerSystem : SystemBase
{
    /// <summary>
    /// To achieve a smooth framerate n this build, we will limit how many frames we would finish our spawning in 
    /// </summary>
    class DeferedSpawnData
    {
        /// <summary>
        /// World position of the spawn; it is used both as the pose for the root prefab and as the
        /// explosion centre.
        /// </summary>
        public Vector3 Position;
        public Quaternion Rotation;
        public Color PrimaryColor;
        public Color SecondaryColor;
        /// <summary>
        /// When null, OnUpdate records WeaponId.AutoAim with zero weapon position and radius, so
        /// the job applies no second weapon blast.
        /// </summary>
        public DamageInfo dmgInfo;
        /// <summary>
        /// Prefab entity to instantiate; when it equals the library's FragmentsDefault, OnUpdate
        /// may swap in a lower-resolution variant.
        /// </summary>
        public Entity FragmentModel ;
    }
    private Unity.Mathematics.Random RandomRef;

    /// <summary>
    /// Pending requests in arrival order; OnUpdate consumes from the front, so requests beyond the
    /// per-frame limit wait, in order, for later frames.
    /// </summary>
    private List<DeferedSpawnData> DeferSpawns = new List<DeferedSpawnData>();
    
    private FixedStepSimulationSystemGroup FixedStepSimulation;
    private SmoothRigidBodiesGraphicalMotion SmoothRigidBodiesGraphicalMotionRef;

    private JobHandle LatestJobHandle;
    /// <summary>
    /// Copy of the last scheduled job; its Started flag tells CompleteJobs whether LatestJobHandle
    /// still refers to a batch that needs completing.
    /// </summary>
    private SpawnFracturesJob LatestJobData;

    /// <summary>
    /// Number of entities with ECSFragmentDebrisEffectComponentData, measured at the start of each
    /// OnUpdate before new roots are instantiated; roots created in an update are only counted in
    /// the next one.
    /// </summary>
    public int AliveFragmentsCount;
    
    [Preserve]
    protected override void OnUpdate()
    {
        // The previous batch writes components through lookups, so it must finish before this
        // update creates new lookups and instantiates entities.
        CompleteJobs();
        // Without the manager or its system the prefab library is unavailable, so queued requests
        // stay pending until both exist.
        if (SingletonMonoBehaviour<ECSManager>.Instance == null)
        {
            return;
        }

        if (SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef == null)
        {
            return;
        }
                
        ECSPrefabLibraryComponentData ecsPrefabLibrary = SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData;

        var queryDescription = new EntityQueryDesc() 
        { 
            All = new ComponentType[] { typeof(ECSFragmentDebrisEffectComponentData) },
            Options = EntityQueryOptions.Default,
        };
        // The query is built on the default world's EntityManager each update; only its entity
        // count is used.
        EntityQuery query = World.DefaultGameObjectInjectionWorld.EntityManager.CreateEntityQuery(queryDescription);
        AliveFragmentsCount = query.CalculateEntityCount();

       
        // Caps the batch per frame: with MaxFrameFragments 5 and 12 queued requests, 5 are
        // processed now and 7 remain for later updates.
        int count = Mathf.Min(SingletonMonoBehaviour<FragmentSpawnManager>.Instance.ActiveFragmentQuality.MaxFrameFragments, DeferSpawns.Count);
        
        if (count > 0)
        {
            // All arrays are sized to count and indexed in parallel, so index i in each one
            // describes the same root; the Dispose calls below free this TempJob memory after the
            // job.
            LatestJobData = new SpawnFracturesJob()
            {
                Started = true,

                FragmentEntitiesRoot = new NativeArray<Entity>(count, Allocator.TempJob),
                FragmentEntitiesRoot_Position = new NativeArray<float3>(count, Allocator.TempJob),
                FragmentEntitiesRoot_Rotation = new NativeArray<quaternion>(count, Allocator.TempJob),

                FragmentEntitiesRoot_ExplosionCenter = new NativeArray<float3>(count, Allocator.TempJob),
                FragmentEntitiesRoot_ExplosionRadius = new NativeArray<float>(count, Allocator.TempJob),
                FragmentEntitiesRoot_ExplosionForce = new NativeArray<float>(count, Allocator.TempJob),

                FragmentEntitiesRoot_ColorPrimary = new NativeArray<Color>(count, Allocator.TempJob),
                FragmentEntitiesRoot_ColorEmissive = new NativeArray<Color>(count, Allocator.TempJob),

                FragmentEntitiesRoot_WeaponId = new NativeArray<WeaponId>(count, Allocator.TempJob),
                FragmentEntitiesRoot_WeaponPosition = new NativeArray<float3>(count, Allocator.TempJob),
                FragmentEntitiesRoot_WeaponRadius = new NativeArray<float>(count, Allocator.TempJob),

                VelocityLookup = GetComponentLookup<PhysicsVelocity>(false),
                URPMaterialPropertyBaseColorRef = GetComponentLookup<URPMaterialPropertyBaseColor>(false),
                URPMaterialPropertyEmissionColorRef = GetComponentLookup<URPMaterialPropertyEmissionColor>(false),
                PhysicsGraphicalSmoothingLookup = GetComponentLookup<PhysicsGraphicalSmoothing>(false),
                PhysicsGraphicalInterpolationBufferLookup = GetComponentLookup<PhysicsGraphicalInterpolationBuffer>(false),
                ECSAutoDestroyComponentDataLookup = GetComponentLookup<ECSAutoDestroyComponentData>(false),
                ECSECSFragmentComponentDataLookup = GetComponentLookup<ECSECSFragmentComponentData>(false),
                LocalToWorldLookUp = GetComponentLookup<LocalToWorld>(false),
                LocalTransformLookUp = GetComponentLookup<LocalTransform>(false),
                ColliderLookup = GetComponentLookup<PhysicsCollider>(true),
                PhysicsMassLookup = GetComponentLookup<PhysicsMass>(true),
                LinkEntityGroupLookup = GetBufferLookup<LinkedEntityGroup>(true),
                
                random = new Unity.Mathematics.Random((uint) UnityEngine.Random.Range(0,int.MaxValue-1))
                
            };

            // Lower-detail models are chosen as more debris is alive, and the very-low check runs
            // first. With MediumFragmentsBeginsAfter 100 and LowFragmentsBeginsAfter 200, 150
            // alive picks FragmentsDefaultLowRes and 250 picks FragmentsDefaultVeryLowRes.
            Entity needModel = ecsPrefabLibrary.FragmentsDefault;

            if (AliveFragmentsCount >= SingletonMonoBehaviour<FragmentSpawnManager>.Instance.ActiveFragmentQuality.LowFragmentsBeginsAfter)
            {
                needModel = ecsPrefabLibrary.FragmentsDefaultVeryLowRes;
            }
            else if (AliveFragmentsCount >= SingletonMonoBehaviour<FragmentSpawnManager>.Instance.ActiveFragmentQuality.MediumFragmentsBeginsAfter)
            {
                needModel = ecsPrefabLibrary.FragmentsDefaultLowRes;
            }
           
            // Instantiation is a structural change and cannot happen inside the job, so roots are
            // created here and the job only sets their components.
            for (int i = 0; i < count; i++)
            {
                // Roots of the default model use the one picked by alive count; a custom
                // FragmentModel is used as it is.
                LatestJobData.FragmentEntitiesRoot[i] = EntityManager.Instantiate(DeferSpawns[i].FragmentModel == ecsPrefabLibrary.FragmentsDefault ? needModel : DeferSpawns[i].FragmentModel);
                LatestJobData.FragmentEntitiesRoot_Position[i] = DeferSpawns[i].Position ;
                LatestJobData.FragmentEntitiesRoot_Rotation[i] = DeferSpawns[i].Rotation ;

                LatestJobData.FragmentEntitiesRoot_ExplosionCenter[i] = DeferSpawns[i].Position;
                // Every root in the batch shares the manager's explosion radius; the centre is the
                // spawn position itself.
                LatestJobData.FragmentEntitiesRoot_ExplosionRadius[i] = SingletonMonoBehaviour<FragmentSpawnManager>.Instance.ExplosionRadius;

                LatestJobData.FragmentEntitiesRoot_ColorPrimary[i] = DeferSpawns[i].PrimaryColor;
                LatestJobData.FragmentEntitiesRoot_ColorEmissive[i] = DeferSpawns[i].SecondaryColor;
                // Force is drawn once per root between the manager's min and max; the job later
                // scales it per fragment by 0.8 to 1.2.
                LatestJobData.FragmentEntitiesRoot_ExplosionForce[i] = Random.Range(SingletonMonoBehaviour<FragmentSpawnManager>.Instance.ExplosionForceMin,
                    SingletonMonoBehaviour<FragmentSpawnManager>.Instance.ExplosionForceMax);
                
                if (DeferSpawns[i].dmgInfo != null)
                {
                    LatestJobData.FragmentEntitiesRoot_WeaponId[i] = DeferSpawns[i].dmgInfo.WeaponId;
                    LatestJobData.FragmentEntitiesRoot_WeaponPosition[i] = DeferSpawns[i].dmgInfo.DamageFromPosition;
                    LatestJobData.FragmentEntitiesRoot_WeaponRadius[i] = DeferSpawns[i].dmgInfo.DamageRadius;
                }
                else
                {
                    // Weapon position and radius keep the arrays' zeroed values here.
                    LatestJobData.FragmentEntitiesRoot_WeaponId[i] = WeaponId.AutoAim;
                }
                
                
            }
           
            // Scheduled with no input dependency; the handle is stored so CompleteJobs can wait on
            // it in the next update or on destroy.
            LatestJobHandle = LatestJobData.Schedule(default);
        
            // Disposal is chained to the job handle, so the arrays stay valid until the job has
            // run and are freed without blocking the main thread.
            LatestJobData.FragmentEntitiesRoot.Dispose(LatestJobHandle);
            LatestJobData.FragmentEntitiesRoot_Position.Dispose(LatestJobHandle);
            LatestJobData.FragmentEntitiesRoot_Rotation.Dispose(LatestJobHandle);
            LatestJobData.FragmentEntitiesRoot_ExplosionCenter.Dispose(LatestJobHandle);
            LatestJobData.FragmentEntitiesRoot_ExplosionRadius.Dispose(LatestJobHandle);
            LatestJobData.FragmentEntitiesRoot_ColorPrimary.Dispose(LatestJobHandle);
            LatestJobData.FragmentEntitiesRoot_ColorEmissive.Dispose(LatestJobHandle);
            LatestJobData.FragmentEntitiesRoot_ExplosionForce.Dispose(LatestJobHandle);
            LatestJobData.FragmentEntitiesRoot_WeaponId.Dispose(LatestJobHandle);
            LatestJobData.FragmentEntitiesRoot_WeaponPosition.Dispose(LatestJobHandle);
            LatestJobData.FragmentEntitiesRoot_WeaponRadius.Dispose(LatestJobHandle);

            // Assigning the handle to Dependency makes later systems that use these components
            // wait for the job.
            Dependency = LatestJobHandle;
            
            // Only the entries just handed to the job are removed; the rest stay at the front of
            // the queue.
            DeferSpawns.RemoveRange(0,count);
        }
    }
    
    
    /// <summary>
    /// Drops pending requests and resets the count; fragments already spawned are not touched.
    /// </summary>
    public void Clear()
    {
        DeferSpawns.Clear();
        AliveFragmentsCount = 0;
    }
    /// <summary>
    /// Queues debris for a destroyed ship at its position and subship colors, always with the
    /// default fragment model.
    /// </summary>
    public void Spawn(EnemyShip ship, DamageInfo dmgInfo)
    {
        // The cap compares against the count from the last update, so requests queued since then
        // are not counted toward MaxPool; the other overloads check the same way.
        if (AliveFragmentsCount >= SingletonMonoBehaviour<FragmentSpawnManager>.Instance.ActiveFragmentQuality.MaxPool)
        {
            return;
        }

        // Rotation comes from the first child of the subship's transform, so the subship must have
        // at least one child.
        DeferSpawns.Add( new DeferedSpawnData()
        {
            Position = ship.transform.position,
            Rotation = ship.SubshipRef.transform.GetChild(0).rotation,
            PrimaryColor = ship.SubshipRef.PrimaryShipColor,
            SecondaryColor = ship.SubshipRef.EmmissiveShipColor,
            FragmentModel = SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.FragmentsDefault,
            dmgInfo = dmgInfo
            
        });
        
    }
    
    /// <summary>
    /// Backward compatibility
    /// </summary>
    public void Spawn(Vector3 location, Color primaryColor, Color emissiveColor)
    {
        if (AliveFragmentsCount >= SingletonMonoBehaviour<FragmentSpawnManager>.Instance.ActiveFragmentQuality.MaxPool)
        {
            return;
        }
        
        // Identity rotation and a null dmgInfo give the default model orientation and no weapon
        // blast.
        DeferSpawns.Add( new DeferedSpawnData()
        {
            Position = location,
            Rotation = quaternion.identity,
            PrimaryColor = primaryColor,
            SecondaryColor = emissiveColor,
            FragmentModel = SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.FragmentsDefault,
            dmgInfo = null
        });
    }
    
    /// <summary>
    /// Accepts any pose, colors, model and damage info; passing Entity.Null for the model selects
    /// FragmentsDefault, which then becomes eligible for the low-detail swap in OnUpdate.
    /// </summary>
    public void Spawn(float3 position, quaternion rotation, Color primaryColor, Color emissiveColor, Entity fragmentsModel, DamageInfo dmgInfo)
    {
        if (AliveFragmentsCount >= SingletonMonoBehaviour<FragmentSpawnManager>.Instance.ActiveFragmentQuality.MaxPool)
        {
            return;
        }

        Entity model = SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData
            .FragmentsDefault;
        if (fragmentsModel != Entity.Null)
        {
            model = fragmentsModel;
        }
        
        DeferSpawns.Add( new DeferedSpawnData()
        {
            Position = position,
            Rotation = rotation,
            PrimaryColor = primaryColor,
            SecondaryColor = emissiveColor,
            FragmentModel = model,
            dmgInfo = dmgInfo 
        });
        
    }

    /// <summary>
    /// Started is true only between scheduling a batch and completing it, so repeated calls after
    /// that do nothing.
    /// </summary>
    public void CompleteJobs() {
        if(LatestJobData.Started) {
            LatestJobHandle.Complete();
            LatestJobData.Started = false;
        }
    }
    
    [Preserve]
    protected override void OnCreate()
    {
        base.OnCreate();
        
        RandomRef = new Unity.Mathematics.Random((uint)Random.Range(0, int.MaxValue));
        FixedStepSimulation = World.GetExistingSystemManaged<FixedStepSimulationSystemGroup>();
        SmoothRigidBodiesGraphicalMotionRef = World.GetExistingSystemManaged<SmoothRigidBodiesGraphicalMotion>();
    }
    [Preserve]
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Waits for any outstanding batch so the job does not run against a world that is being
        // torn down.
        CompleteJobs();
        
    }

    /// <summary>
    /// Runs single-threaded over the batch; for each root it initialises every linked child
    /// fragment, then sets the root's auto-destroy time.
    /// </summary>
    [Unity.Burst.BurstCompile]
    public struct SpawnFracturesJob : IJob
    {
        public bool Started;
        
        public NativeArray<Entity> FragmentEntitiesRoot;
        [ReadOnly] public NativeArray<float3> FragmentEntitiesRoot_Position;
        [ReadOnly] public NativeArray<quaternion> FragmentEntitiesRoot_Rotation;
        
        [ReadOnly] public NativeArray<float3> FragmentEntitiesRoot_ExplosionCenter;
        [ReadOnly] public NativeArray<float> FragmentEntitiesRoot_ExplosionRadius;
        [ReadOnly] public NativeArray<float> FragmentEntitiesRoot_ExplosionForce;
        
        [ReadOnly] public NativeArray<Color> FragmentEntitiesRoot_ColorPrimary;
        [ReadOnly] public NativeArray<Color> FragmentEntitiesRoot_ColorEmissive;
        
        [ReadOnly] public NativeArray<WeaponId> FragmentEntitiesRoot_WeaponId;
        [ReadOnly] public NativeArray<float3> FragmentEntitiesRoot_WeaponPosition;
        [ReadOnly] public NativeArray<float> FragmentEntitiesRoot_WeaponRadius;
        
        public ComponentLookup<PhysicsVelocity> VelocityLookup;
        public ComponentLookup<URPMaterialPropertyBaseColor> URPMaterialPropertyBaseColorRef;
        public ComponentLookup<URPMaterialPropertyEmissionColor> URPMaterialPropertyEmissionColorRef;
        public ComponentLookup<ECSECSFragmentComponentData> ECSECSFragmentComponentDataLookup;
        public ComponentLookup<PhysicsGraphicalSmoothing> PhysicsGraphicalSmoothingLookup;
        public ComponentLookup<PhysicsGraphicalInterpolationBuffer> PhysicsGraphicalInterpolationBufferLookup;
        public ComponentLookup<ECSAutoDestroyComponentData> ECSAutoDestroyComponentDataLookup;
        public ComponentLookup<LocalToWorld> LocalToWorldLookUp;
        public ComponentLookup<LocalTransform> LocalTransformLookUp;
        [ReadOnly] public ComponentLookup<PhysicsCollider> ColliderLookup;
        [ReadOnly] public ComponentLookup<PhysicsMass> PhysicsMassLookup;
        
        [ReadOnly] public BufferLookup<LinkedEntityGroup> LinkEntityGroupLookup;
        /// <summary>
        /// The job works on its own copy of this generator, so draws inside Execute advance only
        /// that copy; OnUpdate seeds a new one for each batch.
        /// </summary>
        [ReadOnly] public Unity.Mathematics.Random random;

        public void Execute()
        {
            for (int i = 0; i < FragmentEntitiesRoot.Length; i++)
            {
                Entity debrisRootEntity = FragmentEntitiesRoot[i];

                SpawnFracture(debrisRootEntity,
                    FragmentEntitiesRoot_Position[i], 
                    FragmentEntitiesRoot_Rotation[i],
                    FragmentEntitiesRoot_ExplosionCenter[i],FragmentEntitiesRoot_ExplosionRadius[i],FragmentEntitiesRoot_ExplosionForce[i], 
                    
                    FragmentEntitiesRoot_ColorPrimary[i],
                    FragmentEntitiesRoot_ColorEmissive[i],
                    FragmentEntitiesRoot_WeaponId[i],
                    FragmentEntitiesRoot_WeaponPosition[i],
                    FragmentEntitiesRoot_WeaponRadius[i]);
            }
            

        }
        
        /// <summary>
        /// When an enemy should be destroyed, we use this to spawn an fracture, instead of the enemy
        /// </summary>
        public void SpawnFracture(Entity debrisRootEntity,
            float3 position,
            quaternion rotation,
            float3 explosionCenter,float explosionRadius,float explosionForce,
            Color color, Color emissive, WeaponId weaponId, float3 weaponPosition, float weaponRadius
             )
        {
            // Grows to the latest fade end among the fragments; it stays 0 if the root has no
            // linked children.
            float timeToDestroy = 0;
            
            // A prefab instance's LinkedEntityGroup holds the root at index 0 and its linked
            // entities after it, which is why the loop below starts at 1.
            var debrisRootEntityLinkedEntityGroup = LinkEntityGroupLookup[debrisRootEntity];

            // Pose of the spawn point; each fragment's prefab-local pose is composed with it to
            // get its world pose.
            var explosionTransform = new 
                RigidTransform(rotation, position);
    
            // Fixed step over which the explosion force is applied, so the resulting speed does
            // not depend on the real frame time.
            float deltaTime = (1f / 60f);
            // Every child must carry the components read and written through the lookups below,
            // since the lookup indexers require them to exist.
            for (int i = 1; i < debrisRootEntityLinkedEntityGroup.Length; i++)
            {
                var debrisFragment = debrisRootEntityLinkedEntityGroup[i].Value;

                // Per-fragment variation of the root's force: a force of 10 becomes 8 to 12.
                float tweakForceMultiplier = random.NextFloat(0.8f, 1.2f);

                URPMaterialPropertyBaseColor baseColorRef = URPMaterialPropertyBaseColorRef[debrisFragment]; 
                // Colors are converted to linear space before being written to the URP material
                // property overrides.
                baseColorRef.Value = new float4(color.linear.r, color.linear.g, color.linear.b, color.linear.a);
                URPMaterialPropertyBaseColorRef[debrisFragment] = baseColorRef;
                
                URPMaterialPropertyEmissionColor emissionColor = URPMaterialPropertyEmissionColorRef[debrisFragment]; 
                emissionColor.Value = new float4(emissive.linear.r, emissive.linear.g, emissive.linear.b, emissive.linear.a);
                URPMaterialPropertyEmissionColorRef[debrisFragment] = emissionColor;

                LocalTransform localTransform = LocalTransformLookUp[debrisFragment];
        
            
                var debrisLocalTransform = new 
                    RigidTransform(localTransform.Rotation, localTransform.Position);
            
                // Rotates the child's offset by the spawn rotation and adds the spawn position: a
                // spawn at (10,0,0) with identity rotation and a child at (1,0,0) gives (11,0,0).
                var fragmentWorldTransform = math.mul(explosionTransform, debrisLocalTransform);

                // The composed world pose replaces the prefab-local pose; the rest of this loop
                // reads localTransform as the world pose.
                localTransform.Position = fragmentWorldTransform.pos;
                localTransform.Rotation = fragmentWorldTransform.rot;
                LocalTransformLookUp[debrisFragment] = localTransform;

                var localToWorld = LocalToWorldLookUp[debrisFragment];
                

                var mass = PhysicsMassLookup[debrisFragment];
                var collider = ColliderLookup[debrisFragment];

                // Velocity starts from zero, so any velocity on the prefab is discarded.
                var fragmentVelocity = default(PhysicsVelocity);
                
                // Moving the fragment to the explosion height makes the direction from the centre
                // horizontal; only the random upwards modifier of 0 to 0.3 passed below adds lift.
                float3 positionFX = new float3(localTransform.Position.x, explosionCenter.y, localTransform.Position.z);
                // The push uses the fragment's mass and collider, with the root's force already
                // varied by tweakForceMultiplier.
                fragmentVelocity.ApplyExplosionForce(mass, collider, positionFX, localTransform.Rotation, 1f, explosionForce * tweakForceMultiplier, explosionCenter, explosionRadius, deltaTime,Vector3.up, CollisionFilter.Default,random.NextFloat(0f, 0.3f));
                
                // Area weapons add a second push centred on the weapon position, at 1.5 times the
                // force and radius and with no upwards modifier; it adds to the first velocity.
                if (weaponId == WeaponId.ActivatableBomb || weaponId == WeaponId.ExplosiveTrail )
                {
                    positionFX = new float3(localTransform.Position.x, weaponPosition.y, localTransform.Position.z);
                    fragmentVelocity.ApplyExplosionForce(mass, collider, positionFX, localTransform.Rotation, 1f,
                        explosionForce * tweakForceMultiplier * 1.5f, weaponPosition, weaponRadius*1.5f, deltaTime,Vector3.up, CollisionFilter.Default,random.NextFloat(0f, 0f));
                }

                VelocityLookup[debrisFragment] = fragmentVelocity;

                ECSECSFragmentComponentData fragData = ECSECSFragmentComponentDataLookup[debrisFragment];
                // Fade start is drawn from the component's own min and max start times and fade
                // length from its min and max lengths; Timer restarts and the current scale is
                // kept as the scale to fade from.
                fragData.TimeBeginFadeAt = random.NextFloat(fragData.MinTimeToStartScaleFade, fragData.MaxTimeToStartScaleFade);
                fragData.TimeEndFadeAt = random.NextFloat(fragData.FadeScaleMinLength,fragData.FadeScaleMaxLength);
                fragData.Timer = 0;
                fragData.OriginalScale = localTransform.Scale;
                ECSECSFragmentComponentDataLookup[debrisFragment] = fragData;

                // This system runs after LocalToWorldSystem, so LocalToWorld is written directly;
                // this frame then renders the new pose rather than the prefab pose.
                LocalToWorldLookUp[debrisFragment] = new LocalToWorld
                {
                    Value = float4x4.TRS(localTransform.Position, localTransform.Rotation, localTransform.Scale)
                };

                // Smoothing is off for the spawn frame and the stored velocity is the new one, so
                // graphical motion starts from the spawn state.
                PhysicsGraphicalSmoothingLookup[debrisFragment] = new PhysicsGraphicalSmoothing
                {
                    ApplySmoothing = 0,
                    CurrentVelocity = fragmentVelocity,
                };

                // The previous transform is the spawn pose, so interpolation does not blend from
                // the prefab's original position.
                PhysicsGraphicalInterpolationBufferLookup[debrisFragment] = new PhysicsGraphicalInterpolationBuffer
                {
                    PreviousTransform = fragmentWorldTransform,
                    PreviousVelocity = fragmentVelocity,
                };

               // Fragments fading at 2 + 0.5 and 3 + 1 give 2.5 and 4, so the root gets 4.
               timeToDestroy = Unity.Mathematics.math.max(fragData.TimeBeginFadeAt + fragData.TimeEndFadeAt , timeToDestroy);
            }

            // The root must already carry ECSAutoDestroyComponentData, since the lookup's setter
            // needs an existing component.
            ECSAutoDestroyComponentDataLookup[debrisRootEntity] = new ECSAutoDestroyComponentData
            {
                Time = timeToDestroy
            };
        }
    }
}
