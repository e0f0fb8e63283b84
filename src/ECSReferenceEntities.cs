/*
 * Bakes a GameObject into an entity carrying ECSReferenceEntitiesComponentData, whose four entity
 * fields point at the baked entities of the four referenced GameObjects.
 */
using Unity.Entities;
using Unity.Entities.Serialization;
using UnityEngine;

public class ECSReferenceEntities : MonoBehaviour
{
    public ECSReferenceEntitiesComponentData Data;
    public GameObject ReferenceA;
    public GameObject ReferenceB;
    public GameObject ReferenceC;
    public GameObject ReferenceD;
}

public class ECSReferenceEntitiesBaker : Baker<ECSReferenceEntities>
{
    public override void Bake(ECSReferenceEntities authoring)
    {
        // The holder entity gets no transform components, since it only carries the reference
        // data.
        var entity = GetEntity(TransformUsageFlags.None);
        // Dynamic usage gives each referenced entity transform components so that it can be moved
        // at runtime.
        authoring.Data.ReferenceA = GetEntity(authoring.ReferenceA, TransformUsageFlags.Dynamic);
        authoring.Data.ReferenceB = GetEntity(authoring.ReferenceB, TransformUsageFlags.Dynamic);
        authoring.Data.ReferenceC = GetEntity(authoring.ReferenceC, TransformUsageFlags.Dynamic);
        authoring.Data.ReferenceD = GetEntity(authoring.ReferenceD, TransformUsageFlags.Dynamic);
        AddComponent(entity, authoring.Data);
    }
}
