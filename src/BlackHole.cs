using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

/// <summary>
/// A gravity trap dropped by BlackHoleSpawner, which assigns Specs after Instantiate; Start runs a
/// frame later, so it reads those values rather than the prefab's. Enemies inside the field get
/// ECSBlackholeShipComponentData, whose force ECSBlackholeShipSystem adds to their velocity, and
/// those pulled into the core are destroyed.
/// </summary>
public class BlackHole : MonoBehaviour
{
    [Serializable]
    public struct Data
    {
        public float MaxRadius_GravityField;
        /// <summary>
        /// Velocity added toward the centre on every physics step.
        /// </summary>
        public float PullForce;
        /// <summary>
        /// Enemies closer than this to the centre are destroyed.
        /// </summary>
        public float CoreRadius;
        public float GrowDuration;
        public float Lifespan;
        public bool ApplyMutationColor;
    }
    public Data Specs;
    [SerializeField] private Renderer[] _renderers;

    private ECSManualEntity ManualEntityRef;
    private List<Entity> EntitiesUnderMyInfluence = new List<Entity>();

    private IEnumerator Start()
    {
        ManualEntityRef = new ECSManualEntity(ECSManager.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.BlackHole);
        ManualEntityRef.SetTransformToEntity(transform);
        TriggerCollisionBridge bridge = ManualEntityRef.Bind(gameObject);
        bridge.OnTriggerEnter += OnTriggerEnterECS;
        bridge.OnTriggerExit += OnTriggerExitECS;

        if (Specs.ApplyMutationColor)
        {
            Helpers.SetColor(_renderers, PlayerShip.Instance.PrimaryMutatedColor, PlayerShip.Instance.EmmissiveMutatedColor);
        }

        // The trigger sphere has a unit diameter, so the scale is the field's diameter.
        transform.localScale = Vector3.zero;
        transform.DOScale(Specs.MaxRadius_GravityField * 2, Specs.GrowDuration).SetEase(Ease.OutBack).SetId("BlackholeScaling");

        yield return new WaitForSeconds(Specs.Lifespan);
        Die();
    }

    private void Update()
    {
        if (ManualEntityRef == null)
        {
            return;
        }

        ManualEntityRef.SetTransformToEntity(transform);

        // Pulls only inside the current radius, so a shrinking field lets go of the ships it passes.
        ECSManagerSystem ecsManager = ECSManager.Instance.ECSManagerSystemRef;
        float3 center = transform.position;
        float radius = transform.localScale.x * 0.5f;
        for (int i = EntitiesUnderMyInfluence.Count - 1; i >= 0; i--)
        {
            Entity ship = EntitiesUnderMyInfluence[i];
            if (!ecsManager.EnemyShipExists(ship))
            {
                EntitiesUnderMyInfluence.RemoveAt(i);
                continue;
            }

            float3 toCenter = center - ecsManager.EntityManager.GetComponentData<LocalTransform>(ship).Position;
            toCenter.y = 0;
            float distance = math.length(toCenter);
            if (distance < Specs.CoreRadius)
            {
                ecsManager.DealDamageToShip(ship, new DamageInfo(1, true, WeaponId.BlackHoleTrail));
                continue;
            }

            float3 force = distance < radius ? toCenter / distance * Specs.PullForce : float3.zero;
            // Added rather than set: an overlapping hole that let the ship go has removed the component.
            ecsManager.EntityManager.AddComponentData(ship, new ECSBlackholeShipComponentData { Force = force });
        }
    }

    private void OnTriggerEnterECS(Entity other)
    {
        if (!ECSManager.Instance.ECSManagerSystemRef.EnemyShipExists(other) || EntitiesUnderMyInfluence.Contains(other))
        {
            return;
        }

        ECSManager.Instance.ECSManagerSystemRef.EntityManager.AddComponentData(other, new ECSBlackholeShipComponentData());
        EntitiesUnderMyInfluence.Add(other);
    }

    private void OnTriggerExitECS(Entity other)
    {
        EntitiesUnderMyInfluence.Remove(other);
        Release(other);
    }

    private void Release(Entity ship)
    {
        EntityManager entityManager = ECSManager.Instance.ECSManagerSystemRef.EntityManager;
        // During teardown the ECS world may already be gone.
        if (entityManager.World.IsCreated && entityManager.Exists(ship) && entityManager.HasComponent<ECSBlackholeShipComponentData>(ship))
        {
            entityManager.RemoveComponent<ECSBlackholeShipComponentData>(ship);
        }
    }

    public void Die()
    {
        // Only this hole's growth: the id is shared by every hole the spawner dropped.
        transform.DOKill();
        transform.DOScale(0f, Specs.GrowDuration).SetEase(Ease.InBack);
        Destroy(gameObject, Specs.GrowDuration);
        ReleaseAll();
    }

    private void ReleaseAll()
    {
        for (int i = 0; i < EntitiesUnderMyInfluence.Count; i++)
        {
            Release(EntitiesUnderMyInfluence[i]);
        }
        EntitiesUnderMyInfluence.Clear();

        if (ManualEntityRef != null)
        {
            ManualEntityRef.Destroy();
            ManualEntityRef = null;
        }
    }

    private void OnDestroy()
    {
        if (ECSManager.Instance != null)
        {
            ReleaseAll();
        }
    }
}
