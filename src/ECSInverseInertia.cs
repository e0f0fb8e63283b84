/*
 * An authoring component holds an ECSInverseInertiaComponentData value, and its baker copies that
 * value onto an entity requested with no transform usage flags.
 */
using UnityEngine;

using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;

public class ECSInverseInertia : MonoBehaviour
{
    public ECSInverseInertiaComponentData Data = new ECSInverseInertiaComponentData();
}

public class ECSInverseInertiaBaker : Baker<ECSInverseInertia>
{
    public override void Bake(ECSInverseInertia authoring)
    {
        var entity = GetEntity(TransformUsageFlags.None);

        AddComponent(entity, authoring.Data);
    }
}
