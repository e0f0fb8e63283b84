/*
 * Runs one dropped slowing field. Start builds an ECS trigger entity bound to this object, spawns
 * a pooled force-field visual scaled to Specs.Radius, grows the field in, and calls Die after
 * Specs.Lifespan. An ECS enemy entering the trigger gets a shared ECSForceFieldShipComponentData
 * that eases its force multiplier from 1 to SlowDownMultiplier. Leaving eases it back, unless
 * another field still holds the ship. Collider-based enemies are slowed instead by DOTween tweens
 * on MovementSpeed keyed by instance id, with their original speeds kept in _effectedShips. A
 * mutated field also marks and damages random enemies inside it once fully grown, until Die clears
 * IsFullyActive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using NaughtyAttributes;
using PathCreation;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

public class SlowDownField : MonoBehaviour
{
    /// <summary>
    /// Tuning that the spawner copies in before Start reads it; because this is a struct, each
    /// field gets its own copy.
    /// </summary>
    [System.Serializable]
    public struct Data
    {
        public float Radius;
        /// <summary>
        /// Factor applied to speed or force while a ship is inside; with 0.5, a ship at speed 10
        /// eases to 5.
        /// </summary>
        public float SlowDownMultiplier;
        /// <summary>
        /// Seconds each slow-down and recovery ease takes; it also pads the destruction delay in
        /// Die.
        /// </summary>
        public float AccelerationDuration;
        /// <summary>
        /// Seconds between Start and the automatic Die call.
        /// </summary>
        public float Lifespan;
        public float DyingDuration;
        public bool IsMutated;
        public float MutationMarkDelay;
        public float MutationKillInterval;
    }
    public Data Specs;
    public GameObject EffectPrefab;
    /// <summary>
    /// Radius the pooled visual has at scale 1, used to turn Specs.Radius into a scale.
    /// </summary>
    public float EffectDefaultRadius;
    [SerializeField] private LayerMask _detectionLayers;
    [SerializeField] private Material[] _vfxMaterialRefs;
    [SerializeField] private Gradient _mutationColorRamp;
    public float BlendInTimeLength = 1.5f;

    /// <summary>
    /// Collider-based ships by instance id, with their speed before slowing, so the exit tween can
    /// restore it and a re-entry targets the original speed rather than the already slowed one.
    /// </summary>
    private Dictionary<int, EnemyInfo> _effectedShips = new Dictionary<int, EnemyInfo>();
    /// <summary>
    /// ECS enemies currently inside; other fields read this list to decide whether a leaving ship
    /// must stay slowed.
    /// </summary>
    private List<Entity> EntitiesUnderMyInfluence = new List<Entity>();
    private ForceFieldControllerCustom ForceFieldRef;
    /// <summary>
    /// Blend value tweened up to 1 over BlendInTimeLength and down to 0 over DyingDuration, pushed
    /// to the visual each frame in Update.
    /// </summary>
    private float LinearProgressFx; 

    private ECSManualEntity ManualEntityRef;
    private PoolingManager.PoolItemData PollItemRef;
    /// <summary>
    /// Set when the grow-in scale tween completes and cleared by Die; it gates the mutated kill
    /// loop and the spawner's early shutdown.
    /// </summary>
    public bool IsFullyActive;

    private IEnumerator Start()
    {
        ManualEntityRef = new ECSManualEntity(ECSManager.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.Slowfield);
        ManualEntityRef.SetTransformToEntity(transform);
        // The returned bridge forwards ECS trigger events to the ECS handlers below.
        TriggerCollisionBridge bridge = ManualEntityRef.Bind(gameObject);
        bridge.OnTriggerEnter +=  OnTriggerEnterECS;
        bridge.OnTriggerExit += OnTriggerExitECS;
        
        
        // Pooled effect scale: Radius 6 with EffectDefaultRadius 3 gives 6 / 3 * 2 = 4.
        float size = Specs.Radius / EffectDefaultRadius * 2;
        PollItemRef = PoolingManager.Instance.Play(PoolingManager.PoolId.ForceField, transform.position, Quaternion.identity, size * Vector3.one);
        ForceFieldRef = PollItemRef.Instance.GetComponent<ForceFieldControllerCustom>();
        ForceFieldRef.ProceduralGradientRampIndex = 0;

        if(Specs.IsMutated)
        {
            ForceFieldRef.ProceduralGradientRampIndex = 1;
            StartCoroutine(KillProcedurally());
            // Lets a mutated field drop dead enemies from its records; OnDestroy unsubscribes.
            GeometrySurvivorsEvents.Instance.OnEnemyDied.Add(RemoveDeadEnemy);
        }

        
        ForceFieldRef.UpdateRampTexture();
        
        // The shared id "ForceFieldActive" lets the spawner kill these intro tweens by id.
        DOTween.To(()=> LinearProgressFx, x=> LinearProgressFx = x, 1, BlendInTimeLength)
            .SetId("ForceFieldActive");
        
        // Flattened disc: Radius 4 gives a scale of (8, 2, 8).
        Vector3 targetSize = new Vector3(Specs.Radius * 2, Specs.Radius * 0.5f, Specs.Radius * 2);
        transform.DOScale(targetSize, 1f)
            .SetEase(Ease.InOutSine)
            .OnComplete(() => { IsFullyActive = true; })
            .SetId("ForceFieldActive");

        // If this coroutine is stopped first, as the spawner's Disable does, this Die call never
        // runs.
        yield return new WaitForSeconds(Specs.Lifespan);
        Die();
    }

    /// <summary>
    /// Finds the entry whose EnemyInfo points at the dead ship and drops it together with its
    /// running speed tween. If nothing matches, FirstOrDefault yields key 0, and the ContainsKey
    /// check decides whether anything is removed.
    /// </summary>
    public void RemoveDeadEnemy(EnemyShip deadEnemy)
    {
        // Entries are keyed by the ship's movement component, whose owner is the dead enemy.
        int id = _effectedShips.FirstOrDefault(entry => entry.Value.enemyRef == deadEnemy).Key;
        if (_effectedShips.ContainsKey(id))
        {
            _effectedShips.Remove(id);
            if (DOTween.IsTweening(id))
            {
                DOTween.Kill(id);
            }
        }
    }

    /// <summary>
    /// Mutation loop: starts only once the grow-in completes. It then picks a random entity from
    /// EntitiesUnderMyInfluence, tints it, waits MutationMarkDelay, and deals 1 damage if the
    /// entity still exists, before waiting MutationKillInterval. The wait objects are built once
    /// and reused on each pass.
    /// </summary>
    private IEnumerator KillProcedurally()
    {
        yield return new WaitUntil(() => IsFullyActive);
        YieldInstruction markDelay = new WaitForSeconds(Specs.MutationMarkDelay);
        YieldInstruction killInterval = new WaitForSeconds(Specs.MutationKillInterval);
        while (IsFullyActive)
        {
            if (EntitiesUnderMyInfluence.Count > 0)
            {
                Entity randomEnemy = EntitiesUnderMyInfluence.ElementAt(UnityEngine.Random.Range(0, EntitiesUnderMyInfluence.Count));
                // The entity may have died since it entered; a dead pick is skipped without
                // waiting, so another pick is tried next frame.
                if (ECSManager.Instance.ECSManagerSystemRef.EnemyShipExists(randomEnemy))
                {
                    
                    ECSManager.Instance.ECSManagerSystemRef.SetColorOnShip(randomEnemy, PlayerShip.Instance.PrimaryMutatedColor, PlayerShip.Instance.EmmissiveMutatedColor * 1.15f);
                    yield return markDelay;
                    // Checked again because the ship may die during the mark delay.
                    if (ECSManager.Instance.ECSManagerSystemRef.EnemyShipExists(randomEnemy))
                    {
                        ECSManager.Instance.ECSManagerSystemRef.DealDamageToShip(randomEnemy,new DamageInfo(1,true, WeaponId.SlowField));    
                    }
                    
                    yield return killInterval;
                }
            }

            // Yields on each pass so an empty field does not spin within one frame; the loop ends
            // at the first check after Die clears IsFullyActive.
            yield return null;
        }
    }

    /// <summary>
    /// Keeps the ECS trigger entity following this transform, including while it scales in and out.
    /// </summary>
    private void Update()
    {
        if(ForceFieldRef!=null)
            ForceFieldRef.SetLinearProgress(LinearProgressFx);

        if(ManualEntityRef!=null)
            ManualEntityRef.SetTransformToEntity(transform);
    }

    private void OnDestroy()
    {
        PollItemRef.TimeSpawned = float.MinValue;
        // A mutated field stops listening for enemy deaths; the event hub may be gone first when
        // the scene unloads.
        if (GeometrySurvivorsEvents.Instance != null)
            GeometrySurvivorsEvents.Instance.OnEnemyDied.Remove(RemoveDeadEnemy);
    }

    /// <summary>
    /// Clearing IsFullyActive ends the kill loop, and the blend and scale tween out over
    /// DyingDuration. The object is destroyed after (DyingDuration + AccelerationDuration) * 2, for
    /// example (0.5 + 0.5) * 2 = 2 s. Every ECS ship inside is released through OnTriggerExitECS,
    /// and the manual entity is destroyed and nulled so Update stops syncing it.
    /// </summary>
    public void Die()
    {
        IsFullyActive = false;
        DOTween.To(() => LinearProgressFx, x => LinearProgressFx = x, 0, Specs.DyingDuration);
        transform.DOScale(0f, Specs.DyingDuration).SetEase(Ease.InBack);
        Destroy(gameObject, (Specs.DyingDuration + Specs.AccelerationDuration) * 2);
        
        // Clearing up, shutting down everything.
        List<Entity> list = new List<Entity>(EntitiesUnderMyInfluence);
        // Iterates a copy because OnTriggerExitECS removes each entity from
        // EntitiesUnderMyInfluence.
        for (var i = 0; i < list.Count; i++)
        {
            OnTriggerExitECS(list[i]);
        }

        EntitiesUnderMyInfluence.Clear();

        if (ManualEntityRef != null)
        {
            ManualEntityRef.Destroy();
            ManualEntityRef = null;
        }
    }

    //OLD FASHION SLOW DOWN 
    private void OnTriggerEnter(Collider other)
    {
        // Collider path for ships driven by Movement_Base; objects without that component are
        // ignored.
        Movement_Base enemyShip = other.GetComponent<Movement_Base>();
        if (enemyShip != null)
        {
            if(ForceFieldRef!=null)
            {
                ForceFieldRef.controlParticleSystem.transform.position = enemyShip.transform.position;
                ForceFieldRef.controlParticleSystem.Emit(1);
            }
                
            // Re-entry before the exit tween finished: the restore tween is killed and the target
            // comes from the stored original speed, so slowing does not compound.
            if (_effectedShips.ContainsKey(enemyShip.GetInstanceID()))
            {
                DOTween.Kill(enemyShip.GetInstanceID());
                float speedTarget = _effectedShips[enemyShip.GetInstanceID()].OriginalSpeed * Specs.SlowDownMultiplier;
                DOTween.To(() => enemyShip.MovementSpeed, x => enemyShip.MovementSpeed = x,
                    speedTarget, Specs.AccelerationDuration).SetId(enemyShip.GetInstanceID()).SetEase(Ease.InQuad);
            }
            else
            {
                // On first entry, the current speed is stored as the one to restore on exit.
                float originalSpeed = enemyShip.MovementSpeed;
                _effectedShips.Add(enemyShip.GetInstanceID(), new EnemyInfo(enemyShip.ShipOwnerRef, originalSpeed));
                float speedTarget = enemyShip.MovementSpeed * Specs.SlowDownMultiplier;
                DOTween.To(() => enemyShip.MovementSpeed, x => enemyShip.MovementSpeed = x,
                    speedTarget, Specs.AccelerationDuration).SetId(enemyShip.GetInstanceID()).SetEase(Ease.InQuad);
            }

            // Accelerators cannot speed up while inside; OnTriggerExit turns this back on.
            if (enemyShip is Accelerator)
                enemyShip.GetComponent<Accelerator>().CanAccelerate = false;
        }
    }

    /// <summary>
    /// Per-ship record: the owning EnemyShip, matched in RemoveDeadEnemy, and the speed to restore.
    /// </summary>
    class EnemyInfo
    {
        public EnemyShip enemyRef;
        public float OriginalSpeed;

        public EnemyInfo(EnemyShip enemy, float originalSpeed)
        {
            enemyRef = enemy;
            OriginalSpeed = originalSpeed;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        Movement_Base enemyShip = other.GetComponent<Movement_Base>();

        if (enemyShip != null)
        {
            if(ForceFieldRef!=null)
            {
                ForceFieldRef.controlParticleSystem.transform.position = enemyShip.transform.position;
                ForceFieldRef.controlParticleSystem.Emit(1);
            }
                
            if (DOTween.IsTweening(enemyShip.GetInstanceID()))
            {
                DOTween.Kill(enemyShip.GetInstanceID());
            }

            // Restores the stored original speed; the entry is removed only when the ease
            // completes, so a re-entry during the ease still finds the original.
            float speedTarget = _effectedShips[enemyShip.GetInstanceID()].OriginalSpeed;
            DOTween.To(() => enemyShip.MovementSpeed, x => enemyShip.MovementSpeed = x,
                speedTarget, Specs.AccelerationDuration).SetId(enemyShip.GetInstanceID()).SetEase(Ease.OutQuad).OnComplete(() => { _effectedShips.Remove(enemyShip.GetInstanceID()); });

            if (enemyShip is Accelerator)
                enemyShip.GetComponent<Accelerator>().CanAccelerate = true;
        }
    }

    /// <summary>
    /// ECS enter: non-enemy entities are ignored. A ship already carrying the component, as from an
    /// overlapping field, keeps its current state. Otherwise it starts easing from full force to
    /// SlowDownMultiplier over AccelerationDuration, stamped with Time.time.
    /// </summary>
    private void OnTriggerEnterECS(Entity other)
    {
        if (!ECSManager.Instance.ECSManagerSystemRef.EnemyShipExists(other))
            return;

        EntityManager entityManager = ECSManager.Instance.ECSManagerSystemRef.EntityManager;
        if (entityManager.HasComponent<ECSForceFieldShipComponentData>(other))
        {
            Debug.Log("ship already has force field");
        }
        else
        {
            entityManager.AddComponentData(other, new ECSForceFieldShipComponentData()
            {
                StartForceMultiplier = 1,
                EndForceMultiplier = Specs.SlowDownMultiplier,
                TimeLength = Specs.AccelerationDuration,
                Id = ECSForceFieldShipComponentData.ForceFieldStateId.Enter,
                TimeChangedState = Time.time
            });
        }

        if(ForceFieldRef!=null)
        { 
            LocalTransform enemyTransform = entityManager.GetComponentData<LocalTransform>(other);
            ForceFieldRef.controlParticleSystem.transform.position = enemyTransform.Position;
            ForceFieldRef.controlParticleSystem.Emit(1);
        }
        // Added even when the component already existed, so this field's exit or Die still
        // accounts for the ship.
        EntitiesUnderMyInfluence.Add(other);
    }

    /// <summary>
    /// ECS exit: removes the ship from this field's list first, so the search below finds only
    /// other fields holding it. Returns early, skipping the particle too, once the ECS world is
    /// gone or the ship no longer exists.
    /// </summary>
    private void OnTriggerExitECS(Entity other)
    {
        EntitiesUnderMyInfluence.Remove(other);
        EntityManager entityManager = ECSManager.Instance.ECSManagerSystemRef.EntityManager;
        if (!entityManager.World.IsCreated)
            return;
        if (!ECSManager.Instance.ECSManagerSystemRef.EnemyShipExists(other))
            return;
        // FindObjectsOfType scans every active SlowDownField on each exit.
        if (FindObjectsOfType<SlowDownField>().Any(field => field.EntitiesUnderMyInfluence.Contains(other)))
        {
            // The component is shared by overlapping fields, so a ship still inside another field
            // stays slowed.
        }
        else if (entityManager.HasComponent<ECSForceFieldShipComponentData>(other))
        {
            // Eases from SlowDownMultiplier back to full force, using this field's multiplier and
            // duration even when another field applied the slow.
            entityManager.SetComponentData(other,
                new ECSForceFieldShipComponentData()
                {
                    StartForceMultiplier = Specs.SlowDownMultiplier,
                    EndForceMultiplier = 1,
                    TimeLength = Specs.AccelerationDuration,
                    Id = ECSForceFieldShipComponentData.ForceFieldStateId.Exit,
                    TimeChangedState = Time.time
                });
        }
        else
        {
            Debug.Log("ship does not have a field and it exits!!");
        }

        if(ForceFieldRef!=null)
        {
            LocalTransform enemyTransform = entityManager.GetComponentData<LocalTransform>(other);
            ForceFieldRef.controlParticleSystem.transform.position = enemyTransform.Position;
            ForceFieldRef.controlParticleSystem.Emit(1);
        }
    }
}
