/*
 * Bakes an ECSAccelerator authoring component into an entity component and picks a movement speed
 * between the configured minimum and maximum.
 */
using System;
using Unity.Entities;
using UnityEngine;
using Random = UnityEngine.Random;

public class ECSAccelerator : MonoBehaviour
{
    
    public ECSAccelerator_ComponentData Data;
    
    private void Reset()
    {
    }
}

public class ECSAccelerator_Baker : Baker<ECSAccelerator>
{
    public override void Bake(ECSAccelerator authoring)
    {
        Entity entity = GetEntity(TransformUsageFlags.None);
        
        ECSAccelerator_ComponentData componentData = authoring.Data;

        // The speed is chosen once at bake time, so each baked entity keeps a fixed value.
        componentData.MovementSpeed = Random.Range(authoring.Data.MinMovementSpeed, authoring.Data.MaxMovementSpeed);
            
        AddComponent(entity, componentData);
    }
}
