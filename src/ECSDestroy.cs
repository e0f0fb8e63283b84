/*
 * Destroys, in one call, every entity in the default world that carries ECSDestroyComponentData,
 * and bakes that component onto entities authored with ECSDestroy. DestroyAllSceneObjects returns
 * without doing anything when the default world is missing or already disposed.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Transforms;
using Unity.Rendering;
using Unity.Mathematics;
using Unity.Physics.Aspects;
using UnityEngine.SocialPlatforms.Impl;

public class ECSDestroy : MonoBehaviour
{
    public ECSDestroyComponentData Data;

    public static void DestroyAllSceneObjects()
    {
        if (World.DefaultGameObjectInjectionWorld== null) return;        
        if (World.DefaultGameObjectInjectionWorld.IsCreated == false) return;        


        EntityQueryDesc queryDesc = new EntityQueryDesc()
        {
            Any = new ComponentType[]
            {
                typeof(ECSDestroyComponentData),
            },
            Options = EntityQueryOptions.Default,
        };


        var query = World.DefaultGameObjectInjectionWorld.EntityManager.CreateEntityQuery(queryDesc);
        // Entities are destroyed in one batch by query; with default options, entities tagged
        // Disabled or Prefab are not matched.
        World.DefaultGameObjectInjectionWorld.EntityManager.DestroyEntity(query);
    }

}

public class ECSDestroyBaker : Baker<ECSDestroy>
{
    public override void Bake(ECSDestroy authoring)
    {
        // No transform usage is requested, so this baker adds no transform components to the
        // entity.
        var entity = GetEntity(TransformUsageFlags.None);
        AddComponent<ECSDestroyComponentData>(entity, authoring.Data);
    }

  
}
