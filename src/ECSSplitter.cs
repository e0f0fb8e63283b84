/*
 * Authoring component and baker that turn a GameObject's splitter settings into an entity
 * component plus a buffer of entity references. The baker copies the inspector data, replaces its
 * Spawn field with the baked entity of the Spawn GameObject, and adds one buffer element per
 * TransformArray entry, in array order.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

public class ECSSplitter : MonoBehaviour {

    public ECSSplitterComponentData Data;


    public GameObject Spawn;
    public GameObject[] TransformArray;


}


public class ECSSplitterBaker : Baker<ECSSplitter>
{
    public override void Bake(ECSSplitter authoring)
    {
        var entity = GetEntity(TransformUsageFlags.None);



        var data = authoring.Data;
        // Dynamic usage keeps transform components on the spawn entity so it can be positioned at
        // runtime.
        data.Spawn = GetEntity(authoring.Spawn, TransformUsageFlags.Dynamic);
        AddComponent(entity, data);

        DynamicBuffer<ECSSplitterTransformArray> buffer = AddBuffer<ECSSplitterTransformArray>(entity);


        for (int i = 0; i < authoring.TransformArray.Length; i++)
        {

            var transformEntity = GetEntity(authoring.TransformArray[i], TransformUsageFlags.Dynamic);

            buffer.Add(
            new ECSSplitterTransformArray
            {
                EntityRef = transformEntity,
            });

        }





    }
}
