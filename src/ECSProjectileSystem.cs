/*
 * Advances each entity that has the projectile components, once per frame on the main thread. It
 * counts down the projectile's lifetime, checks how far it is in a straight line from where it
 * spawned, and turns enemy hits in its collision or trigger buffer into kills. Sounds and pooled
 * effects play right away. Damage, explosion damage and fragment spawns are only recorded into
 * temporary lists during the entity loop, and are handed to ECSManager after the loop ends.
 * Destroyed projectiles are queued on the end-of-simulation command buffer, so they stay in the
 * world until that buffer plays back.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.Graphics;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using Unity.Physics;
using Unity.Physics.Extensions;
using Random = UnityEngine.Random;
using PoolingId = PoolingManager.PoolId;

[BurstCompile, RequireMatchingQueriesForUpdate, UpdateBefore(typeof(TransformSystemGroup))]
public partial class ECSProjectileSystem : SystemBase
{
    FixedStepSimulationSystemGroup FixedStepSimulation;
    /// <summary>
    /// Supplies the command buffer that destroys projectiles; its commands play back at the end of
    /// the simulation group, not while this system runs.
    /// </summary>
    EndSimulationEntityCommandBufferSystem EndSimulationEntityCommandBufferSystemRef;

    protected override void OnCreate()
    {
        base.OnCreate();
        FixedStepSimulation = World.GetExistingSystemManaged<FixedStepSimulationSystemGroup>();
        EndSimulationEntityCommandBufferSystemRef = World.GetExistingSystemManaged<
            EndSimulationEntityCommandBufferSystem>();
    }

    protected override void OnUpdate()
    {
        // A new buffer is taken every update; the owning system plays it back and disposes it, so
        // it is not disposed here.
        EntityCommandBuffer frameCmd = EndSimulationEntityCommandBufferSystemRef.CreateCommandBuffer();
        var playerPosition = (float3)SingletonMonoBehaviour<PlayerShip>.Instance.transform.position;
        // The frame delta, used below to count down each projectile's AutoDestroyTimer.
        float timeDelta = this.CheckedStateRef.WorldUnmanaged.Time.DeltaTime;
        
        Helpers.CreateRandomECS();

        // The three Temp lists gather side effects from the loop; 10 is only a starting capacity
        // and they grow as needed. They are disposed at the end of OnUpdate.
        var killData = new NativeList<KillData>(10, Allocator.Temp);
        var killDataRadius = new NativeList<KillDataRadius>(10, Allocator.Temp);
        var projectileDeathData = new NativeList<ProjectileDeathData>(10, Allocator.Temp);
        
        // WithoutBurst().Run() runs the lambda at once on the main thread, which lets it call
        // managed singletons and EntityManager; the lists are fully filled when Run returns.
        Entities
            .WithAll<LocalTransform, ECSProjectile_ComponentData, ECSCollisionCollectorBuffer,
                ECSTriggerCollectorBuffer>()
            .ForEach((
                ref ECSProjectile_ComponentData projectile,
                DynamicBuffer<ECSCollisionCollectorBuffer> collisions,
                DynamicBuffer<ECSTriggerCollectorBuffer> triggers,
                in LocalTransform localTransform,
                Entity entity
                ) =>
            {
                // Only WeaponId is read from this below, to tag each direct kill with the
                // projectile's weapon.
                DamageInfo dmgInfo = new DamageInfo(1, true, projectile.Weapon);
                bool destroy = false;

                // On its first processed frame the projectile plays its release sound and stores
                // its spawn position, which the distance check below measures from.
                if (!projectile.Initialized)
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(
                        SingletonMonoBehaviour<AudioFiles>.Instance.GetAudiClip(projectile.ReleaseSFX));
                    projectile.SpawnPosition = (Vector3)localTransform.Position;
                    projectile.Initialized = true;
                }

                // Example: a timer of 2 with a delta of 0.016 reaches zero after about 125 frames,
                // and the projectile is then destroyed.
                projectile.AutoDestroyTimer -= timeDelta;

                if (projectile.AutoDestroyTimer <= 0)
                {
                    //Destroy Because of timer
                    destroy = true;
                }
                else
                {
                    // A straight-line check, not path length: with MaxDistanceToTravel 50 the
                    // projectile is destroyed once it is 50 units or more from SpawnPosition.
                    if (math.distance(localTransform.Position, (float3)projectile.SpawnPosition) >=
                        projectile.MaxDistanceToTravel)
                    {
                        //Destroy because of max travel distance
                        destroy = true;
                    }
                    else
                    {
                        // Pass-through projectiles read trigger contacts, so they can go on
                        // through several enemies in one frame.
                        if (projectile.CanPassThrough)
                        {
                            for (int i = 0; i < triggers.Length; i++)
                            {
                                // Trigger entries that are not enemy ships are skipped and do not
                                // use up the kill count.
                                if (EntityManager.HasComponent<ECSEnemyShip_ComponentData>(triggers[i].EntityRef))
                                {
                                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(
                                        SingletonMonoBehaviour<AudioFiles>.Instance.GetAudiClip(projectile
                                            .ShipDestroySFX));
                                    var enemyTransform = EntityManager.GetComponentData<LocalToWorld>(triggers[i].EntityRef);
                                    if (projectile.EnemyDiedVFXPoolId != PoolingId.None)
                                    {
                                        SingletonMonoBehaviour<PoolingManager>.Instance.Play(
                                            projectile.EnemyDiedVFXPoolId, 
                                            enemyTransform.Position,
                                            Quaternion.identity, 
                                            Vector3.one);
                                    }

                                    killData.Add(new KillData()
                                    {
                                        Ship = triggers[i].EntityRef,
                                        Weapon = dmgInfo.WeaponId
                                    });

                                    // Example: with a count of 3, the third enemy brings it to 0,
                                    // and the loop stops with the projectile marked for
                                    // destruction.
                                    projectile.PassThoughMaxEnemiesToKill -= 1;
                                    if (projectile.PassThoughMaxEnemiesToKill <= 0)
                                    {
                                        destroy = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < collisions.Length; i++)
                            {
                                if (EntityManager.HasComponent<ECSEnemyShip_ComponentData>(collisions[i].EntityRef))
                                {
                                    if (projectile.EnemyDiedVFXPoolId != PoolingId.None)
                                    {
                                        var enemyTransform = EntityManager.GetComponentData<LocalToWorld>(collisions[i].EntityRef);
                                        SingletonMonoBehaviour<PoolingManager>.Instance.Play(
                                            projectile.EnemyDiedVFXPoolId,
                                            enemyTransform.Position,
                                            Quaternion.identity, 
                                            Vector3.one);
                                    }

                                    killData.Add(new KillData()
                                    {
                                        Ship = collisions[i].EntityRef,
                                        Weapon = dmgInfo.WeaponId
                                    });

                                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(
                                        SingletonMonoBehaviour<AudioFiles>.Instance.GetAudiClip(projectile
                                            .ShipDestroySFX));
                                }

                                // Without DestroyAllCollisionEnemies the loop ends after the first
                                // buffer entry, whether or not that entry was an enemy.
                                if (!projectile.DestroyAllCollisionEnemies)
                                {
                                    break;
                                }
                            }

                            // Any collision entry, not only an enemy, destroys the projectile
                            // unless StayAliveAfterEmemyCollision is set.
                            if (collisions.Length > 0 && !projectile.StayAliveAfterEmemyCollision)
                            {
                                destroy = true;
                            }
                        }
                        
                        // Clearing means the next frame sees only new contacts. Projectiles
                        // destroyed by timer or distance skip this, since they are removed anyway.
                        collisions.Clear();
                        triggers.Clear();
                    }
                }

                if (destroy)
                {
                    if (projectile.DeathVFXPoolId != PoolingId.None)
                    {
                        // Example: with ExplodesOnDeath and a radius of 2.5, the death effect
                        // plays at scale (2.5, 2.5, 2.5); otherwise it plays at scale 1.
                        float3 scale = new float3(1, 1, 1);
                        if (projectile.ExplodesOnDeath)
                            scale *= projectile.ExplosionRadiusOnDeath;
                        SingletonMonoBehaviour<PoolingManager>.Instance.Play(
                            projectile.DeathVFXPoolId,
                            localTransform.Position,
                            Quaternion.identity, 
                            (Vector3)scale);
                    }

                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(
                        SingletonMonoBehaviour<AudioFiles>.Instance.GetAudiClip(projectile.ProjectileDestroySFX));
                    
                    if (projectile.ExplodesOnDeath)
                    {
                        // The area damage is recorded here and dealt after the loop, centred on
                        // the projectile's last position.
                        killDataRadius.Add(new KillDataRadius()
                        {
                            center = localTransform.Position,
                            radius = projectile.ExplosionRadiusOnDeath,
                            damage = 1,
                            dropLoot = true,
                            weaponId = projectile.Weapon
                        });
                    }
                    // Destruction is deferred to command buffer playback, so the projectile's
                    // components can still be read in the rest of this lambda.
                    frameCmd.DestroyEntity(entity);

                    if (projectile.SpawnFragmentOnDestroy)
                    {
                        // Position and colours are copied now, because the entity will be gone
                        // when the fragment spawn is run.
                        projectileDeathData.Add(new ProjectileDeathData()
                        {
                            Position = localTransform.Position,
                            PrimaryColor = projectile.FragmentPrimaryColor,
                            EmissiveColor = projectile.FragmentEmissiveColor
                        });
                    }
                }
            }).WithoutBurst().Run();

        // Each recorded kill deals 1 damage to its ship, tagged with the weapon that hit it. A
        // ship hit by several projectiles in one frame is damaged once per record.
        for (int i = 0; i < killData.Length; i++)
        {
            SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DealDamageToShip(killData[i].Ship, 
                new DamageInfo(1, true, killData[i].Weapon));
        }
        
        // Explosions are applied after the direct kills, so ships already damaged above can be hit
        // again if inside a radius.
        for (int i = 0; i < killDataRadius.Length; i++)
        {
            SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DealDamageToAllEnemyShipsInRadius(
                killDataRadius[i].center, 
                killDataRadius[i].radius, 
                killDataRadius[i].damage,
                killDataRadius[i].dropLoot,
                killDataRadius[i].weaponId);
        }
        
        // Fragments are spawned last, one per projectile that had SpawnFragmentOnDestroy.
        for (int i = 0; i < projectileDeathData.Length; i++)
        {
            SingletonMonoBehaviour<ECSManager>.Instance.ECSFragmentManagerSystemRef.Spawn(
                    projectileDeathData[i].Position,
                    projectileDeathData[i].PrimaryColor,
                    projectileDeathData[i].EmissiveColor);
        }

        // Temp allocations must be disposed before the update returns.
        killData.Dispose();
        killDataRadius.Dispose();
        projectileDeathData.Dispose();
    }
}

public partial class ECSProjectileSystem
{
    /// <summary>
    /// A direct hit recorded during the loop: the enemy ship entity and the weapon credited with
    /// it.
    /// </summary>
    private struct KillData
    {
        public Entity Ship;
        public WeaponId Weapon;
    }
    
    
    /// <summary>
    /// An explosion recorded during the loop, passed field by field to
    /// DealDamageToAllEnemyShipsInRadius.
    /// </summary>
    private struct KillDataRadius
    {
        public float3 center;
        public float radius;
        public int damage;
        public bool dropLoot;
        public WeaponId weaponId;
    }
    
    /// <summary>
    /// Where to spawn a fragment and the colours to give it, taken from the destroyed projectile.
    /// </summary>
    private struct ProjectileDeathData
    {
        public float3 Position;
        public Color PrimaryColor;
        public Color EmissiveColor;
    }
}
