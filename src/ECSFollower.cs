/*
 * Authoring holds follower data set in the inspector; the baker copies it onto an entity baked
 * without transform components.
 */
using Unity.Entities;
using UnityEngine;

public class ECSFollower : MonoBehaviour
{
    public ECSFollower_ComponentData Data;
}

public class ECSFollower_Baker : Baker<ECSFollower>
{
    public override void Bake(ECSFollower authoring)
    {
        Entity entity = GetEntity(TransformUsageFlags.None);
        ECSFollower_ComponentData data = authoring.Data;
        AddComponent(entity, data);

    }
}
