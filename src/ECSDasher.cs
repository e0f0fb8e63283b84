/*
 * An authoring component whose baker copies the inspector-set Data struct, unchanged, onto the
 * baked entity and requests no transform components.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

public class ECSDasher : MonoBehaviour
{
    public ECSDasher_ComponentData Data;
}

public class ECSDasher_Baker : Baker<ECSDasher>
{
    public override void Bake(ECSDasher authoring)
    {
        Entity entity = GetEntity(TransformUsageFlags.None);
        ECSDasher_ComponentData data = authoring.Data;

        AddComponent(entity, data);
    }
}
