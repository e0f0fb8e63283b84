/*
 * Bakes this authoring component into an entity that gets its collision data and three empty
 * collector buffers.
 */
using Unity.Entities;
using UnityEngine;

public class ECSCollision : MonoBehaviour
{
    public ECSCollisionComponentData Data;
}

public class ECSCollisionBaker : Baker<ECSCollision>
{
    public override void Bake(ECSCollision authoring)
    {
        // None gives the baked entity no transform components.
        var entity = GetEntity(TransformUsageFlags.None);
        AddComponent(entity, authoring.Data);
        AddBuffer<ECSCollisionCollectorBuffer>(entity);
        AddBuffer<ECSCollisionPreviousFrameCollectorBuffer>(entity);
        AddBuffer<ECSCollisionTemporaryFrameCollectorBuffer>(entity);
    }
}
