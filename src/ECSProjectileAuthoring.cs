/*
 * Bakes a projectile authoring object into an entity holding its Inspector-set component data and
 * a buffer of entity references, one per GameObject in MeshRefs.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Burst;
using Unity.Mathematics;
using static Unity.Mathematics.math;
using Unity.Transforms;
using Unity.Rendering;
using Unity.Collections;
using DG.Tweening;

using Unity.Physics;
using Unity.Physics.Systems;

public class ECSProjectile : MonoBehaviour
{
    public ECSProjectile_ComponentData Data;
    public GameObject[] MeshRefs;
}

public class ECSProjectile_Baker : Baker<ECSProjectile>
{
    public override void Bake(ECSProjectile authoring)
    {
        Entity entity = GetEntity(TransformUsageFlags.None);

        ECSProjectile_ComponentData data = authoring.Data;

        AddComponent(entity, data);

        // The buffer is added unconditionally, so the entity has it even when MeshRefs is empty.
        // Its entries follow the array order.
        AddBuffer<ECSEnemyShipMeshBuffer>(entity);
        for (int i = 0; i < authoring.MeshRefs.Length; i++)
        {
            var section = GetEntity(authoring.MeshRefs[i], TransformUsageFlags.Dynamic);
            AppendToBuffer(entity, new ECSEnemyShipMeshBuffer { MeshRef = section });
        }
    }
}
