/*
 * Bakes the inspector-set ECSRotator_ComponentData onto the authoring GameObject's entity,
 * requesting no transform usage.
 */
using Unity.Entities;

public class ECSRotator : UnityEngine.MonoBehaviour
{
    public ECSRotator_ComponentData Data;
}

public class ECSRotator_Baker : Baker<ECSRotator>
{
    public override void Bake(ECSRotator authoring)
    {
        var bakingEntity = GetEntity(TransformUsageFlags.None);

        var data = authoring.Data;

        AddComponent(bakingEntity, data);
    }
}
