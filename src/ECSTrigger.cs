/*
 * Authoring component whose baker turns inspector-set trigger data into an entity component plus
 * three empty collector buffers.
 */
using Unity.Entities;
using UnityEngine;

public class ECSTrigger : MonoBehaviour
{
    public ECSTriggerComponentData Data;
}

public class ECSTriggerBaker : Baker<ECSTrigger>
{
    public override void Bake(ECSTrigger authoring)
    {
        // None adds no transform components to the baked entity.
        Entity entity = GetEntity(TransformUsageFlags.None);
        AddComponent(entity, authoring.Data);
        AddBuffer<ECSTriggerCollectorBuffer>(entity);
        AddBuffer<ECSTriggerPreviousFrameCollectorBuffer>(entity);
        AddBuffer<ECSTriggerTemporaryFrameCollectorBuffer>(entity);
    }
}
