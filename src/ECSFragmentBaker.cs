/*
 * Bakes an ECSFragment into an entity with no transform usage and adds its Data as a component.
 */
using UnityEngine;
using Unity.Entities;

public class ECSFragmentBaker : Baker<ECSFragment>
{
    public override void Bake(ECSFragment authoring)
    { 
        Entity entity = GetEntity(TransformUsageFlags.None);   
        AddComponent(entity, authoring.Data);
    }
}
