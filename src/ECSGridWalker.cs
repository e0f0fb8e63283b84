/*
 * An inspector-set ECSGridWalker_ComponentData value is baked onto an entity that is given no
 * transform usage.
 */
using Unity.Entities;
using UnityEngine;

public class ECSGridWalker : MonoBehaviour
{
    public ECSGridWalker_ComponentData Data;

}

public class ECSGridWalker_Baker : Baker<ECSGridWalker>
{
    public override void Bake(ECSGridWalker authoring)
    {
        var newEntity = GetEntity(TransformUsageFlags.None);


        var data = authoring.Data;

        
        AddComponent(newEntity, data);
    }
}
