/*
 * Connects game code to the entity world for enemy ships. Each frame it caches ship prefabs from a
 * library singleton. It also instantiates ships and other prefabs at a given pose, and applies
 * damage to ships found by sphere or box physics queries. Damage passes from the area queries into
 * DealDamageToShip, which either arms an exploder or calls DestroyShip. DestroyShip handles loot,
 * fragments and splitter or generator children, which are spawned back through SpawnEnemyShip, and
 * then removes the entity. Spawning and destroying keep WaveSpawner's AliveEnemyShipsECS list in
 * step, and the remaining helpers remove, restore or reset physics, set velocity, colour or
 * collider size, and clear ships, projectiles and loot in bulk.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Burst;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Physics;
using Unity.Collections;
using Unity.Physics.Systems;
using Unity.Jobs;
using Unity.Physics.GraphicsIntegration;
using Unity.Rendering;
using Unity.Burst.Intrinsics;
using System;
using DG.Tweening;

[BurstCompile]
public partial class ECSManagerSystem : SystemBase
{
    /// <summary>
    /// Copy of the prefab library singleton, overwritten by each OnUpdate that finds the singleton;
    /// if it is missing, the previous copy remains.
    /// </summary>
    public ECSPrefabLibraryComponentData PrefabLibrarySingletonData;
    /// <summary>
    /// Entity holding the prefab library. It is filled by the same TryGet call as the data above
    /// and is not read elsewhere in this class.
    /// </summary>
    public Entity PrefabLibrarySingletonEntity;


    /// <summary>
    /// Lookup from the numeric value of EnemyShipId to a prefab entity, with room for ids 0 to 15.
    /// OnUpdate fills slots 1 to 15, so slot 0 stays Entity.Null.
    /// </summary>
    Entity[] EntityShipArrayPrefabs = new Entity[16];


    /// <summary>
    /// Preserve keeps Unity's code stripping from removing these overrides in player builds.
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    protected override void OnCreate()
    {
        base.OnCreate();
    }

    /// <summary>
    /// Preserve has the same purpose here as on OnCreate.
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    protected override void OnUpdate()
    {
        // Both lookups must succeed before the table is refreshed. Ships requested before the
        // library singleton exists therefore get Entity.Null prefabs, which
        // SpawnEnemyShip(EnemyShipId) logs.
        if (SystemAPI.TryGetSingleton<ECSPrefabLibraryComponentData>(out PrefabLibrarySingletonData) && SystemAPI.TryGetSingletonEntity<ECSPrefabLibraryComponentData>(out PrefabLibrarySingletonEntity))
        {
            // The table is rewritten every frame rather than once, so it follows any change to the
            // library singleton's prefab fields.
            EntityShipArrayPrefabs[1] = PrefabLibrarySingletonData.FollowerShip;
            EntityShipArrayPrefabs[2] = PrefabLibrarySingletonData.FastFollowerShip;
            EntityShipArrayPrefabs[3] = PrefabLibrarySingletonData.AcceleratorShip;
            EntityShipArrayPrefabs[4] = PrefabLibrarySingletonData.SplitterAcceleratorShip;
            EntityShipArrayPrefabs[5] = PrefabLibrarySingletonData.ExploderLargeShip;
            EntityShipArrayPrefabs[6] = PrefabLibrarySingletonData.ExploderShip;
            EntityShipArrayPrefabs[7] = PrefabLibrarySingletonData.DasherShip;
            EntityShipArrayPrefabs[8] = PrefabLibrarySingletonData.MultiDasherShip;
            EntityShipArrayPrefabs[9] = PrefabLibrarySingletonData.RoamerPurpleStarShip;
            EntityShipArrayPrefabs[10] = PrefabLibrarySingletonData.GridWalkerShip;
            EntityShipArrayPrefabs[11] = PrefabLibrarySingletonData.GridWalkerFranticShip;
            EntityShipArrayPrefabs[12] = PrefabLibrarySingletonData.RotatorShip;
            EntityShipArrayPrefabs[13] = PrefabLibrarySingletonData.HopperShip;
            EntityShipArrayPrefabs[14] = PrefabLibrarySingletonData.DirectionalWalkerShip;
            EntityShipArrayPrefabs[15] = PrefabLibrarySingletonData.GeneratorShip;
            EntityShipArrayPrefabs[1] = PrefabLibrarySingletonData.FollowerShip;
        }
    }

    /// <summary>
    /// Resolves an id to its cached prefab. When the slot is empty it logs the id name and still
    /// forwards the Entity.Null prefab to the entity overload.
    /// </summary>
    public Entity SpawnEnemyShip(EnemyShipId id, float3 position, quaternion rotation, bool spawnWithAnimation)
    {
        if (EntityShipArrayPrefabs[(int)id] == Entity.Null)
            UnityEngine.Debug.Log(id.ToString());
        return SpawnEnemyShip(EntityShipArrayPrefabs[(int)id], position, rotation, spawnWithAnimation);
    }

    /// <summary>
    /// Instantiates a ship and places it at the requested pose. The local copies of the transform
    /// and ship data are written back only after all structural changes are finished. With
    /// spawnWithAnimation the ship starts tiny and outside physics, and its state, colours and
    /// targetability are left as the prefab had them. Otherwise it is coloured, set to Ready and
    /// made targetable at once. Every ship is added to WaveSpawner's alive list, which DestroyShip
    /// removes it from.
    /// </summary>
    public Entity SpawnEnemyShip(Entity prefab, float3 position, quaternion rotation, bool spawnWithAnimation)
    {
        Entity ship = EntityManager.Instantiate(prefab);
        LocalTransform transform = EntityManager.GetComponentData<LocalTransform>(ship);
        ECSEnemyShip_ComponentData enemyShipComponentData = EntityManager.GetComponentData<ECSEnemyShip_ComponentData>(ship);


        // Registered before any component changes, so the alive list always contains every ship
        // this method created.
        SingletonMonoBehaviour<WaveSpawner>.Instance.AliveEnemyShipsECS.Add(ship);

        transform.Position = position;
        transform.Rotation = rotation;
        if (spawnWithAnimation)
        {
            // Scale 0.05 is the starting size for the spawn animation.
            transform.Scale = 0.05f;
            // Removing PhysicsWorldIndex takes the ship out of the physics world while it animates
            // in. AddPhysicsSimulation is the method that puts it back.
            EntityManager.RemoveComponent<PhysicsWorldIndex>(ship);
        }
        else
        {
            var buffer = EntityManager.GetBuffer<ECSEnemyShipMeshBuffer>(ship);
            ECSEnemyShipSystem.SetColorOnBuffersWithEntityManager(in buffer, enemyShipComponentData.PrimaryShipColor, enemyShipComponentData.EmmissiveShipColor, EntityManager);
            // A ship spawned without animation skips the intro and is immediately Ready and
            // targetable.
            enemyShipComponentData.State = ECSEnemyShip_ComponentData.ShipStateId.Ready;
            enemyShipComponentData.CanBeTargeted = true;
            EntityManager.SetComponentData(ship, enemyShipComponentData);

        }

        // The grid colour effect takes the primary colour in both branches.
        ECSGridColorEffectComponentData colorEffectData = EntityManager.GetComponentData<ECSGridColorEffectComponentData>(ship);
        colorEffectData.Color = enemyShipComponentData.PrimaryShipColor;
        EntityManager.SetComponentData(ship, colorEffectData);

        EntityManager.SetComponentData<LocalTransform>(ship, transform);
        // LocalToWorld is written directly so the rendered matrix matches the new pose before the
        // transform systems next run, instead of showing the prefab's pose for a frame.
        EntityManager.SetComponentData<LocalToWorld>(ship, new LocalToWorld { Value = transform.ToMatrix() });
        // Smoothing is turned off and the interpolation buffer is seeded with the spawn pose and
        // zero velocity, so graphical interpolation does not blend from the prefab's original
        // location.
        EntityManager.SetComponentData<PhysicsGraphicalSmoothing>(ship, new PhysicsGraphicalSmoothing { ApplySmoothing = 0, CurrentVelocity = new PhysicsVelocity() });
        EntityManager.SetComponentData<PhysicsGraphicalInterpolationBuffer>(ship, new PhysicsGraphicalInterpolationBuffer { PreviousVelocity = new PhysicsVelocity(), PreviousTransform = new RigidTransform(transform.Rotation, transform.Position) });

        return ship;
    }

    /// <summary>
    /// Runs the radius query as a job and waits for it across frames without blocking. The job
    /// handle is added to ECSManager's physics job list. Because ships can be destroyed during the
    /// frames spent waiting, each hit is checked with EnemyShipExists before damage is dealt.
    /// </summary>
    IEnumerator DealDamageToAllEnemyShipsInRadiusAsyncRoutine(float3 center, float radius, int damage, bool dropLoot, WeaponId weaponId)
    {
        SphereColliderCastJob sphereColliderCastJob = new SphereColliderCastJob
        {
            Center = center,
            Filter = SingletonMonoBehaviour<ECSManager>.Instance.AllEnemyShipsCollisionFilter,
            CollisionWorldRef = SystemAPI.GetSingleton<PhysicsWorldSingleton>().CollisionWorld,
            Size = radius,
            Hits = new NativeList<ColliderCastHit>(100, Allocator.TempJob)
        };
        var sphereCastHandle = sphereColliderCastJob.Schedule(default);
        // Registering the handle lets ECSManager complete or track it together with its other
        // physics jobs.
        SingletonMonoBehaviour<ECSManager>.Instance.ECSPhysicsJobsRef.Handles.Add(sphereCastHandle);

        while (!sphereCastHandle.IsCompleted)
        {
            // Yields one frame at a time until the job finishes.
            yield return null;
        }
        // Complete is still needed after IsCompleted so the job system releases its ownership of
        // Hits before the main thread reads it.
        sphereCastHandle.Complete();
        for (int i = 0; i < sphereColliderCastJob.Hits.Length; i++)
        {

            if (EnemyShipExists(sphereColliderCastJob.Hits[i].Entity))
            {
                // A new DamageInfo is built for each hit so that no two ships share one instance.
                DamageInfo dmgInfo = new DamageInfo(damage, dropLoot, weaponId);
                dmgInfo.DamageFromPosition = center;
                dmgInfo.DamageRadius = radius;
                DealDamageToShip(sphereColliderCastJob.Hits[i].Entity, dmgInfo);
            }
        }
        // The list is disposed only when the loop ends normally. If the coroutine is stopped
        // early, this line does not run.
        sphereColliderCastJob.Hits.Dispose();
    }

    /// <summary>
    /// Returns right away; the damage is applied in a later frame once the cast job has finished,
    /// by a coroutine hosted on ECSManager's MonoBehaviour.
    /// </summary>
    public void DealDamageToAllEnemyShipsInRadius(float3 center, float radius, int damage, bool dropLoot, WeaponId weaponId)
    {
        SingletonMonoBehaviour<ECSManager>.Instance.StartCoroutine(DealDamageToAllEnemyShipsInRadiusAsyncRoutine(center, radius, damage, dropLoot, weaponId));
    }


    /// <summary>
    /// Synchronous overload that takes a string weapon id. It casts on the main thread and damages
    /// every hit in the same call. It relies on DealDamageToShip's own checks to skip destroyed or
    /// non-ship entities.
    /// </summary>
    public void DealDamageToAllEnemyShipsInRadius(float3 center, float radius, int damage, bool dropLoot, string weaponId)
    {
        NativeList<ColliderCastHit> hits = new NativeList<ColliderCastHit>(50, Allocator.Temp);
        // With zero direction and zero distance, the cast amounts to an overlap test of the sphere
        // at center.
        SphereCastAll(center, radius, ref hits, SingletonMonoBehaviour<ECSManager>.Instance.AllEnemyShipsCollisionFilter);

        for (int i = 0; i < hits.Length; i++)
        {
            DamageInfo dmgInfo = new DamageInfo(damage, dropLoot, weaponId);
            dmgInfo.DamageFromPosition = center;
            dmgInfo.DamageRadius = radius;
            DealDamageToShip(hits[i].Entity, dmgInfo);
        }
        hits.Dispose();
    }

    /// <summary>
    /// Returns raw hit entities with no existence check. A ship touched by more than one of its
    /// colliders could appear more than once.
    /// </summary>
    public List<Entity> GetAllEnemyShipsInRadius(float3 center, float radius)
    {
        List<Entity> entities = new List<Entity>();
        NativeList<ColliderCastHit> hits = new NativeList<ColliderCastHit>(50, Allocator.Temp);
        SphereCastAll(center, radius, ref hits, SingletonMonoBehaviour<ECSManager>.Instance.AllEnemyShipsCollisionFilter);
        for (int i = 0; i < hits.Length; i++)
            entities.Add(hits[i].Entity);
        hits.Dispose();
        return entities;
    }

    /// <summary>
    /// Unlike the sphere query, the box is swept along direction; see BoxCastAll for the distance
    /// passed.
    /// </summary>
    public List<Entity> GetAllEnemyShipsInBox(float3 center, quaternion orientation, float3 halfExtends, float3 direction)
    {
        List<Entity> entities = new List<Entity>();
        NativeList<ColliderCastHit> hits = new NativeList<ColliderCastHit>(50, Allocator.Temp);
        BoxCastAll(center, orientation, halfExtends, direction, ref hits, SingletonMonoBehaviour<ECSManager>.Instance.AllEnemyShipsCollisionFilter);
        for (int i = 0; i < hits.Length; i++)
            entities.Add(hits[i].Entity);
        hits.Dispose();
        return entities;
    }

    /// <summary>
    /// Treats an entity as alive only if it still exists and has not been marked to be destroyed by
    /// DestroyShip's failsafe.
    /// </summary>
    public bool EnemyShipExists(Entity entity)
    {
        if (!EntityManager.Exists(entity))
            return false;
        if (EntityManager.HasComponent<EntityIsMarkedToBeDestroyed>(entity))
            return false;
        return true;
    }

    /// <summary>
    /// Stops early for missing, marked or non-ship entities, so callers can pass any hit entity.
    /// Example: with Health 3 and DamageAmount 5, health becomes -2. If the ship is an exploder
    /// that has not yet exploded it is armed; any other ship is destroyed. Health above zero is
    /// written back. When an exploder has already exploded, neither branch writes the reduced
    /// health back.
    /// </summary>
    public void DealDamageToShip(Entity entity, DamageInfo dmgInfo)
    {
        if (!EntityManager.Exists(entity))
            return;

        if (EntityManager.HasComponent<EntityIsMarkedToBeDestroyed>(entity))
            return;
        
        if (!EntityManager.HasComponent<ECSEnemyShip_ComponentData>(entity))
            return;

        var data = EntityManager.GetComponentData<ECSEnemyShip_ComponentData>(entity);
        data.Health -= dmgInfo.DamageAmount;

        if (data.Health <= 0)
        {
            // An exploder is not destroyed here. It records the hit and loses its physics, and its
            // destruction is left to whatever later reads HasExploded and the stored fields.
            if (EntityManager.HasComponent<ECSExploderComponentData>(entity))
            {
                var exploderData = EntityManager.GetComponentData<ECSExploderComponentData>(entity);
                if (exploderData.HasExploded == false)
                {
                    var transform = EntityManager.GetComponentData<LocalTransform>(entity);

                    // IsBecomingDestroyed is saved first so the ship's state changes before the
                    // exploder fields are written.
                    data.State = ECSEnemyShip_ComponentData.ShipStateId.IsBecomingDestroyed;
                    EntityManager.SetComponentData(entity, data);

                    exploderData.HasExploded = true;
                    // The shake start time and position are stored for later code that animates
                    // the shake.
                    exploderData.TimeStartedShaking = UnityEngine.Time.time;
                    exploderData.PositionAtShake = transform.Position;
                    // The damage details are copied so the eventual explosion can reuse this hit's
                    // loot flag, weapon, origin, radius and amount.
                    exploderData.DropLoot = dmgInfo.DropLoot;
                    exploderData.WeaponId = dmgInfo.WeaponId;
                    exploderData.DamageFromPosition = dmgInfo.DamageFromPosition;
                    exploderData.DamageRadius = dmgInfo.DamageRadius; 
                    exploderData.DamageAmount = dmgInfo.DamageAmount;

                    EntityManager.SetComponentData(entity, exploderData);

                    // Stops the rotation driven on the exploder's rotation centre entity.
                    EntityManager.RemoveComponent<ECSTransformRotationComponentData>(exploderData.RotationCenter);
                    DestroyAllPhysicsOnEntity(entity);
                    // The effect is scaled to the explosion diameter: Radius 1.5 gives a uniform
                    // scale of 3.
                    SingletonMonoBehaviour<PoolingManager>.Instance.Play(PoolingManager.PoolId.Exploder, transform.Position, transform.Rotation, Vector3.one * exploderData.Radius * 2);
                    return;
                }

            }
            else
            {
                DestroyShip(entity, dmgInfo);
            }
        }
        else
            EntityManager.SetComponentData(entity, data);

    }

    /// <summary>
    /// Everything read from the ship, its transform, data and CenterRoot world matrix, is read
    /// before DestroyEntity, which is the last structural step. dmgInfo may be null: loot and the
    /// sound are then skipped, and fragments receive null. Ships created here by splitters and
    /// generators go through SpawnEnemyShip, so they join the alive list as this ship leaves it.
    /// </summary>
    public void DestroyShip(Entity entity, DamageInfo dmgInfo)
    {
        LocalTransform lt_ship = EntityManager.GetComponentData<LocalTransform>(entity);
        ECSEnemyShip_ComponentData ecs_data = EntityManager.GetComponentData<ECSEnemyShip_ComponentData>(entity);
        // Fragments spawn from CenterRoot's world pose rather than the ship root.
        LocalToWorld l2w_rotationCenter = EntityManager.GetComponentData<LocalToWorld>(ecs_data.CenterRoot);


        SingletonMonoBehaviour<WaveSpawner>.Instance.AliveEnemyShipsECS.Remove(entity);

       
        if(dmgInfo != null && dmgInfo.DropLoot)
        {
            // Loot is dropped only for kills inside the arena, even when DropLoot is set.
            if(!Helpers.IsOutsideArena(lt_ship.Position))
                SingletonMonoBehaviour<LootManager>.Instance.SpawnLoot(lt_ship.Position, dmgInfo);

        }
        if (Helpers.IsVisible(lt_ship.Position) && ecs_data.SpawnsFragmentsOnDeath)
            SingletonMonoBehaviour<FragmentSpawnManager>.Instance.FragmentManagerRef.Spawn(l2w_rotationCenter.Position, l2w_rotationCenter.Rotation, ecs_data.PrimaryShipColor, ecs_data.EmmissiveShipColor, ecs_data.OverrideFragments, dmgInfo);

        if(EntityManager.HasComponent<ECSSplitterComponentData>(entity))
        {
            ECSSplitterComponentData splitter_data = EntityManager.GetComponentData<ECSSplitterComponentData>(entity);

            // One child is spawned for each pad in the buffer, at the pad's world position.
            var spawnPads  = EntityManager.GetBuffer<ECSSplitterTransformArray>(entity).ToNativeArray(Allocator.Temp);
            for (int i = 0; i < spawnPads.Length; i++)
            {
                var ltw_orientationCenter = EntityManager.GetComponentData<LocalToWorld>(ecs_data.OrientationCenter);
                var ltw_transformPad = EntityManager.GetComponentData<LocalToWorld>(spawnPads[i].EntityRef);
                Entity spawnedEntity = SpawnEnemyShip(splitter_data.Spawn, ltw_transformPad.Position, quaternion.identity, false);
                var spawnedEntity_data = EntityManager.GetComponentData<ECSEnemyShip_ComponentData>(spawnedEntity);

                // Children start in AutomaticReadyAfterTime and switch after ReadyTimer. They are
                // spawned without animation, so they are already coloured and targetable.
                spawnedEntity_data.State = ECSEnemyShip_ComponentData.ShipStateId.AutomaticReadyAfterTime;
                spawnedEntity_data.AutomaticTimer = splitter_data.ReadyTimer;
                EntityManager.SetComponentData(spawnedEntity, spawnedEntity_data);

             
                // The blast origin is 2 units ahead of the pad along the orientation centre's
                // forward axis, so each child is pushed back from it.
                ApplyExplosionForce(spawnedEntity, ltw_transformPad.Position + ltw_orientationCenter.Forward * 2, splitter_data.ExplosionRadius, UnityEngine.Random.Range(splitter_data.ExplosionForceMin, splitter_data.ExplosionForceMax));
            }
        }

        if (EntityManager.HasComponent<ECSGeneratorComponentData>(entity))
        {
            var lt = EntityManager.GetComponentData<LocalTransform>(entity);

            var generator = EntityManager.GetComponentData<ECSGeneratorComponentData>(entity);
            var enemyPool = EntityManager.GetBuffer<ECSGeneratorPoolBuffer>(entity).ToNativeArray(Allocator.Temp);
            
            // Integer Random.Range excludes the maximum: min 2 and max 5 give 2, 3 or 4 enemies,
            // and equal bounds give exactly that number.
            int numEnemiesSpawn = UnityEngine.Random.Range(generator.Min_NumberOfEnemiesToSpawn, generator.Max_NumberOfEnemiesToSpawn);
           	for (int i = 0; i < numEnemiesSpawn; i++)
            {
                // Spreads the enemies evenly around the ship: with 4 enemies the angles are 0, 90,
                // 180 and 270 degrees.
                float angle = ((float)i / (float)numEnemiesSpawn) * 360;
                int enemyIdx = UnityEngine.Random.Range(0, enemyPool.Length);
                float dist = UnityEngine.Random.Range(generator.Min_SpawnDistance, generator.Max_SpawnDistance);
                // Rotates the right axis around up by the angle and scales it by a random
                // distance, giving a point on a ring in the horizontal plane.
                Vector3 offset = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.right * dist;
                Entity spawnedEntity = SpawnEnemyShip(enemyPool[enemyIdx].EntityRef, lt.Position + (float3)offset, quaternion.identity, false);
                var spawnedEntity_data = EntityManager.GetComponentData<ECSEnemyShip_ComponentData>(spawnedEntity);

                spawnedEntity_data.State = ECSEnemyShip_ComponentData.ShipStateId.AutomaticReadyAfterTime;
                spawnedEntity_data.AutomaticTimer = generator.StandStillOnSpawnDuration;
                EntityManager.SetComponentData(spawnedEntity, spawnedEntity_data);

                // Every spawned enemy is pushed from a single point ExplosionFrontOffset ahead of
                // the generator, so the ring spreads away from that point.
                ApplyExplosionForce(spawnedEntity, lt.Position + (lt.Forward() * generator.ExplosionFrontOffset), generator.ExplosionRadius, UnityEngine.Random.Range(generator.ExplosionForceMin, generator.ExplosionForceMax));

            }
        }

        SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.PlayShipDeathEffect(lt_ship.Position, ecs_data.PrimaryShipColor);

        EntityManager.DestroyEntity(entity);

        // The entity can survive DestroyEntity while it is still held by the graphical world.
        // As a failsafe it is marked so that it is no longer treated as alive.
        if (EntityManager.Exists(entity))
            EntityManager.AddComponentData(entity, new EntityIsMarkedToBeDestroyed());
        

        // The death sound plays only for AutoAim kills.
        if (dmgInfo != null && dmgInfo.WeaponId == WeaponId.AutoAim)
            SingletonMonoBehaviour<SoundFXEngine>.Instance.ShipDeathSfx1.Play();

    }

    /// <summary>
    /// Max distance 0 with a zero direction makes this a static overlap query at center. Hits are
    /// appended to dotsOutHit, which the caller creates and disposes. The result is the return
    /// value of the PhysicsWorldSingleton cast.
    /// </summary>
    public bool SphereCastAll(float3 center, float radius, ref NativeList<ColliderCastHit> dotsOutHit, CollisionFilter filter)
    {
        return SystemAPI.GetSingleton<PhysicsWorldSingleton>().SphereCastAll(center, radius, float3.zero, 0, ref dotsOutHit, filter);
    }

    /// <summary>
    /// Max distance is also 0 here, so the direction is passed on but the box is checked only at
    /// center. Hits go into the caller's list.
    /// </summary>
    public bool BoxCastAll(float3 center, quaternion orientation, float3 halfExtends, float3 direction, ref NativeList<ColliderCastHit> dotsOutHit, CollisionFilter filter)
    {
        return SystemAPI.GetSingleton<PhysicsWorldSingleton>().BoxCastAll(center, orientation, halfExtends, direction, 0, ref dotsOutHit, filter);
    }

    /// <summary>
    /// Adds a horizontal impulse to the entity's linear velocity, fading linearly with distance.
    /// Example: distance 1, radius 4 and force 100 give a multiplier of 1 - 0.25 = 0.75 and a speed
    /// of 100 × 0.75 × 0.03 = 2.25. At or beyond the radius the multiplier clamps to 0.
    /// </summary>
    void ApplyExplosionForce(Entity entity, float3 fromPosition, float radius, float force)
    {
        var physicsVelocity = EntityManager.GetComponentData<PhysicsVelocity>(entity);
        var lt = EntityManager.GetComponentData<LocalTransform>(entity);

        float forceMultiplier = (math.distance(fromPosition, lt.Position) / radius);
        forceMultiplier = 1 - Mathf.Clamp01(forceMultiplier);

        float3 dir = lt.Position - fromPosition;
        // The vertical component is removed before and after normalizing, so both the direction
        // and the result stay in the horizontal plane.
        dir.y = 0;
        dir = math.normalize(dir);
        float3 velocity = dir * force * forceMultiplier * 0.030f;
        velocity.y = 0;

        physicsVelocity.Linear += velocity;
        EntityManager.SetComponentData<PhysicsVelocity>(entity, physicsVelocity);
        // The graphical smoothing and interpolation buffers get the new velocity and current pose,
        // so rendering follows the pushed motion right away.
        EntityManager.SetComponentData<PhysicsGraphicalSmoothing>(entity, new PhysicsGraphicalSmoothing { ApplySmoothing = 0, CurrentVelocity = physicsVelocity });
        EntityManager.SetComponentData<PhysicsGraphicalInterpolationBuffer>(entity, new PhysicsGraphicalInterpolationBuffer { PreviousVelocity = physicsVelocity, PreviousTransform = new RigidTransform(lt.Rotation, lt.Position) });
    }

    /// <summary>
    /// Removes all body components. The entity cannot be returned to simulation with
    /// AddPhysicsSimulation, which needs PhysicsVelocity.
    /// </summary>
    public void DestroyAllPhysicsOnEntity(Entity entity)
    {
        EntityManager.RemoveComponent<PhysicsWorldIndex>(entity);
        EntityManager.RemoveComponent<PhysicsVelocity>(entity);
        EntityManager.RemoveComponent<PhysicsMass>(entity);
        EntityManager.RemoveComponent<PhysicsCollider>(entity);
        EntityManager.RemoveComponent<PhysicsGraphicalInterpolationBuffer>(entity);
        EntityManager.RemoveComponent<PhysicsGraphicalSmoothing>(entity);
    }

    /// <summary>
    /// Only takes the body out of the physics world and drops the graphical buffers. Velocity, mass
    /// and collider are kept so AddPhysicsSimulation can restore the body.
    /// </summary>
    public void RemovePhysicsFromSimulation(Entity entity)
    {
        EntityManager.RemoveComponent<PhysicsWorldIndex>(entity);
        EntityManager.RemoveComponent<PhysicsGraphicalInterpolationBuffer>(entity);
        EntityManager.RemoveComponent<PhysicsGraphicalSmoothing>(entity);
    }

    /// <summary>
    /// Reverses RemovePhysicsFromSimulation. It requires LocalTransform and PhysicsVelocity to be
    /// present and fails if PhysicsWorldIndex or the graphical buffers are already on the entity.
    /// </summary>
    public void AddPhysicsSimulation(Entity entity)
    {
        LocalTransform lt = EntityManager.GetComponentData<LocalTransform>(entity);
        PhysicsVelocity velocity = EntityManager.GetComponentData<PhysicsVelocity>(entity);
        RigidTransform transform = new RigidTransform(lt.Rotation, lt.Position);

        // The default PhysicsWorldIndex value assigns the body to the default physics world.
        EntityManager.AddSharedComponent(entity, new PhysicsWorldIndex());
        // The buffers are seeded with the current pose and kept velocity so the body does not
        // visibly jump when it rejoins.
        EntityManager.AddComponentData(entity, new PhysicsGraphicalInterpolationBuffer { PreviousVelocity = velocity, PreviousTransform = transform });
        EntityManager.AddComponentData(entity, new PhysicsGraphicalSmoothing { ApplySmoothing = 0, CurrentVelocity = velocity });
    }

    /// <summary>
    /// Shakes an exploder for half a second with DOTween on a temporary GameObject, copying the
    /// shaken position into the entity each frame. It then destroys the ship, deals 1 damage to
    /// nearby ships through the string overload, and damages the player if within range. It stops
    /// and cleans up early if the entity is gone or the player or wave spawner is inactive.
    /// </summary>
    IEnumerator PlayExploderEvent(Entity entity, float3 position, float radius, DamageInfo damageInfo)
    {

        float secondsLeft = 0.5f;

        var lt = EntityManager.GetComponentData<LocalTransform>(entity);
        GameObject tempGo = new GameObject("Exploder Transform");
        tempGo.transform.position = lt.Position;
        // DOShakePosition arguments: duration, strength 0.7, vibrato 30 and randomness 60, with no
        // snapping and no fade out.
        tempGo.transform.DOShakePosition(secondsLeft, 0.7f, 30, 60, false, false, ShakeRandomnessMode.Full);

        while (secondsLeft > 0)
        {
            // All abort paths destroy the temporary GameObject, so it does not outlive the
            // coroutine.
            if(!EntityManager.HasComponent<LocalTransform>(entity) || !EntityManager.Exists(entity) || !SingletonMonoBehaviour<PlayerShip>.Instance.gameObject.activeSelf || !SingletonMonoBehaviour<WaveSpawner>.Instance.gameObject.activeSelf)
            {
                GameObject.Destroy(tempGo);
                yield break;
            }
            // secondsLeft counts down with the ECS delta time while the tween runs on its own
            // clock, so the two may end a frame apart.
            secondsLeft -= SystemAPI.Time.DeltaTime;
            lt.Position = tempGo.transform.position;
            EntityManager.SetComponentData(entity, lt);
            yield return null;
        }
        
        GameObject.Destroy(tempGo);
        DestroyShip(entity, damageInfo);
        DealDamageToAllEnemyShipsInRadius(position, radius, 1, true, "Exploder");
        float dist = math.distance(position, SingletonMonoBehaviour<PlayerShip>.Instance.transform.position);
        float bufferRadius = 0.6f; // because the player ship is a bit off the what the mesh shows
        // Example: with radius 3 the player is hit at any distance up to 3.6.
        if(dist <= radius + bufferRadius)
            SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerHealth>().TakeDamage(new DamageInfo(1, false, "Exploder"));

    }

    /// <summary>
    /// General instantiation for any prefab at a pose, without ship bookkeeping or colour. The
    /// physics graphics buffers are reset only when the prefab has PhysicsVelocity, and in that
    /// case both buffer components must exist as well.
    /// </summary>
    public Entity Spawn(Entity prefab, Vector3 position, Quaternion rotation)
    {
        Entity entity = EntityManager.Instantiate(prefab);
        LocalTransform transform = EntityManager.GetComponentData<LocalTransform>(entity);

        transform.Position = position;
        transform.Rotation = rotation;

        EntityManager.SetComponentData<LocalTransform>(entity, transform);
        EntityManager.SetComponentData<LocalToWorld>(entity, new LocalToWorld { Value = transform.ToMatrix() });

        if (EntityManager.HasComponent<PhysicsVelocity>(entity))
        {
            EntityManager.SetComponentData<PhysicsGraphicalInterpolationBuffer>(entity, new PhysicsGraphicalInterpolationBuffer { PreviousVelocity = new PhysicsVelocity(), PreviousTransform = new RigidTransform(transform.Rotation, transform.Position) });
            EntityManager.SetComponentData<PhysicsGraphicalSmoothing>(entity, new PhysicsGraphicalSmoothing { ApplySmoothing = 0, CurrentVelocity = new PhysicsVelocity() });
        }

        return entity;
    }

    /// <summary>
    /// Replaces only the linear velocity; angular velocity is kept. It requires PhysicsVelocity.
    /// </summary>
    public void SetVelocity(Entity entity, Vector3 velocity)
    {
        var physicsVelocity = EntityManager.GetComponentData<PhysicsVelocity>(entity);
        physicsVelocity.Linear = velocity;
        EntityManager.SetComponentData<PhysicsVelocity>(entity, physicsVelocity);
    }

    /// <summary>
    /// Colours every mesh listed in the ship's mesh buffer by delegating to ECSEnemyShipSystem.
    /// </summary>
    public void SetColorOnShip(Entity ship, Color primary, Color emissive)
    {
        var buffer = EntityManager.GetBuffer<ECSEnemyShipMeshBuffer>(ship);
        ECSEnemyShipSystem.SetColorOnBuffersWithEntityManager(in buffer, primary, emissive, EntityManager);
    }

    /// <summary>
    /// Colours a single mesh entity. The colours are converted to linear space before use, and the
    /// entity must already have both URP material property components.
    /// </summary>
    public void SetMeshColor(Entity entity, Color primary, Color emissive)
    {

        float4 color = new float4(primary.linear.r, primary.linear.g, primary.linear.b, primary.linear.a);
        float4 emission = new float4(emissive.linear.r, emissive.linear.g, emissive.linear.b, emissive.linear.a);
        EntityManager.SetComponentData(entity, new URPMaterialPropertyBaseColor { Value = color });
        EntityManager.SetComponentData(entity, new URPMaterialPropertyEmissionColor { Value = emission });
    }

    /// <summary>
    /// float3 overload with the same behaviour as the Vector3 version.
    /// </summary>
    public void SetVelocity(Entity entity, float3 linear)
    {
        var physicsVelocity = EntityManager.GetComponentData<PhysicsVelocity>(entity);
        physicsVelocity.Linear = linear;
        EntityManager.SetComponentData<PhysicsVelocity>(entity, physicsVelocity);
    }

    /// <summary>
    /// Changes the box geometry in place through the collider pointer. The collider must really be
    /// a BoxCollider, and newSize is the full size, not half extents.
    /// </summary>
    public void ResizeBoxCollider(Entity entity, float3 newSize)
    {
        var col = EntityManager.GetComponentData<PhysicsCollider>(entity);
        unsafe
        {
            Unity.Physics.BoxCollider* bc = ((Unity.Physics.BoxCollider*)col.ColliderPtr);
            var bg = bc->Geometry;
            bg.Size = newSize;
            bc->Geometry = bg;
        }
        EntityManager.SetComponentData<PhysicsCollider>(entity, col);
    }

    /// <summary>
    /// Destroys every entity with enemy ship data and LocalToWorld, disabled ones included. It does
    /// not go through DestroyShip, so no loot, no splitting, no alive-list removal and no death
    /// effect occur. Fragments can still be spawned for visible ships that are Ready.
    /// </summary>
    public void DestroyAllEnemyShips(bool fragmentOnScreenEnemies)
    {
        EntityQueryDesc enemyShipQuery = new EntityQueryDesc
        {
            All = new ComponentType[] { typeof(ECSEnemyShip_ComponentData), typeof(LocalToWorld) },
            Options = EntityQueryOptions.IncludeDisabledEntities
        };

        // The query is built from the default world's EntityManager while destruction uses this
        // system's EntityManager, so both must belong to the same world.
        var query = Unity.Entities.World.DefaultGameObjectInjectionWorld.EntityManager.CreateEntityQuery(enemyShipQuery);
        var entities = query.ToEntityArray(Allocator.Temp);

        if (fragmentOnScreenEnemies)
        {
            // These arrays come from the same query as the entity array, so index i refers to the
            // same entity in all three.
            var shipDataArray = query.ToComponentDataArray<ECSEnemyShip_ComponentData>(Allocator.Temp);
            var transformData = query.ToComponentDataArray<LocalToWorld>(Allocator.Temp);
            var cameraRef = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef;
            for (int i = 0; i < entities.Length; i++)
            {
                if (shipDataArray[i].SpawnsFragmentsOnDeath && shipDataArray[i].State == ECSEnemyShip_ComponentData.ShipStateId.Ready)
                {
                    if (Helpers.IsVisible(transformData[i].Position))
                        SingletonMonoBehaviour<FragmentSpawnManager>.Instance.FragmentManagerRef.Spawn(transformData[i].Position, transformData[i].Rotation, shipDataArray[i].PrimaryShipColor, shipDataArray[i].EmmissiveShipColor, shipDataArray[i].OverrideFragments, null);
                }
            }
            shipDataArray.Dispose();
            transformData.Dispose();
        }

        EntityManager.DestroyEntity(entities);
        entities.Dispose();
    }

    /// <summary>
    /// Removes every projectile entity, including disabled ones, in one batch.
    /// </summary>
    public void DestroyProjectiles()
    {
        EntityQueryDesc projectileQuery = new EntityQueryDesc
        {
            All = new ComponentType[] { typeof(ECSProjectile_ComponentData), typeof(LocalToWorld) },
            Options = EntityQueryOptions.IncludeDisabledEntities
        };

        var query = Unity.Entities.World.DefaultGameObjectInjectionWorld.EntityManager.CreateEntityQuery(projectileQuery);
        var entities = query.ToEntityArray(Allocator.Temp);

        EntityManager.DestroyEntity(entities);
        entities.Dispose();
    }

    /// <summary>
    /// Removes every loot entity, including disabled ones, in one batch.
    /// </summary>
    public void DestroyLoot()
    {
        EntityQueryDesc lootQuery = new EntityQueryDesc
        {
            All = new ComponentType[] { typeof(ECSLootComponentData), typeof(LocalToWorld) },
            Options = EntityQueryOptions.IncludeDisabledEntities
        };

        var query = Unity.Entities.World.DefaultGameObjectInjectionWorld.EntityManager.CreateEntityQuery(lootQuery);
        var entities = query.ToEntityArray(Allocator.Temp);

        EntityManager.DestroyEntity(entities);
        entities.Dispose();
    }

    /// <summary>
    /// Sets the walk direction and the stand-still time on spawn in two separate writes. The entity
    /// must carry both components.
    /// </summary>
    public void SetDirectionalWalkerSpecs(Entity entity, Vector3 direction, float spawnDuration)
    {
        var dirWalker = EntityManager.GetComponentData<ECSDirectionalWalker_ComponentData>(entity);
        dirWalker.Direction = direction;

        EntityManager.SetComponentData(entity, dirWalker);

        var data = EntityManager.GetComponentData<ECSEnemyShip_ComponentData>(entity);

        data.StandStillOnSpawnDuration = spawnDuration;
        EntityManager.SetComponentData(entity, data);
    }
}
