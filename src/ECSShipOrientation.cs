/*
 * Copies the ECSShipOrientation_ComponentData set in the inspector onto the baked entity, which
 * gets no transform components.
 */
using Unity.Entities;
using UnityEngine;

public class ECSShipOrientation : MonoBehaviour
{
    public ECSShipOrientation_ComponentData Data;
}

public class ECSShipOrientation_Baker : Baker<ECSShipOrientation>
{
    public override void Bake(ECSShipOrientation authoring)
    {
        var entity = GetEntity(TransformUsageFlags.None);
        var data = authoring.Data;
        AddComponent(entity, data);
    }
}
